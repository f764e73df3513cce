using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.VelriVan.EventCenter;
using EventCore;
using System.Windows;

namespace Com.Zenvelin.VelriVan.DataCenter
{
    /// <summary>
    /// The program's shared state: who is signed in (from LoginMain over the pipe), the token,
    /// the main window and the new-version tip the main window binds to.
    /// </summary>
    public class GlobalProperty : NotifyProperty
    {
        private static readonly GlobalProperty instance = new GlobalProperty();

        private UserModel userInfo = UserModel.Empty;
        private bool needShowTip;
        private bool hasNewVersion;
        private string newVersion;
        private bool isNetError;

        private GlobalProperty()
        {
        }

        public static GlobalProperty Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The signed-in user; UserModel.Empty when nobody is (null sets that). Its id is kept
        /// under GlobalConfig's "UserId", as LoginMain keeps it, before the change is told. A user with
        /// another id than the last one is announced on the bus as a LoginEventData.
        /// </summary>
        public UserModel UserInfo
        {
            get { return userInfo; }
            set
            {
                UserModel old = userInfo;
                userInfo = value ?? UserModel.Empty;
                GlobalConfig.SetParams("UserId", userInfo.Id);
                SetPropretyChanged(this, nameof(UserInfo));
                if (!userInfo.IsEmpty() && userInfo.Id != old.Id)
                {
                    EventBus.GetInstance().AsycTriggerAction(new LoginEventData(userInfo));
                }
            }
        }

        public string Token { get; set; } = "";

        /// <summary>
        /// The DisplayName of the resource module chosen last in the resource window.
        /// </summary>
        public string LastSelectModule { get; set; } = "";

        public Window MainWindow { get; set; }

        public bool NeedShowTip
        {
            get { return needShowTip; }
            set { needShowTip = value; SetPropretyChanged(this, nameof(NeedShowTip)); }
        }

        public bool HasNewVersion
        {
            get { return hasNewVersion; }
            set { hasNewVersion = value; SetPropretyChanged(this, nameof(HasNewVersion)); }
        }

        public string NewVersion
        {
            get { return newVersion; }
            set { newVersion = value; SetPropretyChanged(this, nameof(NewVersion)); }
        }

        public bool IsNetError
        {
            get { return isNetError; }
            set { isNetError = value; SetPropretyChanged(this, nameof(IsNetError)); }
        }
    }
}
