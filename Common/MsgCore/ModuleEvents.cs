namespace Com.Zenvelin.MsgCore
{
    /// <summary>
    /// Bus ids of the messages between the host (VelriVan) and its modules.
    /// </summary>
    public enum ModuleEvents
    {
        /// <summary>the token for the modules: {Token, service, port}</summary>
        METHOD_CAST_SETTOKEN = 1,
        /// <summary>the signed-in user (UserModel JSON)</summary>
        METHOD_CAST_SETUSERINFO = 3,
        /// <summary>"open" or "close": the whiteboard opened or closed</summary>
        OpenMate = 17,
    }
}
