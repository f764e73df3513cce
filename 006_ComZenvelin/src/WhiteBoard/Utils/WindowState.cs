namespace Com.Zenvelin.WhiteBoard.Utils
{
    /// <summary>
    /// Show commands for NativeMethods.ShowWindow, valued as Win32's SW_ commands. Declared in this
    /// namespace alone so System.Windows.WindowState stays what the other folders see.
    /// </summary>
    public enum WindowState
    {
        /// <summary>
        /// SW_MAXIMIZE
        /// </summary>
        WIN_MAXIMIZE = 3,
        /// <summary>
        /// SW_RESTORE
        /// </summary>
        WIN_RESTORE = 9
    }
}
