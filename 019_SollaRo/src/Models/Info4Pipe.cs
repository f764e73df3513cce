namespace SollaRo.Models
{
    /// <summary>
    /// A presentation's state as the add-in and LoginMain exchange it over the pipe, under "PPT":
    /// what happened or is asked (InfoActionType), the file, and the slide shown (from 1) of how
    /// many.
    /// </summary>
    public class Info4Pipe
    {
        public string FullName { get; set; }

        public string MD5 { get; set; }

        public PPTActionType InfoActionType { get; set; }

        public int CurPageIndex { get; set; }

        public int TotalPageCount { get; set; }
    }
}
