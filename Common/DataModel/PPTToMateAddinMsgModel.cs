namespace Com.Zenvelin.DataModel.PPTMateAddinMsgModels
{
    /// <summary>
    /// What the PowerPoint add-in tells or asks the whiteboard companion (MateAddin). The PPT_SLIDE_*
    /// messages carry a PPTSlideShowModel, PPT_SHOW_CLASS_TOOL_WINDOW a ShowClassToolWindowModel.
    /// </summary>
    public enum PPTToMateAddinMsgTypes
    {
        NULL,
        PPTPLAYSTART,
        PPT_REQUEST_LOGIN_STATUS,
        PPT_REQUEST_Logout_STATUS,
        PPT_REQUEST_CURRENT_OPEN_SAVE_FILE_PATH,
        PPT_SHOW_CLASS_TOOL_WINDOW,
        PPT_SLIDE_SHOW_BEGIN,
        PPT_SLIDE_SHOW_NEXT_SLIDE,
        PPT_SLIDE_SHOW_END,
        /// <summary>
        /// A slide's picture for the whiteboard's page list.
        /// </summary>
        PPT_SLIDE_THUMB,
    }

    /// <summary>
    /// A message of the PowerPoint add-in for MateAddin, carried in "PPTMateAddinMsgType" of a
    /// pipe message OPEN_PPTMATE, which LoginMain passes on. Key is the presentation's
    /// PresentationMD5 ("" for none); MateAddin answers about it with the same Key.
    /// </summary>
    public class PPTToMateAddinMsgModel
    {
        public string Key { get; set; }

        public PPTToMateAddinMsgTypes PPTMsgType { get; set; }

        public string Message { get; set; }
    }
}
