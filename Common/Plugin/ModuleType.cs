namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// Where the host puts a module: its own window, an operation, or a page of the main window.
    /// </summary>
    public enum ModuleType
    {
        Window,
        Opera,
        Content
    }
}
