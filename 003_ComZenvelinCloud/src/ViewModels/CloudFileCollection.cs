using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Com.Zenvelin.Cloud.ViewModels
{
    /// <summary>
    /// The files of a list, observable by the view.
    /// </summary>
    public class CloudFileCollection : ObservableCollection<CloudFileModel>
    {
        public CloudFileCollection()
        {
        }

        public CloudFileCollection(IEnumerable<CloudFileModel> models) : base(models)
        {
        }

        /// <summary>
        /// The first file that matches, or null.
        /// </summary>
        public CloudFileModel Find(Predicate<CloudFileModel> match)
        {
            return this.FirstOrDefault(m => match(m));
        }

        public IEnumerable<CloudFileModel> GetSelectModel
        {
            get { return this.Where(m => m.IsSelect).ToList(); }
        }

        /// <summary>
        /// The files being dragged.
        /// </summary>
        public IEnumerable<CloudFileModel> GetDropingModel
        {
            get { return this.Where(m => m.IsDroping).ToList(); }
        }

        public bool IsDroping
        {
            get { return this.Any(m => m.IsDroping); }
        }
    }
}
