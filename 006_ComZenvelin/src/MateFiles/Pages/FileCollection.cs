/*
 * ObservableCollection of FileContent with predicate searches and an in-place sort. Sort reorders
 * items with Move, so observers receive move notifications rather than a reset, and FindAll
 * returns a new collection that shares the same items.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Com.Zenvelin.MateFiles.Pages
{
    public class FileCollection : ObservableCollection<FileContent>
    {
        public FileCollection()
        { }

        /// <param name="index">index</param>
        /// <param name="item">file content</param>
        protected override void InsertItem(int index, FileContent item)
        {
            base.InsertItem(index, item);
        }

        /// <summary>
        /// The orders a file list can be sorted in.
        /// </summary>
        public enum FileType
        {
            /// <summary>
            /// The most recently changed file first.
            /// </summary>
            HISTORY,
        }

        public FileContent Find(Predicate<FileContent> match)
        {
            // Returns the first match in collection order, or the default value when nothing
            // matches.
            return this.FirstOrDefault(x => match(x));
        }

        public FileCollection FindAll(Predicate<FileContent> match)
        {
            FileCollection found = new FileCollection();
            foreach (FileContent file in this.Where(x => match(x)))
            {
                found.Add(file);
            }
            return found;
        }

        public void Sort(FileType type)
        {
            switch (type)
            {
                case FileType.HISTORY:
                    // For each target position i, the item that belongs there is moved from its
                    // current index; e.g. update times [1,3,2] sort to [3,2,1], i=0 moves index 1
                    // to 0 giving [3,1,2], i=1 moves index 2 to 1 giving [3,2,1], and i=2 is
                    // already in place.
                    var sorted = this.OrderByDescending(x => x.UpdateTime).ToList();
                    for (int i = 0; i < sorted.Count; i++)
                    {
                        int old = IndexOf(sorted[i]);
                        if (old != i)
                        {
                            Move(old, i);
                        }
                    }
                    break;
            }
        }
    }
}
