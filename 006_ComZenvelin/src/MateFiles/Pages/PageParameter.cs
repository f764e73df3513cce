/*
 * Holds a page's file path, size and the view matrix that maps page coordinates onto the screen.
 * Transform is a MatrixTransform built from Matrix on first read and cached. Setting Matrix to a
 * different value drops that cache, so the next Transform read rebuilds it. A Transform assigned
 * directly is not copied back into Matrix. Matrix is the only property that raises a change
 * notification.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Extensions;

namespace Com.Zenvelin.MateFiles.Pages
{
    public class PageParameter : NotifyProperty
    {
        private String filePath;

        public String FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }
        private double height;

        public double Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        private double width;

        public double Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        private Transform transform = null;

        public Transform Transform
        {
            get
            {
                // Built on first read, and built again after Matrix changes, so callers always get
                // a transform that matches the current matrix.
                if (transform == null)
                {
                    transform = new MatrixTransform(matrix);
                }
                return transform;
            }
            set
            {
                transform = value;
            }
        }

        private Matrix matrix = Matrix.Identity;

        public Matrix Matrix
        {
            get
            {
                return matrix;
            }
            set
            {
                if (matrix != value)
                {
                    matrix = value;
                    transform = null;
                }
                // Raised on every set, including when the value is unchanged.
                this.SetPropretyChanged(this, "Matrix");
            }
        }

        /// <summary>
        /// 反转当前页缩放矩阵
        /// </summary>
        public Matrix MatrixInvert
        {
            get
            {
                // Computed on each read; it maps screen points back into page coordinates.
                return MatrixUtil.Invert(matrix);
            }
        }

        public System.Windows.Size Scal
        {
            get
            {
                // Transforms a unit square and measures its bounds, so a uniform scale of 2 gives
                // (2, 2), while a 45 degree rotation gives about (1.414, 1.414).
                Size size = new Size(1, 1);
                Rect rect = new Rect(size);
                rect = Transform.TransformBounds(rect);
                return new Size(rect.Width,rect.Height);
            }
        }

        public PageParameter Clone()
        {
            // Copies only the path and size, so the clone starts with an identity Matrix and
            // builds its own Transform.
            return new PageParameter
            {
                FilePath = FilePath,
                Height = Height,
                Width = Width,
            };
        }
    }
}
