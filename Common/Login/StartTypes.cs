namespace Com.Zenvelin.Login
{
    /// <summary>
    /// How LoginMain was started (its first argument, which RGMate gives it); MainWindow.WindowType.
    /// </summary>
    public enum LoginShowWindow
    {
        NORMAL_WINDOW = 0,
        START_WINDOW = 1,
        AUTO_START_WINDOW = 2,
    }

    /// <summary>
    /// The argument of the desktop shortcuts and the autorun entry for the launcher RGMate.exe.
    /// </summary>
    public enum StartAppType
    {
        ScreenTogo = 1,
        MateClient = 2,
        AutoRun = 3,
    }
}
