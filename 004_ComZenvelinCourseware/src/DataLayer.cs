/*
 * Holds process-wide courseware settings through one lazily created instance. Its constructor
 * loads key/value pairs from an ini file in the config folder, which GetConfig serves and
 * SetConfig updates by rewriting the whole file. It also tracks the current culture name,
 * forwarding changes to SR, and reports screen sizes relative to a 1920x1080 layout. RefleshConfig
 * reloads from disk, replacing the in-memory map.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Forms;

namespace Com.Zenvelin.Courseware
{
    public class DataLayer
    {
        private string curCultrue;

        public string CurCultrue
        {
            get
            {
                // Until a value is set, the name is taken once from the calling thread's culture
                // and then kept.
                if (curCultrue == null)
                {
                    curCultrue = Thread.CurrentThread.CurrentCulture.Name;
                }

                return curCultrue;
            }
            set
            {
                if (curCultrue != value)
                {
                    curCultrue = value;
                    // Called only when the name actually changes, so setting the same value twice
                    // does nothing.
                    SR.SetCurrentCulture(curCultrue);
                }
            }
        }

        private static DataLayer instance;
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public static DataLayer Instance
        {
            get
            {
                // The first access runs the constructor, which reads the ini file.
                if (instance == null)
                {
                    instance = new DataLayer();
                }
                return instance;
            }
        }

        public Size MainScale
        {
            get
            {
                var w = SystemParameters.PrimaryScreenWidth;
                var h = SystemParameters.PrimaryScreenHeight;
                // On a 1366x768 screen this gives about (0.711, 0.711).
                var w2 = w / 1920D;
                var h2 = h / 1080D;
                return new Size(w2, h2);
            }
        }

        public double WindowDpi
        {
            get
            {
                var virtual_width = SystemInformation.WorkingArea.Width;
                var real_width = SystemParameters.PrimaryScreenWidth;
                // Divides the WinForms working-area width by the WPF primary screen width; the int
                // is promoted to double, so 1920 over 1280 gives 1.5, not 1.
                return virtual_width / real_width;
            }
        }

        /// <summary>
        /// 是否是 tab授课模式
        /// </summary>
        public bool IsTabStyle
        {
            get { return isTabStyle; }
            set { isTabStyle = value; }
        }
        /// <summary>
        /// Starts as true until something sets it.
        /// </summary>
        private bool isTabStyle = true;


        private Dictionary<string, string> configs;

        private DataLayer()
        {
            InitConfigFiles();
        }

        public string GetConfig(string key)
        {
            string value = null;
            // A missing key returns an empty string rather than null.
            if (configs.TryGetValue(key, out value))
            {
                return value;
            }
            else
            {
                return "";
            }
        }

        public bool SetConfig(string key, string value)
        {
            try
            {
                var file = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
                // The map changes before the write, so a failed write still leaves the new value
                // in memory, and the method returns true either way.
                configs[key] = value;
                // Writes every stored pair, not just this key.
                FileUtil.WriteSysIni(configs, file, Constants.SectionName);
            }
            catch (Exception ex)
            {
                log.Error("SetConfig", ex);
            }

            return true;
        }

        public void RefleshConfig()
        {
            InitConfigFiles();
        }

        public void UnInit()
        {

        }

        private void InitConfigFiles()
        {
            var file = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            try
            {

                // A missing file gives an empty map.
                if (File.Exists(file))
                {
                    configs = FileUtil.GetSysIni(file, Constants.SectionName);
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
            catch (Exception ex)
            {

                configs = new Dictionary<string, string>();
                log.Error("InitConfigFiles Init", ex);
            }


        }
    }
}
