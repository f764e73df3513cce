using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.DataModel;
using EventCore;

namespace Com.Zenvelin.Login.Events
{
    /// <summary>
    /// The tokens changed: a sign-in, a refresh, or (with an empty token) a sign-out.
    /// </summary>
    public class LoginEventData : EventData
    {
        public LoginEventData(AccessToken token, object sender) : base(sender, null)
        {
            Token = token ?? AccessToken.Empty;
        }

        public AccessToken Token { get; }
    }

    /// <summary>
    /// The signed-in user changed (UserModel.Empty when signed out).
    /// </summary>
    public class UserEventData : EventData
    {
        public UserEventData(UserModel user, object sender) : base(sender, null)
        {
            User = user ?? UserModel.Empty;
        }

        public UserModel User { get; }
    }

    /// <summary>
    /// The class was ended from the phone: this device signs out.
    /// </summary>
    public class AfterClassEventData : EventData
    {
    }

    /// <summary>
    /// The same account signed in on another device.
    /// </summary>
    public class UserAnotherLoginEventData : EventData
    {
    }

    /// <summary>
    /// The phone app searched for this device and was answered.
    /// </summary>
    public class AppRequestedEventData : EventData
    {
    }

    /// <summary>
    /// A client asked over the pipe to sign out.
    /// </summary>
    public class LogoutEventData : EventData
    {
    }
}
