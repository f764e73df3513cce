using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media;
using Point = System.Windows.Point;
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
        public static SizeF ScreenSize
        {
            get { return new SizeF((float)SystemParameters.PrimaryScreenWidth, (float)SystemParameters.PrimaryScreenHeight); }
        }

        /// <summary>
        /// The screen against 1920×1080, per axis, whatever BaseSize is.
        /// </summary>
        public static SizeF ScaleSizeBy1080p
        {
            get
            {
                SizeF screen = ScreenSize;
                return new SizeF(screen.Width / 1920f, screen.Height / 1080f);
            }
        }

        /// <summary>
        /// The system DPI (96 at 100 % scaling, 144 at 150 %).
        /// </summary>
        public static int DPI
        {
            get
            {
                using (Graphics graphics = Graphics.FromHwnd(IntPtr.Zero))
                {
                    return (int)graphics.DpiX;
                }
            }
        }

        /// <summary>
        /// The screen against BaseSize, per axis (2560×1440 gives 1.333 on both).
        /// </summary>
        public static SizeF ScalSize
        {
            get
            {
                SizeF screen = ScreenSize;
                return new SizeF(screen.Width / BaseSize.Width, screen.Height / BaseSize.Height);
            }
        }

        /// <summary>
        /// Device-independent units per screen pixel for the screen the element is shown on
        /// (0.8 at 125 %); (1, 1) when it is not shown.
        /// </summary>
        public static Point GetScalingFactor(Visual visual)
        {
            PresentationSource source = visual == null ? null : PresentationSource.FromVisual(visual);
            if (source?.CompositionTarget == null)
            {
                return new Point(1, 1);
            }
            Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
            return new Point(fromDevice.M11, fromDevice.M22);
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
            SizeF scale = ScalSize;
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
