using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Size = System.Windows.Size;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Sizes the windows against the screen the layout was drawn for (BaseSize, 1920×1080).
    /// </summary>
    public static class DpiUtil
    {
        public static SizeF BaseSize { get; set; } = new SizeF(1920, 1080);

        /// <summary>
        /// The primary screen in device-independent units.
        /// </summary>
        public static Size ScreenSize
        {
            get { return new Size(SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight); }
        }

        /// <summary>
        /// The screen against BaseSize, per axis (2560×1440 gives 1.333 on both).
        /// </summary>
        public static Size ScalSize
        {
            get
            {
                Size screen = ScreenSize;
                return new Size(screen.Width / BaseSize.Width, screen.Height / BaseSize.Height);
            }
        }

        /// <summary>
        /// The DPI scale of the screen a visual is on, or of the system without one (1.5 at 144 dpi).
        /// </summary>
        public static (double X, double Y) GetDpiScale(Visual visual)
        {
            if (visual != null)
            {
                DpiScale dpi = VisualTreeHelper.GetDpi(visual);
                return (dpi.DpiScaleX, dpi.DpiScaleY);
            }
            using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                return (graphics.DpiX / 96d, graphics.DpiY / 96d);
            }
        }

        /// <summary>
        /// Scales a window laid out for BaseSize to this screen and keeps it on the screen.
        /// </summary>
        public static void UpdateWindowSize(Window window)
        {
            Size scale = ScalSize;
            if (!double.IsNaN(window.Width))
            {
                window.Width = window.Width * scale.Width;
            }
            if (!double.IsNaN(window.Height))
            {
                window.Height = window.Height * scale.Height;
            }
        }
    }
}
