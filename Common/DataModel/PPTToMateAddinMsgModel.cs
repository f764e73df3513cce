namespace Com.Zenvelin.DataModel.PPTMateAddinMsgModels
{
    /// <summary>
    /// What the PowerPoint add-in asks of the whiteboard companion (MateAddin).
    /// </summary>
    public enum PPTToMateAddinMsgTypes
    {
        NULL,
        PPTPLAYSTART,
        PPT_REQUEST_LOGIN_STATUS,
        PPT_REQUEST_Logout_STATUS,
        PPT_REQUEST_CURRENT_OPEN_SAVE_FILE_PATH,
    }

    /// <summary>
    /// A message of the PowerPoint add-in for MateAddin, carried in "PPTMateAddinMsgType".
    /// </summary>
    public class PPTToMateAddinMsgModel
    {
        public PPTToMateAddinMsgTypes PPTMsgType { get; set; }
    }
}
