namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// How VelriVan is asked to start: the first command-line argument, by name or number, and
    /// the wParam of WM_USER_OPEN. The windows it opens are chosen by MainWindow, MatePC/MateCourse
    /// (the whiteboard), ScreenShot/MateImages and PPT; the others only load the modules. The
    /// names other programs pass are aliases of the window they ask for.
    /// </summary>
    public enum StartType
    {
        LOADING = 0,
        NORMAL = 1,
        /// <summary>LoginMain's photo transfer passes "2" and waits for the whiteboard.</summary>
        MatePC = 2,
        MateCourse = 3,
        MainWindow = 4,
        ScreenShot = 5,
        MateImages = 6,
        PPT = 7,
        TOOLBARPPT = 8,
        boot = 9,
        /// <summary>The argument of the restart Windows makes after a crash.</summary>
        RESTART = 10,
        /// <summary>A later start without argument in screen mode: the whiteboard.</summary>
        Full = MatePC,
        /// <summary>A later start without argument on a PC: the main window.</summary>
        Main = MainWindow,
        /// <summary>LoginMain after a sign-out or a mode switch: the main window.</summary>
        PcDeskTop = MainWindow,
        /// <summary>LoginMain while a slide show plays: start as for PowerPoint.</summary>
        PPTPlayIsOpen = PPT,
        /// <summary>The whiteboard button of the slide-show whiteboard: the whiteboard.</summary>
        MinFileCache = MatePC,
    }
}
