namespace Com.Zenvelin.DataModel.PPTMateAddinMsgModels
{
    /// <summary>
    /// MateAddin's whiteboard over a slide show that began.
    /// </summary>
    public class MateSlideShowBeginModel
    {
        public int WhiteBoardWindowHandle { get; set; }
    }
}
