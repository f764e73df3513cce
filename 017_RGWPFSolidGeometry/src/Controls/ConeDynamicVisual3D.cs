/*
 * Draws the side surface of a cone with apex (0, YHeight, 0) and base radius Radius at y =
 * -YHeight, and unrolls it into a flat circular sector as Duration goes from 0 to 1.
 * UpdateGeometry only calls DrawCone and stores its two meshes: the fill in MainBands and, when
 * ShowBorder is set, tube outlines in LineBands. DrawCone walks 91 rim points and pairs each with
 * the apex. It writes positions and triangle indices as text that the WPF converters parse.
 */
namespace RG.WPF.SolidGeometry.Controls
{
    using HelixToolkit.Wpf;
    using RG.WPF.SolidGeometry.Utils;
    using System;
    using System.Globalization;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// 绘制一个动态锥形的视觉Visual3D
    /// </summary>
    internal class ConeDynamicVisual3D : IDynamicVisual3D
    {
        protected override void UpdateGeometry(bool animation = false)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            MeshGeometry3D line;
            DrawCone(mesh, out line, animation);
            this.MainBands.Geometry = mesh;
            this.LineBands.Geometry = line;
        }

        #region 绘制一个锥形

        /// <summary>
        /// 绘制一个锥形
        /// </summary>
        /// <param name="rectangle">rectangle对象</param>
        /// <param name="line">line对象</param>
        /// <param name="animation">是否开启动画</param>
        private void DrawCone(MeshGeometry3D rectangle, out MeshGeometry3D line, bool animation = false)
        {
            MeshBuilder meshBuilder = new MeshBuilder();

            double halfHeigth = this.YHeight;
            double height = this.YHeight * 2;
            double radius = this.Radius;
            double alen = Math.Sqrt(radius * radius + height * height);
            // arctan is the angle between a slant line and the base. delta = arctan·Duration tilts
            // the rim, and alen·cosAngle is the current rim radius, which grows from Radius at
            // Duration 0 to the slant length alen at Duration 1.
            double arctan = Math.Atan(height / radius);
            //高度动画
            double delta = arctan * this.Duration;
            double cosAngle = Math.Cos(arctan - delta);
            double rotateCosAngle = Math.Cos(delta);
            double rotateSinAngle = Math.Sin(delta);
            // mirross is the sector's opening in radians, chosen so the arc length stays
            // 2π·Radius. It is 2π at Duration 0, a closed base circle, and 2π·Radius/alen at
            // Duration 1. For example, YHeight = Radius = 1 gives alen = √5 and about 2.81 rad.
            double mirross = (2 * Math.PI * radius) / (alen * cosAngle);
            string points = "";
            string indexs = "";


            #region 侧面
            //侧面 分割画
            double angle = 90;
            // Rim points are mirrored around i = 45. There, th = -π/2 puts the point at (0,
            // -YHeight, -Radius), on the slant line the surface unrolls onto. For i < 45, x is
            // flipped, so each half sweeps half of mirross.
            int mirrorPoint = (int)angle / 2;
            // oldPoint starts at the apex but is only read from i = 1, after step 0 has replaced
            // it.
            Point3D oldPoint = new Point3D(0, halfHeigth, 0);
            for (int i = 0; i <= angle; i++)
            {
                double th = -(Math.PI / 2) + mirross * (Math.Abs(mirrorPoint - i) / angle);
                double costh = Math.Cos(th);
                double sinth = Math.Sin(th);
                double x1 = alen * cosAngle * costh * (i < mirrorPoint ? (-1) : 1);
                double y1 = alen * cosAngle * rotateSinAngle * (1 + sinth);
                double z1 = alen * cosAngle * rotateCosAngle * (1 + sinth) - radius;

                // Each step appends the rim point at an even index and a copy of the apex at the
                // next odd index. Invariant culture keeps '.' as the decimal mark, so commas only
                // separate coordinates.
                points += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2} 0,{3},0 ", x1, y1 - halfHeigth, z1, halfHeigth);
                if (i >= 1)
                {
                    // Two triangles per step join rim points i − 1 and i through the apex copies
                    // at indices 2i − 1 and 2i + 1.
                    indexs += string.Format("{0},{1},{2} {3},{4},{5} ", i * 2 - 2, i * 2 - 1, i * 2 + 1, i * 2 - 2, i * 2 + 1, i * 2);
                }

                #region 外轮廓

                if (this.ShowBorder)
                {
                    // The two straight cut edges, from the apex to the first and last rim points,
                    // get tubes only once unrolling has begun. At Duration 0 those rim points
                    // coincide and the surface is still closed.
                    if (delta != 0)
                    {
                        if (i == 0 || i == angle)
                        {
                            meshBuilder.AddCylinder(new Point3D(0, halfHeigth, 0), new Point3D(x1, y1 - halfHeigth, z1), this.Diameter, 8);
                        }
                    }

                    if (i > 0)
                    {
                        meshBuilder.AddCylinder(oldPoint, new Point3D(x1, y1 - halfHeigth, z1), this.Diameter, 8);
                    }
                    oldPoint = new Point3D(x1, y1 - halfHeigth, z1);
                }

                #endregion
            }
            #endregion

            line = meshBuilder.ToMesh(true);

            // If the inside is hidden and MainBrush is transparent, the fill mesh stays empty, but
            // the outline is kept.
            if (this.ShowInner || !BrushUtil.IsTransparent(this.MainBrush))
            {
                rectangle.Positions = new Point3DCollectionConverter().ConvertFromString(points.Trim()) as Point3DCollection;
                rectangle.TriangleIndices = new Int32CollectionConverter().ConvertFromString(indexs.Trim()) as Int32Collection;
            }
        }

        #endregion

    }
}
