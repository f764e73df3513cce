namespace Com.Zenvelin.MsgCore
{
    /// <summary>
    /// Bus ids of the login program's messages to the modules (ModuleEventData's id).
    /// </summary>
    public enum ModuleMsgType
    {
        /// <summary>a message for the cloud module</summary>
        CloudMsg,
    }
}
