using System;
using System.Runtime.InteropServices;
using Com.Zenvelin;
using Com.Zenvelin.AppInteraction.Windows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;

namespace Altimeter
{
    /// <summary>
    /// The document camera as a window module of the main program, which loads it from its
    /// plug-ins folder and finds it by this ID (ToolModules.GetAltimeter).
    /// </summary>
    [Module]
    [Guid("1153c296-fb85-4780-bce3-a885f287e3dc")]
    public class AltimeterModule : NotifyProperty, IWindowModule
    {
        private MainWindow window;

        public string ID
        {
            get { return "1153c296-fb85-4780-bce3-a885f287e3dc"; }
        }

        public string Name
        {
            get { return "Altimeter"; }
        }

        public string DisplayName
        {
            get { return "展台"; }
        }

        public string Version
        {
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        public ModuleType ModuleType
        {
            get { return ModuleType.Window; }
        }

        public Func<int, string, string> ModulesHandler { get; set; }

        /// <summary>
        /// Makes the photos' folder.
        /// </summary>
        public bool Init()
        {
            FileUtil.CreateDirectory(Constants.ShowcaseDirPath);
            return true;
        }

        /// <summary>
        /// Opens the document camera's window, or brings it to the front when it is open.
        /// </summary>
        public void ShowWindow()
        {
            if (window == null)
            {
                window = new MainWindow();
                window.Closed += (s, e) => window = null;
                window.Show();
            }
            window.Activate();
        }

        public void UnInit()
        {
            window?.Close();
        }
    }
}
