/*
 * Receives messages arriving over the named-pipe connection through PipeInterfaces and routes each
 * one, by its numeric type, to a handler. Handlers either update process-wide state (token,
 * logged-in user, version flags, screen size, per-user settings) or pass the payload on to modules
 * through ModuleMsgTask and EventBus. Init attaches PipeHandler to the PipeInterfaces singleton,
 * right away if it is already connected and again on each Connected event; a disconnect detaches
 * it and closes the startup loading window. Most payloads are JSON objects read into string-keyed
 * dictionaries. Window work is queued onto the WPF dispatcher, and server config lookups run on
 * threads started by BasicUtil.SetThreads.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Mate.Windows;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.TaskCenter;
using Com.Zenvelin.VelriVan.WebInteraction;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using EventCore;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Com.Zenvelin.VelriVan.MessageCenter
{
    /// <summary>
    /// 主程序之间的通信,与插件或其他协议的通信
    /// </summary>
    class PipeMsgTask : ITask, IDisposable
    {
        /// <summary>
        /// Logger named "PipeMsgRecive"; every handler writes to it, including the debug line for
        /// each incoming message.
        /// </summary>
        private readonly ILog log;
        /// <summary>
        /// Guards Init and UnInit so the handler and the pipe event handlers are attached only once
        /// per init cycle.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// Set only by Dispose and exposed through IsDispose; nothing in this class reads it to
        /// block further calls.
        /// </summary>
        private bool isDispose = false;

        public bool IsInit
        {
            get { return isInit; }
        }

        public bool IsDispose
        {
            get { return isDispose; }
        }

        /// <summary>
        /// Only obtains the logger; the pipe is not touched until Init is called.
        /// </summary>
        public PipeMsgTask()
        {
            try
            {
                log = LogManager.GetLogger("PipeMsgRecive");
            }
            catch (Exception ex)
            {
                log.Error("", ex);
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            // A second Init without an UnInit in between returns here, which avoids adding
            // PipeConnected and PipeDisConnected to the events a second time.
            if (isInit)
                return;
            isInit = true;
            // When the pipe is already up, the Connected event has already fired, so the handler
            // is registered here directly; otherwise PipeConnected does it later.
            if (PipeInterfaces.Instances().IsConnected)
                PipeInterfaces.Instances().Register(PipeHandler);
            PipeInterfaces.Instances().Connected += PipeConnected;
            PipeInterfaces.Instances().DisConnected += PipeDisConnected;
        }

        /// <summary>
        /// 反初始化
        /// </summary>
        public void UnInit()
        {
            if (!isInit)
                return;
            // Detaches the message handler; messages that arrive after this are not routed to this
            // class.
            PipeInterfaces.Instances().UnRegister(PipeHandler);
            isInit = false;
        }

        /// <summary>
        /// 释放程序
        /// </summary>
        public void Dispose()
        {
            // The flag is set before UnInit runs, so IsDispose already reads true even if UnInit
            // returns early because Init never ran.
            isDispose = true;
            UnInit();
        }

        /// <summary>
        /// 获取Token
        /// </summary>
        /// <param name="msgParams"></param>
        private void GetToken(string msgParams)
        {
            // The payload is a JSON object; "Token" gates the whole update, while "service" and
            // "port" are read only when a token key is present.
            Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (dic.TryGetValue("Token", out object value))
            {
                string token = value?.ToString() ?? "";
                Constants.BaseService = dic.GetValue("service", null)?.ToString() ?? "";
                // Prefixing "0" makes an empty or null port text parse as 0 instead of throwing;
                // for example "8080" becomes "08080", which parses to 8080.
                Constants.MqHostPort = int.Parse("0" + dic.GetValue("port", 0)?.ToString());
                // An empty token on a non-screen instance that was started with the boot argument
                // asks the other side to show its login, through SendLogin.
                if (string.IsNullOrEmpty(token) && GlobalConfig.IsScreen == false)
                {
                    string args = (GlobalConfig.GetParams("Args", null))?.ToString() ?? "";
                    if (args == StartType.boot.ToString())
                        PipeInterfaces.Instances().SendLogin(null);
                }
                // Downstream consumers are refreshed only when the token really changes, so a
                // repeated identical token does not resend it to modules or re-run CheckVersion.
                if (GlobalProperty.Instance.Token != token)
                {
                    ModuleMsgTask.Instances().SendToken(token);
                    GlobalProperty.Instance.Token = token;
                    // The web client's service address is set before its token, and the same token
                    // becomes MsgInterfaces.Pwd.
                    WebInterfaces.Instances().SetSevice(Constants.BaseUrl);
                    WebInterfaces.Instances().SetToken(token);
                    MsgInterfaces.Pwd = token;
                    PipeInterfaces.Instances().CheckVersion();
                }
            }
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="userInfo"></param>
        private bool GetUserInfo(string userInfo)
        {
            // Placeholder user with Id -1, kept when the payload has no "LoginUser" key or when
            // parsing throws; the finally block then tests it with IsEmpty.
            UserModel loginUser = new UserModel();
            loginUser.Id = -1;
            loginUser.Name = "未登录";
            try
            {
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(userInfo);
                if (dic.TryGetValue("LoginUser", out object value))
                {
                    // The "LoginUser" value is itself JSON text and is deserialized a second time
                    // into a UserModel.
                    loginUser = JsonConvert.DeserializeObject<UserModel>(value?.ToString() ?? "");
                    // A different user Id means a new login: the user is replaced, TaskManager
                    // re-initialises its tasks, and modules get the raw user JSON.
                    if (GlobalProperty.Instance.UserInfo.Id != loginUser.Id)
                    {
                        GlobalProperty.Instance.UserInfo = loginUser;
                        TaskManager.Instances().InitTasks();
                        ModuleMsgTask.Instances().SendUserToModule(value?.ToString() ?? "");
                    }
                    else
                    {
                        // The same user is logged in again, so the new model keeps the StorageInfo
                        // already held before replacing the global user.
                        loginUser.StorageInfo = GlobalProperty.Instance.UserInfo.StorageInfo;
                        GlobalProperty.Instance.UserInfo = loginUser;
                        ModuleMsgTask.Instances().SendUserToModule(value?.ToString() ?? "");
                        // This early return still runs the finally block, so the gesture,
                        // oneStroke and sync threads start on every non-empty user message, not
                        // only on a new login.
                        return true;
                    }
                    // Copies the cloud-empty flag from the freshly stored user into Constants
                    // before the main windows refresh their module view.
                    Constants.IsCloudEmpty = GlobalProperty.Instance.UserInfo.IsCloudDataEmpty;
                    // Window access must happen on the UI thread, so the module view update on
                    // each open MainWindow is queued to the dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        foreach (Window win in Application.Current.Windows)
                        {
                            if (win is MainWindow main)
                            {
                                main.SetMudulesViewIndex();
                            }
                        }
                    }));
                }
            }
            catch (System.Exception ex)
            {
                log.Error("GetUserInfo:" + ex);
            }
            finally
            {
                // Three background threads are started: two fill per-user cached flags and one
                // reconciles the oneStroke setting with the server.
                if (!loginUser.IsEmpty())
                {
                    BasicUtil.SetThreads(InitUserPointConfig, "gesture");
                    BasicUtil.SetThreads(InitUserPointConfig, "oneStroke");
                    BasicUtil.SetThreads(SyncOneStrokeConfig);
                }
            }

            return true;
        }

        /// <summary>
        /// Reconciles the server's "oneStrokeOn" with the local flag; the local flag is only ever
        /// switched on here, never off.
        /// </summary>
        private void SyncOneStrokeConfig()
        {
            try
            {
                // Blocks this worker thread until the server config arrives; a failed result
                // leaves everything unchanged.
                Task<ResultBase<Dictionary<string, object>>> res = WebInterfaces.Instances().GetUserConfig();
                res.Wait();
                ResultBase<Dictionary<string, object>> dicOneStroke = res.Result;
                if (dicOneStroke.Success)
                {
                    Dictionary<string, object> dic = dicOneStroke.Content;
                    if (dic.ContainsKey("oneStrokeOn"))
                    {
                        // Server false and local true pushes the local true to the server; server
                        // true turns the local flag on; server false and local false does nothing.
                        if ((bool)dic["oneStrokeOn"] == false && GlobalNotifyProperty.IsEnableOneStroke == true)
                        {
                            WebInterfaces.Instances().SetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke).Wait();
                        }
                        else if ((bool)dic["oneStrokeOn"] == true)
                        {
                            GlobalNotifyProperty.IsEnableOneStroke = true;
                        }
                    }
                    else
                    {
                        // When the server has no "oneStrokeOn" entry at all, the current local
                        // value is written there as the initial setting.
                        WebInterfaces.Instances().SetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke).Wait();
                    }
                }
            }
            catch (System.Exception ex)
            {
                log.Error("SyncOneStrokeConfig:" + ex);
            }
        }

        /// <summary>
        /// Makes sure a per-user cache entry exists for pointKey, filling it from the server config
        /// the first time.
        /// </summary>
        private void InitUserPointConfig(string pointKey)
        {
            try
            {
                // The cache key is the point key followed by the user Id; for user 42 and
                // "gesture" the key is "gesture42".
                string key = pointKey + GlobalProperty.Instance.UserInfo.Id.ToString();
                // An existing cached value skips the server round trip entirely; only an absent
                // entry triggers the lookup.
                if (GlobalConfig.GetParams(key, null) == null)
                {
                    Task<ResultBase<Dictionary<string, object>>> res = WebInterfaces.Instances().GetUserConfig();
                    res.Wait();
                    ResultBase<Dictionary<string, object>> dicOneStroke = res.Result;
                    if (dicOneStroke.Success)
                    {
                        Dictionary<string, object> dic = dicOneStroke.Content;
                        if (dic.ContainsKey(pointKey))
                        {
                            // The server's value is cached as is, without converting it to bool.
                            GlobalConfig.SetParams(key, dic[pointKey]);
                        }
                        else
                        {
                            // The setting is missing on the server, so it is cached locally as
                            // false and also written back to the server as false.
                            GlobalConfig.SetParams(key, false);
                            WebInterfaces.Instances().SetUserConfig(pointKey, false).Wait();
                        }
                    }
                    else
                    {
                        // A failed server call still caches false, so later calls for this user do
                        // not query the server again.
                        GlobalConfig.SetParams(key, false);
                    }
                }
            }
            catch (System.Exception ex)
            {
                log.Error("InitUserPointConfig:" + ex);
            }
            finally
            {
                // Runs even after an error or a cache hit, so listeners are told the gesture
                // setting is ready every time "gesture" is processed; "oneStroke" raises no event.
                if (pointKey.Equals("gesture"))
                {
                    ModuleEventData data = new ModuleEventData((int)CustomEvent.GestureSettingChanged, pointKey);
                    EventBus.GetInstance().AsycTriggerId(data);
                }
            }
        }

        /// <summary>
        /// 结束进程
        /// </summary>
        private void Exit()
        {
            // Called from the pipe disconnect callback, which may run off the UI thread; it
            // re-queues itself on the dispatcher and returns.
            if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(Exit));
                return;
            }
            // The startup loading window is kept in GlobalConfig under "StartLoading"; it is
            // closed only when one is stored there.
            Window win = GlobalConfig.GetParams("StartLoading", null) as Window;
            if (win != null)
                win.Close();
        }

        /// <summary>
        /// 退出升级
        /// </summary>
        private void ExitToUpdate()
        {
            log.Info("VelriVan:接收用户主动升级，即将结束");
            // Ends the process at once with exit code 0, so no further cleanup in this class runs.
            Environment.Exit(0);
        }

        /// <summary>
        /// Token失效
        /// </summary>
        private void TokenInvalid()
        {
            Logout();
        }

        private void CheckVersion(string msgParams)
        {
            // Any non-empty "version" marks a new version as available; an empty or missing one
            // clears HasNewVersion.
            Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            dic.TryGetValue("version", out object version);
            GlobalProperty.Instance.HasNewVersion = !string.IsNullOrEmpty(version?.ToString() ?? "");
            // The remaining version bookkeeping is done only when GlobalConfig.IsScreen is true.
            if (GlobalConfig.IsScreen == true && GlobalProperty.Instance.HasNewVersion)
            {
                string newVersion = version?.ToString() ?? "";
                // A version already recorded is ignored, so the tip state is not reset by repeated
                // notices of the same version.
                if (GlobalProperty.Instance.NewVersion == newVersion)
                    return;
                GlobalProperty.Instance.NewVersion = version?.ToString() ?? "";
                // InitConfig is called before IgnoreVersion is read for the comparison below.
                GlobalConfig.InitConfig();
                // The tip is shown unless the user chose to ignore exactly this version string.
                GlobalProperty.Instance.NeedShowTip = GlobalConfig.IgnoreVersion != (version?.ToString() ?? "");
                Constants.NewVersion = version?.ToString() ?? "";
            }
        }

        private void ShowMainWindow()
        {
            // Nothing is queued while no WPF Application exists.
            if (Application.Current != null)
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Window win = GlobalProperty.Instance.MainWindow;
                    if (win == null) return;
                    // A minimized window is restored first, since Activate alone does not
                    // un-minimize it.
                    if (win.WindowState == WindowState.Minimized) win.WindowState = WindowState.Normal;
                    win.Activate();
                    win.Show();
                }));
        }

        /// <summary>
        /// 注销用户
        /// </summary>
        private void Logout()
        {
            // Same dispatcher hop as Exit, because closing windows needs the UI thread.
            if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(Logout));
                return;
            }
            // Despite the variable names, the main window comes from GlobalProperty and the plugin
            // window comes from the "MateWindow" config entry.
            Window winMate = GlobalProperty.Instance.MainWindow;
            if (winMate != null)//窗口
                winMate.Close();

            Window winMain = GlobalConfig.GetParams("MateWindow", null) as Window;
            if (winMain != null)//插件界面
                winMain.Close();

            GlobalProperty.Instance.UserInfo = null;
            GlobalProperty.Instance.Token = "";
            MsgInterfaces.Pwd = "";
            // UserInfo was set to null just above, so modules receive an empty string as the user,
            // followed by an empty token.
            ModuleMsgTask.Instances().SendUserToModule(GlobalProperty.Instance.UserInfo?.ToString() ?? "");
            ModuleMsgTask.Instances().SendToken("");

            // MsgInterfaces is torn down last, after its Pwd has been cleared.
            MsgInterfaces.UnInstances();
        }

        /// <summary>
        /// 消息处理
        /// </summary>
        /// <param name="type"></param>
        /// <param name="msgParams"></param>
        /// <returns></returns>
        private string PipeHandler(object sender, int type, string msgParams)
        {
            // Token payloads are replaced by "***" in the log; the mask compares the type with bit
            // 0x1000 cleared, so both forms of SendToken are hidden.
            log.Debug($"Type: {type}, Params:{((type & ~0x1000) == (int)PipeMsgType.SendToken ? "***" : msgParams)}");
            // Bit 0x1000 is a flag on top of the message type and is cleared before the switch;
            // for example 0x1005 becomes 0x0005, while 0x0005 stays unchanged.
            PipeMsgType msgType = (PipeMsgType)((type & 0x1000) == 0x1000 ? type ^ 0x1000 : type);
            switch (msgType)
            {
                case PipeMsgType.Logout: //注销
                    Logout();
                    break;
                case PipeMsgType.SendToken://插件返回Token
                    // Handlers run on whatever thread PipeInterfaces invokes this callback on;
                    // only the window-related ones hop to the dispatcher.
                    GetToken(msgParams);
                    break;
                case PipeMsgType.TOKENINVALID://Token失效
                    TokenInvalid();
                    break;
                case PipeMsgType.EXITTOUPDATE://检查更新
                    ExitToUpdate();
                    break;
                case PipeMsgType.CHECKVERSION:
                    CheckVersion(msgParams);
                    break;
                case PipeMsgType.GetUserInfo:
                    GetUserInfo(msgParams);
                    break;
                case PipeMsgType.ShowMainWindow:
                    ShowMainWindow();
                    break;
                case PipeMsgType.GetAlimeterWhiteBoard:
                    // The payload is passed to the model unchanged under the AlimeterWhiteBoard
                    // event.
                    ModuleMsgTask.Instances().SendToModel((int)CustomEvent.AlimeterWhiteBoard, msgParams);
                    break;
                case PipeMsgType.BackToCloudLogo:
                    // Only the "PPTToCloud" entry is forwarded, as text, to the resource model;
                    // without it the message is dropped.
                    Dictionary<string, object> dicc = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                    if (dicc.TryGetValue("PPTToCloud", out object valuee))
                    {
                        ModuleMsgTask.Instances().SendToModel((int)CustomEvent.ResourceToModel, valuee.ToString());
                    }
                    break;
                case PipeMsgType.GetPPTExistFlagReq:
                    // Raises LoadPPTForRaptor with a fixed JSON payload, the same one
                    // OnSendSaveToCloud repeats while it waits for the cloud layer.
                    ModuleEventData data = new ModuleEventData((int)MsgCore.CustomEvent.LoadPPTForRaptor, "{ Handle:{ value:0},Type:2}");
                    EventBus.GetInstance().AsycTriggerId(data);
                    break;
                case PipeMsgType.AppParentHandle:
                    Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                    // TryGetValue sets value1 to null when "Handle" is missing, and
                    // Convert.ToInt32(null) returns 0, so the About window then gets handle 0.
                    object value1 = 0;
                    dic.TryGetValue("Handle", out value1);
                    VersionCheckTask.Instance().ShowAboutWindow(Convert.ToInt32(value1));
                    break;
                case PipeMsgType.ChangeTipState:
                    GlobalProperty.Instance.NeedShowTip = false;
                    break;
                case PipeMsgType.ALIMeterFill:
                    OnAlimeterMsgRcv(msgParams);
                    break;
                case PipeMsgType.PPTMutex:
                    OnPPTMutex(msgParams);
                    break;
                case PipeMsgType.PrimaryScreenSize:
                    OnPrimaryScreen(msgParams);
                    break;
                case PipeMsgType.AppPhotoDisplayInWb:
                    log.Debug("AppPhotoDisplayInWb Begin");
                    ModuleEventData photoData = new ModuleEventData((int)CustomEvent.AppPhotoDisplayInWb, msgParams);
                    EventBus.GetInstance().AsycTriggerId(photoData);
                    break;
                case PipeMsgType.OpenResource://打开资源
                    OnOpenResource(msgParams);
                    break;
                case PipeMsgType.CloseAboutWindow://关闭关于
                    // The About window is found by its full type name among the open windows; only
                    // the first match is closed.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        System.Threading.Tasks.Task.Delay(100);
                        foreach (Window win in Application.Current.Windows)
                        {
                            if (win.GetType().FullName == "Com.Zenvelin.Mate.Windows.ShowWindows")
                            {
                                win.Close();
                                break;
                            }
                        }
                    }));
                    break;
                case PipeMsgType.SetUserConfig:
                    SetUserConfig(msgParams);
                    break;
                case PipeMsgType.SendSaveToCloud:
                    OnSendSaveToCloud(msgParams);
                    break;
                case PipeMsgType.SetWinMinimized:
                    SetWinMinimized(msgParams);
                    break;
                // WindowActivated is named only to document that it is deliberately ignored along
                // with unknown types.
                case PipeMsgType.WindowActivated:
                default:
                    break;
            }
            // Every message type gets an empty string back as the pipe reply.
            return "";
        }

        /// <summary>
        /// Raises a WindowMinimize event for "mate" when the request carries a recent timestamp.
        /// </summary>
        private void SetWinMinimized(string msgParams)
        {
            try
            {
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);

                if (dic.TryGetValue("WindowMinimize", out object value))
                {
                    // The value is a date-time text; a message stamped 7 seconds ago gives an
                    // interval of 7 and is dropped, while one stamped 3 seconds ago is acted on.
                    DateTime input = Convert.ToDateTime(value.ToString());
                    TimeSpan interval = DateTime.Now - input;                        
                    // Stale requests older than 5 seconds are ignored; a timestamp in the future
                    // gives a negative interval and passes.
                    if (interval.TotalSeconds > 5)
                    {                       
                        return;
                    }
                    ModuleEventData data = new ModuleEventData((int)CustomEvent.WindowMinimize, "mate");
                    EventBus.GetInstance().AsycTriggerId(data);
                }
            }
            catch (Exception ex)
            {
                log.Error("MateLanucher SetWinMinimized:" + ex);
            }
        }

        /// <summary>
        /// Waits until the cloud data layer is loaded, asking for it every 2 seconds, then hands
        /// the file name to the save-to-cloud handler.
        /// </summary>
        private void OnSendSaveToCloud(string msgParams)
        {
            // The wait has no limit, and the thread that delivered the pipe message stays blocked
            // until CloudIsLoaded becomes true.
            while(! Cloud.DataLayer.CloudIsLoaded)
            {
                ModuleEventData datak = new ModuleEventData((int)MsgCore.CustomEvent.LoadPPTForRaptor, "{ Handle:{ value:0},Type:2}");
                EventBus.GetInstance().AsycTriggerId(datak);
                System.Threading.Thread.Sleep(2000);
            }
            Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (dic.TryGetValue("fileName", out object value))
            {
                // Only a payload with "fileName" reaches the model; without it the wait above ends
                // with nothing sent.
                ModuleMsgTask.Instances().SendToModel((int)CustomEvent.HandleSaveToCloud, value.ToString());
            }
        }

        private void SetUserConfig(string msgParams)
        {
            try
            {
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                // The oneStroke value is cached only when a user is logged in, under the same
                // "oneStroke" plus user Id key that InitUserPointConfig fills.
                if (dic.TryGetValue("oneStroke", out object onstroke) && !GlobalProperty.Instance.UserInfo.IsEmpty())
                {
                    GlobalConfig.SetParams("oneStroke" + GlobalProperty.Instance.UserInfo.Id.ToString(), onstroke);
                }
            }
            catch (System.Exception ex)
            {
                log.Error("SetUserConfig:" + ex);
            }
        }

        /// <summary>
        /// Builds a ParentHandleModel from loosely typed JSON fields, each falling back to its
        /// default when it is missing, empty or fails to parse.
        /// </summary>
        private void OnOpenResource(string msgParams)
        {
            Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object value = null;
            IntPtr handle = IntPtr.Zero;

            bool writingStatus = false;
            int isOpen = 0;
            double startPointX = 0.0, startPointY = 0.0;
            bool isPPT = false;

            if (dic.TryGetValue("Handle", out value) && !string.IsNullOrEmpty(value.ToString()))
            {
                int result = 0;
                // The handle travels as a 32-bit integer text and is wrapped into an IntPtr.
                if (int.TryParse(value.ToString(), out result))
                    handle = new IntPtr(result);
            }
            if (dic.TryGetValue("HandWriteStatus", out value) && !string.IsNullOrEmpty(value.ToString()))
            {
                int result = 0;
                // Only the value 1 means handwriting is on; any other integer turns it off.
                if (int.TryParse(value.ToString(), out result))
                    writingStatus = result == 1;
            }
            if (dic.TryGetValue("IsOpen", out value) && !string.IsNullOrEmpty(value.ToString()))
            {
                int result = 0;
                if (int.TryParse(value.ToString(), out result))
                    isOpen = result;
            }
            if (dic.TryGetValue("StartPointX", out value) && !string.IsNullOrEmpty(value.ToString()))
            {
                double result = 0.0;
                if (double.TryParse(value.ToString(), out result))
                    startPointX = result;
            }
            if (dic.TryGetValue("StartPointY", out value) && !string.IsNullOrEmpty(value.ToString()))
            {
                double result = 0.0;
                if (double.TryParse(value.ToString(), out result))
                    startPointY = result;
            }
            // IsPPT must be text that bool.TryParse accepts, such as "true" or "False"; "1" leaves
            // it false.
            if (dic.TryGetValue("IsPPT", out value) && !string.IsNullOrEmpty(value.ToString()))
            {
                bool result = false;
                if (bool.TryParse(value.ToString(), out result))
                    isPPT = result;
            }

            // Type carries the IsOpen value, and the two start coordinates are combined into one
            // Point.
            Cloud.Event.ParentHandleModel data = new Cloud.Event.ParentHandleModel()
            {
                Handle = handle,
                Type = isOpen,
                HandWriteStatus = writingStatus,
                Point = new Point(startPointX, startPointY),
                IsPPT = isPPT
            };

            //消息发给resourceContainer
            ModuleEventData modelRes = new ModuleEventData((int)MsgCore.CustomEvent.HandleClickPPTmin, JsonConvert.SerializeObject(data));
            // The model is sent as JSON text for the resource container to handle as
            // HandleClickPPTmin.
            EventBus.GetInstance().AsycTriggerId(modelRes);

        }

        /// <summary>
        /// Stores the primary screen size globally; each dimension is updated only when its value
        /// parses as a double, so a bad one keeps the earlier size.
        /// </summary>
        private void OnPrimaryScreen(string msgParams)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            object value = null;
            if (dic.TryGetValue("PrimaryScreenHeight", out value) && !string.IsNullOrEmpty(value.ToString()))
            {
                double result = 0.0;
                if (double.TryParse(value.ToString(), out result))
                    GlobalNotifyProperty.PrimaryScreenHeight = result;
            }
            if (dic.TryGetValue("PrimaryScreenWidth", out value) && !string.IsNullOrEmpty(value.ToString()))
            {
                double result = 0.0;
                if (double.TryParse(value.ToString(), out result))
                    GlobalNotifyProperty.PrimaryScreenWidth = result;
            }
        }

        /// <summary>
        /// Closes the plugin window kept under "MateWindow" unless the message came from the Mate
        /// side itself.
        /// </summary>
        private void OnPPTMutex(string msgParams)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (dic.TryGetValue("From", out object value) && !string.IsNullOrEmpty(value.ToString()))
            {
                int from = -1;
                // A sender identified as CloseWindowType.Mate is ignored; a missing or non-numeric
                // "From" still closes the window.
                if (int.TryParse(value.ToString(), out from) && from == (int)CloseWindowType.Mate)
                {
                    return;
                }
            }
            Window win = GlobalConfig.GetParams("MateWindow", null) as Window;
            if (win != null)
            {
                // Invoke is synchronous, so this call returns only after the window has closed on
                // the UI thread.
                Application.Current.Dispatcher.Invoke(new Action(() => { win.Close(); }));
            }
        }

        private void OnAlimeterMsgRcv(string msgParams)
        {
            var dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            // Forwards the "AlimeterWhiteBoard" entry as text to the white-board model; payloads
            // without it are dropped.
            if (dic.TryGetValue("AlimeterWhiteBoard", out var AlimeterValue))
            {
                ModuleMsgTask.Instances().SendToModel((int)CustomEvent.HandleWBAlimeterMsgRcv, AlimeterValue.ToString());
            }
        }

        /// <summary>
        /// 管道断开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PipeDisConnected(object sender, ConnectedEventArgs e)
        {
            // The handler is detached before Exit so no message is routed here while the loading
            // window is being closed.
            PipeInterfaces.Instances().UnRegister(PipeHandler);
            Exit();
        }

        /// <summary>
        /// 管道连接
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PipeConnected(object sender, ConnectedEventArgs e)
        {
            // Runs on each reconnection, attaching the handler again after a disconnect removed
            // it.
            PipeInterfaces.Instances().Register(PipeHandler);
        }
    }
}
