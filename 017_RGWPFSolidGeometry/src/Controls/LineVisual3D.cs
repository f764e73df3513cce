/*
 * Draws a straight segment from Point1 to Point2 as a cylinder. When Hotspot is set, it also draws
 * a second cylinder on the same axis that is four times as wide but fully transparent. Both meshes
 * sit in one Model3DGroup. Every dependency property routes its changes to OnGeometryDataChanged.
 * GeometryChanged rebuilds both meshes and BrushChanged rebuilds both materials.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    public class LineVisual3D : BaseVisual3D
    {
        #region Fields

        /// <summary>
        /// The point 1 property.
        /// </summary>
        private static readonly DependencyProperty Point1Property = DependencyPropertyEx.Register<Point3D, LineVisual3D>("Point1", new Point3D(0, 0, 0), (u, e) => OnGeometryDataChanged(u, e));

        /// <summary>
        /// Point1 and Point2 both default to the origin, so a new line has zero length until both
        /// ends are set.
        /// </summary>
        public Point3D Point1
        {
            get { return (Point3D)GetValue(Point1Property); }
            set { SetValue(Point1Property, value); }
        }

        /// <summary>
        /// The point 2 property.
        /// </summary>
        public static readonly DependencyProperty Point2Property = DependencyPropertyEx.Register<Point3D, LineVisual3D>("Point2", new Point3D(0, 0, 0), (u, e) => OnGeometryDataChanged(u, e));

        public Point3D Point2
        {
            get { return (Point3D)GetValue(Point2Property); }
            set { SetValue(Point2Property, value); }
        }

        /// <summary>
        /// The radius property.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyPropertyEx.Register<double, LineVisual3D>(
            "Radius", 1d, (u, e) => OnGeometryDataChanged(u, e));
        /// <summary>
        /// The theta div property.
        /// </summary>
        public static readonly DependencyProperty ThetaDivProperty = DependencyPropertyEx.Register<int, LineVisual3D>(
            "ThetaDiv", 8, (u, e) => OnGeometryDataChanged(u, e));

        /// <summary>
        /// This is the cylinder radius in model units, and the hotspot cylinder uses four times it,
        /// so the default 1 gives a hotspot of radius 4. ThetaDiv, which defaults to 8, is the side
        /// segment count passed to both cylinders.
        /// </summary>
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        ///   Gets or sets the theta div.
        /// </summary>
        public int ThetaDiv
        {
            get { return (int)GetValue(ThetaDivProperty); }
            set { SetValue(ThetaDivProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so a new line carries no hotspot; it goes to the same change handler
        /// as the shape properties.
        /// </summary>
        public static readonly DependencyProperty HotspotProperty = DependencyPropertyEx.Register<bool, LineVisual3D>(
            "Hotspot", false, (u, e) => OnGeometryDataChanged(u, e));

        public bool Hotspot
        {
            get { return (bool)GetValue(HotspotProperty); }
            set { SetValue(HotspotProperty, value); }
        }
        public bool InOperating { get; set; }

        /// <summary>
        /// The hotspot bands.
        /// </summary>
        private readonly GeometryModel3D HotspotBands = new GeometryModel3D();

        #endregion

        #region Public Members

        /// <summary>
        /// Initializes a new instance of the <see cref="LineVisual3D"/> class.
        /// </summary>
        public LineVisual3D()
        {
            // Materials are set before the meshes, and both models are filled before they join the
            // group. MainBands comes from the base class and HotspotBands from a field
            // initializer, so both already exist here.
            BrushChanged();
            GeometryChanged();
            var group = new Model3DGroup();
            group.Children.Add(MainBands);
            group.Children.Add(HotspotBands);
            Visual3DModel = group;
        }

        #endregion

        /// <summary>
        /// Renders to the geometry changed.
        /// </summary>
        public override void GeometryChanged()
        {
            // 主线条
            var builder = new MeshBuilder();
            builder.AddCylinder(Point1, Point2, Radius, ThetaDiv);
            // ToMesh(true) freezes the mesh, so later changes assign a new mesh to Geometry
            // instead of editing this one.
            MainBands.Geometry = builder.ToMesh(true);
            // 用于鼠标hotspot标志
            var hotspotBuilder = new MeshBuilder();
            // With Hotspot off the builder stays empty, and the empty mesh keeps the hotspot model
            // in the group while drawing nothing. Example: Radius 0.5 with Hotspot on gives a
            // transparent cylinder of radius 2 around the visible one.
            if (Hotspot)
            {
                hotspotBuilder.AddCylinder(Point1, Point2, Radius * 4, ThetaDiv);
            }
            HotspotBands.Geometry = hotspotBuilder.ToMesh(true);
        }
        /// <summary>
        /// Renders to brush the changed.
        /// </summary>
        public override void BrushChanged()
        {
            // The same material object serves as back material, so the cylinder's faces render
            // from both sides.
            MainBands.Material = MaterialHelper.CreateMaterial(MainBrush, null, null, 1, 0, true);
            MainBands.BackMaterial = MainBands.Material;
            // Opacity 0 keeps the hotspot cylinder invisible while it stays part of the model.
            HotspotBands.Material = MaterialHelper.CreateMaterial(Brushes.Transparent.Color, 0);
            HotspotBands.BackMaterial = HotspotBands.Material;
        }
    }
}
