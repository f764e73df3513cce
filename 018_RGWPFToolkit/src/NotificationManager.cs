using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace RG.WPF.Toolkit
{
    /// <summary>
    /// Shows short notifications as a toast near the bottom of the work area; each closes by
    /// itself after a few seconds.
    /// </summary>
    public static class NotificationManager
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(3);

        /// <summary>
        /// Shows the content. areaName names a host area for the toast; with none (null or empty)
        /// it is shown over the whole screen.
        /// </summary>
        public static void Show(NotificationContent content, string areaName)
        {
            if (content == null)
            {
                return;
            }
            StackPanel panel = new StackPanel { Margin = new Thickness(24, 12, 24, 12) };
            if (!string.IsNullOrEmpty(content.Title))
            {
                panel.Children.Add(new TextBlock { Text = content.Title, FontWeight = FontWeights.Bold, Foreground = Brushes.White, FontSize = 16 });
            }
            panel.Children.Add(new TextBlock { Text = content.Message ?? "", Foreground = Brushes.White, FontSize = 16, TextWrapping = TextWrapping.Wrap });
            Window toast = new Window
            {
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = Brushes.Transparent,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                MaxWidth = 480,
                Content = new Border { CornerRadius = new CornerRadius(6), Background = new SolidColorBrush(Color.FromArgb(0xCC, 0, 0, 0)), Child = panel }
            };
            toast.Loaded += (s, e) =>
            {
                Rect area = SystemParameters.WorkArea;
                toast.Left = area.Left + (area.Width - toast.ActualWidth) / 2;
                toast.Top = area.Bottom - toast.ActualHeight - 80;
            };
            DispatcherTimer timer = new DispatcherTimer { Interval = ShowTime };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                toast.Close();
            };
            toast.Show();
            timer.Start();
        }
    }
}
