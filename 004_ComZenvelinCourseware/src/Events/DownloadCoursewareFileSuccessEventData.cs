using Com.Zenvelin.Courseware.ViewModels;
using Com.Zenvelin.Web.Model;
using EventCore;

namespace Com.Zenvelin.Courseware.Events
{
    /// <summary>
    /// One file of an open request came down (Result.Success) or did not; a cancelled download
    /// carries no result.
    /// </summary>
    public class DownloadCoursewareFileSuccessEventData : EventData
    {
        public DownloadCoursewareFileSuccessEventData(object fileModel, ResultBase<string> result, string downLoadPath)
        {
            FileModel = fileModel as CoursewareModel;
            Result = result;
            DownLoadPath = downLoadPath;
        }

        public CoursewareModel FileModel { get; }

        public ResultBase<string> Result { get; }

        public string DownLoadPath { get; }
    }
}
