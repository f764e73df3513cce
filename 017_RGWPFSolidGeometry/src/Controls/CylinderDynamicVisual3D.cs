/*
 * Draws the side of a cylinder of radius Radius between y = -YHeight and y = YHeight. As Duration
 * goes from 0 to 1, it unrolls the side into a flat rectangle lying against z = -Radius.
 * UpdateGeometry passes Duration to DrawCylinder as delta and stores the fill mesh in MainBands
 * and the tube outline in LineBands. DrawCylinder bends the surface into an ever wider arc whose
 * length stays 2π·Radius. It writes positions and indices as text parsed by WPF's converters.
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
    /// 绘制一个动态圆柱的视觉Visual3D
    /// </summary>
    internal class CylinderDynamicVisual3D : IDynamicVisual3D
    {
        protected override void UpdateGeometry(bool animation = false)
        {
            MeshGeometry3D mesh = new MeshGeometry3D();
            MeshGeometry3D line;
            DrawCylinder(mesh, out line, this.Duration, animation);
            this.MainBands.Geometry = mesh;
            this.LineBands.Geometry = line;
        }

        #region 绘制一个圆柱

        /// <summary>
        /// 绘制一个圆柱
        /// </summary>
        /// <param name="cylinder">cylinder对象</param>
        /// <param name="line">line对象</param>
        /// <param name="delta">在一个动画上下文当前迭代的指定百分比的进度值</param>
        /// <param name="animation">是否开启动画</param>
        private void DrawCylinder(MeshGeometry3D cylinder, out MeshGeometry3D line, double delta, bool animation = false)
        {
            MeshBuilder meshBuilder = new MeshBuilder();
            string points = "";
            string indexs = "";

            // At delta = 1 the curl radius Radius/(1 − delta) would divide by zero. From 1 on, the
            // unrolled state is drawn directly as a 2π·Radius by 2·YHeight rectangle with its four
            // edges.
            if (delta >= 1)
            {
                points += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2} {3},{4},{5} ", Math.PI * Radius, -YHeight, -Radius, -Math.PI * Radius, -YHeight, -Radius);
                points += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2} {3},{4},{5}", -Math.PI * Radius, YHeight, -Radius, Math.PI * Radius, YHeight, -Radius);
                // Corners go bottom-right, bottom-left, top-left, top-right, and the two triangles
                // split the quad along the diagonal from index 0 to 2.
                indexs += "0,1,2 2,3,0";

                meshBuilder.AddCylinder(new Point3D(Math.PI * Radius, -YHeight, -Radius), new Point3D(-Math.PI * Radius, -YHeight, -Radius), this.Diameter, 8);
                meshBuilder.AddCylinder(new Point3D(-Math.PI * Radius, -YHeight, -Radius), new Point3D(-Math.PI * Radius, YHeight, -Radius), this.Diameter, 8);
                meshBuilder.AddCylinder(new Point3D(-Math.PI * Radius, YHeight, -Radius), new Point3D(Math.PI * Radius, YHeight, -Radius), this.Diameter, 8);
                meshBuilder.AddCylinder(new Point3D(Math.PI * Radius, YHeight, -Radius), new Point3D(Math.PI * Radius, -YHeight, -Radius), this.Diameter, 8);
            }
            else
            {
                double cx = 0, cy = 0;
                for (int i = 0; i <= 360; i++)
                {
                    //角度转换为弧度
                    double angle = ((i - 180) / 180.0) * Math.PI;
                    // The arc has radius R' = Radius/(1 − delta) and centre (0, R' − Radius) in
                    // the x–z plane. It always touches (0, -Radius) at i = 180 and spans 2π(1 −
                    // delta) radians, which keeps its length at 2π·Radius. For example, delta =
                    // 0.5 gives R' = 2·Radius, with ends at x = ±2·Radius, z = Radius.
                    // rotateCosAngle holds the z coordinate and rotateSinAngle the x coordinate.
                    double rotateCosAngle = -(Radius * (1 / (1 - delta)) * (-1 + Math.Cos(angle * (1 - delta))) + Radius);
                    double rotateSinAngle = Radius * (1 / (1 - delta)) * Math.Sin(angle * (1 - delta));
                    // Each step adds the top point at index 2i and the bottom point at 2i + 1.
                    points += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2} ", rotateSinAngle, YHeight, rotateCosAngle);
                    points += string.Format(CultureInfo.InvariantCulture, "{0},{1},{2} ", rotateSinAngle, -YHeight, rotateCosAngle);

                    if (i >= 1)
                    {
                        // Two triangles per step fill the strip between columns i − 1 and i,
                        // giving 360 quads over the 361 columns.
                        indexs += string.Format("{0},{1},{2} {3},{4},{5} ", i * 2 - 2, i * 2 - 1, i * 2, i * 2 - 1, i * 2 + 1, i * 2);
                    }

                    #region 外轮廓

                    if (this.ShowBorder)
                    {
                        // The seam edges at the first and last column are drawn only once the
                        // surface has opened. At delta 0 both columns coincide.
                        if (delta != 0)
                        {
                            if (i == 0 || i == 360)
                            {
                                meshBuilder.AddCylinder(new Point3D(rotateSinAngle, YHeight, rotateCosAngle), new Point3D(rotateSinAngle, -YHeight, rotateCosAngle), this.Diameter, 8);
                            }
                        }

                        // The top and bottom arcs are traced from the previous column held in cx
                        // and cy (an x and a z value). Step 0 sets these before any segment uses
                        // them.
                        if (i >= 1)
                        {
                            //旋转的线
                            meshBuilder.AddCylinder(new Point3D(cx, YHeight, cy), new Point3D(rotateSinAngle, YHeight, rotateCosAngle), this.Diameter, 8);
                            meshBuilder.AddCylinder(new Point3D(cx, -YHeight, cy), new Point3D(rotateSinAngle, -YHeight, rotateCosAngle), this.Diameter, 8);
                        }
                        cx = rotateSinAngle;
                        cy = rotateCosAngle;
                    }

                    #endregion
                }
            }

            line = meshBuilder.ToMesh(true);

            // The fill is skipped only when the inside is hidden and MainBrush is transparent; the
            // outline is built either way.
            if (this.ShowInner || !BrushUtil.IsTransparent(this.MainBrush))
            {
                cylinder.Positions = new Point3DCollectionConverter().ConvertFromString(points.Trim()) as Point3DCollection;
                cylinder.TriangleIndices = new Int32CollectionConverter().ConvertFromString(indexs.Trim()) as Int32Collection;
            }
        }

        #endregion

    }
}
