/*
 * Makes the application single-instance through the Visual Basic application model. The first
 * launch creates and runs App. Each later launch is routed to the running instance, and its first
 * command-line argument chooses a window type that is opened at once or kept until App is
 * initialized.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.ApplicationServices;
using System.Windows.Forms;
using log4net;

namespace Com.Zenvelin.Login
{
    public class InstanceApplicationWrapper : WindowsFormsApplicationBase
    {
        private App app;
        public InstanceApplicationWrapper()
        {
            // Needed so a second launch raises OnStartupNextInstance in the first process instead
            // of running separately.
            this.IsSingleInstance = true;
        }

        protected override bool OnStartup(StartupEventArgs eventArgs)
        {
            app = new App();
            app.InitializeComponent();
            // Run blocks until the app exits; false: the app model has no form of its own to run.
            app.Run();
            return false;
        }

        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            if (app == null) return;
            int startupType = 1;
            if (eventArgs.CommandLine.Count > 0)
            {
                // A non-numeric argument leaves startupType at 0, because TryParse writes 0 on
                // failure.
                int.TryParse(eventArgs.CommandLine[0], out startupType);
            }
            if (app.IsInited)
            {
                app.StartWindow(startupType);
            }
            else
            {
                // Before initialization only a non-default type is stored: for example, "3" sets
                // NextWindowType to 3, while "1" keeps any value already pending.
                if (startupType != 1 && startupType != app.NextWindowType)
                {
                    app.NextWindowType = startupType;
                }
            }
        }
    }
}
