using System.Windows.Media;

namespace RG.WPF.SolidGeometry.Controls
{
    public static class GeometryExtensions
    {
        /// <summary>
        /// Gives the solid's black edges the brush (white on a dark board); coloured edges keep
        /// their colour.
        /// </summary>
        public static void SetDefaultBrush(this IBaseGeometry geometry, Brush brush)
        {
            geometry.SetDefaultBrush(brush, false, Brushes.Black);
        }
    }
}
