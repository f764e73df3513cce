using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.MateAddin;
using Com.Zenvelin.MateAddin.Utils;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;

namespace MateAddin
{
    /// <summary>
    /// MateAddin, the hidden companion of the PowerPoint add-in: a client of LoginMain's pipe
    /// "LoginMainPipe", through which it gets the sign-in and the add-in's messages. It runs until
    /// LoginMain exits.
    /// </summary>
    public partial class App : Application
    {
        private const string PipeName = "LoginMainPipe";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LogUtil.UpdateLogFolder(Path.Combine(Constants.LocalFolder, "config", "log4net.config"), Constants.BaseFolder, "MateAddin", true, true);
            LogUtil.Log.Info("---------------MateAddin Startup----------------");
            // where the phone's pictures and texts are saved
            Directory.CreateDirectory(Constants.DownloadFolder);
            DataLayer.Instance.Initial();
            PipeInterfaces.Instances().Register(PipeHandler);
            PipeInterfaces.Instances().Connected += Pipe_Connected;
            PipeInterfaces.Instances().Start(PipeName, false);
            PreWhiteBoardManager.Instance.CreateWhiteboardWin();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            SendMateAddinState(false);
            DataLayer.Instance.UnInitial();
            base.OnExit(e);
        }

        /// <summary>
        /// A later launch of MateAddin.exe, with its first argument (0 without one): MateAddin tells
        /// LoginMain again that it is there and brings the whiteboards of the running shows to the
        /// front.
        /// </summary>
        public void StartWindow(int param)
        {
            LogUtil.Log.Info("StartWindow " + param);
            if (PipeInterfaces.Instances().IsConnected)
            {
                SendMateAddinState(true);
            }
            Dispatcher.BeginInvoke(new Action(() =>
            {
                foreach (PPTInfo info in PPTMsgDeal.Instance.PPTInfos.Values)
                {
                    if (info.WhiteBoardWindow.IsVisible)
                    {
                        info.WhiteBoardWindow.Activate();
                    }
                }
            }));
        }

        /// <summary>
        /// Once connected LoginMain learns that MateAddin is up (it waits for that before passing
        /// the add-in's messages on) and is asked for the sign-in.
        /// </summary>
        private void Pipe_Connected(object sender, ConnectedEventArgs e)
        {
            SendMateAddinState(true);
            PipeInterfaces.Instances().SendToken("");
        }

        private void SendMateAddinState(bool isUp)
        {
            Dictionary<string, object> msg = new Dictionary<string, object> { { "type", (int)PipeMsgType.PPTMateAddin_MSG }, { "MateAddinToLoginMsg", isUp } };
            PipeInterfaces.Instances().SendMsg(JsonConvert.SerializeObject(msg), null, false);
        }

        private string PipeHandler(object sender, int type, string msgParams)
        {
            try
            {
                switch ((PipeMsgType)(type & ~(int)PipeMsgType.EXIT))
                {
                    case PipeMsgType.GET_TOKEN:
                        DataLayer.Instance.GetToken(msgParams);
                        break;
                    case PipeMsgType.SEND_USER_INFO:
                        DataLayer.Instance.GetUserInfo(msgParams);
                        break;
                    case PipeMsgType.LOGOUT:
                        DataLayer.Instance.ReceiveLogout();
                        break;
                    case PipeMsgType.RECHECK_TOKEN:
                        DataLayer.Instance.TokenInvalid();
                        break;
                    case PipeMsgType.SET_USER_CONFIG:
                        DataLayer.Instance.SetUserConfig(msgParams);
                        break;
                    case PipeMsgType.RESOURCE_IMG2_WHITEBOARD:
                        DataLayer.Instance.AddImgToWhriteBoard(msgParams);
                        break;
                    case PipeMsgType.OpenResource:
                        DataLayer.Instance.SetWhriteBoardBackground(msgParams);
                        break;
                    case PipeMsgType.OPEN_PPTMATE:
                        PPTMsgDeal.Instance.DealPPTMsg(msgParams);
                        break;
                    case PipeMsgType.LOGIN_EXIT:
                        Dispatcher.BeginInvoke(new Action(Shutdown));
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("PipeHandler " + type + ":" + msgParams, ex);
            }
            return "";
        }
    }
}
