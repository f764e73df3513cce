namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// How VelriVan is asked to start: the first command-line argument, by name or number, and
    /// the wParam of WM_USER_OPEN.
    /// </summary>
    public enum StartType
    {
        LOADING,
        NORMAL,
        RESTART,
        boot,
        MainWindow,
        MatePC,
        MateCourse,
        ScreenShot,
        MateImages,
        PPT,
        TOOLBARPPT,
        Full,
        Main,
        PcDeskTop,
        PPTPlayIsOpen,
        MinFileCache,
    }
}
