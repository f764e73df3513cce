namespace Com.Zenvelin
{
    /// <summary>
    /// Show commands for NativeMethods.ShowWindow, valued as Win32's SW_ commands. Declared in the
    /// add-in alone: in Common, a Com.Zenvelin.WindowState would hide System.Windows.WindowState
    /// from the windows of the other parts in Com.Zenvelin.* namespaces.
    /// </summary>
    public enum WindowState
    {
        /// <summary>
        /// SW_RESTORE: back to the size and place the window had before it was minimised or
        /// maximised.
        /// </summary>
        Restored = 9
    }
}
