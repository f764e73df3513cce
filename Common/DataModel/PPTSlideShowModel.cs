namespace Com.Zenvelin.DataModel.PPTMateAddinMsgModels
{
    /// <summary>
    /// A slide show for MateAddin: its window and slide count when it begins, the slide shown
    /// (from 0), and with PPT_SLIDE_THUMB the picture of slide SlideIndex.
    /// </summary>
    public class PPTSlideShowModel
    {
        public int SlideShowWindowHandle { get; set; }

        public int SlideCount { get; set; }

        public int SlideIndex { get; set; }

        public string ThumbPath { get; set; }
    }
}
