/*
 * Event payload for a finished upload: the server's result carrying a CloudFileModel, the local
 * file model and a temporary file path.
 */
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Web.Model;
using EventCore;
using log4net;
using Newtonsoft.Json;

namespace Com.Zenvelin.Cloud.Events
{
    internal class UploadSuccessEventData : EventData
    {

        private ResultBase<CloudFileModel> result;

        /// <summary>
        /// There is no setter, so only the three-argument constructor fills this; after the
        /// parameterless one it stays null.
        /// </summary>
        public ResultBase<CloudFileModel> Result
        {
            get { return result; }
        }
        private CloudFileModel fileModel;

        public CloudFileModel FileModel
        {
            get { return fileModel; }
            set { fileModel = value; }
        }

        private string fileTempPath;

        public string FileTempPath
        {
            get { return fileTempPath; }
            set { fileTempPath = value; }
        }

        public UploadSuccessEventData()
        {
        }
        public UploadSuccessEventData(ResultBase<CloudFileModel> result, object fileModel, string fileTemp)
        {
            this.result = result;
            // An argument that is not a CloudFileModel leaves FileModel null.
            FileModel = fileModel as CloudFileModel;
            FileTempPath = fileTemp;
        }
    }
}
