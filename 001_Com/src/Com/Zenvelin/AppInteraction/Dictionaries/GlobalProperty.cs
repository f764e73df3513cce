using Altimeter.Models;
using Com.Zenvelin.AppInteraction.UIControls;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.AppInteraction.Dictionaries
{
    /// <summary>
    /// The document camera's shared state: the camera control on show, the last session's
    /// parameters, and its settings ("DeviceKey": the camera last used), which live in the
    /// program's settings file.
    /// </summary>
    public class GlobalProperty
    {
        private static readonly object instanceLocker = new object();
        private static GlobalProperty instance;

        public static GlobalProperty Instance
        {
            get
            {
                lock (instanceLocker)
                {
                    if (instance == null)
                    {
                        instance = new GlobalProperty();
                    }
                    return instance;
                }
            }
        }

        public CameraPlayer CameraWin { get; set; }

        public LastCloseParams LastParams { get; set; } = new LastCloseParams();

        /// <summary>
        /// Reads the settings file again.
        /// </summary>
        public void InitConfigFiles()
        {
            GlobalConfig.InitConfig();
        }

        /// <summary>
        /// The setting, or "" when it was never set.
        /// </summary>
        public string GetConfig(string key)
        {
            return GlobalConfig.GetConfigValue(key, "");
        }

        public void SetConfig(string key, string value)
        {
            GlobalConfig.UpdateConfig(key, value);
        }
    }
}
