/*
 * Shows a wrapping list as three rows in its own OnRender. CurrentIndex is the single state that
 * the mouse handlers change, and every set of it redraws and raises SyncCurrentIndexEvent. Drag
 * uses mouse capture plus a moving press point, so each 50-pixel row dragged turns the wheel by
 * one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// A wheel of items showing the current one between its neighbours (the list wraps round).
    /// Dragging up or down, the mouse wheel, or a click on a neighbour turns it; each change is
    /// reported through SyncCurrentIndexEvent. A press is left unhandled so the parent still sees
    /// it.
    /// </summary>
    public class RollSelector : Control
    {
        public delegate void SyncCurrentIndex(int index);

        public event SyncCurrentIndex SyncCurrentIndexEvent;

        private const double RowHeight = 50;
        /// <summary>
        /// The list is never null: a null assignment becomes an empty list.
        /// </summary>
        private List<string> items = new List<string>();
        private int currentIndex;
        private Point pressPoint;
        private bool isDragged;

        public RollSelector()
        {
            Width = 90;
            Height = RowHeight * 3;
            Background = Brushes.Transparent;
            FontSize = 36;
        }

        public List<string> Items
        {
            get { return items; }
            set
            {
                items = value ?? new List<string>();
                // Re-wraps the old index into the new list and reports it, even when it stays the
                // same.
                CurrentIndex = currentIndex;
            }
        }

        /// <summary>
        /// The index of the current item, wrapped into the list.
        /// </summary>
        public int CurrentIndex
        {
            get { return currentIndex; }
            set
            {
                // The double modulo keeps negative values in range. With 5 items, -1 gives 4 and 7
                // gives 2; an empty list gives 0. The event fires on every set, including one that
                // keeps the same index.
                currentIndex = items.Count == 0 ? 0 : ((value % items.Count) + items.Count) % items.Count;
                InvalidateVisual();
                SyncCurrentIndexEvent?.Invoke(currentIndex);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            pressPoint = e.GetPosition(this);
            isDragged = false;
            // Capture keeps moves and the release coming here when the pointer leaves the control;
            // the press is not marked handled.
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsMouseCaptured)
            {
                return;
            }
            Point point = e.GetPosition(this);
            // Dragging up 120 pixels gives (int)(120 / 50) = 2, which moves to the item two ahead;
            // the cast truncates toward zero, so part of a row does nothing yet.
            int steps = (int)((pressPoint.Y - point.Y) / RowHeight);
            if (steps != 0)
            {
                isDragged = true;
                // Moves the press point only by the rows used, so the leftover 20 pixels count
                // toward the next step.
                pressPoint = new Point(point.X, pressPoint.Y - steps * RowHeight);
                CurrentIndex += steps;
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (!IsMouseCaptured)
            {
                return;
            }
            ReleaseMouseCapture();
            // A click with no drag turns by one: the top row goes to the previous item, the bottom
            // row to the next, and the middle row does nothing.
            if (!isDragged)
            {
                double y = e.GetPosition(this).Y;
                if (y < RowHeight)
                {
                    CurrentIndex--;
                }
                else if (y > RowHeight * 2)
                {
                    CurrentIndex++;
                }
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            // A wheel turned away from the user (positive delta) goes to the previous item. The
            // event is marked handled, so an enclosing scroller does not scroll.
            CurrentIndex += e.Delta > 0 ? -1 : 1;
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background, null, new Rect(RenderSize));
            if (items.Count == 0)
            {
                return;
            }
            double dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            Typeface typeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
            for (int row = -1; row <= 1; row++)
            {
                // Rows -1, 0 and 1 are the previous, current and next items, wrapped the same way
                // as CurrentIndex; a one-item list shows it three times.
                string item = items[((currentIndex + row) % items.Count + items.Count) % items.Count];
                FormattedText text = new FormattedText(item, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface,
                    row == 0 ? FontSize : FontSize * 0.6, row == 0 ? Foreground : Brushes.Gray, dpi);
                // Centres each text vertically in its 50-pixel band; the two lines then divide the
                // bands.
                double top = RowHeight * (row + 1) + (RowHeight - text.Height) / 2;
                drawingContext.DrawText(text, new Point((ActualWidth - text.Width) / 2, top));
            }
            Pen line = new Pen(Brushes.LightGray, 1);
            drawingContext.DrawLine(line, new Point(0, RowHeight), new Point(ActualWidth, RowHeight));
            drawingContext.DrawLine(line, new Point(0, RowHeight * 2), new Point(ActualWidth, RowHeight * 2));
        }
    }
}
