using Com.Zenvelin.Cloud.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace Com.Zenvelin.Cloud.Windows
{
    /// <summary>
    /// "Opening ..." shown for a few seconds while a file starts in its program. One box is kept
    /// and shown again for every file.
    /// </summary>
    public class WinCloudFileOpenBox : Window
    {
        private readonly TextBlock message;
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(3) };

        public WinCloudFileOpenBox(Window owner)
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            ShowInTaskbar = false;
            // never activated, so it is never closed and can show again
            ShowActivated = false;
            Focusable = false;
            Topmost = true;
            if (owner != null && owner.IsLoaded)
            {
                Owner = owner;
            }
            message = new TextBlock { Foreground = Brushes.White, FontSize = 18, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 };
            Content = new Border
            {
                Background = new SolidColorBrush(Color.FromArgb(0xCC, 0, 0, 0)),
                CornerRadius = new CornerRadius(6),
                Padding = new Thickness(24, 12, 24, 12),
                Child = message,
            };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Hide();
            };
        }

        public void ShowMsg(CloudFileModel file)
        {
            message.Text = SR.GetString("正在打开") + "：" + file.Name;
            Show();
            timer.Stop();
            timer.Start();
        }
    }
}
