/*
 * Runs the application through the Visual Basic single-instance base class, so a second launch is
 * handed to the first one instead of starting again. In that first instance, OnStartupNextInstance
 * parses the forwarded first argument as an integer and passes it to StartWindow. The constructor
 * looks for another running process; if it runs from a different executable path, that path is
 * opened through explorer.exe and NoStartupFormException is thrown, which Main catches to exit
 * with code 0. OnStartup creates the WPF App and stays inside its Run loop.
 */
using Microsoft.VisualBasic.ApplicationServices;
using System;
using System.Diagnostics;
using System.Threading;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Dot;
using Com.Zenvelin.SQLite;

namespace Com.Zenvelin.MateAddin
{
    public class Startup
    {
        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                var application = new InstanceApplication();
                application.Run(args);
            }
            catch (NoStartupFormException)
            {
                Environment.Exit(0);
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e);
            }
        }
    }

    public class InstanceApplication : WindowsFormsApplicationBase
    {
        global::MateAddin.App app;
        public InstanceApplication()
        {
            IsSingleInstance = true;
            var instance = BasicUtil.RunningInstance();
            if(instance == null)
            {
                return;
            }
            // Comparing executable paths tells apart a copy installed elsewhere from a relaunch of
            // the same file.
            var currentPath = instance.MainModule.FileName;
            if (Process.GetCurrentProcess().MainModule.FileName != currentPath)
            {
                var p = new Process
                {
                    StartInfo = new ProcessStartInfo("explorer.exe")
                    {
                        Arguments = currentPath
                    }
                };
                p.Start();
                Thread.Sleep(100);
                throw new NoStartupFormException();
            }
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            app = new global::MateAddin.App();
            app.InitializeComponent();
            app.Run();

            return true;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            // Arguments that arrive before OnStartup has created the app are dropped.
            if (app == null)
                return;
            int param = 0;
            if (eventArgs.CommandLine.Count > 0)
            {
                // A missing or non-numeric argument leaves param at 0; for example "3" passes 3
                // and "abc" passes 0.
                int.TryParse(eventArgs.CommandLine[0], out param);
            }
            app.StartWindow(param);
        }
    }
}
