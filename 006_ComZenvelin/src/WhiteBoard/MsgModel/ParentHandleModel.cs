/*
 * Carries a native window handle together with a type code, a point and a handwriting flag.
 */
using System.Windows;

namespace Com.Zenvelin.WhiteBoard.MsgModel
{
    class ParentHandleModel
    {
        public nint Handle { get; set; }
        public int Type{ get; set; }
        public Point Point{ get; set; }
        public bool HandWriteStatus { get; set; }
    }
}
