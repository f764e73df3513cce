using Newtonsoft.Json;

namespace Com.Zenvelin.DataModel.PPTMateAddinMsgModels
{
    /// <summary>
    /// The sign-in the PowerPoint ribbon shows: the user's label and tip, and the head picture
    /// (IsReLoadImage: the file was made again).
    /// </summary>
    public class PPTLoginModel
    {
        public bool IsLogin { get; set; }

        public string LabelName { get; set; }

        public string ScreenTip { get; set; }

        public bool IsReLoadImage { get; set; }

        public string HeadFilePath { get; set; }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
