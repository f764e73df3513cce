namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// Where the update window opens (pipe SHOW_NEW_VERSION "startlocation").
    /// </summary>
    public enum UpdateWindowStartLocation
    {
        CLICK_ICON,
        ControlPanel,
        FROM_MINIMIZED_CENTER,
        LOGON,
        ECLOUD
    }

    /// <summary>
    /// Where the about window opens (pipe ABOUT_MATE "startlocation").
    /// </summary>
    public enum AboutWindowStartLocation
    {
        Normal,
        BottomRight,
        CLICK_ICON,
        FROM_MINIMIZED_CENTER,
        LOGON,
        ECLOUD
    }
}
