namespace Com.Zenvelin.VelriVan.EventCenter
{
    /// <summary>
    /// Bus ids the loading window listens to.
    /// </summary>
    public enum EventDefine
    {
        /// <summary>the token handed to the modules ({Token, service, port}, ModuleMsgTask)</summary>
        SetToken = 1,
        /// <summary>open or close the resource window (a ParentHandleModel; MainWindow sends Type 1)</summary>
        OpenResource = 13,
    }
}
