using System.Windows;

namespace RG.WPF.SolidGeometry.Utils
{
    public static class WindowUtil
    {
        /// <summary>
        /// Maximizes a borderless window to the work area, so the taskbar stays visible.
        /// </summary>
        public static void MaxWindow(Window window)
        {
            Rect area = SystemParameters.WorkArea;
            window.MaxWidth = area.Width;
            window.MaxHeight = area.Height;
            window.Left = area.Left;
            window.Top = area.Top;
            window.WindowState = WindowState.Maximized;
        }
    }
}
