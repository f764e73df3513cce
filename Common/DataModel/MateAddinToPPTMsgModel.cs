namespace Com.Zenvelin.DataModel.PPTMateAddinMsgModels
{
    /// <summary>
    /// What MateAddin tells or asks the PowerPoint add-in. MateAddin and the add-in name some
    /// messages differently; those names are aliases of one value (the model carries the number).
    /// </summary>
    public enum MateAddinToPPTMsgTypes
    {
        /// <summary>Message: a PPTLoginModel.</summary>
        MateLogin,
        InitSetLoginInfoMsg = MateLogin,
        MateLogOut,
        LogOutMsg = MateLogOut,
        /// <summary>Message: a MateSlideShowBeginModel.</summary>
        MateSlideShowBegin,
        /// <summary>The whiteboard of the show ended (its close button reads "结束放映").</summary>
        MateSlideShowEnd,
        Close = MateSlideShowEnd,
        /// <summary>Message: the index of the first slide whose picture the page list wants.</summary>
        StartLoadPPTThums,
        EndLoadPPTThums,
        /// <summary>Message: a MateInsertClassToolModel.</summary>
        BeginInsertClassTool,
        /// <summary>Message: a MateCancelInsertClassToolModel.</summary>
        CancelClassTool,
        /// <summary>Message: "true" next, "false" previous, or a slide index from 0.</summary>
        ChangePage,
        PPTSave,
        PPTMaxShowAndActive,
        /// <summary>The whiteboard of the show was minimised.</summary>
        StopShare,
    }

    /// <summary>
    /// A message of MateAddin for the PowerPoint add-in, carried in "PPTMateAddinMsgType" of a
    /// pipe message PPTPluginVoice. Key is the PresentationMD5 the add-in sent.
    /// </summary>
    public class MateAddinToPPTMsgModel
    {
        public string Key { get; set; }

        public MateAddinToPPTMsgTypes MateAddinMsgType { get; set; }

        public string Message { get; set; }
    }
}
