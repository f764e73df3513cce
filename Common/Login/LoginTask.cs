using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Utils;
using Com.Zenvelin.NamedPipe;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login
{
    /// <summary>
    /// The sign-in as a client program of LoginMain sees it: LoginMain owns the sign-in and sends
    /// the signed-in user over its pipe; this keeps that user for the program.
    /// </summary>
    public class LoginTask
    {
        private static LoginTask instance;
        private static readonly object instanceLocker = new object();

        public static LoginTask GetLoginTaskInt()
        {
            lock (instanceLocker)
            {
                if (instance == null)
                {
                    instance = new LoginTask();
                }
                return instance;
            }
        }

        /// <summary>
        /// The signed-in user; UserModel.Empty while nobody is.
        /// </summary>
        public UserModel UserInfo { get; private set; } = UserModel.Empty;

        /// <summary>
        /// Follows what LoginMain sends: SEND_USER_INFO {"LoginUser": user JSON, "" when signed
        /// out}, and LOGOUT.
        /// </summary>
        public void Init()
        {
            PipeInterfaces.Instances().Register(PipeHandler);
        }

        /// <summary>
        /// Starts LoginMain (LoginMain.exe in the program folder) unless it runs already.
        /// </summary>
        public void StartLoginApp()
        {
            if (BasicUtil.RunningInstance("LoginMain").Length > 0)
            {
                return;
            }
            string exe = Path.Combine(Constants.LocalFolder, "LoginMain.exe");
            if (!File.Exists(exe))
            {
                LogUtil.Log.Error("StartLoginApp: " + exe + " not found");
                return;
            }
            Process.Start(new ProcessStartInfo(exe) { UseShellExecute = false, WorkingDirectory = Constants.LocalFolder });
        }

        /// <summary>
        /// Asks LoginMain for the sign-in: it answers with the token and the user when someone is
        /// signed in, else it shows its login window.
        /// </summary>
        public void GetLoginInfo()
        {
            PipeInterfaces.Instances().SendLogin(null);
        }

        private string PipeHandler(object sender, int type, string msgParams)
        {
            switch ((PipeMsgType)(type & ~(int)PipeMsgType.EXIT))
            {
                case PipeMsgType.SEND_USER_INFO:
                    object user;
                    if (JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams).TryGetValue("LoginUser", out user))
                    {
                        UserInfo = string.IsNullOrEmpty(user?.ToString()) ? UserModel.Empty : JsonConvert.DeserializeObject<UserModel>(user.ToString());
                    }
                    break;
                case PipeMsgType.LOGOUT:
                    UserInfo = UserModel.Empty;
                    break;
            }
            return "";
        }
    }
}
