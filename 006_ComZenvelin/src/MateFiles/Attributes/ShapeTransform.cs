/*
 * Stores a shape's transform as a WPF Matrix, next to translate, rotate, scale and shear values
 * kept as separate plain fields. Only the matrix is used by IsIdentity, ToAttr and Clone. The
 * component fields are never combined into the matrix or derived from it.
 */
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes
{
    /// <summary>
    /// 变换矩阵
    /// </summary>
    public class ShapeTransform : NotifyProperty
    {
        private Vector translate;
        private double rotate;
        private Size scale = new Size(1, 1);
        private Size shear = new Size(0, 0);
        private Matrix matrix = Matrix.Identity;

        /// <summary>
        /// 平移矩阵
        /// </summary>
        public Vector Translate
        {
            get
            {
                return translate;
            }
            set
            {
                translate = value;
            }
        }

        /// <summary>
        /// 旋转矩阵
        /// </summary>
        public double Rotate
        {
            get
            {
                return rotate;
            }
            set
            {
                rotate = value;
            }
        }

        /// <summary>
        /// 缩放矩阵
        /// </summary>
        public Size Scale
        {
            get
            {
                return scale;
            }
            set
            {
                scale = value;
            }
        }

        /// <summary>
        /// 切变矩阵
        /// </summary>
        public Size Shear
        {
            get
            {
                return shear;
            }
            set
            {
                shear = value;
            }
        }

        /// <summary>
        /// 是否是默认
        /// </summary>
        public bool IsIdentity
        {
            // Uses the Matrix's own identity test.
            get { return Matrix.IsIdentity; }
        }

        /// <summary>
        /// 变换矩阵
        /// </summary>
        public Matrix Matrix
        {
            get { return matrix; }
            set { matrix = value; }
        }

        /// <summary>
        /// 返回绘画属性字符串，单位矩阵时返回空字符串
        /// </summary>
        /// <returns></returns>
        public string ToAttr()
        {
            var str = string.Empty;
            // The identity matrix yields an empty string. Otherwise the matrix's ToString (M11,
            // M12, M21, M22, OffsetX, OffsetY) is wrapped in matrix(...). Example: a scale of 2
            // gives matrix(2,0,0,2,0,0) where the list separator is a comma.
            if (this.matrix != Matrix.Identity)
            {
                str = string.Format("matrix({0})", this.matrix);
            }
            return str;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public ShapeTransform Clone()
        {
            // Only Matrix is copied; the copy's translate, rotate, scale and shear start at their
            // initial values.
            return new ShapeTransform
            {
                Matrix = this.Matrix
            };
        }
    }
}
