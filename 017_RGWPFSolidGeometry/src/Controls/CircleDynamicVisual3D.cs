/*
 * Builds a disc of radius Radius that lies flat at y = -YHeight when Duration is 0 and tilts about
 * the line where its rim touches z = -Radius as Duration changes. The result is a filled fan mesh
 * in MainBands and a tube outline in LineBands. UpdateGeometry turns Duration into a tilt angle in
 * degrees and hands it to DrawCircle. DrawCircle computes the 361 rim points, the fan indices and,
 * when ShowBorder is set, the outline tubes in one pass.
 */
namespace RG.WPF.SolidGeometry.Controls
{
    using HelixToolkit.Wpf;
    using RG.WPF.SolidGeometry.Utils;
    using System;
    using System.Windows.Media;
    using System.Windows.Media.Media3D;

    /// <summary>
    /// 绘制一个动态环的视觉Visual3D
    /// </summary>
    internal class CircleDynamicVisual3D : IDynamicVisual3D
    {
        protected override void UpdateGeometry(bool animation = false)
        {
            // The tilt is (atan(YHeight/Radius)/π − 1)·180·Duration degrees. For example, YHeight
            // = Radius gives (0.25 − 1)·180 = −135 at Duration 1, and 0 at Duration 0, where the
            // disc stays flat.
            double delta = (Math.Atan(this.YHeight / this.Radius) / Math.PI - 1) * 180 * this.Duration;
            MeshGeometry3D mesh = new MeshGeometry3D();
            MeshGeometry3D line;
            DrawCircle(mesh, out line, delta, animation);
            this.MainBands.Geometry = mesh;
            this.LineBands.Geometry = line;
        }

        #region 绘制一个环

        /// <summary>
        /// 绘制一个环
        /// </summary>
        /// <param name="circle">circle对象</param>
        /// <param name="line">line对象</param>
        /// <param name="delta">在一个动画上下文当前迭代的指定百分比的进度值</param>
        /// <param name="animation">是否开启动画</param>
        private void DrawCircle(MeshGeometry3D circle, out MeshGeometry3D line, double delta, bool animation = false)
        {
            MeshBuilder meshBuilder = new MeshBuilder();

            double halfHeigth = YHeight;
            double x2 = 0, y2 = 0;

            // The rotation is about the axis y = -YHeight, z = -Radius, which is the disc's
            // tangent line at its rim point y1 = -Radius. That rim point stays in place while the
            // rest of the disc turns by -delta degrees.
            double minY = -halfHeigth, minZ = -Radius;
            double rotateCosAngle = Math.Cos(-delta * Math.PI / 180);
            double rotateSinAngle = Math.Sin(-delta * Math.PI / 180);
            // This string collects "0,i,i+1" triples. Vertex 0 is the centre, added only at i ==
            // 0, and the rim point of step i sits at index i + 1, so the triples fan around the
            // centre and close at 360°.
            string index = "";

            Point3D oldPoint = default(Point3D);
            Point3DCollection positions = new Point3DCollection();
            for (int i = 0; i <= 360; i++)
            {
                double x1 = x2 + this.Radius * Math.Cos(i * Math.PI / 180);
                double y1 = y2 + this.Radius * Math.Sin(i * Math.PI / 180);

                // With y2 = 0, this sends the centre (0, -YHeight, 0) through the same rotation as
                // the rim, so the hub stays in the disc's plane.
                double rotateY1 = minY + (-halfHeigth - minY) * rotateCosAngle - (y2 - minZ) * rotateSinAngle;
                double rotateZ1 = minZ + (-halfHeigth - minY) * rotateSinAngle + (y2 - minZ) * rotateCosAngle;
                if (i == 0)
                {
                    positions.Add(new Point3D(x2, rotateY1, rotateZ1));
                }

                double rotateY2 = minY + (-halfHeigth - minY) * rotateCosAngle - (y1 - minZ) * rotateSinAngle;
                double rotateZ2 = minZ + (-halfHeigth - minY) * rotateSinAngle + (y1 - minZ) * rotateCosAngle;

                Point3D newPoint = new Point3D(x1, rotateY2, rotateZ2);
                positions.Add(newPoint);
                index += string.Format("0,{0},{1} ", i, i + 1);

                #region 外轮廓

                // Outline tubes of size Diameter join each rim point to the previous one. oldPoint
                // is only read from i = 1 on, after step 0 has set it.
                if (this.ShowBorder)
                {
                    if (i > 0)
                    {
                        meshBuilder.AddCylinder(oldPoint, newPoint, this.Diameter, 8);
                    }
                    oldPoint = newPoint;
                }

                #endregion
            }

            line = meshBuilder.ToMesh(true);

            // If the inside is hidden and MainBrush is transparent, the fill mesh is left empty,
            // while the outline is still built.
            if (this.ShowInner || !BrushUtil.IsTransparent(this.MainBrush))
            {
                circle.Positions = positions;
                circle.TriangleIndices = new Int32CollectionConverter().ConvertFromString(index.Trim()) as Int32Collection;
            }
        }

        #endregion

    }
}
