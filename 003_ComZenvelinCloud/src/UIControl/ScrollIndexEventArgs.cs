/*
 * Event data that holds one integer scroll index, set in the constructor and read-only to callers.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Cloud.UIControl
{
    public class ScrollIndexEventArgs : EventArgs
    {
        private int scrollIndex;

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
