using System.Windows;

namespace RG.WPF.PlainGeometry.Utils
{
    public static class VectorUtil
    {
        /// <summary>
        /// Whether either coordinate is NaN (the shapes' "not set" point).
        /// </summary>
        public static bool IsNaNPoint(Point point)
        {
            return double.IsNaN(point.X) || double.IsNaN(point.Y);
        }
    }
}
