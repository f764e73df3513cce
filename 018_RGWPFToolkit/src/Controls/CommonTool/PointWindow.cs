using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// A one-time hint shown over its owner: a picture or animation above a short text and a
    /// "知道了" (got it) button, which raises KnownClickEvent. The host hides the hint and records
    /// that it was seen.
    /// </summary>
    public abstract class PointWindow : Window
    {
        public delegate void KnownClick(object sender, RoutedEventArgs e);

        public event KnownClick KnownClickEvent;

        protected PointWindow(string hint, UIElement picture)
        {
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Button known = new Button { Content = "知道了", Width = 120, Height = 36, Margin = new Thickness(0, 16, 0, 0) };
            known.Click += (s, e) => KnownClickEvent?.Invoke(this, e);
            StackPanel panel = new StackPanel { Margin = new Thickness(32, 24, 32, 24) };
            panel.Children.Add(picture);
            panel.Children.Add(new TextBlock { Text = hint, FontSize = 18, TextWrapping = TextWrapping.Wrap, MaxWidth = 360, HorizontalAlignment = HorizontalAlignment.Center, TextAlignment = TextAlignment.Center });
            panel.Children.Add(known);
            Content = new Border { CornerRadius = new CornerRadius(8), Background = Brushes.White, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1), Child = panel };
        }
    }
}
