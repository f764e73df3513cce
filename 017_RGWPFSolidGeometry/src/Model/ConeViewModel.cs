using RG.WPF.SolidGeometry.Controls;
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
    /// A cone: apex at (0, YHeight, 0), base circle of radius XHeight at -YHeight. Its faces are
    /// the side and the base (CacheAnimations 0 and 1), its edges the base ring (Annulus 0,
    /// "Annulus") and the two outline lines from the apex (LineAnnulus).
    /// </summary>
    public class ConeViewModel : RoundGeometryViewModel
    {
        /// <summary>
        /// The two outline lines from the apex to the base, where the side turns away from the
        /// camera.
        /// </summary>
        public ObservableCollection<Visual3D> LineAnnulus { get; } = new ObservableCollection<Visual3D>();

        public ConeViewModel()
        {
            NewFace<ConeDynamicVisual3D>("coneDynamic");
            NewFace<CircleDynamicVisual3D>("circleDynamic");
            Annulus.Add(NewRing("Annulus", 2));
            DottedAnnulus.Add(NewRing("DottedAnnulus", 3));
            LineAnnulus.Add(NewLine("line0"));
            LineAnnulus.Add(NewLine("line1"));
            UpdateGeometry();
        }

        public override IEnumerable<Point3D> GetEdges()
        {
            return new[] { new Point3D(0, YHeight, 0) }.Concat(Circle(XHeight, -YHeight));
        }

        public override void UpdateGeometryVisiblity()
        {
            Vector3D? direction = ToCamera();
            if (IsExpand || direction == null)
            {
                return;
            }
            Vector3D toCamera = direction.Value;
            // The base's far half is hidden when the camera looks from above the base.
            bool hidden = toCamera.Y > 0;
            UpdateRingSide(Annulus[0], toCamera, hidden);
            UpdateRingSide(DottedAnnulus[0], toCamera, hidden);
            // The outline lines touch the base where the side's normal is square to the view:
            // cos(theta - phi) = -R * y / (H * sqrt(x^2 + z^2)).
            double flat = Math.Sqrt(toCamera.X * toCamera.X + toCamera.Z * toCamera.Z);
            double height = YHeight * 2;
            double cos = flat < 1e-9 ? 2 : -XHeight * toCamera.Y / (height * flat);
            Visibility visibility = Math.Abs(cos) <= 1 ? Visibility.Visible : Visibility.Collapsed;
            double phi = Math.Atan2(toCamera.Z, toCamera.X);
            double spread = Math.Abs(cos) <= 1 ? Math.Acos(cos) : 0;
            for (int i = 0; i < LineAnnulus.Count; i++)
            {
                double theta = phi + (i == 0 ? spread : -spread);
                LineVisual3D line = (LineVisual3D)LineAnnulus[i];
                line.Point1 = new Point3D(0, YHeight, 0);
                line.Point2 = new Point3D(XHeight * Math.Cos(theta), -YHeight, XHeight * Math.Sin(theta));
                line.Radius = LineRadius;
                line.Visibility = visibility;
            }
        }

        protected override void OnHeightChanged()
        {
            UpdateGeometry();
        }

        protected override void UpdateGeometry()
        {
            foreach (IDynamicVisual3D face in CacheAnimations.OfType<IDynamicVisual3D>())
            {
                face.Radius = XHeight;
                face.YHeight = YHeight;
            }
            UpdateRing(Annulus[0], XHeight, -YHeight);
            UpdateRing(DottedAnnulus[0], XHeight, -YHeight);
            UpdateScale();
            UpdateGeometryVisiblity();
        }

        protected override void UndoRedoFill(Brush brush, string name)
        {
            base.UndoRedoFill(brush, name);
            foreach (BaseVisual3D line in LineAnnulus.OfType<BaseVisual3D>().Where(l => l.Name == name))
            {
                Paint(line, brush);
            }
        }

        protected override void Paint(BaseVisual3D part, Brush brush)
        {
            base.Paint(part, brush);
            if (part == Annulus[0])
            {
                ((BaseVisual3D)DottedAnnulus[0]).MainBrush = ((BaseVisual3D)DottedAnnulus[0]).DefaultFill = brush;
                foreach (IDynamicVisual3D face in CacheAnimations.OfType<IDynamicVisual3D>())
                {
                    face.LineBrush = brush;
                }
            }
        }
    }
}
