/*
 * A plain holder for a window handle, an integer type, a WPF point and two flags; it has no
 * behavior of its own.
 */
using System;
using System.Windows;

namespace Com.Zenvelin.Cloud.Event
{
   public class ParentHandleModel
    {
        public IntPtr Handle{ set; get; }
        public int Type{ set; get; }
        public Point Point { set; get; }
        public bool HandWriteStatus { set; get; }
        public bool IsPPT { set; get; }
    }
}
