namespace Com.Zenvelin.NamedPipe
{
    /// <summary>
    /// The "type" of a pipe message. LoginMain (009) names the messages it serves; its clients
    /// (020, 019) name the same numbers after what they receive, so those names are aliases of one
    /// value. Names written out with ToString() as JSON keys have no alias.
    /// </summary>
    public enum PipeMsgType
    {
        LOGIN = 1,
        LOGOUT = 2,
        Logout = LOGOUT,
        /// <summary>{Token, service, port}: a client asks with an empty token, LoginMain answers.</summary>
        GET_TOKEN = 3,
        SendToken = GET_TOKEN,
        /// <summary>{LoginUser: user JSON}</summary>
        SEND_USER_INFO = 4,
        GetUserInfo = SEND_USER_INFO,
        /// <summary>{Token}: a client reports a rejected token; LoginMain pushes it to clients.</summary>
        RECHECK_TOKEN = 5,
        TOKENINVALID = RECHECK_TOKEN,
        LOGIN_EXIT = 6,
        EXITTOUPDATE = LOGIN_EXIT,
        /// <summary>{version}: empty when there is no new version.</summary>
        CHECK_VERSION = 7,
        CHECKVERSION = CHECK_VERSION,
        /// <summary>{startlocation, Handle}: show the update window.</summary>
        SHOW_NEW_VERSION = 8,
        ABOUT_MATE = 9,
        WHITEBOARD_LOGIN = 10,
        WHITEBOARD_SWITCH_SIMPLE_MODE = 11,
        /// <summary>003 sends it as the literal 4108 (0x1000 | 12).</summary>
        PPTDOWNLOAD = 12,
        Send2LoginMsg = 13,
        /// <summary>{PPTToCloud}</summary>
        CLOUDFILE_DOWNLOAD_REQUEST = 14,
        BackToCloudLogo = CLOUDFILE_DOWNLOAD_REQUEST,
        WB_WINDOWS_VISIBLE_CHANGED = 15,
        QUERY_ALTIMETER_MODE_REQ = 16,
        /// <summary>{Handle}: show the settings window.</summary>
        QUERY_SET_WINDOW_ACTIVE = 17,
        SHOW_SETTING_WINDOW = QUERY_SET_WINDOW_ACTIVE,
        /// <summary>{From}</summary>
        QUERY_PPT_PLAY_MUETEX = 18,
        PPTMutex = QUERY_PPT_PLAY_MUETEX,
        CLOSE_PPTMATE = 19,
        RESOURCE_LOGIN = 20,
        RESOURCE_CLOSE = 21,
        BRING_IMG_2_WHITEBOARD = 22,
        RESOURCE_IMG2_WHITEBOARD = 23,
        REGISTER_AUTOSTART = 24,
        GET_USER_CONFIG = 25,
        /// <summary>{oneStroke | oneStrokeOn}</summary>
        SET_USER_CONFIG = 26,
        SetUserConfig = SET_USER_CONFIG,
        APPLIATION_CONFIG = SET_USER_CONFIG,
        NOTIFYICON_STATE_CHANGED = 27,
        WB_ISLOAD_MSG = 28,
        PPT_ISLOAD_MSG = 29,
        /// <summary>{UserInfo: new name}</summary>
        EDIT_USER_NAME = 30,
        USERNAME_CHANGED = EDIT_USER_NAME,
        OPEN_PPTMATE = 31,
        PPTMateAddin_MSG = 32,
        /// <summary>{PPT: Info4Pipe}: the PowerPoint add-in's name for Send2LoginMsg.</summary>
        PPT_MSG = Send2LoginMsg,
        APPLIATION_LANGUAGE_CHANGED = 34,
        /// <summary>{WindowMinimize: time}</summary>
        WINDOW_MINIMIZE = 35,
        SetWinMinimized = WINDOW_MINIMIZE,
        PPTPluginVoice = 36,
        ShowMainWindow = 37,
        GetAlimeterWhiteBoard = 38,
        GetPPTExistFlagReq = 39,
        ChangeTipState = 40,
        ALIMeterFill = 41,
        PrimaryScreenSize = 42,
        AppPhotoDisplayInWb = 43,
        OpenResource = 44,
        CloseAboutWindow = 45,
        SendSaveToCloud = 46,
        WindowActivated = 47,
        REQUEST_OPENCLOUD = 48,
        PPT_REQUEST = 49,
        CLOUD_PPTDOWNLOADFILE = 50,
        PPTDOWNLOADFILE = 51,
        WPSPlusResDownloadFile = 52,
        ResDownloadFile = 53,
        TestCoursewareEvent = 54,
        CoursewareEvent = 55,
        /// <summary>{Handle}: VelriVan shows the about window over that window.</summary>
        AppParentHandle = 56,
        /// <summary>
        /// Not a message of its own: the bit set on a type marks an answer or notice, which
        /// receivers handle as the plain type and never answer (019 masks with it).
        /// </summary>
        EXIT = 0x1000
    }
}
