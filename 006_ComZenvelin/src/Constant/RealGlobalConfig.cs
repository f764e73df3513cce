namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// The settings as they are in the settings file now: the whiteboard reloads them when its
    /// window is activated or shown again (the sign-in may have changed them meanwhile).
    /// </summary>
    public static class RealGlobalConfig
    {
        /// <summary>
        /// Reads the settings file again.
        /// </summary>
        public static void InitConfig()
        {
            GlobalConfig.InitConfig();
        }
    }
}
