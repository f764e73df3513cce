using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Core
{
    /// <summary>
    /// Works out how far a picture moves during a pinch or drag so that the spot that was under
    /// the fingers stays under them. A gesture sets BasicRect (the picture's bounds when it
    /// began), BgnPoint (where it began; null between gestures) and OperaCenter (the point it
    /// scales and turns about).
    /// </summary>
    public static class TouchMoveUtil
    {
        public static Rect BasicRect { get; set; }

        public static Point? BgnPoint { get; set; }

        public static Point OperaCenter { get; set; }

        /// <summary>
        /// For the fingers now at point, with the picture scaled by scale and turned by angle
        /// (both counted from the start of the gesture) about its centre: the shift of the
        /// picture's centre since the gesture began, and the picture's new size.
        /// </summary>
        public static TouchOpera TouchMoveRect(Point point, Size scale, double angle)
        {
            Point center = new Point(BasicRect.X + BasicRect.Width / 2, BasicRect.Y + BasicRect.Height / 2);
            Matrix matrix = Matrix.Identity;
            matrix.Scale(scale.Width, scale.Height);
            matrix.Rotate(angle);
            // the spot under OperaCenter, seen from the centre, after the scale and the turn
            Vector spot = matrix.Transform(OperaCenter - center);
            Vector moved = BgnPoint.HasValue ? point - BgnPoint.Value : new Vector();
            return new TouchOpera
            {
                Size = new Size(BasicRect.Width * scale.Width, BasicRect.Height * scale.Height),
                Roate = angle,
                Vector = OperaCenter + moved - spot - center
            };
        }
    }
}
