namespace Com.Zenvelin.DataModel.PPTMateAddinMsgModels
{
    /// <summary>
    /// A class tool window's result to put on the slide: the picture at ImagePath, drawn at
    /// Ratio slide points per picture pixel, or BaseHeight points high when that is above 0; Data
    /// is the tool's own content, kept with the picture.
    /// </summary>
    public class MateInsertClassToolModel
    {
        public ShowClassToolTypes ShowClassToolType { get; set; }

        public string ImagePath { get; set; }

        public string Data { get; set; }

        public float Ratio { get; set; }

        public float BaseHeight { get; set; }

        public string ClassToolKey { get; set; }
    }

    public class MateCancelInsertClassToolModel
    {
        public string ClassToolKey { get; set; }
    }
}
