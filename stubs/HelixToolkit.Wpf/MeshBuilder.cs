// Stands in for HelixToolkit.Wpf (MeshBuilder), written from the callers in 017_RGWPFSolidGeometry:
// AddCylinder (lines, tubes and dashes of the Line/IntervalLine/Quad/Circle/Annulus/*Dynamic visuals),
// AddSphere (its SphereVisual3D handle), AddQuad with texture coordinates (QuadVisual3D faces), ToMesh.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// Collects triangles (counter-clockwise seen from outside, WPF's front face) into one mesh.
    /// </summary>
    public class MeshBuilder
    {
        private readonly Point3DCollection positions = new Point3DCollection();
        private readonly Int32Collection triangleIndices = new Int32Collection();
        private readonly Vector3DCollection normals;
        private readonly PointCollection textureCoordinates;

        public MeshBuilder() : this(true, false, false)
        {
        }

        /// <summary>
        /// Keeps per-vertex normals and/or texture coordinates when asked. Tangents are not kept:
        /// 017 always passes false for them.
        /// </summary>
        public MeshBuilder(bool generateNormals, bool generateTextureCoordinates, bool tangentSpace)
        {
            normals = generateNormals ? new Vector3DCollection() : null;
            textureCoordinates = generateTextureCoordinates ? new PointCollection() : null;
        }

        /// <summary>
        /// A closed cylinder (side and both end discs) from p1 to p2, with thetaDiv sides around.
        /// Nothing is added when p1 equals p2, as the axis has no direction.
        /// </summary>
        public void AddCylinder(Point3D p1, Point3D p2, double diameter, int thetaDiv)
        {
            var axis = p2 - p1;
            if (axis.Length == 0)
            {
                return;
            }
            axis.Normalize();
            // u, w and axis form a right-handed frame: u x w = axis.
            var u = Vector3D.CrossProduct(axis, Math.Abs(axis.X) < 0.9 ? new Vector3D(1, 0, 0) : new Vector3D(0, 1, 0));
            u.Normalize();
            var w = Vector3D.CrossProduct(axis, u);
            double r = diameter / 2;

            // Side: a bottom and a top ring, the seam vertex repeated for the texture coordinates.
            int side = positions.Count;
            for (int i = 0; i <= thetaDiv; i++)
            {
                double t = 2 * Math.PI * i / thetaDiv;
                var n = u * Math.Cos(t) + w * Math.Sin(t);
                AddVertex(p1 + n * r, n, new Point((double)i / thetaDiv, 0));
                AddVertex(p2 + n * r, n, new Point((double)i / thetaDiv, 1));
            }
            for (int i = 0; i < thetaDiv; i++)
            {
                int b0 = side + 2 * i, t0 = b0 + 1, b1 = b0 + 2, t1 = b0 + 3;
                AddTriangle(b0, b1, t1);
                AddTriangle(t1, t0, b0);
            }

            // End discs: a fan around each centre, facing -axis at p1 and +axis at p2.
            AddDisc(p1, -axis, u, w, r, thetaDiv, true, 0);
            AddDisc(p2, axis, u, w, r, thetaDiv, false, 1);
        }

        /// <summary>
        /// A UV sphere: 20 slices around the Y axis, 10 stacks from the top pole down.
        /// </summary>
        public void AddSphere(Point3D center, double radius)
        {
            const int thetaDiv = 20, phiDiv = 10;
            int first = positions.Count;
            for (int j = 0; j <= phiDiv; j++)
            {
                double phi = Math.PI * j / phiDiv;
                for (int i = 0; i <= thetaDiv; i++)
                {
                    double theta = 2 * Math.PI * i / thetaDiv;
                    var n = new Vector3D(Math.Cos(theta) * Math.Sin(phi), Math.Cos(phi), -Math.Sin(theta) * Math.Sin(phi));
                    AddVertex(center + n * radius, n, new Point((double)i / thetaDiv, (double)j / phiDiv));
                }
            }
            int row = thetaDiv + 1;
            for (int j = 0; j < phiDiv; j++)
            {
                for (int i = 0; i < thetaDiv; i++)
                {
                    int a = first + j * row + i, b = a + row, c = b + 1, d = a + 1;
                    // The triangle that would collapse onto a pole is left out.
                    if (j != phiDiv - 1)
                    {
                        AddTriangle(a, b, c);
                    }
                    if (j != 0)
                    {
                        AddTriangle(a, c, d);
                    }
                }
            }
        }

        /// <summary>
        /// A quad p0-p1-p2-p3 (counter-clockwise = front) as two triangles, with the given texture
        /// coordinates at its corners.
        /// </summary>
        public void AddQuad(Point3D p0, Point3D p1, Point3D p2, Point3D p3, Point uv0, Point uv1, Point uv2, Point uv3)
        {
            int first = positions.Count;
            var n = Vector3D.CrossProduct(p1 - p0, p2 - p0);
            if (n.Length > 0)
            {
                n.Normalize();
            }
            AddVertex(p0, n, uv0);
            AddVertex(p1, n, uv1);
            AddVertex(p2, n, uv2);
            AddVertex(p3, n, uv3);
            AddTriangle(first, first + 1, first + 2);
            AddTriangle(first + 2, first + 3, first);
        }

        public MeshGeometry3D ToMesh(bool freeze)
        {
            var mesh = new MeshGeometry3D
            {
                Positions = positions.Clone(),
                TriangleIndices = triangleIndices.Clone()
            };
            if (normals != null)
            {
                mesh.Normals = normals.Clone();
            }
            if (textureCoordinates != null)
            {
                mesh.TextureCoordinates = textureCoordinates.Clone();
            }
            if (freeze)
            {
                mesh.Freeze();
            }
            return mesh;
        }

        private void AddDisc(Point3D center, Vector3D normal, Vector3D u, Vector3D w, double r, int thetaDiv, bool reverse, double v)
        {
            int c = positions.Count;
            AddVertex(center, normal, new Point(0.5, v));
            for (int i = 0; i <= thetaDiv; i++)
            {
                double t = 2 * Math.PI * i / thetaDiv;
                AddVertex(center + (u * Math.Cos(t) + w * Math.Sin(t)) * r, normal, new Point((double)i / thetaDiv, v));
            }
            for (int i = 1; i <= thetaDiv; i++)
            {
                if (reverse)
                {
                    AddTriangle(c, c + i + 1, c + i);
                }
                else
                {
                    AddTriangle(c, c + i, c + i + 1);
                }
            }
        }

        private void AddVertex(Point3D position, Vector3D normal, Point uv)
        {
            positions.Add(position);
            normals?.Add(normal);
            textureCoordinates?.Add(uv);
        }

        private void AddTriangle(int a, int b, int c)
        {
            triangleIndices.Add(a);
            triangleIndices.Add(b);
            triangleIndices.Add(c);
        }
    }
}
