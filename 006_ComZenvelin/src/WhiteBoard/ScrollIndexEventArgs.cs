/*
 * Carries the index that PageListControl's ScrollChanged event reports, fixed when constructed and
 * read-only afterwards.
 */
using System;

namespace Com.Zenvelin.WhiteBoard
{
    public class ScrollIndexEventArgs : EventArgs
    {
        int scrollIndex;
        public int ScrollIndex
        {
            get { return scrollIndex; }
            private set { scrollIndex = value; }
        }

        public ScrollIndexEventArgs(int scrollIndex)
        {
            ScrollIndex = scrollIndex;
        }
    }
}
