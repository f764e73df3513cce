/*
 * Exposes the courseware list held by the CoursewareGlobal singleton and keeps no state of its
 * own.
 */
using Com.Zenvelin.Courseware.Dictionaries;
using System.Collections.ObjectModel;

namespace Com.Zenvelin.Courseware.ViewModels
{
    /// <summary>
    /// 课件model列表
    /// </summary>
    public class CoursewareModels : NotifyProperty
    {
        //课件列表
        public ObservableCollection<CoursewareModel> CoursewareContents
        {
            // Returns the shared collection object itself, so edits made through this property
            // reach every other user of the singleton.
            get { return Global.CoursewareModels; }
        }

        //全局字典
        public CoursewareGlobal Global
        {
            get
            {
                return CoursewareGlobal.Instance;
            }
        }
    }
}
