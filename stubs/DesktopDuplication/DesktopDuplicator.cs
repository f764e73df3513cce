// Stands in for DesktopDuplication.DesktopDuplicator and DesktopFrame (a DXGI desktop-duplication
// library): each GetLatestFrame copies the whole picture of one monitor into a new bitmap. It
// copies the screen through GDI instead of DXGI, so every call gives a frame (DXGI gives null
// while nothing on the screen changed).
namespace DesktopDuplication
{
    using System.Drawing;
    using System.Windows.Forms;

    public class DesktopDuplicator
    {
        private readonly Screen screen;

        /// <summary>
        /// whichMonitor counts the monitors from 0, as Screen.AllScreens lists them.
        /// </summary>
        public DesktopDuplicator(int whichMonitor)
        {
            screen = Screen.AllScreens[whichMonitor];
        }

        public DesktopFrame GetLatestFrame()
        {
            Rectangle bounds = screen.Bounds;
            var image = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            return new DesktopFrame { DesktopImage = image };
        }
    }

    public class DesktopFrame
    {
        public Bitmap DesktopImage { get; internal set; }
    }
}
