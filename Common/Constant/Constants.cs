using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Ink;

namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// Folders, server addresses and process-wide state the parts share. The server address is
    /// a setting (BaseService in config.ini, then whatever the login program hands over).
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// The section of every INI file the parts keep their settings in.
        /// </summary>
        public const string SectionName = "Config";

        /// <summary>
        /// The prefix of the per-user, per-pen settings keys.
        /// </summary>
        public const string SavePenMode = "SavePenMode_";

        private static string baseService;

        /// <summary>
        /// The install folder (where the programs are).
        /// </summary>
        public static string LocalFolder { get; set; } = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// The user's data folder.
        /// </summary>
        public static string BaseFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Zenvelin");

        public static string ConfigFolder { get { return Path.Combine(BaseFolder, "config"); } }

        /// <summary>
        /// Ends with a separator, and the folder is made: callers append a file name to it.
        /// </summary>
        public static string TempFolder
        {
            get
            {
                string folder = Path.Combine(BaseFolder, "temp") + Path.DirectorySeparatorChar;
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static string CacheFolder { get { return Path.Combine(BaseFolder, "cache"); } }

        public static string ThumbsFolder { get { return Path.Combine(BaseFolder, "thumbs"); } }

        public static string NativeThumbsFolder { get { return Path.Combine(BaseFolder, "thumbs", "native"); } }

        /// <summary>
        /// Ends with a separator: callers append a file name to it.
        /// </summary>
        public static string DownloadFolder { get { return Path.Combine(BaseFolder, "download") + Path.DirectorySeparatorChar; } }

        public static string TcpTempFileDirPath { get { return Path.Combine(BaseFolder, "TcpTemp"); } }

        public static string ShowcaseDirPath { get { return Path.Combine(BaseFolder, "Showcase"); } }

        public static string ParameterRecord { get { return Path.Combine(ConfigFolder, "ParameterRecord.json"); } }

        public static string MateAddinFile { get { return Path.Combine(LocalFolder, "MateAddin.exe"); } }

        public static string InstallMateLuncherDirectory { get { return LocalFolder; } }

        public static string HanziDbFile { get { return Path.Combine(LocalFolder, "ChineseCharactersLite.db"); } }

        public static string ECDictDbFile { get { return Path.Combine(LocalFolder, "ECDict.db"); } }

        public static string DatabaseFile { get { return Path.Combine(BaseFolder, "data", "zenvelin.db"); } }

        /// <summary>
        /// The folder of a user's cloud files; user 0 gives the folder that holds them all.
        /// </summary>
        public static string GetMyResourceFolder(long userId)
        {
            string root = Path.Combine(BaseFolder, "MyResource");
            return userId == 0 ? root : Path.Combine(root, userId.ToString());
        }

        public static string ProductVersion
        {
            get
            {
                Assembly entry = Assembly.GetEntryAssembly() ?? typeof(Constants).Assembly;
                string version = string.IsNullOrEmpty(entry.Location) ? null : FileVersionInfo.GetVersionInfo(entry.Location).FileVersion;
                return string.IsNullOrEmpty(version) ? entry.GetName().Version.ToString() : version;
            }
        }

        public static string NewVersion { get; set; } = "";

        /// <summary>
        /// The server: host[:port] or a URL, from config.ini until the login program sends one.
        /// </summary>
        public static string BaseService
        {
            get { return baseService ?? GlobalConfig.GetConfigValue("BaseService", "localhost"); }
            set { baseService = value; }
        }

        public static string BaseUrl
        {
            get { return ToUrl(BaseService); }
        }

        public static string AuthBaseUrl
        {
            get { return ToUrl(GlobalConfig.GetConfigValue("AuthService", BaseService)); }
        }

        public static string HelpUrl
        {
            get { return GlobalConfig.GetConfigValue("HelpUrl", BaseUrl + "/help"); }
        }

        private static int? mqHostPort;

        /// <summary>
        /// The MQTT broker's port, from config.ini (MqHostPort, 1883 when not set) until the login
        /// program sends one.
        /// </summary>
        public static int MqHostPort
        {
            get
            {
                int port;
                return mqHostPort ?? (int.TryParse(GlobalConfig.GetConfigValue("MqHostPort", "1883"), out port) ? port : 1883);
            }
            set { mqHostPort = value; }
        }

        /// <summary>
        /// The server environment chosen in the settings window (0 is production).
        /// </summary>
        public static int EnvirType
        {
            get
            {
                int value;
                return int.TryParse(GlobalConfig.GetConfigValue("IsTest", "0"), out value) ? value : 0;
            }
        }

        public static bool IsTest { get { return EnvirType != 0; } }

        public static void UpdateConfig(string key, string value)
        {
            GlobalConfig.UpdateConfig(key, value);
        }

        public static string UserID { get; set; } = "";

        public static bool IsBoardOpend { get; set; }

        public static bool? IsCloudEmpty { get; set; }

        public static bool IsPPT { get; set; }

        public static bool IsAltimeter { get; set; }

        private static PlatformInfo platformInfo;

        /// <summary>
        /// This computer's processor, read once.
        /// </summary>
        public static PlatformInfo PlatformInfo
        {
            get { return platformInfo ?? (platformInfo = PlatformInfo.Read()); }
        }

        public static bool IsPen { get; set; }

        public static bool? IsMicrosoftOpenPPT { get; set; }

        public static bool IsCheckNUIDialog { get; set; }

        /// <summary>
        /// Where the login program opens its update and about windows next.
        /// </summary>
        public static UpdateWindowStartLocation StartUpdateWindowStartLocation { get; set; }

        public static AboutWindowStartLocation AboutWindowStartLocation { get; set; }

        /// <summary>
        /// The angle, in degrees, a swipe may stray from an axis and still count as along it.
        /// </summary>
        public static double GestureXLimits { get; set; } = 30;

        /// <summary>
        /// The swipes that turn presentation pages (left and right always, up and down where the
        /// viewer allows).
        /// </summary>
        public static List<ApplicationGesture> GestureEnableList
        {
            // kept in a holder so that loading Constants needs no WPF assembly
            get { return Gestures.Enabled; }
        }

        private static class Gestures
        {
            public static readonly List<ApplicationGesture> Enabled = new List<ApplicationGesture>
            {
                ApplicationGesture.Left, ApplicationGesture.Right, ApplicationGesture.Up, ApplicationGesture.Down,
            };
        }

        /// <summary>
        /// The control (a stylus plug-in button) a stylus last came down on. The ink surface
        /// takes a short stroke over it as a tap on it, and clears it once handled.
        /// </summary>
        public static object StylusPlugInObject { get; set; }

        private static string ToUrl(string service)
        {
            service = (service ?? "").Trim().TrimEnd('/');
            return service.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || service.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                ? service : "http://" + service;
        }
    }
}
