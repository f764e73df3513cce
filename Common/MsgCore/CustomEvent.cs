namespace Com.Zenvelin.MsgCore
{
    /// <summary>
    /// Event-bus ids of the messages VelriVan relays between the login program and the modules.
    /// </summary>
    public enum CustomEvent
    {
        /// <summary>open the resource window on "我的资源" (a ParentHandleModel, Type 2)</summary>
        LoadPPTForRaptor = 13,
        /// <summary>open or close the resource window (a ParentHandleModel)</summary>
        HandleClickPPTmin = 13,
        AlimeterWhiteBoard = 14,
        HandleWBAlimeterMsgRcv = 15,
        AppPhotoDisplayInWb = 16,
        GestureSettingChanged = 18,
        /// <summary>an add-in's file request for "我的资源" (a PPTDownloadFileMsg); 19 is the library's "saved, back to the root"</summary>
        ResourceToModel = 22,
        HandleSaveToCloud = 20,
        WindowMinimize = 21,
    }
}
