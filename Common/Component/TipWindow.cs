using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Com.Zenvelin.Component.TipWindows
{
    /// <summary>
    /// A short message that shows for a few seconds and closes itself, centred on its owner's
    /// window (or the screen), moved by locationX/locationY.
    /// </summary>
    public class TipWindow : Window
    {
        private static readonly System.Collections.Generic.List<TipWindow> tips = new System.Collections.Generic.List<TipWindow>();

        private TipWindow(string message)
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            ShowActivated = false;
            Topmost = true;
            IsHitTestVisible = false;
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0xCC, 0, 0, 0)),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(24, 12, 24, 12),
                Child = new TextBlock { Text = message, Foreground = Brushes.White, FontSize = 18, TextWrapping = TextWrapping.Wrap, MaxWidth = 600 },
            };
        }

        /// <param name="sec">seconds the tip stays</param>
        /// <param name="isOwnerCenter">centre on the owner's window rather than the screen</param>
        public static void Show(string message, FrameworkElement owner = null, int sec = 2, bool isOwnerCenter = false, int loacationX = 0, int loacationY = 0)
        {
            Dispatcher dispatcher = owner?.Dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
            dispatcher.BeginInvoke(new Action(() =>
            {
                TipWindow tip = new TipWindow(message ?? "");
                Window ownerWindow = owner == null ? null : owner as Window ?? GetWindow(owner);
                tip.Loaded += (s, e) =>
                {
                    Rect area = ownerWindow != null && (isOwnerCenter || ownerWindow.WindowState != WindowState.Minimized)
                        ? new Rect(ownerWindow.Left, ownerWindow.Top, ownerWindow.ActualWidth, ownerWindow.ActualHeight)
                        : SystemParameters.WorkArea;
                    if (ownerWindow != null && ownerWindow.WindowState == WindowState.Maximized)
                    {
                        area = SystemParameters.WorkArea;
                    }
                    tip.Left = area.Left + (area.Width - tip.ActualWidth) / 2 + loacationX;
                    tip.Top = area.Top + (area.Height - tip.ActualHeight) / 2 + loacationY;
                };
                tips.Add(tip);
                tip.Closed += (s, e) => tips.Remove(tip);
                tip.Show();
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(Math.Max(1, sec)) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    if (tips.Contains(tip))
                    {
                        tip.Close();
                    }
                };
                timer.Start();
            }));
        }

        /// <summary>
        /// Closes the tips still showing.
        /// </summary>
        public static void CloseMsg()
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            dispatcher?.BeginInvoke(new Action(() => Array.ForEach(tips.ToArray(), tip => tip.Close())));
        }
    }
}
