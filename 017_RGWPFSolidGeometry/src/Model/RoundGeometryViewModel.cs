using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Model
{
    /// <summary>
    /// What the cone and the cylinder share: XHeight is the radius and YHeight half the height;
    /// their round edges (rings of short dashes, the part away from the camera dashed) and
    /// straight outline edges; the faces unfold with Duration; faces and edges take the fill
    /// brush when clicked in Fill mode.
    /// </summary>
    public abstract class RoundGeometryViewModel : BaseGeometryViewModel
    {
        protected const int RingPoints = 32;

        /// <summary>
        /// The solid edges: outline lines and rings.
        /// </summary>
        public ObservableCollection<Visual3D> Annulus { get; } = new ObservableCollection<Visual3D>();

        /// <summary>
        /// The half-opacity dashed back halves of the rings, in Annulus's ring order.
        /// </summary>
        public ObservableCollection<Visual3D> DottedAnnulus { get; } = new ObservableCollection<Visual3D>();

        /// <summary>
        /// The points the view's size is worked out from.
        /// </summary>
        public abstract IEnumerable<Point3D> GetEdges();

        /// <summary>
        /// The unit direction from the solid toward the camera, or null before there is one.
        /// </summary>
        protected Vector3D? ToCamera()
        {
            if (IGeometry?.MainViewport == null || !IGeometry.MainViewport.TryGetOrthographicCamera(out OrthographicCamera camera))
            {
                return null;
            }
            Vector3D toCamera = -camera.LookDirection;
            toCamera.Normalize();
            return toCamera;
        }

        /// <summary>
        /// Points round the circle of the given radius at height y.
        /// </summary>
        protected IEnumerable<Point3D> Circle(double radius, double y, int count = 36)
        {
            for (int i = 0; i < count; i++)
            {
                double angle = 2 * Math.PI * i / count;
                yield return new Point3D(radius * Math.Cos(angle), y, radius * Math.Sin(angle));
            }
        }

        /// <summary>
        /// A ring of the given kind (AnnulusVisual3D.Type: 2 solid front, 3 dashed back).
        /// </summary>
        internal AnnulusVisual3D NewRing(string name, int type)
        {
            AnnulusVisual3D ring = new AnnulusVisual3D { Name = name, Type = type, Hotspot = type != 3, MainBrush = Brushes.Black, DefaultFill = Brushes.Black };
            if (type != 3)
            {
                ring.DownFunc = Edge_DownFunc;
                ring.MoveAction = Edge_MoveAction;
                ring.UpAction = Edge_UpAction;
            }
            return ring;
        }

        internal LineVisual3D NewLine(string name)
        {
            return new LineVisual3D
            {
                Name = name,
                MainBrush = Brushes.Black,
                DefaultFill = Brushes.Black,
                DownFunc = Edge_DownFunc,
                MoveAction = Edge_MoveAction,
                UpAction = Edge_UpAction
            };
        }

        internal T NewFace<T>(string name) where T : IDynamicVisual3D, new()
        {
            T face = new T { Name = name, ViewModel = this, DownFunc = Face_DownFunc, MoveAction = Face_MoveAction, UpAction = Face_UpAction };
            CacheAnimations.Add(face);
            Animations.Add(face);
            return face;
        }

        /// <summary>
        /// Lays a ring of radius at height y, its dashes along the circle.
        /// </summary>
        internal void UpdateRing(Visual3D visual, double radius, double y)
        {
            AnnulusVisual3D ring = (AnnulusVisual3D)visual;
            ring.Radius = LineRadius;
            ring.LineLength = 2 * Math.PI * radius / RingPoints;
            ObservableCollection<Quaternion> points = new ObservableCollection<Quaternion>();
            for (int i = 0; i < RingPoints; i++)
            {
                double angle = 2 * Math.PI * i / RingPoints;
                points.Add(new Quaternion(radius * Math.Cos(angle), y, radius * Math.Sin(angle), angle + Math.PI / 2));
            }
            ring.CirclePoints = points;
        }

        /// <summary>
        /// Dashes the ring's half away from the camera when the solid hides it (hidden), or draws
        /// the ring whole.
        /// </summary>
        internal static void UpdateRingSide(Visual3D visual, Vector3D toCamera, bool hidden)
        {
            AnnulusVisual3D ring = (AnnulusVisual3D)visual;
            double ratio = Math.Atan2(toCamera.Z, toCamera.X) / (2 * Math.PI);
            ring.ProximalRatio = ratio < 0 ? ratio + 1 : ratio;
            ring.DottedStatus = hidden;
        }

        protected override void OnDurationChanged()
        {
            foreach (IDynamicVisual3D face in CacheAnimations.OfType<IDynamicVisual3D>())
            {
                face.Duration = Duration;
            }
        }

        protected override void UndoRedoFill(Brush brush, string name)
        {
            foreach (BaseVisual3D part in Annulus.Concat(CacheAnimations).OfType<BaseVisual3D>())
            {
                if (part.Name == name)
                {
                    Paint(part, brush);
                }
            }
        }

        /// <summary>
        /// Gives a part its brush; an edge also colours its dashed twin and the faces it bounds.
        /// </summary>
        protected virtual void Paint(BaseVisual3D part, Brush brush)
        {
            part.MainBrush = part.DefaultFill = brush;
        }

        private bool Face_DownFunc(object obj)
        {
            return Mode == GeometryMode.Fill && FillBrush != null && FillType != FillType.Line && FillType != FillType.None;
        }

        private void Face_MoveAction(object obj, bool move)
        {
            Visual3DUtil.MoveAction(obj, FillBrush, move, out Brush brush);
        }

        private void Face_UpAction(object obj)
        {
            if (Visual3DUtil.UpAction(obj, FillBrush, PageColorChangeAction, IsExpand, IGeometry, Animations) && BrushUtil.IsNotTransparent(FillBrush))
            {
                Visual3D face = (Visual3D)obj;
                Animations.Remove(face);
                Animations.Insert(0, face);
            }
        }

        private bool Edge_DownFunc(object obj)
        {
            return Mode == GeometryMode.Fill && FillBrush != null && FillType != FillType.Page && FillType != FillType.None;
        }

        private void Edge_MoveAction(object obj, bool move)
        {
            Visual3DUtil.MoveAction(obj, FillBrush, move, out Brush brush);
        }

        private void Edge_UpAction(object obj)
        {
            Brush brush = FillBrush;
            if (Visual3DUtil.UpAction(obj, brush, LineColorChangeAction, IsExpand, IGeometry))
            {
                Paint((BaseVisual3D)obj, brush);
            }
        }
    }
}
