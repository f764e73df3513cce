using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// The solids' brushes. DefaultBrush is "no colour": a face painted with it is left out
    /// (the solid shows its edges only).
    /// </summary>
    public static class BrushUtil
    {
        public static Brush DefaultBrush { get; } = Brushes.Transparent;

        /// <summary>
        /// A copy with its opacity times opacity (a half-opacity copy of half-opacity is a
        /// quarter).
        /// </summary>
        public static Brush GetBrushInOpacity(Brush brush, float opacity)
        {
            if (brush == null)
            {
                return null;
            }
            if (brush is SolidColorBrush solid)
            {
                Color color = solid.Color;
                color.A = (byte)(color.A * opacity);
                return new SolidColorBrush(color);
            }
            Brush clone = brush.Clone();
            clone.Opacity = brush.Opacity * opacity;
            return clone;
        }

        public static bool IsDefaultBrush(Brush brush)
        {
            return brush != null && brush.ToString() == DefaultBrush.ToString();
        }

        public static bool IsNotDefaultBrush(Brush brush)
        {
            return !IsDefaultBrush(brush);
        }

        /// <summary>
        /// Whether nothing of the brush shows: none, fully transparent or with no opacity.
        /// </summary>
        public static bool IsTransparent(this Brush brush)
        {
            return brush == null || brush.Opacity == 0 || (brush is SolidColorBrush solid && solid.Color.A == 0);
        }

        public static bool IsNotTransparent(this Brush brush)
        {
            return !IsTransparent(brush);
        }
    }
}
