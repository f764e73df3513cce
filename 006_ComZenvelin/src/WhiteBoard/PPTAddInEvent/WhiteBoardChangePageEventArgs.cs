/*
 * Read-only event arguments for a whiteboard page change: a direction flag and an index, both
 * fixed at construction.
 */
using System;

namespace Com.Zenvelin.WhiteBoard.PPTAddInEvent
{
    public class WhiteBoardChangePageEventArgs : EventArgs
    {
        public WhiteBoardChangePageEventArgs(bool next, int index)
        {
            this.next = next;
            this.index = index;
        }

        bool next;

        public bool Next
        {
            get { return next; }
       
        }

        int index;

        public int Index
        {
            get { return index; }

        }
    }
}
