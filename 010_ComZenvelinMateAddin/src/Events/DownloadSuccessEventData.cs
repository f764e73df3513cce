/*
 * Event payload that pairs a downloaded cloud file model with the string result of the download;
 * the four-argument constructor passes sender and target on to the base EventData.
 */
using Com.Zenvelin.DataModel;
using Com.Zenvelin.SQLite.Model;
using Com.Zenvelin.Web.Model;
using EventCore;

namespace Com.Zenvelin.MateAddin.Events
{
    class DownloadSuccessEventData : EventData
    {
        private CloudFileModel fileModel;
        private ResultBase<string> result;
        public CloudFileModel FileModel { get => fileModel; set => fileModel = value; }
        public ResultBase<string> Result { get => result; set => result = value; }
        public DownloadSuccessEventData()
        {
        }
        /// <summary>
        /// Delegates to the full constructor with a null sender and a null target.
        /// </summary>
        public DownloadSuccessEventData(object fileModel, ResultBase<string> resultBase)
            : this(fileModel, resultBase, null, null)
        {
        }

        public DownloadSuccessEventData(object fileModel, ResultBase<string> resultBase, object sender, object target)
            : base(sender, target)
        {
            // The as-cast leaves FileModel null, rather than throwing, when the passed object is
            // not a CloudFileModel.
            this.FileModel = fileModel as CloudFileModel;
            this.Result = resultBase;
        }
    }
}
