namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// Event-bus ids of what VelriVan hands the modules (ModuleEventData).
    /// </summary>
    public enum EventId
    {
        /// <summary>{Token, service, port}</summary>
        ModuleInfo = 1,
        /// <summary>the signed-in user's JSON; empty after sign-out</summary>
        UserModel = 3,
    }
}
