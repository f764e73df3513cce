using System.ComponentModel;
using System.Windows;

namespace Com.Zenvelin.Mate.Windows
{
    /// <summary>
    /// The whiteboard window: borderless and maximised, holding the editor (EditControl). Closing
    /// it (the board's exit button, the host) only hides it, so the same board is shown again;
    /// SetClose(true), at the program's end, closes it for good.
    /// </summary>
    public class ShowWindows : Window
    {
        private bool isClose;

        public ShowWindows()
        {
            Title = SR.GetString("MateDisplayName");
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            WindowState = WindowState.Maximized;
        }

        public void SetContent(object content)
        {
            Content = content;
        }

        /// <summary>
        /// true lets the window close and closes it; false makes closing hide it again.
        /// </summary>
        public void SetClose(bool isClose)
        {
            this.isClose = isClose;
            if (isClose)
            {
                Close();
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!isClose)
            {
                e.Cancel = true;
                Hide();
            }
        }
    }
}
