/*
 * Links the LoginMain process with the presentation application wrapper. A single lazily created
 * instance registers PipeHandler with the named-pipe layer, loads key/value settings from an ini
 * file and starts the login task. Incoming pipe messages carry an integer type that may include a
 * 0x1000 flag; PipeHandler strips the flag and dispatches to handlers for logout, tokens,
 * presentation commands, user config, language changes and window minimising, and presentation
 * commands run on the WPF UI thread through OfficApplication. Init subscribes to connect and
 * disconnect events: on connect the instance announces itself and sends basic info and a token,
 * and on disconnect a background loop waits for LoginMain and then restarts the pipe.
 * OfficApplication must be assigned before messages or connection events arrive, because the
 * handlers use it directly.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SollaRo.Dictionaries;
using SollaRo.Models;
using SollaRo.Utils;
using Com.Zenvelin;
using Com.Zenvelin.NamedPipe;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;

namespace SollaRo
{
    public class DataLayer : NotifyProperty
    {
        private SollaRo.Applications.OfficeApplication application = null;
        /// <summary>
        /// In-memory copy of the ini settings; it is never null once the constructor has run,
        /// because InitConfigFiles falls back to an empty dictionary.
        /// </summary>
        private Dictionary<string, string> configs = null;

        static DataLayer instance;
        string loginUser;
        /// <summary>
        /// Guards Init so the connect and disconnect handlers are subscribed only once.
        /// </summary>
        bool isInited = false;

        public SollaRo.Applications.OfficeApplication OfficApplication
        {
            get { return application; }
            set { application = value; }
        }

        /// <summary>
        /// True when loginUser holds a non-empty value.
        /// </summary>
        public bool IsLogin { get { return !string.IsNullOrEmpty(loginUser); } }

        public Dictionary<string, bool> Panles { get; set; }

        public static DataLayer Instance
        {
            get
            {
                // The instance is created on first access, so the constructor's side effects
                // happen at that moment: pipe registration, config load and the start of the login
                // task.
                if (instance == null)
                {
                    instance = new DataLayer();
                }
                return instance;
            }
        }

        /// <summary>
        /// PipeHandler is registered first so that pipe messages reach this instance. Panles is
        /// created last, after the login-window request.
        /// </summary>
        DataLayer()
        {
            PipeInterfaces.Instances().Register(new NamePipeHandler(this.PipeHandler));
            this.InitConfigFiles();
            LoginTask.GetLoginTaskInt().Init();

            // While no user info is present, a request to open the login window is sent over the
            // pipe.
            if (GlobalProperty.Instance.UserInfo.IsEmpty())
            {
                PipeInterfaces.Instances().SendIsPPTOpenLoginWindow();
            }

            Panles = new Dictionary<string, bool>();
        }

        public void Init()
        {
            if (!isInited)
            {
                Log.Debug("Datalayer Init:");
                PipeInterfaces.Instances().Connected += this.PipeConnected;
                PipeInterfaces.Instances().DisConnected += DataLayer_DisConnected;
                isInited = true;
            }
        }

        private void DataLayer_DisConnected(object sender, ConnectedEventArgs e)
        {
            Com.Zenvelin.Utils.LogUtil.Log.Debug("管道断开了，准备重连...");
            // Polls once a second on a pool thread so the event thread is not held. The loop ends
            // either when the add-in is being disposed or when a LoginMain process is found, and
            // in the second case the pipe is restarted with the same name and arguments
            // StartService uses.
            Task.Run(() =>
                {
                    while (true)
                    {
                        System.Threading.Thread.Sleep(1000);
                        // Checked before looking for the process, so a disposing add-in stops
                        // retrying even if LoginMain is running.
                        if (this.OfficApplication.IsDisposePPTAddIn)
                        {
                            Log.Debug("OfficApplication.IsDisposePPTAddIn is true");
                            break;
                        }
                        //获取LoginMain名字的进程
                        var thisRunningProcess = BasicUtil.RunningInstance("LoginMain");
                        if (thisRunningProcess != null)
                        {
                            Com.Zenvelin.Utils.LogUtil.Log.Debug("找到LoginMain进程了,开始管道重连..;");
                            //开始重启管道
                            PipeInterfaces.Instances().Start("LoginMainPipe", false);
                            break;
                        }
                    }
                });
        }

        public void UnInit()
        {
            PipeInterfaces.UnInstances();
        }

        /// <summary>
        /// Reads only the in-memory settings; a missing key returns an empty string rather than
        /// null.
        /// </summary>
        public string GetConfig(string key)
        {
            string value;
            if (configs.TryGetValue(key, out value))
            {
                return value;
            }
            return "";
        }

        public bool SetConfig(string key, string value)
        {
            try
            {
                // The ini file is reloaded first so the new value merges into the current file
                // contents, and then the full dictionary is written back. The method returns true
                // even when reading or writing fails; failures are only logged.
                string iniFile = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
                if (File.Exists(iniFile))
                {
                    configs = FileUtil.GetConfigIni(iniFile);
                }
                configs[key] = value;
                FileUtil.WriteIni(configs, iniFile);
            }
            catch (Exception e)
            {
                LogUtils.WriteLog("SetConfig", e);
            }
            return true;
        }

        /// <summary>
        /// Any failure leaves configs as an empty dictionary. An ArgumentException is swallowed
        /// without logging, while other exceptions are logged.
        /// </summary>
        private void InitConfigFiles()
        {
            string iniFile = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            try
            {
                if (File.Exists(iniFile))
                {
                    configs = FileUtil.GetConfigIni(iniFile);
                }
                else
                {
                    configs = new Dictionary<string, string>();
                }
            }
            catch (ArgumentException)
            {
                configs = new Dictionary<string, string>();
            }
            catch (Exception e)
            {
                configs = new Dictionary<string, string>();
                LogUtils.WriteLog("InitConfigFiles Init", e);
            }
        }

        /// <summary>
        /// Connects to the pipe named LoginMainPipe, the same name the reconnect loop uses.
        /// </summary>
        private void StartService()
        {
            Log.Info("StartService:");
            PipeInterfaces.Instances().Start("LoginMainPipe", false);
        }

        private string GetLoginExePath()
        {
            // Builds the LoginMain.exe path under PPTConstants.LocalFolder.
            return Path.Combine(SollaRo.Dictionaries.PPTConstants.LocalFolder, "LoginMain.exe");
        }

        #region 处理PPT的消息
        /// <summary>
        /// Walks up the parent chain recursively until the parent is the desktop window or zero,
        /// and returns the outermost window. A handle with no parent is returned unchanged.
        /// </summary>
        private IntPtr GetPPTFileWnHwnd(IntPtr intPtr)
        {
            IntPtr desktopPtr = Com.Zenvelin.Utils.NativeMethods.GetDesktopWindow();
            IntPtr parentPtr = Com.Zenvelin.Utils.NativeMethods.GetParent(intPtr);
            if (parentPtr == desktopPtr || parentPtr == IntPtr.Zero)
            {
                return intPtr;
            }
            return GetPPTFileWnHwnd(parentPtr);
        }

        /// <summary>
        /// The last presentation message decoded by ProcessPPTMsg. Each message overwrites it, and
        /// the UI-thread actions that message schedules read it.
        /// </summary>
        public Info4Pipe CurPPTMsg;

        private void ProcessPPTMsg(string msgParams)
        {
            Log.Debug("ProcessPPTMsg:" + msgParams);
            try
            {
                // Expects a JSON object whose "PPT" property holds a serialised Info4Pipe.
                // Messages without that property are ignored, and any parse or action error is
                // caught and logged.
                Dictionary<string, Object> dic = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                Object obj = null;
                if (
                    dic.TryGetValue("PPT", out obj)
                    )
                {
                    CurPPTMsg = JsonConvert.DeserializeObject<Info4Pipe>(obj.ToString());
                    switch (CurPPTMsg.InfoActionType)
                    {
                        // Status notifications such as Played or PipeConnected need no action here
                        // and go straight to break.
                        case PPTActionType.Played:
                            break;
                        case PPTActionType.StopPlayed:
                            break;
                        case PPTActionType.PipeConnected:
                            break;
                        case PPTActionType.PipePreDisconnect:
                            break;
                        case PPTActionType.Paged:
                            break;
                        case PPTActionType.Page:

                            // Dispatcher.Invoke blocks until the UI thread has run the action, so
                            // the application object is touched only on that thread. A message
                            // with CurPageIndex 3 calls GotoPage(2).
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                this.OfficApplication.GotoPage(CurPPTMsg.CurPageIndex - 1);
                            });
                            break;
                        case PPTActionType.Play:
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                // The outermost window of the active presentation is restored
                                // before playback starts.
                                IntPtr intPtr = GetPPTFileWnHwnd(OfficApplication.ActivedWindowHandle);
                                Com.Zenvelin.Utils.NativeMethods.ShowWindow(intPtr, Com.Zenvelin.WindowState.Restored);
                                this.OfficApplication.StartPlay(CurPPTMsg.FullName);
                            });
                            break;
                        case PPTActionType.StopPlay:
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                this.OfficApplication.StopPlay(CurPPTMsg.FullName, true, false);
                            });
                            break;
                        case PPTActionType.Next:
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                OfficApplication.Next();
                            });
                            break;
                        case PPTActionType.Previous:
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                this.OfficApplication.Pre();
                            });
                            break;
                        case PPTActionType.RequestInfo:
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                this.OfficApplication.ReplyBasicInfo();
                            });
                            break;
                        case PPTActionType.Active:
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                this.OfficApplication.ActivePPT(CurPPTMsg.FullName);
                            });
                            break;

                    };

                }
            }
            catch (Exception ex)
            {
                Log.Error("ProcessPPTMsg:" + ex.ToString());
            }
        }
        #endregion

        string PipeHandler(object sender, int type, string msgParams)
        {

            Log.Debug(string.Format("Type: {0}, Params:{1}", type, msgParams));
            // Clears the 0x1000 flag if it is present: type 0x1003 becomes 3, while 3 stays 3.
            // Unknown types are ignored, and the reply is always an empty string.
            PipeMsgType ptype = (PipeMsgType)((type & 0x1000) == 0x1000
                ? (type & ~0x1000)
                : type);
            switch (ptype)
            {
                case PipeMsgType.LOGOUT:
                    this.OfficApplication.StopPlay("", false, true);
                    break;
                case PipeMsgType.GET_TOKEN:
                    GetToken(msgParams);
                    break;
                case PipeMsgType.PPT_MSG:
                    ProcessPPTMsg(msgParams);
                    break;
                case PipeMsgType.APPLIATION_CONFIG:
                    SetUserConfig(msgParams);
                    break;
                case PipeMsgType.APPLIATION_LANGUAGE_CHANGED:
                    GlobalConfig.InitConfig();
                    break;
                case PipeMsgType.WINDOW_MINIMIZE:
                    SetWinMinimized(msgParams);
                    break;
                default:
                    break;
            }

            return "";
        }

        public void GetToken(string msgParams)
        {
            Dictionary<string, Object> dic = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
            Object obj = null;
            if (
                dic.TryGetValue("Token", out obj))
            {
                string token = "" + obj;
                // A missing service entry leaves BaseService as an empty string.
                Constants.BaseService = dic.GetValue<string, Object>("service", null)?.ToString() ?? "";
                // Prefixing "0" lets empty text parse: a port of "5672" becomes "05672" and parses
                // to 5672, and a null value gives "0", which parses to 0.
                Constants.MqHostPort = int.Parse("0" + dic.GetValue<string, Object>("port", 0)?.ToString());
            }
        }

        private void SetWinMinimized(string msgParams)
        {
            try
            {
                Dictionary<string, Object> dic = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                Object obj = null;
                if (
                    dic.TryGetValue("WindowMinimize", out obj)
                    )
                {
                    // Requests are honoured only within 5 seconds: a timestamp 7 seconds old makes
                    // the method return without minimising.
                    DateTime dt = Convert.ToDateTime(obj.ToString());
                    if ((DateTime.Now - dt).TotalSeconds > 5)
                    {
                        return;
                    }
                    // After the presentation is minimised, its outermost active window is
                    // restored.
                    OfficApplication.MinimizePPT();
                    IntPtr intPtr = GetPPTFileWnHwnd(OfficApplication.ActivedWindowHandle);
                    Com.Zenvelin.Utils.NativeMethods.ShowWindow(intPtr, Com.Zenvelin.WindowState.Restored);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SetWinMinimized:" + ex);
            }

        }



        private void SetUserConfig(string msgParams)
        {
            try
            {
                // The value is stored per user, so user Id 42 saves it under the key
                // "oneStroke42". Nothing is stored while no user is logged in.
                Dictionary<string, Object> dic = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                Object obj = null;
                if (
                    dic.TryGetValue("oneStroke", out obj)
                    )
                {
                    if (!GlobalProperty.Instance.UserInfo.IsEmpty())
                    {
                        string key = "oneStroke" + GlobalProperty.Instance.UserInfo.Id.ToString();
                        GlobalConfig.SetParams(key, obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("SetUserConfig:" + ex);
            }
        }

        /// <summary>
        /// On connect, the steps run in this order: announce the connection, reply with basic
        /// presentation info, send the token, then notify the add-in that playback started.
        /// </summary>
        private void PipeConnected(object sender, ConnectedEventArgs e)
        {

            //发送连接成功，告诉LoginMain连上了
            Info4Pipe info4Pipe = new Info4Pipe
            {
                CurPageIndex = -1,
                FullName = "",
                InfoActionType = PPTActionType.PipeConnected,
                MD5 = "",
                TotalPageCount = 0,
            };
            // The type is PPT_MSG with the 0x1000 flag set.
            Dictionary<string, Object> dic = new Dictionary<string, object> { { "type", (PipeMsgType)(0x1000 | (int)PipeMsgType.PPT_MSG) }, { "PPT", info4Pipe } };
            string msg = JsonConvert.SerializeObject(dic);
            // The 0x1000 flag set on this type is the same flag PipeHandler strips from incoming
            // types.
            PipeInterfaces.Instances().SendMsg(msg, null, true);

            OfficApplication.ReplyBasicInfo();

            //发送Token
            PipeInterfaces.Instances().SendToken("", null);


            //发送消息给加噻插件
            Applications.OfficeApplication.GetInstance().SendPPTMsgToMateAddin(string.Empty, PPTToMateAddinMsgTypes.PPTPLAYSTART, string.Empty);
        }
    }
}
