/*
 * Builds a borderless modal WPF dialog from a MsgInfo and returns the MessageBoxResult of whatever
 * closed it. Show constructs the window: the constructor picks placement from Owner, builds the
 * content through Build and, with IsSetMouseHook, holds mouse capture. ShowDialog then blocks
 * until a button's click handler, or a press outside the box, sets result and calls Close. Show
 * reads result only after ShowDialog returns, so it stays None if the window is closed any other
 * way.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.MyMessage
{
    /// <summary>
    /// The programs' modal message box. MessageBoxButton.OK shows one button; any other value
    /// shows two (Yes/No for YesNo and YesNoCancel, else OK/Cancel), with OkContent and
    /// CancleContent as their texts when given.
    /// </summary>
    public class MateMessageBox : Window
    {
        private readonly MsgInfo info;
        /// <summary>
        /// Stays None when the window closes without a button or an outside press, for example when
        /// it is closed from code.
        /// </summary>
        private MessageBoxResult result = MessageBoxResult.None;

        private MateMessageBox(MsgInfo info)
        {
            this.info = info;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            // With no owner, the box gets its own taskbar entry, stays above other windows and
            // centers on the screen.
            ShowInTaskbar = info.Owner == null;
            Topmost = info.Owner == null;
            WindowStartupLocation = info.Owner == null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
            // The owner is assigned only when that window is already loaded; otherwise the box
            // opens without an owner.
            if (info.Owner != null && info.Owner.IsLoaded)
            {
                Owner = info.Owner;
            }
            Content = Build();
            if (info.IsSetMouseHook)
            {
                // The box holds the mouse, so a press anywhere on the screen reaches it first.
                Loaded += (sender, e) => Mouse.Capture(this, CaptureMode.SubTree);
                // A button inside can release capture when it handles the mouse-up, so capture is
                // taken back through the dispatcher after that handling finishes.
                PreviewMouseUp += (sender, e) => Dispatcher.BeginInvoke(new System.Action(() => Mouse.Capture(this, CaptureMode.SubTree)));
                PreviewMouseDown += OutsideMouseDown;
            }
        }

        private void OutsideMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Because capture is held, presses outside the box still arrive here, with coordinates
            // outside 0..ActualWidth and 0..ActualHeight; a press at (-5, 40) closes the box.
            Point point = e.GetPosition(this);
            if (point.X >= 0 && point.Y >= 0 && point.X <= ActualWidth && point.Y <= ActualHeight)
            {
                return;
            }
            e.Handled = true;
            info.MouseHookAction?.Invoke();
            // An outside press counts as the negative answer: No for YesNo and YesNoCancel, Cancel
            // otherwise.
            result = IsYesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
            Close();
        }

        public static MessageBoxResult Show(MsgInfo info)
        {
            MateMessageBox box = new MateMessageBox(info);
            box.ShowDialog();
            return box.result;
        }

        public static MessageBoxResult Show(string message, string caption, MessageBoxButton button = MessageBoxButton.OK)
        {
            // An empty caption becomes null, so Build shows no second line.
            return Show(new MsgInfo { FirstMsg = message, SecMsg = string.IsNullOrEmpty(caption) ? null : caption, BtnType = button });
        }

        private bool IsYesNo
        {
            // YesNoCancel still shows only two buttons, Yes and No, so Cancel is never returned
            // for it.
            get { return info.BtnType == MessageBoxButton.YesNo || info.BtnType == MessageBoxButton.YesNoCancel; }
        }

        private UIElement Build()
        {
            // The panel is 64 wider than the text to cover its 32 side margins; the default 360
            // gives 424.
            StackPanel panel = new StackPanel { Margin = new Thickness(32, 28, 32, 24), MaxWidth = info.TxtMaxWitth + 64 };
            panel.Children.Add(new TextBlock
            {
                Text = IconText(info.BIcon) + (info.FirstMsg ?? ""),
                TextWrapping = TextWrapping.Wrap,
                TextAlignment = info.TxtTextAlignment,
                FontSize = 18,
                MaxWidth = info.TxtMaxWitth,
            });
            if (!string.IsNullOrEmpty(info.SecMsg))
            {
                panel.Children.Add(new TextBlock
                {
                    Text = info.SecMsg,
                    TextWrapping = TextWrapping.Wrap,
                    TextAlignment = info.TxtTextAlignment,
                    FontSize = 14,
                    Foreground = Brushes.Gray,
                    Margin = new Thickness(0, 8, 0, 0),
                    MaxWidth = info.TxtMaxWitth,
                });
            }
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 24, 0, 0) };
            // The negative button is added first, so it sits to the left of OK or Yes.
            if (info.BtnType != MessageBoxButton.OK)
            {
                buttons.Children.Add(MakeButton(info.CancleContent ?? (IsYesNo ? "否" : "取消"), IsYesNo ? MessageBoxResult.No : MessageBoxResult.Cancel));
            }
            buttons.Children.Add(MakeButton(info.OkContent ?? (IsYesNo ? "是" : "确定"), IsYesNo ? MessageBoxResult.Yes : MessageBoxResult.OK));
            panel.Children.Add(buttons);
            return new Border { Child = panel, Background = Brushes.White, BorderBrush = Brushes.LightGray, BorderThickness = new Thickness(1) };
        }

        private Button MakeButton(string text, MessageBoxResult buttonResult)
        {
            Button button = new Button { Content = text, MinWidth = 96, Height = 36, Margin = new Thickness(8, 0, 8, 0) };
            button.Click += (sender, e) =>
            {
                result = buttonResult;
                Close();
            };
            return button;
        }

        private static string IconText(MessageBoxImage icon)
        {
            // Warning, Hand, Stop and Asterisk share their values with these cases; None and any
            // other value add no prefix.
            switch (icon)
            {
                case MessageBoxImage.Error:
                    return "✖ ";
                case MessageBoxImage.Exclamation:
                    return "⚠ ";
                case MessageBoxImage.Question:
                    return "? ";
                case MessageBoxImage.Information:
                    return "ℹ ";
                default:
                    return "";
            }
        }
    }
}
