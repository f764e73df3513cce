/*
 * Draws a flat disc of radius Radius at height YHeight and swings it by Angle times Duration
 * degrees about a line parallel to the X axis through its rim point (0, YHeight, -Radius). Any
 * change to Angle rebuilds two meshes: a triangle fan for the face in MainBands, and an optional
 * chain of rim tubes in LineBands.
 */
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 动态旋转的圆面
    /// </summary>
    class CircleDynamic2Visual3D : IDynamicVisual3D
    {
        public static readonly DependencyProperty AngleProperty =
             DependencyPropertyEx.Register<double, CircleDynamic2Visual3D>(nameof(Angle), 0.0,
             (s, e) =>
             {
                 s.UpdateGeometry(true);
             });
        public double Angle
        {
            get { return (double)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        /// <summary>
        /// Fresh meshes replace the old ones on every call, turned by Angle × Duration degrees; for
        /// example, Angle 0.5 with Duration 180 gives 90.
        /// </summary>
        protected override void UpdateGeometry(bool animation = false)
        {
            MeshGeometry3D circle = new MeshGeometry3D();
            MeshGeometry3D line;
            DrawCircle(circle, out line, Angle * Duration, animation);
            MainBands.Geometry = circle;
            LineBands.Geometry = line;
        }
        private void DrawCircle(MeshGeometry3D circle, out MeshGeometry3D line, double delta, bool animation = false)
        {
            var builder = new MeshBuilder();
            var Xo = 0.0;
            var Zo = 0.0;
            var Height = YHeight;
            var Degree = -Radius;

            // Height equals YHeight, so each point is only turned about the hinge; with delta 90,
            // rc is 0 and rs is -1, giving y = YHeight + z + Radius and z = -Radius, which stands
            // the disc upright.
            var rc = Math.Cos(-delta * Math.PI / 180);
            var rs = Math.Sin(-delta * Math.PI / 180);

            var strIndics = "";
            var p0 = new Point3D();
            Point3DCollection points = new Point3DCollection();

            for (int i = 0; i <= 360; i += 1)
            {
                var x = Xo + Radius * Math.Cos(i * Math.PI / 180);
                var z = Zo + Radius * Math.Sin(i * Math.PI / 180);

                // The centre is stored once as index 0, the hub of the fan; rim points take
                // indices 1 to 361, and degree 360 repeats degree 0 to close the circle.
                if (i == 0)
                {
                    points.Add(new Point3D(Xo, Height + (YHeight - Height) * rc - (Zo - Degree) * rs, Degree + (YHeight - Height) * rs + (Zo - Degree) * rc));
                }
                var p1 = new Point3D(x, Height + (YHeight - Height) * rc - (z - Degree) * rs, Degree + (YHeight - Height) * rs + (z - Degree) * rc);
                points.Add(p1);
                strIndics += $"0,{i},{i + 1} ";
                if (ShowBorder)
                {
                    if (i > 0)
                    {
                        builder.AddCylinder(p0, p1, Diameter, 8);
                    }
                    p0 = p1;
                }
            }
            line = builder.ToMesh(true);
            // If ShowInner is off and MainBrush is transparent, the face mesh stays empty and only
            // the rim tubes show.
            if (ShowInner || !BrushUtil.IsTransparent(MainBrush))
            {
                circle.Positions = points;
                circle.TriangleIndices = new Int32CollectionConverter().ConvertFromString(strIndics.Trim()) as Int32Collection;
            }
        }

    }
}
