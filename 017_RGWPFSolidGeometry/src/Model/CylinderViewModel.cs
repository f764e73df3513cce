using RG.WPF.SolidGeometry.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Model
{
    /// <summary>
    /// A cylinder of radius XHeight from -YHeight to YHeight. Its faces are the side, the bottom
    /// and the top (CacheAnimations 0 to 2); its edges the two outline lines (Annulus 0 and 1),
    /// the bottom and top rings (Annulus 2 "downAnnulu", 3 "upAnnulu") and their dashed back
    /// halves (DottedAnnulus 0 and 1).
    /// </summary>
    public class CylinderViewModel : RoundGeometryViewModel
    {
        public CylinderViewModel()
        {
            NewFace<CylinderDynamicVisual3D>("cylinderDynamic");
            NewFace<CircleDynamic2Visual3D>("downCircleDynamic").Angle = 90;
            NewFace<CircleDynamic2Visual3D>("upCircleDynamic").Angle = -90;
            Annulus.Add(NewLine("line0"));
            Annulus.Add(NewLine("line1"));
            Annulus.Add(NewRing("downAnnulu", 2));
            Annulus.Add(NewRing("upAnnulu", 2));
            DottedAnnulus.Add(NewRing("downDottedAnnulu", 3));
            DottedAnnulus.Add(NewRing("upDottedAnnulu", 3));
            UpdateGeometry();
        }

        public override IEnumerable<Point3D> GetEdges()
        {
            return Circle(XHeight, -YHeight).Concat(Circle(XHeight, YHeight));
        }

        public override void UpdateGeometryVisiblity()
        {
            Vector3D? direction = ToCamera();
            if (IsExpand || direction == null)
            {
                return;
            }
            Vector3D toCamera = direction.Value;
            // Seen from above, the bottom ring's far half is behind the side; from below, the
            // top ring's.
            UpdateRingSide(Annulus[2], toCamera, toCamera.Y > 0);
            UpdateRingSide(DottedAnnulus[0], toCamera, toCamera.Y > 0);
            UpdateRingSide(Annulus[3], toCamera, toCamera.Y < 0);
            UpdateRingSide(DottedAnnulus[1], toCamera, toCamera.Y < 0);
            // The outline lines stand where the side turns away from the view.
            double phi = Math.Atan2(toCamera.Z, toCamera.X);
            bool side = Math.Abs(toCamera.Y) < 1 - 1e-9;
            for (int i = 0; i < 2; i++)
            {
                double theta = phi + (i == 0 ? Math.PI / 2 : -Math.PI / 2);
                LineVisual3D line = (LineVisual3D)Annulus[i];
                line.Point1 = new Point3D(XHeight * Math.Cos(theta), YHeight, XHeight * Math.Sin(theta));
                line.Point2 = new Point3D(XHeight * Math.Cos(theta), -YHeight, XHeight * Math.Sin(theta));
                line.Radius = LineRadius;
                line.Visibility = side ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected override void OnHeightChanged()
        {
            UpdateGeometry();
        }

        protected override void UpdateGeometry()
        {
            IDynamicVisual3D[] faces = CacheAnimations.OfType<IDynamicVisual3D>().ToArray();
            foreach (IDynamicVisual3D face in faces)
            {
                face.Radius = XHeight;
                face.YHeight = YHeight;
            }
            // The bottom lid turns about its own edge, so it is drawn at -YHeight.
            faces[1].YHeight = -YHeight;
            UpdateRing(Annulus[2], XHeight, -YHeight);
            UpdateRing(DottedAnnulus[0], XHeight, -YHeight);
            UpdateRing(Annulus[3], XHeight, YHeight);
            UpdateRing(DottedAnnulus[1], XHeight, YHeight);
            UpdateScale();
            UpdateGeometryVisiblity();
        }

        protected override void Paint(BaseVisual3D part, Brush brush)
        {
            base.Paint(part, brush);
            int ring = Annulus.IndexOf(part) - 2;
            if (ring >= 0)
            {
                BaseVisual3D dotted = (BaseVisual3D)DottedAnnulus[ring];
                dotted.MainBrush = dotted.DefaultFill = brush;
                ((IDynamicVisual3D)CacheAnimations[ring + 1]).LineBrush = brush;
            }
        }
    }
}
