namespace Com.Zenvelin.MsgCore
{
    /// <summary>
    /// Event-bus ids of requests the main program relays to the modules.
    /// </summary>
    public enum ModuleEventTrigger
    {
        /// <summary>
        /// A file request of the PowerPoint or WPS add-in (a PPTDownloadFileMsg, relayed as
        /// CustomEvent.ResourceToModel).
        /// </summary>
        DownloadCompleted = CustomEvent.ResourceToModel,
    }
}
