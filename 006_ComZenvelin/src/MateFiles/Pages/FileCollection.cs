using System.Collections.ObjectModel;

namespace Com.Zenvelin.MateFiles.Pages
{
    /// <summary>
    /// Observable list of file contents, so bindings see every insert and removal.
    /// </summary>
    public class FileCollection : ObservableCollection<FileContent>
    {
        public FileCollection()
        { }

        /// <param name="index">index</param>
        /// <param name="item">file content</param>
        protected override void InsertItem(int index, FileContent item)
        {
            // Inserts with the standard collection-changed notification; nothing extra happens
            // here.
            base.InsertItem(index, item);
        }
    }
}
