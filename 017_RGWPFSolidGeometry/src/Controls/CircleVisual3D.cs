/*
 * Shows a static cylinder between Point1 and Point2, built with HelixToolkit's MeshBuilder into
 * the MainBands model. Each geometry dependency property registers OnGeometryDataChanged as its
 * change callback. GeometryChanged rebuilds the whole mesh from the current Point1, Point2, Radius
 * and ThetaDiv, while BrushChanged only swaps materials. The constructor runs both once, so the
 * visual has a material and a mesh before MainBands becomes its Visual3DModel.
 */
namespace RG.WPF.SolidGeometry.Controls
{
    using HelixToolkit.Wpf;
    using RG.WPF.SolidGeometry.Utils;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// 提供视觉上表示圆柱体的Visual3D对象
    /// </summary>
    public class CircleVisual3D : BaseVisual3D
    {

        /// <summary>
        /// 空间坐标点1属性
        /// </summary>
        private static readonly DependencyProperty Point1Property = DependencyPropertyEx.Register(nameof(Point1), new Point3D(0, 0, 0), new System.Action<CircleVisual3D, DependencyPropertyChangedEventArgs>(OnGeometryDataChanged));
        /// <summary>
        /// 空间坐标点2属性
        /// </summary>
        public static readonly DependencyProperty Point2Property = DependencyPropertyEx.Register(nameof(Point2), new Point3D(0, 0, 0), new System.Action<CircleVisual3D, DependencyPropertyChangedEventArgs>(OnGeometryDataChanged));
        /// <summary>
        /// 半径属性
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyPropertyEx.Register(nameof(Radius), 1d, new System.Action<CircleVisual3D, DependencyPropertyChangedEventArgs>(OnGeometryDataChanged));
        /// <summary>
        /// 首尾面剖分数属性
        /// </summary>
        public static readonly DependencyProperty ThetaDivProperty = DependencyPropertyEx.Register(nameof(ThetaDiv), 8, new System.Action<CircleVisual3D, DependencyPropertyChangedEventArgs>(OnGeometryDataChanged));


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
        /// 首尾面剖分数
        /// </summary>
        public int ThetaDiv
        {
            get => (int)GetValue(ThetaDivProperty);
            set => SetValue(ThetaDivProperty, value);
        }

        /// <summary>
        /// 模拟运算域
        /// </summary>
        public Operation Operation { get; set; }
        /// <summary>
        /// 历史数据记录
        /// </summary>
        public Recode<Vector3D[]> Recode { get; set; }

        /// <summary>
        /// 构造方法
        /// </summary>
        public CircleVisual3D()
        {
            this.BrushChanged();
            this.GeometryChanged();
            // The model is assigned last, once MainBands already carries both a material and a
            // geometry.
            this.Visual3DModel = this.MainBands;
        }

        public override void BrushChanged()
        {
            // Front faces use MainBrush with specular power 100 and full ambient. The back
            // material uses a transparent brush, so faces seen from inside do not show the colour.
            this.MainBands.Material = MaterialHelper.CreateMaterial(this.MainBrush, 100, 255);
            this.MainBands.BackMaterial = MaterialHelper.CreateMaterial(Brushes.Transparent, 100, 255);
        }

        public override void GeometryChanged()
        {
            MeshBuilder meshBuilder = new MeshBuilder();
            // A new builder each time means nothing from the previous mesh carries over. Radius is
            // passed as AddCylinder's size argument and ThetaDiv as its side count.
            meshBuilder.AddCylinder(this.Point1, this.Point2, this.Radius, this.ThetaDiv);
            // ToMesh(true) returns a frozen mesh, so every change here replaces the geometry
            // rather than editing it.
            this.MainBands.Geometry = meshBuilder.ToMesh(true);
        }
    }
}
