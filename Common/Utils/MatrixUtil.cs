using System.Windows.Media;

namespace Com.Zenvelin.Utils
{
    public static class MatrixUtil
    {
        /// <summary>
        /// The inverse of the matrix; a matrix without one (a zero scale) gives the identity, so
        /// points map unchanged instead of throwing.
        /// </summary>
        public static Matrix Invert(Matrix matrix)
        {
            if (!matrix.HasInverse)
            {
                return Matrix.Identity;
            }
            matrix.Invert();
            return matrix;
        }
    }
}
