using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Com.Zenvelin.Component.Loadings
{
    /// <summary>
    /// A "please wait" layer: a borderless window laid over an element with a text, which takes
    /// the clicks on what it covers until CloseMsg closes it.
    /// </summary>
    public class WaitingBox : Window
    {
        private static readonly List<WaitingBox> boxes = new List<WaitingBox>();
        private readonly FrameworkElement element;

        private WaitingBox(FrameworkElement element, string message, Window owner, Brush background, Brush foreground)
        {
            this.element = element;
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            ShowActivated = false;
            Background = background;
            Content = new TextBlock
            {
                Text = message ?? "",
                FontSize = 18,
                Foreground = foreground,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            owner = owner ?? element as Window ?? GetWindow(element);
            if (owner != null && owner.IsLoaded)
            {
                Owner = owner;
            }
            Loaded += (s, e) => Place();
            Closed += (s, e) =>
            {
                lock (boxes)
                {
                    boxes.Remove(this);
                }
            };
        }

        /// <summary>
        /// A layer that lets what it covers show through.
        /// </summary>
        public static void ShowTransparent(FrameworkElement element, string message)
        {
            Show(element, message, null, "#01FFFFFF", null);
        }

        /// <param name="owner">the window the layer belongs to; null takes the element's</param>
        /// <param name="background">a colour ("#AARRGGBB"); null is a half-clear white</param>
        /// <param name="foregroundKey">the resource key of the text brush</param>
        public static void Show(FrameworkElement element, string message, Window owner = null, string background = null, string foregroundKey = null)
        {
            if (element == null)
            {
                return;
            }
            element.Dispatcher.Invoke(() =>
            {
                Brush back = (Brush)new BrushConverter().ConvertFromString(background ?? "#B2FFFFFF");
                Brush fore = (foregroundKey == null ? null : element.TryFindResource(foregroundKey) as Brush) ?? Brushes.Gray;
                WaitingBox box = new WaitingBox(element, message, owner, back, fore);
                lock (boxes)
                {
                    boxes.Add(box);
                }
                box.Show();
            });
        }

        /// <summary>
        /// Closes every open layer (all) or the latest one.
        /// </summary>
        public static void CloseMsg(bool all)
        {
            List<WaitingBox> closing;
            lock (boxes)
            {
                closing = all ? boxes.ToList() : boxes.Skip(boxes.Count - 1).ToList();
            }
            foreach (WaitingBox box in closing)
            {
                box.Dispatcher.BeginInvoke(new Action(() =>
                {
                    bool open;
                    lock (boxes)
                    {
                        open = boxes.Contains(box);
                    }
                    if (open)
                    {
                        box.Close();
                    }
                }));
            }
        }

        /// <summary>
        /// Covers the element's area on the screen, in device-independent units.
        /// </summary>
        private void Place()
        {
            PresentationSource source = PresentationSource.FromVisual(element);
            if (source == null)
            {
                Close();
                return;
            }
            Point topLeft = source.CompositionTarget.TransformFromDevice.Transform(element.PointToScreen(new Point(0, 0)));
            Left = topLeft.X;
            Top = topLeft.Y;
            Width = element.ActualWidth;
            Height = element.ActualHeight;
        }
    }
}
