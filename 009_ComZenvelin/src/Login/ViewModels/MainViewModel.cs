/*
 * Runs the login process's main view model: it binds login and registration screen state to the
 * shared GlobalProperty singleton and serves as the dispatch point for named-pipe messages from
 * other module processes. Init starts the pipe server, tasks, the web notice fetch, event-bus
 * subscriptions, TCP servers and the network monitor once, guarded by isInit. UnInit tears these
 * down again. PipeHandler decodes each incoming message type and either shows a login surface,
 * replies with token or user data through PipeInterfaces, updates GlobalProperty flags, or
 * forwards the message. Login state is derived from a non-empty token, and event-bus handlers
 * start or stop the token-dependent services as users log in and out.
 */
using EventCore;
using LoginMain.NamedPipe;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Converters;
using Com.Zenvelin.Dot;
using Com.Zenvelin.HttpInteraction;
using Com.Zenvelin.Login.Database.Bll;
using Com.Zenvelin.Login;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.Events;
using Com.Zenvelin.Login.Icommands;
using Com.Zenvelin.Login.Interaction.Net.AppMsgProcess;
using Com.Zenvelin.Login.Interaction.Net.AppMsgProcess.Impl;
using Com.Zenvelin.Login.Interaction.Net;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.Net.NetMsgModel;
using Com.Zenvelin.Login.Msgs;
using System.Threading;

using Com.Zenvelin.Login.Db.Dao;
using Com.Zenvelin.Login.Tasks;
using Com.Zenvelin.Login.Utils;
using Com.Zenvelin.Login.Views;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.Login.Windows;
using Com.Zenvelin.MsgCore.Interfaces;
using Com.Zenvelin.MyMessage;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.NativeView;
using Com.Zenvelin.ResourceSearch;
using Com.Zenvelin.SC.Network.Interfaces;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.Utils;
using Com.Zenvelin.ViewModels;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.WpfControls;
using log4net;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Com.Zenvelin.Extensions;
using UIControls;
using DataModel = Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Icommands.impl;
using Zenvelin.LogUpLoad;
using Com.Zenvelin.Login.WebInteraction.Model;
using SQLite = Com.Zenvelin.SQLite;
using Com.Zenvelin.AppInteraction.Interaction.Net;
using Com.Zenvelin.AppInteraction.Interaction.Net.Executers;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMoniter;
using Com.Zenvelin.AppInteraction.Interaction.Net.Objects;
using Com.Zenvelin.Login.Processors;
using Com.Zenvelin.Login.Net.TCP;
using Com.Zenvelin.Login.Models;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.DataModel.MsgModel;
using Com.Zenvelin.Login.Windows.IWindow;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.Login.Processors.Port;
using Com.Zenvelin.Login.Processors.UI;
using Com.Zenvelin.SoftWare.MateLoader;
using UIControls.MyContorls;

using VersionCheckTask = Com.Zenvelin.Login.Tasks.VersionCheckTask;
using Com.Zenvelin.Login.SysSetting;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// Most bound properties read and write GlobalProperty.Instance instead of fields, so other
    /// code sharing that singleton sees the same values. Setters raise change notifications by
    /// string name. A derived property such as IsShowQrCode is refreshed by having each of its
    /// inputs' setters notify it.
    /// </summary>
    public class MainViewModel : NotifyProperty, IViewModel, IDisposable
    {
        #region 属性
        /// <summary>
        /// Set by the stage and subject lookup callbacks when a request fails or is cancelled; the
        /// setter raises the change so a bound message updates.
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                return this.errorMsg;
            }

            set
            {
                this.errorMsg = value;
                this.SetPropretyChanged(this, "ErrorMsg");
            }
        }

        /// <summary>
        /// Setting the password also raises a change for IsAllow, so any binding on that name is
        /// re-evaluated whenever the password changes.
        /// </summary>
        public string Password
        {
            get
            {
                return Global.Password;
            }

            set
            {
                Global.Password = value;
                this.SetPropretyChanged(this, "Password");
                this.SetPropretyChanged(this, "IsAllow");
            }
        }

        /// <summary>
        /// Stored in GlobalProperty; InitInterfaces also uses it to build the MQTT client id and to
        /// tag uploaded logs with the user.
        /// </summary>
        public string Phone
        {
            get
            {
                return Global.Phone;
            }

            set
            {
                Global.Phone = value;
                this.SetPropretyChanged(this, "Phone");
            }
        }

        /// <summary>
        /// Raises no change notification itself; login-state changes reach bindings through
        /// Global_PropertyChanged when GlobalProperty reports IsLogin. Logout and SendExit assign
        /// null here.
        /// </summary>
        public AccessToken TokenModel
        {
            get
            {
                return Global.TokenModel;
            }

            set
            {
                Global.TokenModel = value;
            }
        }

        /// <summary>
        /// Backed by mainWindow and assigned only in Init when a window is passed, so Login, Show
        /// and IsMainWindowShowed see no window until then.
        /// </summary>
        public Window OwnerWindow
        {
            get
            {
                return this.mainWindow;
            }

            private set
            {
                this.mainWindow = value;
            }
        }

        /// <summary>
        /// Forwards to MainWindow. It reads false while no owner window is set, and a set without
        /// an owner is ignored.
        /// </summary>
        public bool WaitForHide
        {
            get
            {
                if (this.OwnerWindow == null)
                {
                    return false;
                }

                return (this.OwnerWindow as MainWindow).WaitForHide;
            }

            set
            {
                if (this.OwnerWindow != null)
                {
                    (this.OwnerWindow as MainWindow).WaitForHide = value;
                }
            }
        }

        /// <summary>
        /// 资源推送二维码
        /// </summary>
        public OpenResourceQrCodeWindow OpenResourceQrCodeWindow
        {
            // Created on the first read and kept out of the taskbar. In this class it is first
            // reached on the dispatcher thread, from ResourceLogin's BeginInvoke or
            // CloseResourceLogin's Invoke.
            get
            {
                if (openResourceQrCodeWindow == null)
                {
                    openResourceQrCodeWindow = new OpenResourceQrCodeWindow();
                    openResourceQrCodeWindow.ShowInTaskbar = false;
                }
                return openResourceQrCodeWindow;
            }
        }

        /// <summary>
        /// Brings the two target windows recorded on the QR window to the foreground, then hides
        /// the QR window.
        /// </summary>
        private void OpenResourceQrCodeWindow_Deactivated(object sender, EventArgs e)
        {
            NativeMethods.SetForegroundWindow(OpenResourceQrCodeWindow.Handle);
            NativeMethods.SetForegroundWindow(OpenResourceQrCodeWindow.Phandle);
            OpenResourceQrCodeWindow.Hide();
        }

        /// <summary>
        /// 白板二维码
        /// </summary>
        public WhiteBoardQrCodeWindow WhiteBoardQrCodeWindow
        {
            // Created on the first read, so reading this property always yields a window, and any
            // read, including from the two properties below, constructs it.
            get
            {
                if (whiteBoardQrCodeWindow == null)
                {
                    whiteBoardQrCodeWindow = new WhiteBoardQrCodeWindow();
                }
                return whiteBoardQrCodeWindow;
            }
        }


        /// <summary>
        /// The login window hosted by the whiteboard QR window; reading this creates the QR window
        /// if it does not exist yet.
        /// </summary>
        public Window WhiteBoradLoginWindow
        {
            get
            {
                if (WhiteBoardQrCodeWindow == null)
                {
                    return null;
                }
                return WhiteBoardQrCodeWindow.LoginWindow;
            }
        }


        /// <summary>
        /// True only while that login window exists and is visible.
        /// </summary>
        public bool IsShowWhiteBoardLoginWindow
        {
            get
            {
                return WhiteBoradLoginWindow != null && WhiteBoradLoginWindow.IsVisible;
            }
        }

        public bool IsShowResourceLoginWindow
        {
            get
            {
                // Reads the backing field rather than the property, so it never creates the window
                // and stays false until ResourceLogin has created it.
                return openResourceQrCodeWindow != null && openResourceQrCodeWindow.LoginWindow.IsVisible;
            }
        }

        public string ShowVersion
        {
            get
            {
                // In test builds the label gains a prefix, e.g. version 1.2 shows "Test V 1.2"
                // instead of "V 1.2".
                if (Constants.IsTest)
                {
                    return "Test V " + Constants.ProductVersion;
                }

                return "V " + Constants.ProductVersion;
            }
        }
        public GlobalProperty Global
        {
            get
            {
                // Shortcut to the process-wide singleton that most properties here delegate to.
                return GlobalProperty.Instance;
            }
        }

        public bool IsInit
        {
            get
            {
                // Set at the start of Init and cleared again only if Init throws.
                return isInit;
            }
        }

        /// <summary>
        /// Starts true from the field initialiser; each set is logged and notified.
        /// </summary>
        public bool IsLoading
        {
            get
            {
                return isLoading;
            }
            set
            {
                this.isLoading = value;
                this.Log.Debug(string.Format("IsLoading :{0}", value));
                this.SetPropretyChanged(this, "IsLoading");
            }
        }

        /// <summary>
        /// A window counts as shown only when it is Visible and its Opacity is non-zero, so a
        /// visible but fully transparent window counts as hidden. Login raises Opacity to 1 before
        /// showing.
        /// </summary>
        public bool IsMainWindowShowed
        {
            get
            {
                if (mainWindow == null)
                {
                    return false;
                }
                return mainWindow.Visibility == Visibility.Visible && mainWindow.Opacity != 0;
            }
            // The setter stores nothing: assigning any value only tells bindings to re-read
            // IsShowQrCode, which depends on the getter above.
            set
            {
                this.SetPropretyChanged(this, "IsShowQrCode");
            }
        }

        public bool IsUserCloseQrCode
        {
            get
            {
                return isUserCloseQrCode;
            }
            // Each of these QR flags notifies IsShowQrCode rather than itself, because the bound
            // visibility is that derived value.
            set
            {
                this.isUserCloseQrCode = value;
                this.SetPropretyChanged(this, "IsShowQrCode");
            }
        }

        public bool IsUserOpenQrCode
        {
            get
            {
                return isUserOpenQrCode;
            }
            // Set by QueryWhiteboardWindow after each whiteboard scan and read by IsShowQrCode as
            // a user-open override.
            set
            {
                this.isUserOpenQrCode = value;
                this.SetPropretyChanged(this, "IsShowQrCode");
            }
        }
        public bool IsNoShowQrCode
        {
            get
            {
                return isNoShowQrCode;
            }
            // Set from the tray-icon state and from REGISTER_AUTOSTART; it suppresses the QR code
            // only when the app was not auto-started.
            set
            {
                this.isNoShowQrCode = value;
                this.SetPropretyChanged(this, "IsShowQrCode");
            }
        }

        public bool IsShowQrCode
        {
            // Rules are checked in order and the first match wins. Example: screen mode with
            // auto-show on, IsNoShowQrCode false, user-opened true, user-closed false and not
            // logged in returns true even if CanShowQrCode is false or a whiteboard is visible.
            // Otherwise it needs CanShowQrCode, no user close, the main window hidden, no login
            // and no visible whiteboard.
            get
            {
                // Every evaluation logs all the inputs, which makes it possible to trace why the
                // QR code did or did not appear.
                Log.Debug($"IsNoShowQrCode: {IsNoShowQrCode} IsUserOpenQrCode: {IsUserOpenQrCode} " +
                    $"IsUserCloseQrCode: {IsUserCloseQrCode} " +
                    $"CanShowQrCode: {Global.CanShowQrCode} " +
                    $"IsMainWindowShowed: {IsMainWindowShowed} Global.IsWhiteboardsVisible: {Global.IsWhiteboardsVisible}");


                // Config gates everything: outside screen mode, or with auto-show off, the QR code
                // never shows, not even after a user open.
                if (GlobalConfig.IsScreen == false || !GlobalConfig.IsAutoShowQrCode)
                {
                    return false;
                }
                // IsNoShowQrCode only takes effect when the app was not auto-started.
                if (IsNoShowQrCode && !GlobalProperty.Instance.IsAutoStart)
                {
                    return false;
                }
                // The user-open override runs before the CanShowQrCode, main-window and whiteboard
                // checks, so it can show the QR code even when those would hide it.
                if (IsUserOpenQrCode && !IsUserCloseQrCode && !IsLogin)
                {
                    return true;
                }

                if (!Global.CanShowQrCode)
                {
                    return false;
                }

                if (IsUserCloseQrCode)
                {
                    return false;
                }

                //主窗口显示
                if (IsMainWindowShowed)
                {
                    return false;
                }

                if (IsLogin)
                {
                    return false;
                }
                if (Global.IsWhiteboardsVisible)
                {
                    return false;
                }
                return true;
            }
        }

        public VersionCheckTask Version
        {
            get
            {
                // Resolves the version-check singleton on every read; UnInitTask releases it
                // through UnInstance.
                return VersionCheckTask.Instance();
            }
        }

        /// <summary>
        /// 当前显示那个Control，1 登录，2 注册输入手机，3 注册输入密码
        /// </summary>
        public int CurControl
        {
            get
            {
                return curControl;
            }
            set
            {
                // Logout assigns 4 in screen mode, or RegisterMemory otherwise; UserEventHanlder
                // assigns Operate.ScreencastAndDotInit after a login.
                curControl = value;
                this.SetPropretyChanged(this, "CurControl");
            }
        }

        /// <summary>
        /// The panel number Logout returns to outside screen mode; it defaults to 4, the same value
        /// screen mode uses.
        /// </summary>
        private int registerMemory = 4;
        public int RegisterMemory
        {
            get { return registerMemory; }
            set { registerMemory = value; this.SetPropretyChanged(this, "RegisterMemory"); }
        }
        public bool IsRegister
        {
            get
            {
                // True only for panel 2, the phone-entry step; the password step (3) does not
                // count as registering here.
                return this.CurControl == 2;
            }
        }

        public bool IsLogin
        {
            get
            {
                // Login state is derived solely from a non-empty token, so clearing the token
                // anywhere logs the user out from this view model's point of view.
                return !string.IsNullOrEmpty(TokenModel.Token);
            }
        }

        /// <summary>
        /// Reset to true by the LOGOUT pipe message and by the after-class handler; a LOGOUT
        /// message can turn it false through its NeedToShowLoginWindow field.
        /// </summary>
        private bool needToShowWindow = true;
        public bool NeedToShowWindow
        {
            get { return needToShowWindow; }
            set { needToShowWindow = value; }
        }
        #endregion

        #region LoginViewModel
        private LoginViewModel loginViewModel;
        public LoginViewModel LoginViewModel
        {
            get
            {
                // Created on the first read; UserEventHanlder uses it to record the logged-in
                // phone and head colour.
                if (this.loginViewModel == null)
                {
                    this.loginViewModel = new LoginViewModel();

                }
                return this.loginViewModel;
            }
            set
            {
                this.loginViewModel = value;
                this.SetPropretyChanged(this, "LoginViewModel");
            }
        }
        #endregion

        #region RegisterViewModel

        private RegisterViewModel regViewModel;
        public RegisterViewModel RegViewModel
        {
            get
            {
                // Created on the first read; GetStagesEnd raises its Stages change once the stage
                // list arrives.
                if (this.regViewModel == null)
                {
                    this.regViewModel = new RegisterViewModel();
                }
                return this.regViewModel;
            }
            set
            {
                this.regViewModel = value;
                this.SetPropretyChanged(this, "RegViewModel");
            }
        }

        #endregion

        #region PasswordViewModel
        private PasswordView pwdViewModel;
        public PasswordView PasswordView
        {
            get
            {
                // Created on the first read and replaceable through the setter, which raises the
                // change.
                if (this.pwdViewModel == null)
                {
                    this.pwdViewModel = new PasswordView();
                }
                return this.pwdViewModel;
            }

            set
            {
                this.pwdViewModel = value;
                this.SetPropretyChanged(this, "PasswordView");
            }
        }
        #endregion


        /// <summary>
        /// 是否加载中
        /// </summary>
        private bool isLoading = true;

        /// <summary>
        /// Stage loading starts here, before Init, so the registration stage and subject lists
        /// begin filling as soon as the view model exists. Errors are logged and rethrown, so a
        /// failed construction reaches the caller.
        /// </summary>
        public MainViewModel() : base()
        {
            try
            {
                InitStages();
                localClient = new Dictionary<string, Com.Zenvelin.SC.Network.RDEP.Communicator>();
                // The subscription relays GlobalProperty's IsLogin change as this object's own
                // IsLogin and IsShowQrCode changes.
                Global.PropertyChanged += Global_PropertyChanged;
            }
            catch (Exception e)
            {
                this.Log.Error(e.ToString());
                throw e;
            }

        }

        #region public
        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns>成功时返回true 否则返回false</returns>
        public bool Init()
        {
            // The result is always true; whether initialisation took effect is reported by IsInit.
            Init(null);
            return true;
        }

        /// <summary>
        /// 销毁对象
        /// </summary>
        public void Dispose()
        {
            // Tearing down is the whole of disposal here; UnInit does nothing if Init never
            // completed its flag set.
            UnInit();
        }
        #endregion

        #region 内部方法


        /// <summary>
        /// 初始化数据
        /// </summary>
        /// <returns></returns>
        public void Init(Window window = null)
        {
            // isInit is set before any work, so a second or re-entrant call returns at once. If a
            // step throws, the flag is cleared so a later call starts over, but steps that had
            // already run are not rolled back.
            this.Log.Info($"Init:{isInit.ToString()}");
            if (isInit)
            {
                return;
            }
            isInit = true;

            try
            {
                // The primary-screen size is captured once here and sent to pipe peers at the end,
                // after the pipe is running.
                primaryScreenHeight = SystemParameters.PrimaryScreenHeight;
                primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
                if (window != null)
                {
                    // Init() passes null, so OwnerWindow keeps any window set earlier. InitTask
                    // reads OwnerWindow, so this assignment must come first.
                    OwnerWindow = window;
                }

                // The pipe is registered and started first; the final SendPrimaryScreen depends on
                // it being up.
                InitService();

                InitTask(window);

                InitWeb();

                InitEvent();

                SaveWifiName();

                // TCP servers start before the network monitor is hooked, so the restart in
                // Main_OnNetChangedHandle always has servers to replace.
                AppInteract.Istance.IniTcpServers();

                InitNetMoniter();

                PipeInterfaces.Instances().SendPrimaryScreen(primaryScreenHeight, primaryScreenWidth, null);
            }
            catch (Exception e)
            {
                isInit = false;
                this.Log.Error("MainViewModel Init", e);
            }
            this.Log.Info($"Init End:{isInit.ToString()}");
        }

        /// <summary>
        /// 登录模块去初始化
        /// </summary>
        public bool UnInit()
        {
            // Only an initialised instance is torn down; otherwise this returns true at once.
            if (!isInit)
            {
                return true;
            }
            this.Log.Info("UnInit");

            // The logout is sent to pipe peers before StopService releases the pipe singleton, so
            // peers hear about it while the pipe still exists.
            if (IsLogin)
            {
                GlobalProperty.Instance.TokenModel = null;
                PipeInterfaces.Instances().SendLogout(null, true);
            }
            StopService();

            UnInitInterfaces();

            UnInitEvent();

            UnInitTask();

            AppInteract.UnIstance();

            // The event bus singleton is released last, after UnInitEvent has removed this
            // object's handlers from it.
            EventBus.UnInstances();
            return true;
        }
        /// <summary>
        /// Clearing Constants.IsCloudEmpty makes SendUserInfo query the cloud state again for the
        /// next user. The panel then moves to 4 in screen mode, or to RegisterMemory (default 4)
        /// otherwise.
        /// </summary>
        public void Logout()
        {
            this.Log.Info("Logout");
            LoginTask.Instance().Logout();
            TokenModel = null;
            Constants.IsCloudEmpty = null;
            PipeInterfaces.Instances().SendLogout(null, true);
            MqttTask.Main.StopTask();
            if (GlobalConfig.IsScreen == true)
            {
                CurControl = 4;
            }
            else
            {
                CurControl = RegisterMemory;
            }
        }

        /// <summary>
        /// Starts the services that need a token. The MQTT client id is the phone plus "Login",
        /// e.g. phone "12345" gives "12345Login". The HTTP service is created only once and
        /// restarted on later logins, until UnInitInterfaces discards it.
        /// </summary>
        private void InitInterfaces(string token)
        {            
            ServiceInteraction.Main.SetToken(token);
            MqttTask.Main.StartTask(Phone + "Login", token);
            LogUpLoadTask.User = Phone;
            if (this.dotHttpService == null)
            {
                this.dotHttpService = new HttpService();
            }
            this.dotHttpService.Start();
        }

        /// <summary>
        /// Undoes InitInterfaces. Nulling dotHttpService makes the next login create a fresh one;
        /// this also runs on logout paths, token rechecks, token invalidation and Login.
        /// </summary>
        private void UnInitInterfaces()
        {
            
            ServiceInteraction.Main.UnInit();
            MqttTask.Main.StopTask();
            if (this.dotHttpService != null)
            {
                this.dotHttpService.Stop();
                this.dotHttpService = null;
            }
        }

        private void RefleshToken()
        {
            // With no token model there is nothing to refresh, so the user is sent to the login
            // window instead, with a null communicator.
            if (Global.TokenModel.IsEmpty())
            {
                Login(null);
                return;
            }

            LoginTask.Instance().RefleshToken();
        }

        /// <summary>
        /// The handler is registered before Start so no message arrives unhandled. A peer
        /// disconnect triggers a fresh whiteboard scan. Executer event 2003 is also re-initialised
        /// on every PPT message in OnPPTMsgRecevied.
        /// </summary>
        private void InitService()
        {
            PipeInterfaces.Instances().Register(PipeHandler);
            PipeInterfaces.Instances().Start("LoginMainPipe", true);
            PipeInterfaces.Instances().DisConnected += Pipe_DisConnected;

            ExecuterManager.Instance.InitInstanceEvent(2003);
            ExecuterManager.Instance.InitInstanceEvent(2007);
        }

        private void StopService()
        {
            // Releases the pipe singleton; the pipe handler itself is unregistered in UnInitEvent.
            PipeInterfaces.UnInstances();
        }

        private void InitWeb()
        {
            // A null task means no request was made, and no continuation is attached; otherwise
            // GetSystemNoticeEnd shows any non-empty notice.
            Task<ResultBase<string>> task = WebInterfaces.Main.GetSystemNotice();
            if (task != null)
            {
                task.ContinueWith(GetSystemNoticeEnd);
            }
        }

        private void InitNetMoniter()
        {
            // Network changes restart the TCP servers through Main_OnNetChangedHandle.
            WebInterfaces.Main.OnNetChangedHandle += Main_OnNetChangedHandle;
        }
        private void InitTask(Window window)
        {
            // Log upload starts first and is tagged with the login app type, so later log lines
            // carry it.
            LogUpLoadTask.Main.Init();
            LogUpLoadTask.EqumentType = AppType.Login.ToString() ?? "";
            VersionCheckTask.Instance().OwnerWindow = OwnerWindow;
            // The version check is skipped when the owner window's type is named
            // WhiteBoradLoginWindow. A null window, as the parameterless Init passes, gets the check.
            if (window?.GetType().Name!= "WhiteBoradLoginWindow")
            {
                VersionCheckTask.Instance().CheckVersion();
            }
        }
        private void UnInitTask()
        {
            // Releases the version-check singleton that InitTask configured.
            VersionCheckTask.UnInstance();
        }
        private void InitEvent()
        {
            // Handlers cover user login or logout, end of class, login on another device and
            // account removal; UnInitEvent removes the same set.
            EventBus.GetInstance().Register<UserEventData>(UserEventHanlder);
            EventBus.GetInstance().Register<AfterClassEventData>(AfterClassEventHandler);
            EventBus.GetInstance().Register<UserAnotherLoginEventData>(
                UserAnotherLoginEventHandler);
            //监听TokenInvalid
            EventBus.GetInstance().Register((long)LoginInfo4Dll.AccountRemoved, OnDllTokenInvalid);
        }

        private void UnInitEvent()
        {
            // The pipe handler registered in InitService is removed here, not in StopService.
            PipeInterfaces.Instances().UnRegister(PipeHandler);
            EventBus.GetInstance().UnRegister<UserEventData>(UserEventHanlder);
            EventBus.GetInstance().UnRegister<AfterClassEventData>(AfterClassEventHandler);
            EventBus.GetInstance().UnRegister<UserAnotherLoginEventData>(
                UserAnotherLoginEventHandler);
            //监听TokenInvalid
            EventBus.GetInstance().UnRegister((long)LoginInfo4Dll.AccountRemoved, OnDllTokenInvalid);
        }
        private void SaveWifiName()
        {
            // The enumeration fills strName by reference; if it finds nothing the empty string is
            // stored. This runs at Init and again whenever the network recovers.
            WifiMgr mgr = new WifiMgr();
            string strName = "";
            mgr.EnumerateAvailarleNetwork(ref strName, 3);
            GlobalProperty.Instance.CurSSID = strName;
        }

        private void InitStages()
        {
            // Runs asynchronously; GetStagesEnd stores the stages and requests subjects for each
            // one.
            AuthInterfaces.Main.GetStages().ContinueWith(GetStagesEnd);
        }


        /// <summary>
        /// Central dispatcher for pipe messages from other processes. sender is cast to a
        /// communicator so replies go back to the requesting peer; if the cast fails, null is
        /// passed on. The handler always returns an empty string, and replies, when any, are sent
        /// separately through PipeInterfaces.
        /// </summary>
        private string PipeHandler(object sender, int type, string msgParams)
        {
            Log.Debug(string.Format("Type: {0}, Params:{1}", type, msgParams));

            // The 0x1000 bit is cleared before matching, e.g. a type of 0x1005 is handled as
            // 0x0005. Send2WhiteBoard sets this bit on its outgoing altimeter replies, so tagged
            // and plain forms reach the same case.
            PipeMsgType msgType = (PipeMsgType)(((type & 0x1000) == 0x1000) ? (type & ~0x1000) : type);
            switch (msgType)
            {
                case PipeMsgType.LOGIN:
                    Login(sender as Com.Zenvelin.SC.Network.RDEP.Communicator);
                    break;
                case PipeMsgType.WHITEBOARD_LOGIN:
                    WhiteBoradLogin(sender as Com.Zenvelin.SC.Network.RDEP.Communicator, msgParams);
                    break;
                case PipeMsgType.WHITEBOARD_SWITCH_SIMPLE_MODE:
                    // Window work is queued to the UI thread because pipe messages arrive off it.
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            if (WhiteBoardQrCodeWindow != null)
                            {
                                WhiteBoardQrCodeWindow.HideWindow();
                            }
                        })
                        );
                    break;
                case PipeMsgType.LOGOUT:
                    // With no parameters the login window is shown. With parameters,
                    // NeedToShowLoginWindow is parsed as an int: {"NeedToShowLoginWindow":1} gives
                    // true, while {} or a non-numeric value leaves 0 and gives false.
                    NeedToShowWindow = true; //默认都是需要显示登录窗口
                    if (!string.IsNullOrEmpty(msgParams))
                    {
                        Dictionary<string, Object> dic = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                        Object needToShowLoginWindowObj = null;
                        int needToShowLoginWindow = 0;
                        if (dic.TryGetValue("NeedToShowLoginWindow", out needToShowLoginWindowObj))
                        {
                            int.TryParse(needToShowLoginWindowObj.ToString(), out needToShowLoginWindow);
                        }
                        NeedToShowWindow = needToShowLoginWindow == 0 ? false : true;
                    }
                    // Listeners get the logout event raised through the bus before Logout clears
                    // the token and notifies peers.
                    EventBus.GetInstance().AsycTriggerAction<LogoutEventData>(new LogoutEventData());
                    Logout();
                    break;
                case PipeMsgType.GET_TOKEN:
                    GetToken(sender as Com.Zenvelin.SC.Network.RDEP.Communicator);
                    break;
                case PipeMsgType.SEND_USER_INFO:
                    SendUserInfo(sender as Com.Zenvelin.SC.Network.RDEP.Communicator);
                    break;
                case PipeMsgType.RECHECK_TOKEN:
                    // If the peer's token equals ours, it is treated as stale: interfaces stop,
                    // the token is cleared and a refresh or re-login starts. A different token
                    // means the peer holds an old one, so the current token is resent. With no
                    // Token key nothing is sent.
                    Dictionary<string, Object> dicparams = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                    Object objToken = null;
                    if (dicparams.TryGetValue("Token", out objToken))
                    {
                        string token = objToken?.ToString() ?? "";
                        if (Equals(token, TokenModel.Token))
                        {
                            UnInitInterfaces();
                            TokenModel.Token = "";
                            RefleshToken();
                        }
                        else
                        {
                            GetToken(sender as Com.Zenvelin.SC.Network.RDEP.Communicator);
                        }
                    }
                    break;
                case PipeMsgType.LOGIN_EXIT:
                    SendExit();
                    break;
                case PipeMsgType.CHECK_VERSION:
                    CheckVersion(sender as Com.Zenvelin.SC.Network.RDEP.Communicator);
                    break;
                case PipeMsgType.SHOW_NEW_VERSION:
                    Dictionary<string, Object> dicShowVersion = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                    Object objStartLocation = null;
                    if (dicShowVersion.TryGetValue("startlocation", out objStartLocation))
                    {
                        string strStartLocation = objStartLocation?.ToString() ?? "";
                        // Enum.Parse accepts only a member name or number, so an unknown
                        // startlocation throws from this handler.
                        UpdateWindowStartLocation updateStartLocation =
                            (UpdateWindowStartLocation )Enum.Parse(typeof(UpdateWindowStartLocation), strStartLocation);
                        Constants.StartUpdateWindowStartLocation = updateStartLocation;
                    }

                    // When Handle is absent, TryGetValue overwrites the initial 0 with null, and
                    // Convert.ToInt32(null) yields 0, so a missing handle still becomes 0.
                    Object objHandle = 0;
                    dicShowVersion.TryGetValue("Handle", out objHandle);

                    VersionCheckTask.Instance().ShowNotyWindow(true, Convert.ToInt32(objHandle));
                    break;
                case PipeMsgType.ABOUT_MATE:
                    Dictionary<string, Object> dicShowAboutWindow =
                        JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                    Object objAboutStartLocation = null;
                    if (dicShowAboutWindow.TryGetValue("startlocation", out objAboutStartLocation))
                    {
                        string strAboutStartLocation = objAboutStartLocation?.ToString() ?? "";
                        // Same shape as SHOW_NEW_VERSION: an optional enum position stored in
                        // Constants, then a handle that falls back to 0.
                        AboutWindowStartLocation aboutWindowStartLocation =
                            (AboutWindowStartLocation)Enum.Parse(typeof(AboutWindowStartLocation),
                                strAboutStartLocation);
                        Constants.AboutWindowStartLocation = aboutWindowStartLocation;
                    }
                    Object objAboutHandle = 0;
                    dicShowAboutWindow.TryGetValue("Handle",out objAboutHandle);
                    VersionCheckTask.Instance().ShowAboutWindow(Convert.ToInt32(objAboutHandle));
                    break;
                case PipeMsgType.Send2LoginMsg:
                    OnPPTMsgRecevied(msgParams);
                    break;
                case PipeMsgType.CLOUDFILE_DOWNLOAD_REQUEST:
                    OnCloudMsgRecevied(msgParams);
                    break;
                case PipeMsgType.WB_WINDOWS_VISIBLE_CHANGED:
                    OnWhiteboardVisibleChanged(msgParams);
                    break;
                case PipeMsgType.QUERY_ALTIMETER_MODE_REQ:
                    OnAltimeterMsgRcv(msgParams);
                    break;
                case PipeMsgType.QUERY_SET_WINDOW_ACTIVE:
                    OnShowSetWindow(msgParams);
                    break;
                case PipeMsgType.QUERY_PPT_PLAY_MUETEX:
                    // The request parameters are echoed back to peers through SendPPTPlyedMuetex.
                    PipeInterfaces.Instances().SendPPTPlyedMuetex(null, 0, msgParams);
                    break;
                case PipeMsgType.CLOSE_PPTMATE:
                    OnMateWinStateChanged(msgParams);
                    break;
                case PipeMsgType.RESOURCE_LOGIN:
                    ResourceLogin(sender as Com.Zenvelin.SC.Network.RDEP.Communicator, msgParams);
                    break;
                case PipeMsgType.RESOURCE_CLOSE:
                    CloseResourceLogin();
                    break;
                case PipeMsgType.BRING_IMG_2_WHITEBOARD:
                    OnReceviedToWhritBoard(msgParams);
                    break;
                case PipeMsgType.REGISTER_AUTOSTART:
                    // A request while logged out is recorded as a PPT start. IsShowQrCode is
                    // evaluated on the UI thread, and if the QR code would not show now,
                    // IsNoShowQrCode pins it hidden.
                    if (Global.TokenModel.IsEmpty())
                    {
                        GlobalProperty.Instance.IsPPTStart = true;
                    }

                    if (!Application.Current.Dispatcher.Invoke(() => IsShowQrCode))
                    {
                        IsNoShowQrCode = true;
                    }
                    break;
                case PipeMsgType.GET_USER_CONFIG:
                    GetUserConfig(sender as Com.Zenvelin.SC.Network.RDEP.Communicator, msgParams);
                    break;
                case PipeMsgType.SET_USER_CONFIG:
                    SetUserConfig(msgParams);
                    break;
                case PipeMsgType.NOTIFYICON_STATE_CHANGED:
                    SetNotifyIcon(msgParams);
                    break;
                case PipeMsgType.WB_ISLOAD_MSG:
                    SetWhiteBoardIsLoad(msgParams);
                    break;
                case PipeMsgType.PPT_ISLOAD_MSG:
                    SetModulesIsLoad(msgParams);
                    break;
                case PipeMsgType.EDIT_USER_NAME:
                    //修改用户名
                    UserNameEdit(msgParams);
                    break;
                case PipeMsgType.OPEN_PPTMATE:
                    OpenPPTMateExe(msgParams);
                    break;
                case PipeMsgType.PPTMateAddin_MSG://班级优化大师PPT插件socket消息
                    OnMateAddinMsgRcv(msgParams);
                    break;
                default:
                    // Unrecognised types are forwarded unchanged to the pipe peers, so this
                    // process relays messages it does not own.
                    PipeInterfaces.Instances().SendMsg(msgParams);
                    break;
            }
            return "";
        }

        /// <summary>
        /// IsVisible is unboxed as a bool, so the message must carry a JSON boolean. The tray icon
        /// stays visible while logged in even when hiding is requested, and IsNoShowQrCode is set
        /// to the opposite of IsVisible.
        /// </summary>
        private void SetNotifyIcon(string msg)
        {
            Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msg);
            object isVisibleObj = null;
            if (di.TryGetValue("IsVisible", out isVisibleObj))
            {
                Log.Debug("SetNotifyIcon：托盘图标显示状态" + isVisibleObj.ToString());
                IsNoShowQrCode = !(bool)isVisibleObj;
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    ((this.OwnerWindow as MainWindow).NotifyIconSet.Visible) = ((bool)isVisibleObj || IsLogin);
                }));
            }

        }

        /// <summary>
        /// 通知登录程序，加载班级优化大师
        /// </summary>
        /// <param name="msgParams"></param>
        private void OpenPPTMateExe(string msgParams)
        {
            try
            {
                Log.Debug("登录程序接收到PPT的消息");
                if (string.IsNullOrEmpty(msgParams))
                {
                    return;
                }
                Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
                if (dic.ContainsKey("PPTMateAddinMsgType") && dic["PPTMateAddinMsgType"] != null)
                {
                    PPTToMateAddinMsgModel pptMsgModel = JsonConvert.DeserializeObject<PPTToMateAddinMsgModel>(dic["PPTMateAddinMsgType"].ToString());
                    UtilsTools.StartMateAddin();
                    //转发消息
                    if (pptMsgModel.PPTMsgType != PPTToMateAddinMsgTypes.NULL)
                    {
                        PipeInterfaces.Instances().SendMsg(msgParams);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("OpenPPTMateExe Error:" + ex.GetBaseException().ToString());
            }
        }

        /// <summary>
        /// 登录程序接收到PPT消息
        /// </summary>
        /// <param name="msgParams"></param>
        private void OnMateAddinMsgRcv(string msgParams)
        {
            if (string.IsNullOrEmpty(msgParams))
            {
                return;
            }

            Log.Debug("OnMateAddinMsgRcv:" + msgParams);

            Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            if (dic.ContainsKey("MateAddinToLoginMsg") && dic["MateAddinToLoginMsg"] != null && dic["MateAddinToLoginMsg"].Equals(true))
            {
                GlobalProperty.Instance.MateAddinPipeConnected = true;
            }
            else if (dic.ContainsKey("MateAddinToLoginMsg") && dic["MateAddinToLoginMsg"] != null && dic["MateAddinToLoginMsg"].Equals(false))
            {
                GlobalProperty.Instance.MateAddinPipeConnected = false;
            }
        }

        /// <summary>
        /// WhiteBoard.exe是否加载的通知
        /// </summary>
        /// <param name="msg"></param>
        private void SetWhiteBoardIsLoad(string msg)
        {
            Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msg);
            object isLoadObj = null;
            if (di.TryGetValue("IsLoad", out isLoadObj))
            {
                GlobalProperty.Instance.IsWhritBoardLoad = (bool)isLoadObj;
            }
        }
        /// <summary>
        /// Ppt.dll是否加载的通知
        /// </summary>
        /// <param name="msg"></param>
        private void SetModulesIsLoad(string msg)
        {
            Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msg);
            object isLoadObj = null;
            if (di.TryGetValue("IsLoad", out isLoadObj))
            {
                GlobalProperty.Instance.IsModuleLoad = (bool)isLoadObj;
            }
        }

        /// <summary>
        /// 修改用户名提交
        /// </summary>
        /// <param name="msg"></param>
        private void UserNameEdit(string msg)
        {
            Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msg);
            object userInfoObj = null;
            if (di.TryGetValue("UserInfo", out userInfoObj))
            {
                string name = userInfoObj?.ToString() ?? "";
                if (string.IsNullOrWhiteSpace(name))
                {
                    return;
                }
                AuthInterfaces.Main.EditName(name).ContinueWith(s =>
                {
                    if (s.IsCompleted)
                    {
                        if (s.Result.Success)
                        {
                            GlobalProperty.Instance.CurUser.Name = name;
                            GlobalProperty.Instance.CurUser.HasName = true;
                            PipeInterfaces.Instances().SendUserInfo(GlobalProperty.Instance.CurUser.ToString());
                        }
                    }
                }
                );
            }
        }

        /// <summary>
        /// The image path is rewrapped as a RESOURCE_IMG2_WHITEBOARD message and broadcast; a
        /// message without ResourceImgMsg is ignored.
        /// </summary>
        private void OnReceviedToWhritBoard(string msg)
        {
            Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msg);
            object resourceObj = null;
            if (di.TryGetValue("ResourceImgMsg", out resourceObj))
            {
                string resourceImg = resourceObj.ToString();
                SendImg2WhiteBoard(resourceImg);
            }
        }

        private void SendImg2WhiteBoard(string imgPath)
        {
            // Newtonsoft writes the enum as its number by default, so peers receive
            // {"type":<number>,"ResourceImgMsg":path}.
            Dictionary<string, object> di = new Dictionary<string, object>()
                {
                    {"type", PipeMsgType.RESOURCE_IMG2_WHITEBOARD },
                    {"ResourceImgMsg", imgPath }
                };
            string strBd = JsonConvert.SerializeObject(di);
            PipeInterfaces.Instances().SendMsg(strBd);
        }

        /// <summary>
        /// Either key may be absent, in which case that flag keeps its previous value; both values
        /// must be JSON booleans.
        /// </summary>
        private void OnMateWinStateChanged(string msgParams)
        {
            if (string.IsNullOrEmpty(msgParams))
            {
                return;
            }
            Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
            object isVisibleObj = null;
            if (di.TryGetValue("IsWbVisible", out isVisibleObj))
            {
                GlobalProperty.Instance.IsMateVisible = (bool)isVisibleObj;
            }
            object isMinObj = null;
            if (di.TryGetValue("IsWbMin", out isMinObj))
            {
                GlobalProperty.Instance.IsMateMin = (bool)isMinObj;
            }
            Log.Debug("白板状态改变了：WinStateIsMin:" + GlobalProperty.Instance.IsMateMin + ",GlobalProperty.Instance.IsMateVisible" + GlobalProperty.Instance.IsMateVisible);
        }

        private void OnWhiteboardVisibleChanged(string msgParams)
        {
            Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
            object typeObj = null;
            if (di.TryGetValue("WhiteboardType", out typeObj))
            {
                // None asks for a scan of all four known whiteboard types; any other parsed type
                // scans just that one. Unparseable types are ignored.
                if (Enum.TryParse<WhiteboardType>(typeObj.ToString(), out WhiteboardType type))
                {
                    if (type == WhiteboardType.None)
                    {
                        QueryWhiteboardWindow();
                    }
                    else
                    {
                        QueryWhiteboardWindow(type);
                    }
                }
            }
        }
        private void OnShowSetWindow(string msgParams)
        {
            // Re-enters itself on the UI thread so the window work below always runs there.
            if (!Application.Current.CheckAccess())
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { OnShowSetWindow(msgParams); }));
                return;
            }

            Dictionary<string, object> dic = JsonConvert.DeserializeObject<Dictionary<string, object>>(msgParams);
            // A settings window cached in GlobalConfig is reused; otherwise a new one is created
            // each time.
            Window win = GlobalConfig.GetParams("SetWindow") as Window;
            if (win == null)
            {
                win = new Com.Zenvelin.Login.Windows.SettingsWindow();
            }
            win.Show();

            object handleObj = null;
            IntPtr ownerHandle = IntPtr.Zero;
            if (dic.TryGetValue("Handle", out handleObj))
            {
                ownerHandle = new IntPtr(int.Parse(handleObj.ToString()));
                WindowUtil.SetOwnerHandle(WindowUtil.GetWindowHandle(win), ownerHandle);
            }

            win.Activate();
            // With no Handle in the message, ownerHandle stays IntPtr.Zero and that value is
            // passed to SetForegroundWindow.
            NativeMethods.SetForegroundWindow(ownerHandle);
        }
        /// <summary>
        /// Source 0 records the mode the sender reports; Source 1 with request type 0 is a query,
        /// answered with the stored mode. Example: a Source 0 message with Mode 2 stores 2, and a
        /// later Source 1, type 0 query gets 2 back.
        /// </summary>
        private void OnAltimeterMsgRcv(string msg)
        {
            Dictionary<string, object> di = JsonConvert.DeserializeObject<Dictionary<string, object>>(msg);
            object alimeterObj = null;
            if (di.TryGetValue("AlimeterWhiteBoard", out alimeterObj))
            {
                InfoOnAlimeterWhiteBoard alimeter = JsonConvert.DeserializeObject<InfoOnAlimeterWhiteBoard>(alimeterObj.ToString());
                if (alimeter.Source == 0)
                {
                    GlobalProperty.Instance.ScreenMode = alimeter.Mode;
                }

                if (alimeter.Source == 1 && alimeter.WBRequestType == 0)
                {
                    Send2WhiteBoard(GlobalProperty.Instance.ScreenMode);
                }
            }
        }
        /// <summary>
        /// The embedded PPT object is raised on the event bus after executer event 2003 is
        /// re-initialised; a message without the key does nothing.
        /// </summary>
        private void OnPPTMsgRecevied(string msgParams)
        {
            Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
            object pptObj = null;
            if (di.TryGetValue("PPT", out pptObj))
            {
                Info4Pipe pipeObj = JsonConvert.DeserializeObject<Info4Pipe>(pptObj.ToString());
                ExecuterManager.Instance.InitInstanceEvent(2003);
                EventBus.GetInstance().AsycTriggerAction(pipeObj);
            }
        }

        /// <summary>
        /// Raises the download request on the event bus when PPTToCloud is present, then forwards
        /// the original message in every case.
        /// </summary>
        private void OnCloudMsgRecevied(string msgParams)
        {
            Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
            object msgObj = null;
            if (di.TryGetValue("PPTToCloud", out msgObj))
            {
                PPTDownloadFileMsg pipeObj = JsonConvert.DeserializeObject<PPTDownloadFileMsg>(msgObj.ToString());
                EventBus.GetInstance().AsycTriggerAction(pipeObj);
            }
            // handed on as the other types are: VelriVan's cloud module takes it (BackToCloudLogo)
            PipeInterfaces.Instances().SendMsg(msgParams);
        }

        private void Login(Com.Zenvelin.SC.Network.RDEP.Communicator comm)
        {
            // Without a main window nothing can be shown, so the request is dropped after logging.
            if (mainWindow == null)
            {
                Log.Info("MainViewModel: Login -> mainWindow is null,return!!!");
                return;
            }
            // Opacity is forced to 1 first because IsMainWindowShowed treats a transparent window
            // as hidden.
            mainWindow.Dispatcher.Invoke(new Action(() =>
            {
                mainWindow.Opacity = 1;
            }));
            // A logged-in user needs no window; the peer gets the token and user info instead.
            if (IsLogin)
            {
                GetToken(comm);
                return;
            }
            // Stops token services before showing the login window, records a view-count dot, and
            // raises the QR-visibility change through the IsMainWindowShowed setter.
            UnInitInterfaces();
            GernerMethod.SendDotModel(DotOperaType.TextViewCount); 

            WaitForHide = false;
            Show();
            IsMainWindowShowed = true;
        }

        /// <summary>
        /// When logged in, the peer just gets the token. Otherwise the whiteboard QR window is
        /// shown on the UI thread at the requested point, and nothing happens if the message lacks
        /// Handle.
        /// </summary>
        private void WhiteBoradLogin(Com.Zenvelin.SC.Network.RDEP.Communicator comm, string msgParams)
        {
            if (IsLogin)
            {
                GetToken(comm);
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                object handleObj = null;
                if (di.TryGetValue("Handle", out handleObj))
                {
                    string handle = handleObj.ToString();
                    object startXObj = null;
                    di.TryGetValue("StartPointX", out startXObj);
                    object startYObj = null;
                    di.TryGetValue("StartPointY", out startYObj);
                    object handWriteObj = null;
                    di.TryGetValue("HandWriteStatus", out handWriteObj);
                    object typeObj = null;
                    di.TryGetValue("WhiteboardType", out typeObj);
                    // A missing HandWriteStatus gives Convert.ToInt32(null) = 0, i.e. false; any
                    // non-zero value is true. Missing start points convert to 0.
                    WhiteBoardQrCodeWindow.HandWriteStatus = (Convert.ToInt32(handWriteObj) == 0 ? false : true);
                    int newHanlde = Convert.ToInt32(handle);
                    WhiteBoardQrCodeWindow.Handle = newHanlde;
                    WhiteBoardQrCodeWindow.Opacity = 1;
                    WhiteBoardQrCodeWindow.Show();
                    WhiteBoardQrCodeWindow.Handle = newHanlde;
                    WhiteBoardQrCodeWindow.TargetX = Convert.ToDouble(startXObj);
                    WhiteBoardQrCodeWindow.TargetY = Convert.ToDouble(startYObj);
                    WhiteBoardQrCodeWindow.WhiteboardType = (WhiteboardType)Enum.Parse(typeof(WhiteboardType), typeObj.ToString());
                    // The peer is told about the open QR window with its handle, handwriting flag
                    // and start point.
                    PipeInterfaces.Instances().SendWhiteOpenResource(false, WhiteBoardQrCodeWindow.Handle, WhiteBoardQrCodeWindow.HandWriteStatus, startXObj,
                        startYObj);
                }
            }));

        }
        /// <summary>
        /// 获取用户配置
        /// </summary>
        /// <param name="comm"></param>
        /// <param name="msgParams"></param>
        private void GetUserConfig(Com.Zenvelin.SC.Network.RDEP.Communicator comm, string msgParams)
        {
            try
            {
                Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                object paramObj = null;
                object paramValue = null;
                string paramKey = string.Empty;
                if (di.TryGetValue("oneStroke", out paramObj))
                {
                    paramKey = "oneStroke";
                    paramValue = paramObj;
                    
                    var configTask = WebInterfaces.Main.GetUserConfig();
                    configTask.Wait();
                    var configResult = configTask.Result;
                    if (configResult.Success)
                    {
                        var config = configResult.Content;
                        if (config.ContainsKey(paramKey))
                        {
                            paramValue = config[paramKey];
                        }
                        else
                        {
                            WebInterfaces.Main.SetUserConfig(paramKey, false).Wait();
                            paramValue = false;
                        }
                    }
                }
                // If both keys are present, this block overwrites paramKey and paramValue, so only
                // the oneStrokeOn result is sent back.
                if (di.TryGetValue("oneStrokeOn", out paramObj))
                {
                    paramKey = "oneStrokeOn";
                    //缓存的值
                    paramValue = paramObj;
                    bool dotValue = (bool)paramObj;
                    var configTask = WebInterfaces.Main.GetUserConfig();
                    configTask.Wait();
                    var configResult = configTask.Result;
                    if (configResult.Success)
                    {
                        var config = configResult.Content;
                        if (config.ContainsKey(paramKey))
                        {
                            if (!(bool)config[paramKey] && dotValue) {
                                WebInterfaces.Main.SetUserConfig(paramKey, dotValue).Wait();
                                return;
                            }
                            if ((bool)config[paramKey])
                            {
                                paramValue = true;
                            }
                        }
                        else
                        {
                            WebInterfaces.Main.SetUserConfig(paramKey, dotValue).Wait();
                        }
                    }
                }
                // paramValue stays null only when neither key was present, so a request with no
                // recognised key gets no reply.
                if (paramValue != null)
                {
                    PipeInterfaces.Instances().SendGetUserConfig(paramKey, paramValue, comm);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"GetUserConfig:{ex}");
            }

        }

        /// <summary>
        /// Both keys are saved to the server with blocking waits, but only oneStroke is also
        /// broadcast to pipe peers.
        /// </summary>
        private void SetUserConfig(string msgParams)
        {
            try
            {
                Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);
                object paramObj = null;
                if (di.TryGetValue("oneStroke", out paramObj))
                {
                    WebInterfaces.Main.SetUserConfig("oneStroke", paramObj).Wait();
                    PipeInterfaces.Instances().SendSetUserConfig("oneStroke", paramObj);
                }
                if (di.TryGetValue("oneStrokeOn", out paramObj))
                {
                    WebInterfaces.Main.SetUserConfig("oneStrokeOn", paramObj).Wait();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"SetUserConfig:{ex}");
            }
        }
        /// <summary>
        /// When logged in, the peer gets the token. Otherwise the resource QR window is placed and
        /// shown on the UI thread; missing or unparseable handles and coordinates fall back to 0.
        /// </summary>
        private void ResourceLogin(Com.Zenvelin.SC.Network.RDEP.Communicator comm, string msgParams)
        {
            if (IsLogin)
            {
                GetToken(comm);
                return;
            }

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {

                Dictionary<string, Object> di = JsonConvert.DeserializeObject<Dictionary<string, Object>>(msgParams);

                object handleObj = null;
                int handle = 0;
                if (di.TryGetValue("Handle", out handleObj))
                {
                    int.TryParse(handleObj.ToString(), out handle);
                }

                object pHandleObj = null;
                int pHandle = 0;
                if (di.TryGetValue("PHandle", out pHandleObj))
                {
                    int.TryParse(pHandleObj.ToString(), out pHandle);
                }
                object startPointXObj = null;
                double startPointX = 0;
                if (di.TryGetValue("StartPointX", out startPointXObj))
                {
                    double.TryParse(startPointXObj.ToString(), out startPointX);
                }

                object startPointYObj = null;
                double startPointY = 0;
                if (di.TryGetValue("StartPointY", out startPointYObj))
                {
                    double.TryParse(startPointYObj.ToString(), out startPointY);
                }

                OpenResourceQrCodeWindow.Handle = handle;
                OpenResourceQrCodeWindow.Phandle = pHandle;
                OpenResourceQrCodeWindow.Left = startPointX;
                OpenResourceQrCodeWindow.Top = startPointY;
                // Opacity is raised only when it differs from 1, so an already opaque window is
                // not touched before Show.
                if (OpenResourceQrCodeWindow.Opacity != 1)
                {
                    OpenResourceQrCodeWindow.Opacity = 1;
                }
                OpenResourceQrCodeWindow.Show();
                OpenResourceQrCodeWindow.Activate();

            }));
        }

        private void CloseResourceLogin()
        {
            // Off the UI thread, the window and login window are read and hidden through Invoke. On
            // the UI thread, the two target windows are only brought forward and nothing is hidden.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                if (Application.Current.Dispatcher.Invoke(() => OpenResourceQrCodeWindow.IsVisible))
                {
                    Application.Current.Dispatcher.Invoke(OpenResourceQrCodeWindow.Hide);
                }
                // IsLoginWindowExist is checked first so LoginWindow is not read when it does not
                // exist.
                if (Application.Current.Dispatcher.Invoke(() => OpenResourceQrCodeWindow.IsLoginWindowExist&& OpenResourceQrCodeWindow.LoginWindow.IsVisible))
                {
                    Application.Current.Dispatcher.Invoke(OpenResourceQrCodeWindow.LoginWindow.Hide);
                }
                return;
            }
            NativeMethods.SetForegroundWindow(OpenResourceQrCodeWindow.Handle);
            NativeMethods.SetForegroundWindow(OpenResourceQrCodeWindow.Phandle);
        }

        /// <summary>
        /// An empty token tells the peer no user is logged in; a logged-in reply is followed by the
        /// user info.
        /// </summary>
        private void GetToken(Com.Zenvelin.SC.Network.RDEP.Communicator comm)
        {
            if (IsLogin)
            {
                PipeInterfaces.Instances().SendToken(TokenModel.Token, comm);
                SendUserInfo(comm);
            }
            else
            {
                PipeInterfaces.Instances().SendToken("", comm);
            }
        }

        private void SendUserInfo(Com.Zenvelin.SC.Network.RDEP.Communicator comm)
        {
            if (IsLogin)
            {
                // Cloud emptiness is fetched once per login with a blocking wait. A failed request
                // or an empty list both count as empty, and Logout resets the cache to null.
                if (Constants.IsCloudEmpty == null)
                {
                    Task<ResultBase<List<Object>>> resultList = AuthInterfaces.Main.GetMyResourceIsData();
                    resultList.Wait();
                    Constants.IsCloudEmpty = !resultList.Result.Success || resultList.Result.Content.Count <= 0;
                    Global.CurUser.IsCloudDataEmpty = Constants.IsCloudEmpty;
                    Log.Debug("获取我的资源是否存在文件："+resultList.Result.Message);
                }
                PipeInterfaces.Instances().SendUserInfo(Global.CurUser.ToString(), comm);
            }
            else
            {
                PipeInterfaces.Instances().SendUserInfo("", comm);
            }
        }

        /// <summary>
        /// Clears the token, tells peers the app is exiting, then queues closing of the owner
        /// window on its own dispatcher.
        /// </summary>
        private void SendExit()
        {
            Log.Info("SendExit");
            TokenModel = null;
            PipeInterfaces.Instances().SendExit();

            if (OwnerWindow != null)
            {
                OwnerWindow.Dispatcher.BeginInvoke(new Action(OwnerWindow.Close));
            }
        }

        private void CheckVersion(Com.Zenvelin.SC.Network.RDEP.Communicator comm)
        {
            Log.Info("CheckVersion");
            // The peer is sent the ShowNewVersion value the version task currently holds.
            PipeInterfaces.Instances().CheckVersion(VersionCheckTask.Instance().ShowNewVersion, comm);
        }

        /// <summary>
        /// Replies carry Source 0 and have the 0x1000 bit set on their type, which PipeHandler
        /// strips again on receipt.
        /// </summary>
        private void Send2WhiteBoard(int mode)
        {
            InfoOnAlimeterWhiteBoard info = new InfoOnAlimeterWhiteBoard { Mode = mode, Source = 0 };
            Dictionary<string, object> dic = new Dictionary<string, object>
            {
                {"type", (PipeMsgType)(0x1000 | (int)PipeMsgType.QUERY_ALTIMETER_MODE_REQ) },
                {PipeMsgType.QUERY_ALTIMETER_MODE_REQ.ToString(), info }
            };
            string msg = JsonConvert.SerializeObject(dic);
            PipeInterfaces.Instances().SendMsg(msg, null, false);
        }

        private void Show()
        {
            // Marshals to the UI thread and retries there, so window calls always run on the
            // dispatcher.
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.Invoke(new Action(Show));
                return;
            }
            if (mainWindow != null)
            {
                Log.Info("mainWindow Showed");
                // Show, taskbar presence, Normal state and Activate together bring back a window
                // that was hidden or minimised.
                mainWindow.Show();
                mainWindow.ShowInTaskbar = true;
                mainWindow.WindowState = WindowState.Normal;
                mainWindow.Activate();
            }
            else
            {
                Log.Info("mainWindow is Null");
            }
        }

        private void GetStagesEnd(Task<ResultBase<List<Stage>>> obj)
        {
            // Cancelled or faulted lookups surface as ErrorMsg and leave the stage list unchanged.
            if (obj.IsCanceled || obj.IsFaulted)
            {
                this.ErrorMsg = obj.Exception.Message;
                return;
            }
            ResultBase<List<Stage>> result = obj.Result;
            if (result.Success)
            {
                // Each stage's subjects are fetched separately, with the stage passed as
                // continuation state so GetSubjectEnd can attach the result to it.
                Global.Stages = result.Content;
                this.RegViewModel.SetPropretyChanged(this.RegViewModel, "Stages");
                foreach (Stage stage in Global.Stages)
                {
                    AuthInterfaces.Main.GetSubjects(stage.StageId).ContinueWith(GetSubjectEnd, stage);
                }
                return;
            }
            this.ErrorMsg = result.Message;
        }

        /// <summary>
        /// stage is the Stage object passed as state by GetStagesEnd; its Subjects list is replaced
        /// on success.
        /// </summary>
        private void GetSubjectEnd(Task<ResultBase<List<Subject>>> obj, object stage)
        {
            if (obj.IsCanceled || obj.IsFaulted)
            {
                this.ErrorMsg = obj.Exception.Message;
                return;
            }
            ResultBase<List<Subject>> result = obj.Result;
            if (result.Success)
            {
                (stage as Stage).Subjects = result.Content;
                return;
            }
            this.ErrorMsg = result.Message;

        }

        private void GetSystemNoticeEnd(Task<ResultBase<string>> obj)
        {
            // Only non-empty notice text opens the information window, owned by OwnerWindow.
            if (obj.Result != null && !string.IsNullOrEmpty(obj.Result.Content))
            {
                InfoMsgWindow.Show(OwnerWindow, obj.Result.Content);
            }
        }

        /// <summary>
        /// A non-empty user starts the token services, moves to the post-login panel and remembers
        /// the phone; an empty user stops the services.
        /// </summary>
        private void UserEventHanlder(object sender, IEventData eventData)
        {
            UserEventData userData = eventData as UserEventData;
            if (userData == null)
            {
                return;
            }
            if (userData.User != UserModel.Empty)
            {
                this.InitInterfaces(TokenModel.Token);
                CurControl = Operate.ScreencastAndDotInit;
                // The phone list is searched by number; when the phone is new, LoginTask's
                // LoginUser is inserted at the front, so the latest login appears first.
                var existModel = System.Linq.Enumerable.FirstOrDefault(LoginViewModel.Global.LoginPhone, x => x.Phone == userData.User.Phone);
                if (existModel == null)
                {
                    LoginViewModel.Global.LoginPhone.Insert(0, LoginTask.Instance().LoginUser);
                }
                this.LoginViewModel.Phone = userData.User.Phone;
                this.loginViewModel.HeadBgColor = userData.User.HeadBgColor;
                GlobalProperty.Instance.BllCloudFile.UpdateLoginUser(userData.User.Id + "");

            }
            else
            {
                this.UnInitInterfaces();
            }
        }

        /// <summary>
        /// 服务器端下课标志接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void AfterClassEventHandler(object sender, IEventData data)
        {
            if (!(data is AfterClassEventData))
            {
                return;
            }

            Log.Debug("AfterClassEventHandler - 下课，退出登录");

            NeedToShowWindow = true;
            this.Logout();
            GlobalNotifyProperty.IsEnableOneStroke = false;
        }

        /// <summary>
        /// 同一个账户别的硬件登录接收
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        private void UserAnotherLoginEventHandler(object sender, IEventData data)
        {
            if (!(data is UserAnotherLoginEventData))
            {
                return;
            }

            if (GlobalConfig.IsScreen == true)
            {
                Log.Debug("UserAnotherLoginEventHandler - 大屏模式下，同一用户登录多个设备 退出登录");
                this.Logout();
                MateMessageBox.Show(new MsgInfo()
                {
                    FirstMsg = SR.GetString("此账号已在另一台设备登录，如非本人操作请及时修改密码"),
                    Owner = mainWindow,
                    BtnType = MessageBoxButton.OK,
                    BIcon = MessageBoxImage.None,
                    TxtTextAlignment = TextAlignment.Center,
                    TxtMaxWitth = 350,
                    OkContent = "我知道了"
                });
            }
        }

        /// <summary>
        /// An account-removed event from the bus stops the token services but leaves the token
        /// itself untouched.
        /// </summary>
        private void OnDllTokenInvalid(object sender, IEventData eventData)
        {
            UnInitInterfaces();
        }

        /// <summary>
        /// Relays GlobalProperty's IsLogin change; IsShowQrCode is re-notified only when a token is
        /// present.
        /// </summary>
        private void Global_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsLogin")
            {
                this.SetPropretyChanged(this, "IsLogin");
                if (!TokenModel.IsEmpty())
                {
                    this.SetPropretyChanged(this, "IsShowQrCode");
                }
            }
        }

        private void Main_OnNetChangedHandle(bool isNetError, List<string> ips)
        {
            // Only a recovery (no error) on an initialised instance refreshes the SSID, recreates
            // the TCP servers and, when logged in, resends the initial data to the app.
            if (isNetError == false && isInit)
            {
                this.SaveWifiName();
                AppInteract.UnIstance();
                AppInteract.Istance.IniTcpServers();
                //发送初始化数据
                if (IsLogin)
                {
                    LogMsgInterfaces.Instances().Reply2App();
                }

            }
        }

        /// <summary>
        /// 与其他模块进程连接断开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pipe_DisConnected(object sender, ConnectedEventArgs e)
        {
            DetectWhiteboard();
        }
        /// <summary>
        /// 设置白板二维码是否隐藏
        /// 查询到任意一个白板则 隐藏
        /// </summary>
        private void QueryWhiteboardWindow()
        {
            QueryWhiteboardWindow(
                WhiteboardType.BOARD_SHOTS,
                WhiteboardType.Single_Screen_Real_Time,
                WhiteboardType.Single_Screen_Fixed_Time_Point,
                WhiteboardType.ImgToWhiteBoard);
        }

        /// <summary>
        /// A type counts as running while a named mutex "Mateluncher_" plus the type name exists;
        /// the opened handle is closed at once. Running types are added to Global.Whiteboards and
        /// others removed, and flag only records each add or remove result for the log.
        /// </summary>
        private void QueryWhiteboardWindow(params WhiteboardType[] types)
        {
            bool flag = false;
            foreach (var type in types)
            {
                Mutex m;
                if (Mutex.TryOpenExisting("Mateluncher_" + type.ToString(), out m))
                {
                    m.Close();
                    m.Dispose();
                    m = null;
                    flag = Global.Whiteboards.Add(type);
                    Log.DebugFormat("Add QueryWhiteboardWindow-Type: {0} = {1}", type, flag);
                }
                else
                {
                    flag = Global.Whiteboards.Remove(type);
                    Log.DebugFormat("Remove QueryWhiteboardWindow-Type: {0} = {1}", type, flag);
                }
            }
            // With no user logged in and no whiteboard visible, one-stroke is switched off.
            if (Global.CurUser.IsEmpty() && !Global.IsWhiteboardsVisible)
            {
                GlobalNotifyProperty.IsEnableOneStroke = false;
            }
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // On an auto-start with auto-show disabled, the start flag is consumed and the QR
                // code stays hidden. Otherwise it opens only when no whiteboard is visible, the
                // main window is hidden and auto-show is on.
                if (!GlobalConfig.IsAutoShowQrCode && Global.IsAutoStart)
                {
                    Log.Debug("配置开机自启不显示二维码时，二维码不显示");
                    Global.IsAutoStart = false;
                    IsUserOpenQrCode = false;
                    return;
                }
                IsUserOpenQrCode = !Global.IsWhiteboardsVisible && !IsMainWindowShowed  && GlobalConfig.IsAutoShowQrCode;
            }));
        }

        /// <summary>
        /// 执行检测
        /// </summary>
        public void DetectWhiteboard()
        {
            QueryWhiteboardWindow();
            Log.DebugFormat("DetectWhiteboard Result:{0}", Global.IsWhiteboardsVisible);
        }

        /// <summary>
        /// Reading the property creates the window if needed, so a window always exists to hide.
        /// </summary>
        private void HideWhiteBoardQrCodeWindow()
        {
            if (this.WhiteBoardQrCodeWindow != null)
            {
                this.WhiteBoardQrCodeWindow.HideWindow();
            }
        }
        #endregion

        #region 内部字段
        /// <summary>
        /// Created by the first InitInterfaces and discarded by UnInitInterfaces.
        /// </summary>
        private HttpService dotHttpService;
        private OpenResourceQrCodeWindow openResourceQrCodeWindow;
        private WhiteBoardQrCodeWindow whiteBoardQrCodeWindow;

        /// <summary>
        /// The three QR flags feed IsShowQrCode; their setters, not these fields, raise its change.
        /// </summary>
        private bool isUserCloseQrCode = false;

        private bool isUserOpenQrCode = false;

        private bool isNoShowQrCode = false;
        private int curControl;
        private string errorMsg;
        private Window mainWindow;
        private bool isInit = false;

        /// <summary>
        /// Created empty in the constructor.
        /// </summary>
        private readonly Dictionary<string, Com.Zenvelin.SC.Network.RDEP.Communicator> localClient;
        /// <summary>
        /// Captured from SystemParameters in Init and sent to pipe peers there.
        /// </summary>
        private Double primaryScreenWidth;
        private Double primaryScreenHeight;
        #endregion
    }
}
