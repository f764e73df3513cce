/*
 * Draws a dashed line from Point1 to Point2 as a row of short tubes in the MainBands model, with
 * Radius as the tube size. Every geometry dependency property registers OnGeometryDataChanged as
 * its change callback. GeometryChanged rebuilds all dashes from scratch. BrushChanged makes an
 * opaque colour half transparent and applies it to both faces. The constructor calls both before
 * MainBands becomes the Visual3DModel.
 */
namespace RG.WPF.SolidGeometry.Controls
{
    using HelixToolkit.Wpf;
    using System;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    internal class IntervalLineVisual3D : BaseVisual3D
    {

        /// <summary>
        /// 空间坐标点1属性
        /// </summary>
        private static readonly DependencyProperty Point1Property = DependencyPropertyEx.Register(nameof(Point1), new Point3D(0, 0, 0), new System.Action<IntervalLineVisual3D, DependencyPropertyChangedEventArgs>(OnGeometryDataChanged));
        /// <summary>
        /// 空间坐标点2属性
        /// </summary>
        public static readonly DependencyProperty Point2Property = DependencyPropertyEx.Register(nameof(Point2), new Point3D(0, 0, 0), new System.Action<IntervalLineVisual3D, DependencyPropertyChangedEventArgs>(OnGeometryDataChanged));
        /// <summary>
        /// 半径属性
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyPropertyEx.Register(nameof(Radius), 0.02, new System.Action<IntervalLineVisual3D, DependencyPropertyChangedEventArgs>(OnGeometryDataChanged));
        /// <summary>
        /// 间距属性
        /// </summary>
        public static readonly DependencyProperty IntervalProperty = DependencyPropertyEx.Register(nameof(Interval), 0.1, new System.Action<IntervalLineVisual3D, DependencyPropertyChangedEventArgs>(OnGeometryDataChanged));

        /// <summary>
        /// 空间坐标点1
        /// </summary>
        public Point3D Point1
        {
            get => (Point3D)GetValue(Point1Property);
            set => SetValue(Point1Property, value);
        }
        /// <summary>
        /// 空间坐标点2
        /// </summary>
        public Point3D Point2
        {
            get => (Point3D)GetValue(Point2Property);
            set => SetValue(Point2Property, value);
        }
        /// <summary>
        /// 半径
        /// </summary>
        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }
        /// <summary>
        /// 间距
        /// </summary>
        public double Interval
        {
            get => (double)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        /// <summary>
        /// 构造方法
        /// </summary>
        public IntervalLineVisual3D()
        {
            this.BrushChanged();
            this.GeometryChanged();
            this.Visual3DModel = this.MainBands;
        }

        public override void BrushChanged()
        {
            // MainBrush is read as a SolidColorBrush, and only its colour is used.
            Color color = (MainBrush as SolidColorBrush).Color;
            // A fully opaque colour is replaced by the same RGB at alpha 127, about half. A colour
            // already below full opacity is left as set, so a second run keeps the 127 brush
            // unchanged.
            if (color.ScA == 1)
            {
                color.ScA = 0.5f;
                Color newColor = Color.FromArgb(127, color.R, color.G, color.B);
                this.MainBrush = new SolidColorBrush(newColor);
            }

            this.MainBands.Material = MaterialHelper.CreateMaterial(this.MainBrush, null, null, 1, 0);
            // Using the front material for the back makes the dashes look the same from either
            // side, which shows once they are see-through.
            this.MainBands.BackMaterial = this.MainBands.Material;
        }

        public override void GeometryChanged()
        {
            MeshBuilder meshBuilder = new MeshBuilder();
            decimal totalLength = new decimal((this.Point2.ToVector3D() - this.Point1.ToVector3D()).Length);
            decimal vx = new decimal(this.Point2.X - this.Point1.X);
            decimal vy = new decimal(this.Point2.Y - this.Point1.Y);
            decimal vz = new decimal(this.Point2.Z - this.Point1.Z);
            // A zero-length line yields no dashes and an empty mesh.
            if (totalLength > 0.0M)
            {
                decimal num = new decimal(this.Interval * 1.5);
                // count is the ceiling of length / (1.5·Interval). For example, length 1 and
                // Interval 0.1 give 1/0.15 = 6.67, truncated to 6, plus 1 for the remainder, so 7
                // periods of about 0.143 each.
                int count = (int)(totalLength / num) + (totalLength % num > 0.0M ? 1 : 0);
                var point1 = this.Point1.ToVector3D();
                for (int i = 0; i < count; i++)
                {
                    // Each period is 1/count of Point2 − Point1. The dash covers its first half
                    // and the second half is the gap, so in the example above both dash and gap
                    // are about 0.071.
                    var tempVector = new Vector3D((double)(vx / count), (double)(vy / count), (double)(vz / count));
                    var newVector = point1 + tempVector / 2.0;
                    // A dash end that lies farther from Point1 than the line's total length is
                    // clamped to Point2.
                    var point2 = (newVector - this.Point1.ToVector3D()).Length > (double)totalLength ? this.Point2 : newVector.ToPoint3D();
                    meshBuilder.AddCylinder(point1.ToPoint3D(), point2, this.Radius, 8);
                    point1 += tempVector;
                }
            }
            this.MainBands.Geometry = meshBuilder.ToMesh(true);
        }
    }
}
