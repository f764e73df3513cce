using System.Collections.Generic;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.SQLite.Bll;

namespace Com.Zenvelin.MateAddin.Dictionaries
{
    /// <summary>
    /// MateAddin's state: the signed-in user and token LoginMain sent, the phone app's state on
    /// MQTT, and whether the running phone request was cancelled.
    /// </summary>
    public class GlobalProperty : NotifyProperty
    {
        private static readonly GlobalProperty instance = new GlobalProperty();
        private UserModel userInfo = UserModel.Empty;
        private BLLCloudFile bllCloud;

        public static GlobalProperty Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// The signed-in user; setting null (a sign-out) gives UserModel.Empty. The whiteboard's
        /// head button is bound to it.
        /// </summary>
        public UserModel UserInfo
        {
            get { return userInfo; }
            set
            {
                userInfo = value ?? UserModel.Empty;
                SetPropretyChanged("UserInfo");
            }
        }

        public string Token { get; set; }

        /// <summary>
        /// The ids of the phone clients the broker reported connected.
        /// </summary>
        public List<string> Clients { get; } = new List<string>();

        /// <summary>
        /// Whether the phone app answered that it is signed in.
        /// </summary>
        public bool IsPhoneOnline { get; set; }

        /// <summary>
        /// True while no phone request waits for its answer (answers are then dropped); a new
        /// request clears it, the cancel of its wait box sets it.
        /// </summary>
        public bool IsCancel { get; set; } = true;

        /// <summary>
        /// The cloud-file records of the shared database (made by LoginMain).
        /// </summary>
        public BLLCloudFile BLLCloud
        {
            get { return bllCloud ?? (bllCloud = new BLLCloudFile(false)); }
        }
    }
}
