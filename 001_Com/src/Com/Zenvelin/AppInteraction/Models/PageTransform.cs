using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.AppInteraction.Models
{
    /// <summary>
    /// How one page's picture is shown: its scale, its rotation in degrees, its pan (the image's
    /// margin) and the matrix already applied to the page's ink. LastCloseParams saves it as JSON,
    /// so its members hold plain numbers (PageMargin, PageMatrix) that turn into WPF's Thickness
    /// and Matrix where they are used.
    /// </summary>
    public class PageTransform
    {
        public double Scale { get; set; }

        public double RotateAngle { get; set; }

        public PageMargin Margin { get; set; }

        public PageMatrix CurMatrix { get; set; }
    }

    public struct PageMargin
    {
        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        public static implicit operator Thickness(PageMargin margin)
        {
            return new Thickness(margin.Left, margin.Top, margin.Right, margin.Bottom);
        }

        public static implicit operator PageMargin(Thickness thickness)
        {
            return new PageMargin { Left = thickness.Left, Top = thickness.Top, Right = thickness.Right, Bottom = thickness.Bottom };
        }
    }

    /// <summary>
    /// Like WPF's Matrix, the default value (all zero) is the identity.
    /// </summary>
    public struct PageMatrix
    {
        public double M11 { get; set; }

        public double M12 { get; set; }

        public double M21 { get; set; }

        public double M22 { get; set; }

        public double OffsetX { get; set; }

        public double OffsetY { get; set; }

        public static implicit operator Matrix(PageMatrix matrix)
        {
            if (matrix.Equals(default(PageMatrix)))
            {
                return Matrix.Identity;
            }
            return new Matrix(matrix.M11, matrix.M12, matrix.M21, matrix.M22, matrix.OffsetX, matrix.OffsetY);
        }

        public static implicit operator PageMatrix(Matrix matrix)
        {
            return new PageMatrix { M11 = matrix.M11, M12 = matrix.M12, M21 = matrix.M21, M22 = matrix.M22, OffsetX = matrix.OffsetX, OffsetY = matrix.OffsetY };
        }
    }
}
