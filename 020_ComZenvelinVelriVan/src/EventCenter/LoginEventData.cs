using Com.Zenvelin.DataModel;
using EventCore;

namespace Com.Zenvelin.VelriVan.EventCenter
{
    /// <summary>
    /// A user signed in (GlobalProperty.UserInfo took a new user).
    /// </summary>
    public class LoginEventData : EventData
    {
        public LoginEventData(UserModel userInfo)
        {
            UserInfo = userInfo;
        }

        public UserModel UserInfo { get; private set; }
    }
}
