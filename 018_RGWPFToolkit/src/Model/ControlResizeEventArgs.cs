using System;
using System.Windows;

namespace RG.WPF.Toolkit.Model
{
    /// <summary>
    /// A resize drag on a control's frame: the edge dragged (null when that axis is not dragged)
    /// and how far it moved.
    /// </summary>
    public class ControlResizeEventArgs : EventArgs
    {
        public HorizontalAlignment? LeftDirection { get; set; }

        public VerticalAlignment? TopDirection { get; set; }

        public double HorizontalChange { get; set; }

        public double VerticalChange { get; set; }
    }
}
