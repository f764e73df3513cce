using Com.Zenvelin.Utils;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;

namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// The program's settings, kept in ConfigFolder\config.ini (section Constants.SectionName),
    /// and an in-process registry of shared objects (GetParams/SetParams).
    /// </summary>
    public static class GlobalConfig
    {
        private static readonly object configLock = new object();
        private static Dictionary<string, string> configs;
        private static readonly ConcurrentDictionary<string, object> paramsDic = new ConcurrentDictionary<string, object>();

        public static string ConfigFile
        {
            get { return Path.Combine(Constants.ConfigFolder, "config.ini"); }
        }

        /// <summary>
        /// Large-screen (classroom display) mode; null until the user has chosen.
        /// </summary>
        public static bool? IsScreen
        {
            get
            {
                string value = GetConfigValue("IsScreen", "");
                return string.IsNullOrEmpty(value) ? (bool?)null : value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
            set { UpdateConfig("IsScreen", value == null ? "" : (value.Value ? "1" : "0")); }
        }

        public static bool IsAutoShowQrCode
        {
            get { return GetConfigValue("IsAutoShowQrCode", "1") == "1"; }
            set { UpdateConfig("IsAutoShowQrCode", value ? "1" : "0"); }
        }

        public static bool IsAutoUpdate
        {
            get { return GetConfigValue("IsAutoUpdate", "1") == "1"; }
            set { UpdateConfig("IsAutoUpdate", value ? "1" : "0"); }
        }

        /// <summary>
        /// The new version the user chose not to be reminded of.
        /// </summary>
        public static string IgnoreVersion
        {
            get { return GetConfigValue("IgnoreVersion", ""); }
        }

        /// <summary>
        /// The serial port of the pen "turbo" device (config TurboCOMName, "" for none).
        /// </summary>
        public static string TurboCOMName
        {
            get { return GetConfigValue("TurboCOMName", ""); }
        }

        /// <summary>
        /// Running on the maker's own classroom display, which has the pen turbo device (config
        /// IsZenvelin).
        /// </summary>
        public static bool IsZenvelin
        {
            get { return GetConfigValue("IsZenvelin", "0") == "1"; }
        }

        /// <summary>
        /// Set while update tips are held back for this run.
        /// </summary>
        public static bool HadCloseShowTip { get; set; }

        /// <summary>
        /// Messages published to MQTT and not yet answered, and the open message clients by id.
        /// </summary>
        public static List<string> MqttTextMsgs { get; } = new List<string>();

        public static ConcurrentDictionary<string, object> MsgInterfaceDic { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Reads the settings file again.
        /// </summary>
        public static void InitConfig()
        {
            lock (configLock)
            {
                try
                {
                    configs = File.Exists(ConfigFile) ? FileUtil.GetSysIni(ConfigFile, Constants.SectionName) : new Dictionary<string, string>();
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("GlobalConfig.InitConfig", ex);
                    configs = new Dictionary<string, string>();
                }
            }
        }

        public static string GetConfigValue(string key, string defaultValue)
        {
            lock (configLock)
            {
                if (configs == null)
                {
                    InitConfig();
                }
                string value;
                return configs.TryGetValue(key, out value) ? value : defaultValue;
            }
        }

        /// <summary>
        /// Sets one setting and writes the settings file.
        /// </summary>
        public static void UpdateConfig(string key, object value)
        {
            lock (configLock)
            {
                if (configs == null)
                {
                    InitConfig();
                }
                configs[key] = value?.ToString() ?? "";
                try
                {
                    FileUtil.CreateDirectory(Constants.ConfigFolder);
                    FileUtil.WriteSysIni(configs, ConfigFile, Constants.SectionName);
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("GlobalConfig.UpdateConfig", ex);
                }
            }
        }

        public static object GetParams(string key, object defaultValue = null)
        {
            object value;
            return key != null && paramsDic.TryGetValue(key, out value) ? value : defaultValue;
        }

        public static void SetParams(string key, object value)
        {
            paramsDic[key] = value;
        }
    }
}
