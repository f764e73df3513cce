using System.Windows;

namespace Com.Zenvelin.Mate.Utils
{
    public static class FullScreenHelper
    {
        /// <summary>
        /// Lays the window over the whole primary screen, without frame.
        /// </summary>
        public static void StartFullScreen(Window window)
        {
            window.WindowState = WindowState.Normal;
            window.WindowStyle = WindowStyle.None;
            window.ResizeMode = ResizeMode.NoResize;
            window.Left = 0;
            window.Top = 0;
            window.Width = SystemParameters.PrimaryScreenWidth;
            window.Height = SystemParameters.PrimaryScreenHeight;
        }
    }
}
