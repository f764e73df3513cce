/*
 * Event payload carrying a user model; Userinfo starts as UserModel.Empty and can be replaced only
 * through the constructor.
 */
using Com.Zenvelin.DataModel;
using EventCore;

namespace Com.Zenvelin.MateAddin.Events
{
    /// <summary>
    /// 登录成功事件对象
    /// </summary>
    public class LoginEventData : EventData
    {
        private UserModel userinfo = UserModel.Empty;
        public UserModel Userinfo { get => userinfo; private set => userinfo = value; }

        public LoginEventData() { }

        public LoginEventData(UserModel userinfo)
        {
            Userinfo = userinfo;
        }
    }
}
