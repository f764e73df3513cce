/*
 * Keeps the application to a single running instance. The first launch creates the App,
 * initializes it and runs it. Each later launch is handed to OnStartupNextInstance in that first
 * process, which chooses a StartType and asks the stored App to open that window.
 */
using System;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.VelriVan
{

    public class InstanceApplication : Microsoft.VisualBasic.ApplicationServices.WindowsFormsApplicationBase
    {
        private App app;

        public InstanceApplication()
        {
            // With this set, the base class sends later launches to OnStartupNextInstance in this
            // process instead of starting another one.
            this.IsSingleInstance = true;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs eventArgs)
        {
            app = new App();

            app.InitializeComponent();
            app.Run();
            return true;
        }

        protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs eventArgs)
        {
            if (eventArgs.CommandLine.Count > 0)
            {
                LogUtil.Log.Debug($"OnStartupNextInstance CommandLine: Count: {eventArgs.CommandLine.Count} Args: {eventArgs.CommandLine[0]}");
            }
            else
            {
                LogUtil.Log.Debug("OnStartupNextInstance 没有启动参数");
            }
            // A launch that arrives before the App exists or has finished initializing is dropped.
            if (null == app || !app.IsInited)
            {
                return;
            }
            StartType startType;

            if (eventArgs.CommandLine.Count > 0)
            {
                // An argument that does not parse as a StartType is logged and ignored, so no
                // window opens.
                if (!Enum.TryParse(eventArgs.CommandLine[0], out startType))
                {
                    LogUtil.Log.Debug("OnStartupNextInstance 无效的启动参数:" + eventArgs.CommandLine[0]);
                    return;
                }
            }
            else
            {
                // With no arguments, the config is loaded on first need. If IsScreen is true the
                // Full window opens, and if it is false or still null the Main window opens.
                if (GlobalConfig.IsScreen == null)
                {
                    GlobalConfig.InitConfig();
                }
                startType = GlobalConfig.IsScreen == true ? StartType.Full : StartType.Main;
            }
            app.StartWindow(startType);
        }
    }
}
