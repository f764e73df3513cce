namespace Com.Zenvelin.Cloud.Events
{
    /// <summary>
    /// Event-bus ids "my resources" listens to (ModuleEventData, ids of MsgCore.CustomEvent).
    /// </summary>
    public enum EventTypes
    {
        /// <summary>go back to the root, e.g. after the resource library saved a file to the cloud</summary>
        EVENT_CLOUD_FILE_SHOW = 19,
        /// <summary>upload a presentation PowerPoint saved (its path)</summary>
        EVENT_CLOUD_UPLOAD_PPT = 20,
    }
}
