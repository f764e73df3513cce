/*
 * Event payload for a finished download: the file's model, the server's result and the local path
 * it was saved to. Values come from the three-argument constructor or from the setters.
 */
using Com.Zenvelin.Cloud.ViewModels;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Web.Model;
using EventCore;
using log4net;
using Newtonsoft.Json;
using System;

namespace Com.Zenvelin.Cloud.Events
{
    internal class DownloadSuccessEventData : EventData
    {
        public String DownLoadPath = "";
        private CloudFileModel fileModel;

        public CloudFileModel FileModel
        {
            get { return fileModel; }
            set { fileModel = value; }
        }
        private ResultBase<string> result;

        public ResultBase<string> Result
        {
            get { return result; }
            set { result = value; }
        }

        public DownloadSuccessEventData()
        {
        }
        public DownloadSuccessEventData(object fileModel, ResultBase<string> resultBase, string downLoadPath = "")
        {
            // The as cast does not throw: any argument that is not a CloudFileModel leaves
            // FileModel null.
            FileModel = fileModel as CloudFileModel;
            Result = resultBase;
            DownLoadPath = downLoadPath;
        }
    }
}
