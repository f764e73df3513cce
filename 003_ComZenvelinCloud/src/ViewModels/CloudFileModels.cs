using Com.Zenvelin.Cloud.UIControl;

namespace Com.Zenvelin.Cloud.ViewModels
{
    /// <summary>
    /// The state of the "my resources" page its controls bind to: the search text, the
    /// selection and drag counts and the upload counters.
    /// </summary>
    public class CloudFileModels : NotifyProperty
    {
        private string searchString = "";
        private string selectNum = "";
        private int dropingNum, uploadCount, uploadSuccessCount;

        /// <summary>
        /// The page that searches when SearchString changes.
        /// </summary>
        public MyFileListControl Control { get; set; }

        /// <summary>
        /// The text searched for; setting it runs the search (an empty one leaves it).
        /// </summary>
        public string SearchString
        {
            get { return searchString; }
            set
            {
                if (searchString == (value ?? ""))
                {
                    return;
                }
                searchString = value ?? "";
                SetPropretyChanged(this, "SearchString");
                Control?.SearchModel();
            }
        }

        public string SelectNum
        {
            get { return selectNum; }
            set { selectNum = value; SetPropretyChanged(this, "SelectNum"); }
        }

        /// <summary>
        /// The file pressed to start a drag.
        /// </summary>
        public CloudFileModel DropChooseModel { get; set; }

        public int DropingNum
        {
            get { return dropingNum; }
            set { dropingNum = value; SetPropretyChanged(this, "DropingNum"); }
        }

        /// <summary>
        /// The uploads queued since the counters were last cleared, and how many of them ended.
        /// </summary>
        public int UploadCount
        {
            get { return uploadCount; }
            set { uploadCount = value; SetPropretyChanged(this, "UploadCount"); }
        }

        public int UploadSuccessCount
        {
            get { return uploadSuccessCount; }
            set { uploadSuccessCount = value; SetPropretyChanged(this, "UploadSuccessCount"); }
        }
    }
}
