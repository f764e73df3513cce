/*
 * Extends ScrollViewer with its own mouse wheel scrolling and one-finger touch dragging, all wired
 * up in the constructor. A touch that starts away from the scrollbar Thumb records the start
 * position and offset, each touch move then scrolls by the distance from that start, and lifting
 * the finger ends the drag. The three private fields carry this state between the touch handlers.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Login.UserControls
{
    using System.Windows.Input;
    using Com.Zenvelin.Utils;

    public class ScrollViewerEx : ScrollViewer
    {
        public ScrollViewerEx()
        {
            this.PreviewMouseWheel += new MouseWheelEventHandler(PageListScrollViewer_PreviewMouseWheel);
            this.TouchDown += new EventHandler<TouchEventArgs>(PageListScrollViewer_TouchDown);
            this.TouchMove += new EventHandler<TouchEventArgs>(PageListScrollViewer_TouchMove);
            this.TouchUp += new EventHandler<TouchEventArgs>(PageListScrollViewer_TouchUp);
            // If this lookup leaves thumb null, TouchDown repeats it on the next touch.
            thumb = ControlsTool.FindVisualChild<System.Windows.Controls.Primitives.Thumb>(this, false);
        }

        protected virtual void PageListScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer sv = sender as ScrollViewer;
            if (sv == null)
            {
                return;
            }

            // Integer division halves the delta, so a delta of 120 moves 60 up and -121 moves 60
            // down, clamped to between 0 and ScrollableHeight.
            double delta = Math.Abs(e.Delta / 2);
            double newOffset = e.Delta > 0 ? Math.Max(0.0, sv.VerticalOffset - delta) : Math.Min(sv.ScrollableHeight, sv.VerticalOffset + delta);
            // The event is marked handled only when the offset actually changes; at the top or
            // bottom it is left unhandled for further processing.
            if (newOffset != sv.VerticalOffset)
            {
                sv.ScrollToVerticalOffset(newOffset);
                e.Handled = true;
            }
        }

        protected virtual void PageListScrollViewer_TouchDown(object sender, TouchEventArgs e)
        {
            if (thumb == null)
            {
                thumb = ControlsTool.FindVisualChild<System.Windows.Controls.Primitives.Thumb>(this, false);
            }
            // A touch over the thumb leaves _mIsTouch false, so TouchMove ignores it and the thumb
            // gets the drag.
            if (thumb != null && thumb.IsStylusOver)
            {
                return;
            }
            _mIsTouch = true;
            _mOffsetY = VerticalOffset;
            TouchPoint point = e.GetTouchPoint(this);
            _mPointY = point.Position.Y;
        }

        protected virtual void PageListScrollViewer_TouchMove(object sender, TouchEventArgs e)
        {
            TouchPoint point = e.GetTouchPoint(this);
            double changedY = Math.Abs(point.Position.Y - _mPointY);
            // Movement of 10 or less from the start point is ignored, so a tap does not scroll.
            if (_mIsTouch && changedY > 10)
            {
                changedY = point.Position.Y - _mPointY;
                // The content follows the finger: with a start offset of 100 and the finger moved
                // down 40, the offset becomes 60.
                ScrollToVerticalOffset(_mOffsetY - changedY);
            }
        }

        protected virtual void PageListScrollViewer_TouchUp(object sender, TouchEventArgs e)
        {
            _mIsTouch = false;
        }

        System.Windows.Controls.Primitives.Thumb thumb;
        double _mPointY, _mOffsetY;
        bool _mIsTouch;
    }
}
