/*
 * An ObservableCollection of CoursewareModel whose InsertItem override only forwards to the base,
 * so it behaves exactly like the base collection.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Com.Zenvelin.Courseware.ViewModels
{
    /// <summary>
    /// 重写ObservableCollection容器
    /// </summary>
    public class CoursewareCollection : ObservableCollection<CoursewareModel>
    {
        public CoursewareCollection() : base()
        { 
        }

        /// <summary>
        /// Copies the given models in as the initial items.
        /// </summary>
        public CoursewareCollection(IEnumerable<CoursewareModel> models) : base(models) { }

        /// <summary>
        /// 添加一个新项
        /// </summary>
        /// <param name="index"></param>
        /// <param name="item"></param>
        protected override void InsertItem(int index, CoursewareModel item)
        {
            base.InsertItem(index, item);
        }
    }
}
