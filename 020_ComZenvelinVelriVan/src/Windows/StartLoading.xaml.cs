/*
 * Hosts program startup behind a loading window with an animated dot counter. StartGetReady runs
 * first: it keeps a single running instance per product name and version through a named mutex,
 * then sets up logging, JSON defaults and DPI. When the window has loaded, LoadingThread runs
 * Init, which loads the modules, registers the event-bus handlers and starts the pipe and login
 * tasks, and then StartWindow. StartWindow routes the requested StartType to the main window, the
 * whiteboard window or neither, and then shrinks the loading window off-screen once it has been up
 * for at least 5 seconds. Later instances send their start type to this window as a WM_USER_OPEN
 * message. While the main or whiteboard window is visible, closing this window is refused.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using String = System.String;

using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.EventCenter;
using Com.Zenvelin.VelriVan.MessageCenter;
using Com.Zenvelin.VelriVan.TaskCenter;

using Com.Zenvelin.Constant;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.Cloud.Event;
using Newtonsoft.Json;
using Com.Zenvelin.Login;
using Com.Zenvelin.Mate.Windows;
using System.ComponentModel;
using System.Threading.Tasks;
using EventCore;
using log4net;

namespace Com.Zenvelin.VelriVan.Windows
{
    /// <summary>
    /// 停课不停学加载窗体被用于
    /// 1.设置全局参数，预加载相关数据
    /// 2.加载整个程序的入口，过渡画面
    /// </summary>
    public partial class StartLoading : Window, IUIContent, IDisposable, INotifyPropertyChanged
    {
        /// <summary>
        /// Named mutex created in StartGetReady and kept as a field. Its name joins product name
        /// and version, so only instances of the same version find each other.
        /// </summary>
        Mutex mutex;
        /// <summary>
        /// Backing field of MainWindow. Code that must not create a main window (StartMateWindow,
        /// OnClosing, Window_Closed) reads this field instead of the property.
        /// </summary>
        MainWindow mainWindow;
        /// <summary>
        /// Whiteboard window cached from GlobalConfig "MateWindow". It is cleared in Window_Closed
        /// and OnClosed.
        /// </summary>
        ShowWindows mate;
        StartType windowType;
        /// <summary>
        /// Set by Init and cleared by UnInit, so neither runs twice in a row.
        /// </summary>
        bool isInit;
        ILog log;

        /// <summary>
        /// 白板窗体
        /// </summary>
        public ShowWindows Mate
        {
            get
            {
                if (mate == null)
                {
                    // Nothing is cached while GlobalConfig has no "MateWindow" entry, so every
                    // read looks it up again and picks up a whiteboard registered later.
                    return mate = GlobalConfig.GetParams("MateWindow", null) as ShowWindows;
                }
                return mate;
            }
            private set
            {
                mate = value;
            }
        }

        /// <summary>
        /// 主窗体
        /// </summary>
        public MainWindow MainWindow
        {
            get
            {
                if (mainWindow == null)
                {
                    // Reading this property creates the window on first use.
                    mainWindow = new MainWindow();

                    // Window_Closed sets the property back to null when this window closes, so the
                    // next read builds a fresh main window.
                    mainWindow.Closed += Window_Closed;

                    // The loading window owns the main window. In WPF, an owned window closes when
                    // its owner closes.
                    mainWindow.Owner = this;
                    GlobalProperty.Instance.MainWindow = mainWindow;
                }
                return mainWindow;
            }
            private set
            {
                // Window_Closed sets this to null, and GlobalProperty.Instance.MainWindow is
                // cleared with it.
                mainWindow = value;
                GlobalProperty.Instance.MainWindow = mainWindow;
            }
        }

        /// <summary>
        /// 信息对象是否已经初始化
        /// </summary>
        public bool IsInit
        {
            get
            {
                // Reports the window's IsLoaded, not the isInit field that Init sets.
                return IsLoaded;
            }
        }

        /// <summary>
        /// 希望打开窗体的类型
        /// </summary>
        public StartType WindowType
        {
            get
            {
                return windowType;
            }
            set
            {
                windowType = value;
                // The requested type is also stored under "Args" in GlobalConfig, where other code
                // can read it.
                GlobalConfig.SetParams("Args", windowType);
            }
        }

        /// <summary>
        /// 加载提示界面
        /// </summary>
        string loadingText;
        /// <summary>
        /// 加载提示界面
        /// </summary>
        public string LoadingText
        {
            get
            {
                return loadingText;
            }
            set
            {
                loadingText = value;

                // The 500 ms timer started in UiControl_Loaded sets this property, and the event
                // lets the bound text refresh.
                if (PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs("LoadingText"));
                }
            }
        }

        /// <summary>
        /// 资源窗体
        /// </summary>
        private ResourceWindow winOpen;

        public event PropertyChangedEventHandler PropertyChanged;

        public StartLoading()
        {
            try
            {
                InitializeComponent();
                
                // All real startup work waits for Loaded. The display-settings handler only writes
                // a log line.
                Loaded += UiControl_Loaded;
                log = log4net.LogManager.GetLogger(GetType().Name);
                Microsoft.Win32.SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        object lockObj = new object();
        /// <summary>
        /// Start time that SizeHide measures its 5-second minimum from. UiControl_Loaded resets it.
        /// </summary>
        DateTime time = DateTime.Now;
        /// <summary>
        /// 开始启动系统
        /// </summary>
        /// <param name="type">要启动的模块</param>
        /// <returns>如果是网络启动则返回True 网络打开则显示窗体</returns>
        public bool StartWindow(StartType type)
        {
            // Returns false only for a type with no handler. When called off the UI thread, it
            // re-runs itself synchronously through Dispatcher.Invoke and always returns true, so
            // the inner result is lost.
            bool result = true;
            if (!CheckAccess())
            {
                Dispatcher.Invoke(() =>
                {
                    StartWindow(type);
                });
                return result;
            }
            // The type is stored before the IsLoaded check. A request that arrives before loading
            // is therefore kept, and LoadingThread replays it.
            WindowType = type;
            if (IsLoaded)
            {
                try
                {
                    log.Info(String.Format("StartLoading GetStartType {0}", type));

                    switch (type)
                    {
                        case StartType.MainWindow: StartMainWindow(); break;
                        case StartType.MatePC:
                        case StartType.MateCourse:
                            StartMateWindow();
                            break;
                        case StartType.ScreenShot:
                        case StartType.MateImages:
                            // These types open the main window only when the whiteboard is not
                            // visible.
                            StartOneByMainWindow();
                            break;
                        case StartType.PPT:
                            // A PPT start opens no window. It only hides the tray icon while no
                            // user is signed in.
                            if (GlobalProperty.Instance.UserInfo.IsEmpty()) PipeInterfaces.Instances().SendNotifyIconVisible(false);
                            log.Debug("PPT启动主程序");
                            break;
                        default:
                            result = false;
                            // An unknown type leaves the loading window shown. SizeHide below
                            // still shrinks it after the 5-second minimum.
                            Show();
                            break;
                    }
                    SizeHide();
                }
                catch (Exception ex)
                {
                    log.Error("StartWindow", ex);
                }
            }
            else
            {
                // Not loaded yet: the window is just shown. UiControl_Loaded then starts
                // LoadingThread, which calls StartWindow again with the stored WindowType.
                Show();
            }
            return result;
        }

        /// <summary>
        /// 点击桌面上的软件图标
        /// </summary>
        public bool StartGetReady()
        {
            bool result = false;

            // result is true when this process created and owns the mutex, and false when another
            // process already holds it.
            mutex = new Mutex(true, System.Windows.Forms.Application.ProductName + "_" + Constants.ProductVersion, out result);
            if (!result)
            {
                // ShowLastProcess returns false once it has passed the request to a running
                // instance's window. In that case the mutex handle is released and this start
                // aborts.
                if (!ShowLastProcess())
                {
                    mutex.Close();
                    mutex = null;
                    return false;
                }
            }

            // Only a process that created the mutex kills a leftover running instance. When the
            // mutex already existed but no old window answered, startup goes on without owning it.
            if (result)
            {
                CloseLastProcess();
            }

            InitEnvironment();
            return true;
        }

        /// <summary>
        /// 完整初始化
        /// </summary>
        public void Init()
        {
            if (isInit)
            {
                return;
            }
            // Handlers are registered before StartTask, which starts the login app and the pipe,
            // and the "modules loaded" notice is sent last.
            isInit = true;

            InitModeules();
            InitEvent();

            StartTask();

            PipeInterfaces.Instances().SendModulesIsLoad(true);
        }

        /// <summary>
        /// 完整卸载
        /// </summary>
        public void UnInit()
        {
            if (isInit)
            {
                // Teardown happens only after Init. UnInitEvent must remove exactly the handlers
                // that InitEvent added.
                isInit = false;
                UnInitEvent();

                ToolModules.UnInstances();
                TaskManager.UnInstances();
            }
            else
            {
                // Without a prior Init, the only cleanup is closing the WaitingBox message.
                WaitingBox.CloseMsg(false);
            }
        }

        /// <summary>
        /// UI窗体加载，开始转圈动画
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件对象</param>
        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            DataContext = this;
            int pointCount = 0;
            //增加转动的 效果
            BasicUtil.SetTimers(() =>
            {
                // Cycles 0 to 7, so the text grows from no dots to seven dots and then starts
                // again. After three ticks (1.5 s) it shows "···".
                pointCount = (pointCount + 1) % 8;
                LoadingText = "".PadLeft(pointCount, '·');
            }, 500, isUserInvoke: true);

            // The HwndSource exists only after the window has loaded, so the hook that receives
            // WM_USER_OPEN from other instances is added here.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(WndProc);
            WindowUtil.HideOnAltTab(source.Handle);
            // Init and the first StartWindow run through BasicUtil.SetThreads.
            BasicUtil.SetThreads(LoadingThread);
            //记录打开应用的时间
            time = DateTime.Now;
        }

        /// <summary>
        /// 启动载入线程
        /// </summary>
        void LoadingThread()
        {
            // StartWindow marshals itself to the UI thread if this runs elsewhere. "StartLoading"
            // is registered in GlobalConfig only after that call returns.
            Init();

            StartWindow(WindowType);
            GlobalConfig.SetParams("StartLoading", this);
        }

        /// <summary>
        /// UI窗体卸载，停止转圈动画，释放所有对象
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">事件对象</param>
        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {
            UnInit();
        }

        /// <summary>
        /// 处理垃圾回收
        /// </summary>
        public void Dispose()
        {
            UnInit();
        }

        #region StartWindow
        /// <summary>
        /// 开始启动白板系统
        /// </summary>
        private void StartMateWindow()
        {
            // The tray icon is shown before any window opens.
            PipeInterfaces.Instances().SendNotifyIconVisible(true);

            //PC在线互动的逻辑问题
            if (!GlobalProperty.Instance.UserInfo.IsEmpty())
            {
                log.Info("token不为空，应该是登录之后打开过白板又双击了桌面快捷方式");
                // A signed-in user whose whiteboard is already visible only gets it brought to the
                // front.
                if (Mate != null && Mate.IsVisible)
                {
                    log.Debug("显示白板流程 1");
                    ActivateMateWindow();
                    return;
                }
                // Uses the field, so it never creates a main window just to hide it.
                if (mainWindow != null)
                {
                    log.Info("登陆后有主窗体，但是没开过白板，又通过快捷方式进入白板，隐藏主窗体");
                    mainWindow.Visibility = Visibility.Hidden;
                }
            }
            // A minimized whiteboard is only logged here. ActivateMateWindow below maximizes it.
            if (Mate != null && Mate.WindowState == WindowState.Minimized)
            {
                log.Debug("显示白板流程 2");
            }
            //没有任何窗体时，如果要求开始白板时，则开始白板窗体
            ActivateMateWindow();
            log.Info("打开白板");
        }

        /// <summary>
        /// 激活白板
        /// </summary>
        private void ActivateMateWindow()
        {
            // The loading window is activated first whenever the whiteboard is missing or
            // inactive.
            if (Mate == null || !Mate.IsActive)
            {
                Activate();
            }

            // The module shows the whiteboard. Mate is read again afterwards, so a window that
            // only registered during this call is still found.
            ToolModules.Instances().MateModule.ShowMateWindow();

            if (Mate == null)
            {
                log.Error("ActivateMateWindow Mate is Null ");
                return;
            }

            // The whiteboard always ends up maximized, whatever state it had before.
            Mate.WindowState = WindowState.Maximized;
            Mate.Activate();
        }

        private void LoginEventHandler(object sender, IEventData eventData)
        {
            LoginEventData loginEventData = eventData as LoginEventData;
            // Events without user info are ignored, and the handler stays registered for a later
            // event.
            if (loginEventData == null || loginEventData.UserInfo.IsEmpty()) return;
            StartWindow(StartType.MainWindow);
            // One-shot: after opening the main window, the handler removes itself.
            EventBus.GetInstance().UnRegister<LoginEventData>(LoginEventHandler);
        }

        /// <summary>
        /// 开始启动主窗体
        /// </summary>
        private void StartMainWindow()
        {
            PipeInterfaces.Instances().SendNotifyIconVisible(true);
            if (GlobalProperty.Instance.UserInfo.IsEmpty())
            {
                log.Info($"GlobalProperty.Instance.UserInfo.IsEmpty 应该要打开登陆窗体");
                //加载 + 登陆窗体
                EventBus.GetInstance().UnRegister<LoginEventData>(LoginEventHandler);
                // Unregistering first keeps repeated calls from registering the handler twice.
                EventBus.GetInstance().Register<LoginEventData>(LoginEventHandler);
                LoginTask.GetLoginTaskInt().GetLoginInfo();
                // The handler is removed after 5000 ms on a background continuation. A sign-in
                // reported later does not open the main window through this path.
                Task.Delay(5000).ContinueWith((t) =>
                {
                    EventBus.GetInstance().UnRegister<LoginEventData>(LoginEventHandler);
                });
                return;
            }

            // The whiteboard counts as open only if it is loaded, visible and laid out with a
            // nonzero height. Otherwise the main window is used, created by the MainWindow getter
            // if needed.
            if (Mate != null && Mate.ActualHeight > 0 && Mate.IsLoaded && Mate.Visibility == Visibility.Visible)
            {
                if (Mate.WindowState == WindowState.Minimized)
                {
                    Mate.WindowState = WindowState.Normal;
                }

                ToolModules.Instances().MateModule.ShowMateWindow();
                Activate();
                Mate.Activate();
                log.Info($"找到Mate窗体了 激活Mate窗体");
            }
            else
            {
                if (MainWindow.WindowState == WindowState.Minimized)
                {
                    MainWindow.WindowState = WindowState.Normal;
                }
                MainWindow.Show();
                MainWindow.Activate();
                log.Info("打开MainWindow了");
            }
        }

        /// <summary>
        /// 显示窗体
        /// </summary>
        private void StartOneByMainWindow()
        {
            // Reads only the cached field, not the GlobalConfig lookup in Mate.
            if (mate == null || !mate.IsVisible)
            {// 如果mate 窗口不显示
                StartMainWindow();
            }
        }
        #endregion

        /// <summary>
        /// 打开窗体后隐藏包含进度条的界面本体
        /// </summary>
        private void SizeHide()
        {
            TimeSpan ts = DateTime.Now - time;
            // Keeps the loading screen up for at least 5000 ms after load. Called 1200 ms after
            // load, it waits 3800 ms and then calls itself again.
            if (ts.TotalMilliseconds < 5000)
            {
                //小于最小值，继续延时
                Task.Delay(TimeSpan.FromMilliseconds(5000 - ts.TotalMilliseconds)).ContinueWith(e =>
                {
                    SizeHide();
                });
                return;
            }
            // The delayed call runs on a background continuation, so the resize is marshalled to
            // the UI thread.
            if (!CheckAccess())
            {
                Dispatcher.Invoke(SizeHide);
                return;
            }
            // The window is not hidden. It shrinks to 1x1 and moves far below any screen, where it
            // stays as owner of the main window.
            Width = 1;
            Height = 1;
            Top = 30000;
        }

        /// <summary>
        /// 显示上一个实例
        /// </summary>
        /// <returns>是否运行过上一个实例</returns>
        private bool ShowLastProcess()
        {
            Process instance = BasicUtil.RunningInstance();
            if (instance != null)
            {
                // Searches for a top-level window whose title equals this window's title.
                // WindowType goes in wParam, so it must be set before StartGetReady for the old
                // instance to receive the right start type.
                IntPtr hWndOfFoundWindow = NativeMethods.FindWindow(null, Title);
                if (hWndOfFoundWindow != IntPtr.Zero)
                {
                    NativeMethods.SendMessage(
                        hWndOfFoundWindow, Messages.WM_USER_OPEN,
                        (int)WindowType, 0);
                    return false;
                }
                // A running instance without such a window is killed, and this start goes on.
                instance.Kill();
            }
            return true;
        }

        /// <summary>
        /// 结束上一个实例
        /// </summary>
        /// <returns>是否关闭了上一程序</returns>
        private bool CloseLastProcess()
        {
            Process instance = BasicUtil.RunningInstance();
            if (instance != null)
            {
                instance.Kill();
            }
            // Always returns true, whether or not an instance was found.
            return true;
        }

        /// <summary>
        /// 开始启动任务
        /// </summary>
        private void StartTask()
        {
            // The pipe task is registered before its Init, and the module task is initialized
            // before it is registered. Login setup follows.
            PipeMsgTask pipeMsgTask = new PipeMsgTask();
            TaskManager.Instances().AddTask(pipeMsgTask);
            pipeMsgTask.Init();

            ModuleMsgTask.Instances().Init();
            TaskManager.Instances().AddTask(ModuleMsgTask.Instances());
            LoginTask.GetLoginTaskInt().Init();
            // Connects to LoginMain once every handler is in place, and asks it for the sign-in.
            // LoginMain is started first when it does not run (the restart after a crash ended it).
            LoginTask.GetLoginTaskInt().StartLoginApp();
            // Starts the "LoginMainPipe" connection and then sends an empty token over it.
            PipeInterfaces.Instances().Start("LoginMainPipe", false);
            PipeInterfaces.Instances().SendToken("");
        }

        /// <summary>
        /// 登陆需要使用到的任务必须优先启动
        /// </summary>
        private void InitLoginTask()
        {
            LoginTask.GetLoginTaskInt().Init();
        }

        #region UnInit & Inits
        /// <summary>
        /// 初始化上层功能模块
        /// </summary>
        private void InitModeules()
        {
            // Sets the working folder before forcing the ToolModules singleton to be created. The
            // local variable is not used further.
            Environment.CurrentDirectory = Constants.LocalFolder;
            ToolModules toolModules = ToolModules.Instances();
        }

        /// <summary>
        /// 注册事件
        /// </summary>
        #region Events
        private void InitEvent()
        {
            // Handlers are keyed by integer event ids. UnInitEvent removes the same four pairs.
            EventBus.GetInstance().Register((int)ModuleEvents.OpenMate, MateCloseHandler);
            EventBus.GetInstance().Register((int)EventDefine.SetToken, SetTokenHandler);
            EventBus.GetInstance().Register((int)EventDefine.OpenResource, SetOpenResourceHandler);
            EventBus.GetInstance().Register((int)CustomEvent.AlimeterWhiteBoard, AlimeterWhiteBoardHandler);
        }

        /// <summary>
        /// 卸载事件
        /// </summary>
        private void UnInitEvent()
        {
            EventBus.GetInstance().UnRegister((int)ModuleEvents.OpenMate, MateCloseHandler);
            EventBus.GetInstance().UnRegister((int)EventDefine.SetToken, SetTokenHandler);
            EventBus.GetInstance().UnRegister((int)EventDefine.OpenResource, SetOpenResourceHandler);
            EventBus.GetInstance().UnRegister((int)CustomEvent.AlimeterWhiteBoard, AlimeterWhiteBoardHandler);
        }

        private void MateCloseHandler(Object sender, IEventData eventData)
        {
            ModuleEventData data = eventData as ModuleEventData;
            // Reacts only to the parameter "close". It clears the remembered module and deselects
            // the two resource modules matched by display name.
            if (data != null && !String.IsNullOrEmpty(data.EventParams) && data.EventParams == "close")
            {
                GlobalProperty.Instance.LastSelectModule = String.Empty;

                // Takes ToolModules from GlobalConfig and does nothing if that entry is missing.
                ToolModules toolModules = GlobalConfig.GetParams("ToolModules", null) as ToolModules;
                if (toolModules != null)
                {
                    foreach (IContentModule module in toolModules.ContentModules)
                    {
                        if (module.DisplayName.Equals("我的资源"))
                        {
                            module.IsSelect = false;
                        }
                        if (module.DisplayName.Equals("资源库"))
                        {
                            module.IsSelect = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The document camera ("展台"), asked for by a whiteboard's tool or relayed from LoginMain:
        /// its window opens through the plug-in module (001 Altimeter).
        /// </summary>
        private void AlimeterWhiteBoardHandler(Object sender, IEventData eventData)
        {
            // Does nothing when no Altimeter module is available.
            ToolModules.Instances().GetAltimeter()?.ShowWindow();
        }
        #endregion

        /// <summary>
        /// 初始化日志对象
        /// </summary>
        private void InitLog()
        {
            // Logging is configured from config\log4net.config under the local folder, with logs
            // placed under the base folder.
            string configFile = Constants.LocalFolder + @"\config\log4net.config";
            Environment.CurrentDirectory = Constants.LocalFolder;
            LogUtil.UpdateLogFolder(configFile,
                Constants.BaseFolder, "VelriVan", true, true);
            // The same startup banner is written at Info, Debug and Error level.
            LogUtil.Log.Info("---------------Application_Startup:[V " + Constants.ProductVersion + "]----------------");
            LogUtil.Log.Debug("------------- Application_Startup:[V " + Constants.ProductVersion + "]----------------");
            LogUtil.Log.Error("----------------Application_Startup:[V " + Constants.ProductVersion + "]----------------");
        }

        /// <summary>
        /// 初始化客户端时修改客户端环境变量为一致
        /// </summary>
        public void InitEnvironment()
        {
            //修改程序不随windows缩放比例什么的改变而改变
            NativeMethods.SetAlignment(false);

            //声明DPI设备类,设置基础屏幕比例1920*1080
            DpiUtil.BaseSize = new System.Drawing.Size(1920, 1080);

            //序列化json时所需要用到的配置
            var setting = new JsonSerializerSettings();

            //声明Json的序列化和反序列化方法，以及对应的配置
            JsonConvert.DefaultSettings = () =>
            {
                // The lambda changes and returns the same settings object on every call, so every
                // default serialization shares one instance.
                setting.DateFormatHandling = DateFormatHandling.MicrosoftDateFormat;
                setting.DateFormatString = "yyyy-MM-dd HH:mm:ss";
                setting.NullValueHandling = NullValueHandling.Ignore;
                setting.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
                return setting;
            };


            // Logging starts only after the JSON defaults are in place, and the working folder is
            // set again afterwards.
            InitLog();

            System.IO.Directory.SetCurrentDirectory(Constants.LocalFolder);
        }
        #endregion


        /// <summary>
        /// 设置token时 更新打开资源窗体
        /// </summary>
        private void SetTokenHandler(Object sender, IEventData eventData)
        {
            // A pending selection index other than -1 is applied to the resource window's module
            // view and then reset to -1.
            if (winOpen != null)
            {
                if (winOpen.SelectIndex != -1)
                {
                    winOpen.mudulesView.SelectedIndex = winOpen.SelectIndex;
                    winOpen.SelectIndex = -1;
                }
            }

            // Sent whether or not a resource window exists.
            PipeInterfaces.Instances().SendCloseResourceLoginWindow();
        }
        /// <summary>
        /// 打开资源窗体 根据命令关闭或打开
        /// </summary>
        private void SetOpenResourceHandler(Object sender, IEventData eventData)
        {
            ModuleEventData data = eventData as ModuleEventData;
            if (data != null)
            {
                // EventParams holds the JSON of a ParentHandleModel. If it deserializes to null,
                // Type is null, the default branch runs and nothing happens.
                ParentHandleModel pm = JsonConvert.DeserializeObject<ParentHandleModel>(data.EventParams);
                switch (pm?.Type)
                {
                    //打开资源窗体
                    case 0:
                        // The parent window named by the handle is brought to the front, and any
                        // previous resource window is closed before a new one replaces it.
                        NativeMethods.SetForegroundWindow(pm.Handle);
                        if (winOpen != null)
                        {
                            winOpen.Close();
                            winOpen = null;
                        }
                        winOpen = GetWinOpenResourceWindowWithModel(pm);
                        winOpen.Show();
                        winOpen.Activate();
                        if (GlobalConfig.IsScreen == false)
                        {
                            //资源窗体是从屏幕标注打开的，显示主窗体白板选项选中状态
                            Dispatcher.Invoke(() => { winOpen.MainSelectIndex = this.mainWindow.mudulesView.SelectedIndex; });
                        }
                        break;
                    //关闭资源窗体
                    case 1:
                        if (winOpen != null)
                        {
                            // The content is detached before closing. winOpen keeps its reference,
                            // so a later SetTokenHandler still sees this window.
                            winOpen.showContent.Content = null;
                            winOpen.Close();
                            if (GlobalConfig.IsScreen == false)
                            {
                                //资源窗体是从屏幕标注打开的
                                this.mainWindow.RefleshContent(winOpen.MainSelectIndex);
                                winOpen.MainSelectIndex = -1;
                            }
                        }
                        break;
                    //默认打开为我的资源窗体
                    case 2:
                        if (winOpen != null) { winOpen.Close(); winOpen = null; }
                        // 保存当前的选中状态
                        string currentSelect = GlobalProperty.Instance.LastSelectModule;

                        // "我的资源" is set as the selected module only while the window is created
                        // and shown, and then the earlier value is restored.
                        GlobalProperty.Instance.LastSelectModule = "我的资源";
                        winOpen = GetWinOpenResourceWindowWithModel(pm);
                        winOpen.Show();

                        // 恢复当前的状态
                        GlobalProperty.Instance.LastSelectModule = currentSelect;
                        break;
                    default:
                        break;
                }
            }
        }
        private ResourceWindow GetWinOpenResourceWindowWithModel(ParentHandleModel model)
        {
            ResourceWindow wgo = new ResourceWindow(model.Handle, model.IsPPT);
            // Places the window relative to the model point. With Point (400, 900) and a height
            // scale of 1.0, Left is 395 and Top is 215.
            wgo.Left = model.Point.X - 5;       // 左边距
            wgo.Top = model.Point.Y - 685 * DpiUtil.ScalSize.Height;        // 上边距
            wgo.WindowStartupLocation = WindowStartupLocation.Manual;
            // IsPPT is set a second time after construction.
            wgo.IsPPT = model.IsPPT;
            return wgo;
        }


        #region 拦截关闭请求
        /// <summary>
        /// 处理窗体关闭前的事件
        /// </summary>
        /// <param name="e">参数</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);
            // Refuses to close while the whiteboard or main window is visible. The Mate read may
            // look up GlobalConfig.
            if ((Mate != null && Mate.IsVisible) || (mainWindow != null && mainWindow.IsVisible))
            {
                e.Cancel = true;
            }
        }
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            if (mate != null)
            {
                // The whiteboard is told to close, the main window is closed, and Dispose then
                // runs UnInit.
                mate.SetClose(true);
                mate = null;
            }
            if (mainWindow != null)
            {
                mainWindow.Close();
                mainWindow = null;
            }

            Dispose();
        }
        #endregion

        #region Window Hook&Event
        private void Window_Closed(object sender, EventArgs e)
        {
            log.Info(String.Format("Window_Closed:{0} = 【{1},{2}】", sender, mainWindow, mate));
            // Only main windows created by the MainWindow getter are hooked to this handler. The
            // matching property is set to null.
            if (Equals(sender, mainWindow))
            {
                MainWindow = null; //窗体关闭后不再使用该窗体
            }
            else if (Equals(sender, mate))
            {
                Mate = null;
            }
            // When neither window is loaded any more and UserInfo.IsNone holds, the loading window
            // closes itself. Exceptions from Close are ignored.
            if (mate == null || !mate.IsLoaded)
            {
                if (mainWindow == null || !mainWindow.IsLoaded)
                {
                    if (GlobalProperty.Instance.UserInfo.IsNone)
                    {
                        try { Close(); }
                        catch { }
                    }
                }
            }
            log.Info(String.Format("Window_Closed  2:{0} = 【{1},{2}】", sender, mainWindow, mate));
        }
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            // wParam carries the StartType sent by ShowLastProcess in another instance. handled
            // stays false, so default processing still sees the message.
            if (msg == (Int32)Messages.WM_USER_OPEN)
            {
                StartWindow((StartType)(Int32)wParam);
            }
            return hwnd;
        }
        private void SystemEvents_DisplaySettingsChanged(Object sender, EventArgs e)
        {
            // Only logs the new screen size.
            log.Info("SystemEvents_DisplaySettingsChanged:" + DpiUtil.ScreenSize);
        }
        #endregion

    }
}
