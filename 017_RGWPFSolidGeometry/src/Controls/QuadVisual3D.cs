/*
 * Draws a four-cornered face through Point1 to Point4, plus one cylinder along each edge when
 * BorderVisibility is set. The face and the four edges are five separate GeometryModel3D children
 * of one group. That lets the face take MainBrush while each edge takes its own brush from
 * LineBrush. BrushChanged rebuilds all five materials and then calls GeometryChanged, so any brush
 * change also rebuilds every mesh, including a change to the LineBrush collection.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Utils;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    public class QuadVisual3D : BaseVisual3D
    {
        /// <summary>
        /// Holds one brush per edge, in the order Point1-Point2, Point2-Point3, Point3-Point4,
        /// Point4-Point1. BrushChanged reads indexes 0 to 3, so the collection must keep at least
        /// four items or that call throws.
        /// </summary>
        public ObservableCollection<Brush> LineBrush { get; } = new ObservableCollection<Brush> { Brushes.Black, Brushes.Black, Brushes.Black, Brushes.Black };
        #region Fields

        /// <summary>
        /// The position property.
        /// </summary>
        public static readonly DependencyProperty Point1Property = DependencyPropertyEx.Register<Point3D, QuadVisual3D>("Point1", new Point3D(0, 0, 0), (u, e) => OnGeometryDataChanged(u, e));

        public Point3D Point1
        {
            get { return (Point3D)GetValue(Point1Property); }
            set { SetValue(Point1Property, value); }
        }

        /// <summary>
        /// Point2, Point3 and Point4 all default to (1, 0, 0) while Point1 defaults to the origin,
        /// so an unset quad collapses to a segment.
        /// </summary>
        public static readonly DependencyProperty Point2Property = DependencyPropertyEx.Register<Point3D, QuadVisual3D>("Point2", new Point3D(1, 0, 0), (u, e) => OnGeometryDataChanged(u, e));

        public Point3D Point2
        {
            get { return (Point3D)GetValue(Point2Property); }
            set { SetValue(Point2Property, value); }
        }

        /// <summary>
        /// The position property.
        /// </summary>
        public static readonly DependencyProperty Point3Property = DependencyPropertyEx.Register<Point3D, QuadVisual3D>("Point3", new Point3D(1, 0, 0), (u, e) => OnGeometryDataChanged(u, e));

        public Point3D Point3
        {
            get { return (Point3D)GetValue(Point3Property); }
            set { SetValue(Point3Property, value); }
        }
        /// <summary>
        /// The position property.
        /// </summary>
        public static readonly DependencyProperty Point4Property = DependencyPropertyEx.Register<Point3D, QuadVisual3D>("Point4", new Point3D(1, 0, 0), (u, e) => OnGeometryDataChanged(u, e));

        public Point3D Point4
        {
            get { return (Point3D)GetValue(Point4Property); }
            set { SetValue(Point4Property, value); }
        }

        /// <summary>
        /// The radius property.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyPropertyEx.Register<double, QuadVisual3D>(
            "Radius", 0d, (u, e) => OnGeometryDataChanged(u, e));

        /// <summary>
        /// Defaults to 0, so the edges have no width until Radius is set, even when
        /// BorderVisibility is true.
        /// </summary>
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// The border visibility property.
        /// </summary>
        public static readonly DependencyProperty BorderVisibilityProperty = DependencyPropertyEx.Register<bool, QuadVisual3D>(
            "BorderVisibility", false, (u, e) => OnGeometryDataChanged(u, e));

        public bool BorderVisibility
        {
            get { return (bool)GetValue(BorderVisibilityProperty); }
            set { SetValue(BorderVisibilityProperty, value); }
        }

        public static readonly DependencyProperty InnerVisibilityProperty = DependencyPropertyEx.Register<bool, QuadVisual3D>(
            "InnerVisibility", false, (u, e) => OnGeometryDataChanged(u, e));

        /// <summary>
        /// When true, the face mesh is built even if MainBrush is transparent. When false, a
        /// transparent MainBrush leaves the face with an empty mesh.
        /// </summary>
        public bool InnerVisibility
        {
            get { return (bool)GetValue(InnerVisibilityProperty); }
            set { SetValue(InnerVisibilityProperty, value); }
        }


        /// <summary>
        /// The line 1 bands.
        /// </summary>
        private readonly GeometryModel3D Line1Bands = new GeometryModel3D();
        /// <summary>
        /// The line 2 bands.
        /// </summary>
        private readonly GeometryModel3D Line2Bands = new GeometryModel3D();
        /// <summary>
        /// The line 3 bands.
        /// </summary>
        private readonly GeometryModel3D Line3Bands = new GeometryModel3D();
        /// <summary>
        /// The line 4 bands.
        /// </summary>
        private readonly GeometryModel3D Line4Bands = new GeometryModel3D();

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="QuadVisual3D"/> class.
        /// </summary>
        public QuadVisual3D()
        {
            // The face starts with one brush shared by DefaultFill and MainBrush, while the edges
            // start with the four black brushes from the LineBrush initializer.
            DefaultFill = MainBrush = BrushUtil.DefaultBrush;
            // Replacing, adding or removing any edge brush re-runs BrushChanged, and through it
            // the full geometry rebuild.
            LineBrush.CollectionChanged += new NotifyCollectionChangedEventHandler(LineBrushChanged);
            var group = new Model3DGroup();
            group.Children.Add(MainBands);
            group.Children.Add(Line1Bands);
            group.Children.Add(Line2Bands);
            group.Children.Add(Line3Bands);
            group.Children.Add(Line4Bands);
            // BrushChanged already ends with GeometryChanged, so the meshes exist after this call.
            // The group is assigned to Visual3DModel only after both steps.
            BrushChanged();

            GeometryChanged();
            Visual3DModel = group;
        }

        private void LineBrushChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            BrushChanged();
        }
        public override void BrushChanged()
        {
            MainBands.Material = MaterialHelper.CreateMaterial(MainBrush, null, null, 1, 0, true);
            MainBands.BackMaterial = MainBands.Material;
            // Each edge model gets its own material, and that material is reused as back material
            // so the cylinder shows from both sides.
            Line1Bands.Material = MaterialHelper.CreateMaterial(LineBrush[0], null, null, 1, 0, true);
            Line1Bands.BackMaterial = Line1Bands.Material;
            Line2Bands.Material = MaterialHelper.CreateMaterial(LineBrush[1], null, null, 1, 0, true);
            Line2Bands.BackMaterial = Line2Bands.Material;
            Line3Bands.Material = MaterialHelper.CreateMaterial(LineBrush[2], null, null, 1, 0, true);
            Line3Bands.BackMaterial = Line3Bands.Material;
            Line4Bands.Material = MaterialHelper.CreateMaterial(LineBrush[3], null, null, 1, 0, true);
            Line4Bands.BackMaterial = Line4Bands.Material;
            // The face is drawn only when MainBrush is not transparent (or InnerVisibility is
            // set), so a brush change must also redo the geometry.
            GeometryChanged();
        }
        public override void GeometryChanged()
        {
            // 主体部分
            var builder = new MeshBuilder(false, true, false);
            // The builders generate texture coordinates but no normals. The coordinates map Point1
            // to the brush's lower-left, Point2 to lower-right, Point3 to upper-right and Point4
            // to upper-left, because WPF's v axis grows downward. Example: corners (0,0,0),
            // (1,0,0), (1,1,0), (0,1,0) show an image brush upright when seen from +Z with +Y up.
            if (InnerVisibility || !BrushUtil.IsTransparent(MainBrush))
                builder.AddQuad(Point1, Point2, Point3, Point4
                    , new System.Windows.Point(0, 1), new System.Windows.Point(1, 1), new System.Windows.Point(1, 0), new System.Windows.Point(0, 0));
            // ToMesh(false) leaves the mesh unfrozen. An empty builder yields an empty mesh, which
            // hides the face without removing its model.
            MainBands.Geometry = builder.ToMesh(false);
            // 线条部分
            var line1Builder = new MeshBuilder(false, true, false);
            var line2Builder = new MeshBuilder(false, true, false);
            var line3Builder = new MeshBuilder(false, true, false);
            var line4Builder = new MeshBuilder(false, true, false);
            // Each edge has its own builder and model so LineBrush can color the edges one by one.
            // The four cylinders form a closed loop ending at Point1, each with 8 side segments.
            // With BorderVisibility off, all four edge meshes are empty.
            if (BorderVisibility)
            {
                line1Builder.AddCylinder(Point1, Point2, Radius, 8);
                line2Builder.AddCylinder(Point2, Point3, Radius, 8);
                line3Builder.AddCylinder(Point3, Point4, Radius, 8);
                line4Builder.AddCylinder(Point4, Point1, Radius, 8);
            }
            Line1Bands.Geometry = line1Builder.ToMesh(false);
            Line2Bands.Geometry = line2Builder.ToMesh(false);
            Line3Bands.Geometry = line3Builder.ToMesh(false);
            Line4Bands.Geometry = line4Builder.ToMesh(false);
        }
    }
}
