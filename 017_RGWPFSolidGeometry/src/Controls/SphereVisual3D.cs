/*
 * Draws a sphere at Position with an optional transparent hotspot sphere, and turns pointer drags
 * into changes of Value along the axis Direction. Down fixes a drag plane that contains the axis
 * and faces the camera, then records the starting point on the axis. Each Move made while the
 * mouse is captured projects the pointer onto that plane and then onto the axis, and adds the
 * distance moved, scaled by Direction, to Value. Down must run before Move, because Move reuses
 * the HitPlaneNormal and lastPoint that Down sets.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    public class SphereVisual3D : BaseVisual3D
    {
        #region Fields

        /// <summary>
        /// The position property.
        /// </summary>
        public static readonly DependencyProperty PositionProperty = DependencyPropertyEx.Register<Point3D, SphereVisual3D>(
            "Position", new Point3D(0, 0, 0), (u, e) => OnGeometryDataChanged(u, e));


        public Point3D Position
        {
            get { return (Point3D)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        /// <summary>
        /// The radius property.
        /// </summary>
        public static readonly DependencyProperty RadiusProperty = DependencyPropertyEx.Register<double, SphereVisual3D>(
            "Radius", 1d, (u, e) => OnGeometryDataChanged(u, e));

        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }

        /// <summary>
        /// The hotspot property.
        /// </summary>
        public static readonly DependencyProperty HotspotProperty = DependencyPropertyEx.Register<bool, SphereVisual3D>(
            "Hotspot", true, (u, e) => OnGeometryDataChanged(u, e));

        public bool Hotspot
        {
            get { return (bool)GetValue(HotspotProperty); }
            set { SetValue(HotspotProperty, value); }
        }

        /// <summary>
        /// The direction property.
        /// </summary>
        public static DependencyProperty DirectionProperty = DependencyPropertyEx.Register<Vector3D, SphereVisual3D>(
            "Direction", new Vector3D(), (u, e) => OnGeometryDataChanged(u, e));

        /// <summary>
        /// Given in local coordinates, its length scales how fast Value changes. The default zero
        /// vector leaves no usable drag axis.
        /// </summary>
        public Vector3D Direction
        {
            get { return (Vector3D)GetValue(DirectionProperty); }
            set { SetValue(DirectionProperty, value); }
        }

        /// <summary>
        /// The value property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(double), typeof(SphereVisual3D), new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Binds two-way by default, so amounts added by Move flow back to a bound source. It has
        /// no change callback, so setting it does not rebuild the geometry.
        /// </summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Operation Operation { get; set; }
        public Recode<Vector3D> Recode { get; set; }

        public bool InOperating { get; set; }

        /// <summary>
        /// The hotspot bands.
        /// </summary>
        private readonly GeometryModel3D HotspotBands = new GeometryModel3D();

        /// <summary>
        /// Null when the viewport's camera is not a ProjectionCamera, and Down reads LookDirection
        /// from it directly.
        /// </summary>
        public ProjectionCamera Camera => ParentViewport.Camera as ProjectionCamera;

        /// <summary>
        /// Set once by Down and read by every Move, so the plane stays fixed for the whole drag
        /// even if the camera turns.
        /// </summary>
        private Vector3D HitPlaneNormal { get; set; }

        private System.Windows.Controls.Viewport3D ParentViewport => Visual3DHelper.GetViewport3D(this);

        /// <summary>
        /// The last point on the drag axis, in local coordinates. Move measures each step from it
        /// and then replaces it.
        /// </summary>
        private Point3D lastPoint;

        #endregion

        #region Public Members

        /// <summary>
        /// Initializes a new instance of the <see cref="SphereVisual3D"/> class.
        /// </summary>
        public SphereVisual3D()
        {
            BrushChanged();
            GeometryChanged();
            var group = new Model3DGroup();
            group.Children.Add(MainBands);
            group.Children.Add(HotspotBands);
            Visual3DModel = group;
        }

        #endregion

        public void Down(Point? p = null)
        {
            var worldDirection = this.ToWorld(Direction);
            var worldDirectionNormal = Vector3D.CrossProduct(Camera.LookDirection, worldDirection);
            var worldPosition = this.ToWorld(Position);

            // The double cross product leaves the part of the look direction perpendicular to the
            // axis, so the plane contains the axis and faces the camera as much as it can.
            // Example: LookDirection (0,0,-1) and axis (1,0,0) give (0,-1,0) and then normal
            // (0,0,1). A zero axis, or one parallel to the look direction, gives a zero normal.
            this.HitPlaneNormal = Vector3D.CrossProduct(worldDirectionNormal, worldDirection);

            if (p == null)
                p = Mouse.GetPosition(ParentViewport);
            var hitpoint = this.GetNearestPoint(p.Value, worldPosition, this.HitPlaneNormal);
            // If the pointer cannot be placed on the plane, lastPoint keeps its earlier value and
            // the next Move measures from it.
            if (hitpoint == null)
                return;
            var localhit = this.ToLocal(hitpoint.Value);
            lastPoint = localhit;
        }

        public void Move(Point? p = null)
        {
            // Does nothing unless this visual already holds mouse capture; nothing here takes
            // capture.
            if (IsMouseCaptured)
            {
                var worldPosition = this.ToWorld(Position);

                if (p == null)
                    p = Mouse.GetPosition(ParentViewport);
                var hitpoint = this.GetNearestPoint(p.Value, worldPosition, this.HitPlaneNormal);
                if (hitpoint == null)
                    return;
                var localhit = this.ToLocal(hitpoint.Value);
                bool flag = true;
                // When Value is exactly 4, it changes only while the hit lies below Position on at
                // least one coordinate. Example: Position (0,0,0), Direction (1,0,0), Value 4: a
                // hit at (0.5,0,0) leaves Value at 4, while a hit at (-0.3,0,0) after lastPoint
                // (0,0,0) lowers it to 3.7.
                if (Value == 4)
                {
                    flag = false;
                    var deltaS = localhit - Position;
                    if (deltaS.X != 0 && deltaS.X < 0)
                    {
                        flag = true;
                    }
                    if (deltaS.Y != 0 && deltaS.Y < 0)
                    {
                        flag = true;
                    }
                    if (deltaS.Z != 0 && deltaS.Z < 0)
                    {
                        flag = true;
                    }
                }
                if (flag)
                {
                    // Both points lie on the axis, so the dot product is the signed distance moved
                    // times Direction's length. Example: Direction (0,2,0) and a move of 0.5 along
                    // +Y add 1.0.
                    var deltaChange = this.ToLocal(hitpoint.Value) - lastPoint;

                    Value += Vector3D.DotProduct(deltaChange, Direction);
                }
                // lastPoint is updated even when the change was skipped, so motion made while
                // Value is held at 4 is dropped rather than saved up.
                hitpoint = this.GetNearestPoint(p.Value, worldPosition, this.HitPlaneNormal);
                if (hitpoint != null)
                {
                    this.lastPoint = this.ToLocal(hitpoint.Value);
                }
            }
        }

        /// <summary>
        /// Maps a screen point onto the drag plane, then to the nearest point on the world-space
        /// axis through Position along Direction. Returns null when the plane cannot be hit.
        /// </summary>
        private Point3D? GetNearestPoint(Point position, Point3D hitPlaneOrigin, Vector3D hitPlaneNormal)
        {
            var hitPlanePoint = this.GetHitPlanePoint(position, hitPlaneOrigin, hitPlaneNormal);
            if (hitPlanePoint == null)
                return null;
            var ray = new Ray3D(this.ToWorld(this.Position), this.ToWorld(this.Direction));
            return ray.GetNearest(hitPlanePoint.Value);
        }
        /// <summary>
        /// Virtual so a subclass can change how a screen point lands on the plane. This version
        /// uses the viewport's unprojection.
        /// </summary>
        protected virtual Point3D? GetHitPlanePoint(Point p, Point3D hitPlaneOrigin, Vector3D hitPlaneNormal)
        {
            return Viewport3DHelper.UnProject(this.ParentViewport, p, hitPlaneOrigin, hitPlaneNormal);
        }

        /// <summary>
        /// Renders to the geometry changed.
        /// </summary>
        public override void GeometryChanged()
        {
            // 主线条
            var builder = new MeshBuilder();
            builder.AddSphere(Position, Radius);

            // 用于鼠标hotspot标志
            var hotspotBuilder = new MeshBuilder();
            if (Hotspot)
            {
                // The hotspot sphere has a fixed radius of 0.12 whatever Radius is, so at the
                // default Radius 1 it lies wholly inside the visible sphere.
                hotspotBuilder.AddSphere(Position, 0.12);
            }

            MainBands.Geometry = builder.ToMesh(true);
            HotspotBands.Geometry = hotspotBuilder.ToMesh(true);
        }
        /// <summary>
        /// Renders to brush the changed.
        /// </summary>
        public override void BrushChanged()
        {
            MainBands.Material = MaterialHelper.CreateMaterial(MainBrush, null, null, 1, 0, true);
            MainBands.BackMaterial = MainBands.Material;
            HotspotBands.Material = MaterialHelper.CreateMaterial(Brushes.Transparent.Color, 0);
            HotspotBands.BackMaterial = HotspotBands.Material;
        }
    }
}
