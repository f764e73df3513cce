/*
 * Lazily creates one shared instance that, when built, loads key/value settings from iibMate.ini
 * in the config folder into a dictionary. Lookups are served from that cached dictionary, and
 * every change writes the whole dictionary back to the file. It also exposes the current culture
 * name, screen scale factors relative to a 1920x1080 layout, and a DPI ratio from the primary
 * screen.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;

namespace Com.Zenvelin.Mate {
    public class DataLayer {
        private string curCultrue;

        public string CurCultrue {
            get {
                // The thread culture is read only on the first get, so later changes to the thread
                // culture are not picked up unless the setter is used.
                if (curCultrue == null) {
                    curCultrue = Thread.CurrentThread.CurrentCulture.Name;
                }
                return curCultrue;
            }
            set {
                // SR is only updated when the name actually changes, so setting the same value
                // again does nothing.
                if (curCultrue != value) {
                    curCultrue = value;
                    SR.SetCurrentCulture(curCultrue);
                }
            }
        }

        private static DataLayer instance;
        private readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public static DataLayer Instance {
            get {
                if (instance == null) {
                    // The constructor loads the config file, so the first access to Instance reads
                    // from disk.
                    instance = new DataLayer();
                }
                return instance;
            }
        }
        
        public Size MainScale {
            get {
                double screenWidth = SystemParameters.PrimaryScreenWidth;
                double screenHeight = SystemParameters.PrimaryScreenHeight;

                // These are factors, not pixels: a 2560x1440 screen gives (1.333, 1.333), and a
                // 1366x768 screen gives about (0.711, 0.711).
                double scaleX = screenWidth / 1920;
                double scaleY = screenHeight / 1080;
                              
                return new Size(scaleX, scaleY);
            }
        }

        public double WindowDpi
        {
            get
            {
                double dpiWidth = System.Windows.Forms.SystemInformation.WorkingArea.Width;
                double primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
                // WorkingArea is in physical pixels and PrimaryScreenWidth is in
                // device-independent units, so at 150% scaling 2880 / 1920 gives 1.5; a taskbar
                // docked to the side also shrinks the width.
                return dpiWidth / primaryScreenWidth;
            }
        }
        
        private bool isTabStyle = true;

        public bool IsTabStyle {
            get { return isTabStyle; }
            set { isTabStyle = value; }
        }

        private Dictionary<string, string> configs;

        private DataLayer() {
            InitConfigFiles();
        }

        public string GetConfig(string key) {
            string value = null;
            // A missing key returns an empty string rather than null, so callers cannot tell an
            // absent key from one stored as empty.
            if (configs.TryGetValue(key, out value)) {
                return value;
            }
            return "";
        }

        public bool SetConfig(string key, string value) {
            try {
                string ininame = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
                // The cache is updated before the write, so if writing fails the new value stays
                // in memory but not on disk; the method returns true in both cases.
                configs[key] = value;
                FileUtil.WriteSysIni(configs, ininame, Constants.SectionName);
            } catch (Exception ex) {
                log.Error("SetConfig", ex);
            }
            return true;
        }

        public void RefleshConfig() {
            // This replaces the cached dictionary with the file's contents, discarding any value
            // whose write had failed.
            InitConfigFiles();
        }

        public void UnInit() {
        }

        private void InitConfigFiles() {
            string ininame = Path.Combine(Constants.ConfigFolder, "iibMate.ini");
            try {
                // A missing file, or any exception while reading, leaves configs as an empty
                // dictionary, so configs is never null after this runs.
                if (File.Exists(ininame)) {
                    configs = FileUtil.GetSysIni(ininame, Constants.SectionName);
                }else {
                    configs = new Dictionary<string, string>();
                }
            }catch(ArgumentException) {
                configs = new Dictionary<string, string>();
            } catch (Exception ex) {
                configs = new Dictionary<string, string>();
                log.Error("InitConfigFiles Init", ex);
            }
        }

    }
}
