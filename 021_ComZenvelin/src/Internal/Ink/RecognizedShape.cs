/*
 * Holds one recognised ink shape as a type, a list of hot points (vertices or key points), a last
 * point and a centre, and turns them into a WPF Geometry and a discrete stylus point collection.
 * Reading Geometry builds the shape once through GetShapeGeometry and caches it. For polygons that
 * build also picks which edge or corner the last point touches and stores it in the index and
 * rectangle-mode fields. Move then applies each new cursor point to the cached geometry and the
 * hot points in place, using those fields, so for lines, circles, ellipses, irregular polygons and
 * rectangles it changes nothing until Geometry has been read. StylusPoints is likewise computed
 * once on first read and is not refreshed by Move, while the ellipse's radius and angle fields are
 * written by GenerateEllipse and Move and read by GetEllipseHotPoints and GetDiscretePoints.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.Internal.Ink
{
    /// <summary>
    /// 识别后图形状元素类
    /// </summary>
    public class RecognizedShape
    {
        /// <summary>
        /// The log
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 图形类型
        /// </summary>
        public ShapeType Type { get; set; } = ShapeType.Other;
        /// <summary>
        /// 光滑点数据
        /// </summary>
        private StylusPointCollection stylusPoints;
        /// <summary>
        /// The geometry
        /// </summary>
        private Geometry geometry;
        /// <summary>
        /// The hot points  填充轮廓的关键点
        /// </summary>
        public List<Point> HotPoints { get; set; } = new List<Point>();
        /// <summary>
        /// The last point index
        /// </summary>
        private int lastPointIndex = 0;
        /// <summary>
        /// The next point index
        /// </summary>
        private int nextPointIndex = 0;
        /// <summary>
        /// The scale point index
        /// </summary>
        private int scalePointIndex = 0;
        /// <summary>
        /// The rectangle size changed mode  0：均匀缩放，1：水平缩放，2：垂直缩放
        /// </summary>
        private int rectangleSizeChangedMode = 0;
        /// <summary>
        /// 椭圆专用 x轴半径 
        /// </summary>
        private double radiusX;
        /// <summary>
        /// 椭圆专用 y轴半径 
        /// </summary>
        private double radiusY;
        /// <summary>
        /// 圆专用
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Point center = default(Point);
        /// <summary>
        /// Gets the stylus points.
        /// </summary>
        /// <value>The stylus points.</value>
        public StylusPointCollection StylusPoints
        {
            // Computed on first read from the current hot points, centre and last point, then
            // cached; later Move calls change HotPoints and the geometry but leave this collection
            // as it was first built.
            get => stylusPoints ?? (stylusPoints = GetDiscretePoints());
        }
        /// <summary>
        /// 获取或设置中心。
        /// </summary>
        /// <value>The center.</value>
        public Point Center
        {
            get
            {
                return center;
            }
            set
            {
                center = value;
            }
        }
        /// <summary>
        /// The last point
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Point lastPoint = default(Point);
        /// <summary>
        ///  关键点（两点确定直线，四点连线确定矩形）
        /// </summary>
        /// <value>The last point.</value>
        public Point LastPoint
        {
            get
            {
                return lastPoint;
            }
            set
            {
                lastPoint = value;
            }
        }
        /// <summary>
        /// 图形对象
        /// </summary>
        /// <value>The geometry.</value>
        public Geometry Geometry
        {
            // Built on first read by GetShapeGeometry and kept in the field that Move edits in
            // place; for Other the builder returns null, so every read calls GetShapeGeometry
            // again and still yields null.
            get => geometry ?? (geometry = GetShapeGeometry());
        }
        /// <summary>
        /// x轴半径
        /// </summary>
        /// <value>The radius x.</value>
        public double RadiusX
        {
            // Holds the last radius written by GenerateEllipse, GenerateCircle or Move, and stays
            // zero until one of them runs.
            get
            {
                return radiusX;
            }
        }
        /// <summary>
        /// y轴半径
        /// </summary>
        /// <value>The radius y.</value>
        public double RadiusY
        {
            get
            {
                return radiusY;
            }
        }
        /// <summary>
        /// angle
        /// </summary>
        private double angle;

        /// <summary>
        /// Copies each hot point into the list, so later edits to HotPoints leave the caller's
        /// PointCollection untouched; nothing is validated here, and the point counts each
        /// generator needs are only checked when Geometry or StylusPoints is first read.
        /// </summary>
        public RecognizedShape(Point lastPoint, PointCollection hotPoints, Point center, ShapeType shapeType)
        {
            LastPoint = lastPoint;
            Center = center;
            Type = shapeType;
            HotPoints.Clear();
            foreach (Point point in hotPoints)
            {
                HotPoints.Add(point);
            }
        }

        /// <summary>
        /// Leaves HotPoints empty and Type as Other, so Geometry returns null until the properties
        /// are set.
        /// </summary>
        public RecognizedShape()
        {

        }

        /// <summary>
        /// 获取椭圆的4个逆时针方向的关键点
        /// </summary>
        public List<Point> GetEllipseHotPoints()
        {
            // Rewrites the first four existing hot points rather than adding them, so the list
            // must already hold at least four entries; every other type gets the list back
            // unchanged.
            if (Type == ShapeType.Ellipse || Type == ShapeType.Circle)
            {
                // Left, top, right and bottom of the unrotated ellipse, with y growing downward as
                // in WPF; for example centre (100,100) with radii 40 and 20 gives (60,100),
                // (100,80), (140,100) and (100,120).
                HotPoints[0] = new Point(Center.X - radiusX, Center.Y);
                HotPoints[1] = new Point(Center.X, Center.Y - radiusY);
                HotPoints[2] = new Point(Center.X + radiusX, Center.Y);
                HotPoints[3] = new Point(Center.X, Center.Y + radiusY);
                if (Type == ShapeType.Ellipse)
                {
                    // default(Matrix) is the identity in WPF, so RotateAt gives a pure rotation by
                    // the stored angle in degrees about the centre; circles keep the axis-aligned
                    // points.
                    Matrix matrix = default(Matrix);
                    matrix.RotateAt(angle, Center.X, Center.Y);
                    for (int i = 0; i < HotPoints.Count; i++)
                    {
                        HotPoints[i] = matrix.Transform(HotPoints[i]);
                    }
                }
                return HotPoints;
            }
            else
            {
                return HotPoints;
            }
        }

        #region 移动图形
        /// <summary>
        /// 移动图形
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="lastPoint">The last point.</param>
        public Geometry Move(Vector vector, Point lastPoint)
        {
            // A point at the origin is taken as no input: the cached geometry comes back as it is
            // and LastPoint is not updated.
            if (lastPoint.X == 0 && lastPoint.Y == 0)
                return geometry;

            // The previous cursor point is kept so the regular, rectangle and ellipse cases can
            // compare distances and angles before and after this step.
            Point beforeLastPoint = new Point(this.LastPoint.X, this.LastPoint.Y);
            LastPoint = lastPoint;

            switch (Type)
            {
                // 多边形（三角形除外）
                case ShapeType.Triangle:
                case ShapeType.Quadrilateral:
                case ShapeType.Trapezoid:
                case ShapeType.Pentagon:
                case ShapeType.Hexagon:
                case ShapeType.Heptagonal:
                case ShapeType.Octagonal:
                case ShapeType.Enneagon:
                case ShapeType.Decagonal:
                    // Only the vertex that GeneratePolygon chose as nearest moves; because that
                    // builder gives every hot point its own segment, Segments[i] ends at
                    // HotPoints[i], so replacing one segment moves exactly one vertex.
                    if (geometry is PathGeometry path)
                    {
                        PathFigure figure = path.Figures[0];
                        figure.Segments[lastPointIndex] = new LineSegment(LastPoint, true);
                        HotPoints[lastPointIndex] = LastPoint;
                        figure.Segments[lastPointIndex].IsSmoothJoin = true;
                        // Vertex 0 is also the figure's start point, so the start point moves with
                        // it; otherwise the closing edge would still run from the old position.
                        if (lastPointIndex == 0)
                        {
                            figure.StartPoint = LastPoint;
                            HotPoints[0] = LastPoint;
                        }
                        geometry = path;
                    }
                    break;
                case ShapeType.IsoscelesTriangle:
                case ShapeType.IsoscelesRightTriangle:
                case ShapeType.EquilateralTriangle:
                case ShapeType.RightTriangle:
                case ShapeType.Square:
                case ShapeType.Diamond:
                case ShapeType.RightTrapezoid:
                case ShapeType.IsoscelesTrapezoid:
                case ShapeType.Parallelogram:
                case ShapeType.RegularPentagon:
                case ShapeType.RegularHexagon:
                case ShapeType.RegularHeptagonal:
                case ShapeType.RegularOctagonal:
                case ShapeType.RegularEnneagon:
                case ShapeType.RegularDecagonal:

                    // Uniform scale about the bounding-box centre by the ratio of the cursor's new
                    // and old distance from it; for example 50 before and 60 after gives 1.2 and
                    // pushes every hot point 20% farther out, which keeps the shape's angles and
                    // side ratios.
                    Point geometryBoundsCenter = new Point(Geometry.Bounds.X + Geometry.Bounds.Width / 2, Geometry.Bounds.Y + Geometry.Bounds.Height / 2);
                    double beforeCurserToCenterDistance = (beforeLastPoint - geometryBoundsCenter).Length;
                    double afterMoveCurserToCenterDistance = (LastPoint - geometryBoundsCenter).Length;
                    double changeRatio = afterMoveCurserToCenterDistance / beforeCurserToCenterDistance;
                    // A cursor sitting on the centre would give ratio zero and collapse every
                    // point onto it, so that step is ignored.
                    if (afterMoveCurserToCenterDistance == 0)
                    {
                        break;
                    }
                    Matrix moveHotPointsTransformMatrix = default(Matrix);
                    moveHotPointsTransformMatrix.ScaleAt(changeRatio, changeRatio, geometryBoundsCenter.X, geometryBoundsCenter.Y);
                    for (int i = 0; i < HotPoints.Count; i++)
                    {
                        HotPoints[i] = moveHotPointsTransformMatrix.Transform(HotPoints[i]);
                    }
                    // The figure is refilled from the scaled hot points with the same
                    // one-segment-per-point layout that GeneratePolygon uses.
                    PathGeometry pathGeometry1 = geometry as PathGeometry;
                    PathFigure pathFigure1 = pathGeometry1.Figures[0];
                    pathFigure1.Segments.Clear();
                    pathFigure1.StartPoint = HotPoints[0];
                    foreach (Point point in HotPoints)
                    {
                        LineSegment segment = new LineSegment(point, true);
                        segment.IsSmoothJoin = true;
                        pathFigure1.Segments.Add(segment);
                    }
                    pathFigure1.IsClosed = true;
                    geometry = pathGeometry1;
                    break;
                case ShapeType.Rectangle:

                    // Which rectangle rule applies was fixed by GeneratePolygon from where the
                    // drag started: 0 scales uniformly, 1 slides a vertical edge, 2 slides a
                    // horizontal edge and 3 drags a corner.
                    if (geometry is PathGeometry pathGeometry)
                    {
                        //位于四边重点，之用移动对应一边即可
                        if (rectangleSizeChangedMode == 0)
                        {
                            // Same uniform scaling about the bounds centre as the regular shapes,
                            // used when the picked edge is neither near horizontal nor near
                            // vertical.
                            Point geometryBoundsCenter1 = new Point(Geometry.Bounds.X + Geometry.Bounds.Width / 2, Geometry.Bounds.Y + Geometry.Bounds.Height / 2);
                            double beforeCurserToCenterDistance1 = (beforeLastPoint - geometryBoundsCenter1).Length;
                            double afterMoveCurserToCenterDistance1 = (LastPoint - geometryBoundsCenter1).Length;
                            double changeRatio1 = afterMoveCurserToCenterDistance1 / beforeCurserToCenterDistance1;
                            if (afterMoveCurserToCenterDistance1 == 0)
                            {
                                break;
                            }
                            Matrix moveHotPointsTransformMatrix1 = default(Matrix);
                            moveHotPointsTransformMatrix1.ScaleAt(changeRatio1, changeRatio1, geometryBoundsCenter1.X, geometryBoundsCenter1.Y);
                            for (int i = 0; i < HotPoints.Count; i++)
                            {
                                HotPoints[i] = moveHotPointsTransformMatrix1.Transform(HotPoints[i]);
                            }
                        }
                        else if (rectangleSizeChangedMode == 1)
                        {
                            //保证正交
                            HotPoints[lastPointIndex] = new Point(LastPoint.X, HotPoints[lastPointIndex].Y);
                            HotPoints[nextPointIndex] = new Point(LastPoint.X, HotPoints[nextPointIndex].Y);

                            //保证形状是矩形
                            int diagonalPointIndex2 = (lastPointIndex + 1 + 4) % 4;
                            // With the dragged edge running from index i to i+1, distance is the
                            // neighbouring side from i+1 to i+2 and distance2 is the dragged edge
                            // itself; when they differ by under 10%, e.g. 95 against 100, the edge
                            // is shifted 5 units in X so both sides match and the rectangle
                            // becomes a square.
                            int diagonalPointIndex = (lastPointIndex + 2 + 4) % 4;
                            var distance = (HotPoints[diagonalPointIndex] - HotPoints[diagonalPointIndex2]).Length;
                            var distance2 = (HotPoints[lastPointIndex] - HotPoints[diagonalPointIndex2]).Length;
                            // The difference is signed toward the opposite side, so moving by it
                            // evens the two sides whichever side is dragged.
                            double moveLength = (distance - distance2) * Math.Sign(HotPoints[diagonalPointIndex].X - HotPoints[diagonalPointIndex2].X);
                            if (distance < 1.1 * distance2 && distance > 0.9 * distance2)
                            {
                                HotPoints[lastPointIndex] = new Point(HotPoints[lastPointIndex].X + moveLength, HotPoints[lastPointIndex].Y);
                                HotPoints[nextPointIndex] = new Point(HotPoints[nextPointIndex].X + moveLength, HotPoints[nextPointIndex].Y);
                            }
                        }
                        else if (rectangleSizeChangedMode == 2)
                        {
                            //保证正交
                            HotPoints[lastPointIndex] = new Point(HotPoints[lastPointIndex].X, LastPoint.Y);
                            HotPoints[nextPointIndex] = new Point(HotPoints[nextPointIndex].X, LastPoint.Y);
                            //保证形状是矩形
                            int diagonalPointIndex2 = (lastPointIndex + 1 + 4) % 4;
                            // Mirror of the vertical-edge case on Y: the dragged horizontal edge
                            // takes the cursor's Y, and it is shifted by the difference when the
                            // neighbouring side is within 10% of its length.
                            int diagonalPointIndex = (lastPointIndex + 2 + 4) % 4;
                            var distance = (HotPoints[diagonalPointIndex] - HotPoints[diagonalPointIndex2]).Length;
                            var distance2 = (HotPoints[lastPointIndex] - HotPoints[diagonalPointIndex2]).Length;
                            double moveLength = (distance - distance2) * Math.Sign(HotPoints[diagonalPointIndex].Y - HotPoints[diagonalPointIndex2].Y);
                            if (distance < 1.1 * distance2 && distance > 0.9 * distance2)
                            {
                                HotPoints[lastPointIndex] = new Point(HotPoints[lastPointIndex].X, HotPoints[lastPointIndex].Y + moveLength);
                                HotPoints[nextPointIndex] = new Point(HotPoints[nextPointIndex].X, HotPoints[nextPointIndex].Y + moveLength);
                            }
                        }
                        else if (rectangleSizeChangedMode == 3)
                        {
                            //获取对角线点
                            int oppositeIndex = (scalePointIndex + 2 + 4) % 4;
                            //获取对角线点
                            int lastPointIndex = (scalePointIndex + 1 + 4) % 4;
                            //获取对角线点
                            int nextPointIndex = (scalePointIndex - 1 + 4) % 4;

                            // These local indices hide the fields of the same names: the dragged
                            // corner is scalePointIndex, the fixed corner is two steps round, and
                            // its two neighbours are one step either side.
                            Point oppositePoint = HotPoints[oppositeIndex];
                            Vector originVector = LastPoint - oppositePoint;
                            Vector originVector1 = HotPoints[lastPointIndex] - oppositePoint;
                            Vector originVector2 = HotPoints[nextPointIndex] - oppositePoint;
                            Vector targetVector = LastPoint - HotPoints[lastPointIndex];
                            Vector targetVector2 = HotPoints[nextPointIndex] - oppositePoint;
                            // rotateDirectionModifier flips the side toward nextPointIndex when
                            // the vector from the lastPointIndex corner to the cursor points
                            // within 30° of the opposite way to that side.
                            double angle = Math.Abs(Vector.AngleBetween(targetVector, targetVector2));
                            int rotateDirectionModifier = Math.Abs(angle - 180) < 30 ? -1 : 1;
                            // The cursor vector from the fixed corner is split into its part along
                            // the side to lastPointIndex (cosine) and the part across it (sine);
                            // with the fixed corner at (0,0), that side along X and the cursor at
                            // (80,60), length 100 and angle about 36.87° give sides 80 and 60, so
                            // the dragged corner lands on the cursor.
                            double angle1 = Math.Abs(Vector.AngleBetween(originVector, originVector1));
                            angle1 = angle1 > 180 ? angle1 - 180 : angle1;
                            double angle2 = Math.Abs(angle1) * Math.PI / 180;
                            double distance1 = Math.Cos(angle2) * originVector.Length;
                            originVector1.Normalize();
                            HotPoints[lastPointIndex] = oppositePoint + originVector1 * distance1;
                            double sinDistance = Math.Sin(angle2) * originVector.Length;
                            originVector2.Normalize();
                            HotPoints[nextPointIndex] = oppositePoint + originVector2 * sinDistance * rotateDirectionModifier;
                            HotPoints[scalePointIndex] = LastPoint;
                            //保证形状是矩形
                            originVector1 = HotPoints[lastPointIndex] - oppositePoint;
                            originVector2 = HotPoints[nextPointIndex] - oppositePoint;
                            var distance = originVector1.Length;
                            var distance2 = originVector2.Length;
                            originVector1.Normalize();
                            originVector2.Normalize();
                            if (distance < 1.1 * distance2 && distance > 0.9 * distance2)
                            {
                                HotPoints[lastPointIndex] = oppositePoint + originVector1 * distance;
                                HotPoints[nextPointIndex] = oppositePoint + originVector2 * distance * rotateDirectionModifier;
                                originVector1 = HotPoints[lastPointIndex] - oppositePoint;
                                originVector2 = HotPoints[nextPointIndex] - oppositePoint;
                                originVector = originVector1 + originVector2;
                                originVector.Normalize();
                                HotPoints[scalePointIndex] = oppositePoint + originVector * (distance * Math.Sqrt(2));
                            }
                        }
                        // The existing figure is refilled in place, and its closed flag set by
                        // GeneratePolygon still holds, so only the start point and the segments
                        // are replaced.
                        PathFigure figure = pathGeometry.Figures[0];
                        figure.Segments.Clear();
                        figure.StartPoint = HotPoints[0];
                        foreach (Point p in HotPoints)
                        {
                            LineSegment segment = new LineSegment(p, true);
                            segment.IsSmoothJoin = true;
                            figure.Segments.Add(segment);
                        }
                        geometry = pathGeometry;
                    }
                    break;
                case ShapeType.Ellipse:
                    if (geometry is EllipseGeometry ellipse)
                    {
                        //椭圆比例缩放
                        var p1 = beforeLastPoint - Center;
                        var p2 = LastPoint - Center;
                        // angle is the signed turn in degrees of the cursor about the centre since
                        // the previous point, and scaleRatio the change in its distance; a cursor
                        // going from 50 to 60 units away while turning 10° grows both radii by 1.2
                        // and adds 10° to the rotation, unless the angle snaps.
                        angle = Vector.AngleBetween(p1, p2);

                        double beforeMouseMoveDistance = p1.Length;
                        double afterMouseMoveDistance = p2.Length;
                        double scaleRatio = afterMouseMoveDistance / beforeMouseMoveDistance;

                        //旋转
                        RotateTransform rotateTransform = (ellipse.Transform as TransformGroup).Children[0] as RotateTransform;
                        rotateTransform.CenterX = Center.X;
                        rotateTransform.CenterY = Center.Y;
                        double reviseAngle = rotateTransform.Angle + angle;
                        // When the summed angle falls in the snap window of CheckAngleAttach it is
                        // set to a multiple of 90, scaling is skipped for this step, and LastPoint
                        // is put back so the next step measures from the earlier cursor point.
                        if (CheckAngleAttach(ref reviseAngle))
                        {
                            LastPoint = beforeLastPoint;
                            scaleRatio = 1;
                        }
                        rotateTransform.Angle = reviseAngle;

                        //缩放
                        ellipse.RadiusX *= scaleRatio;
                        ellipse.RadiusY *= scaleRatio;
                        // The radii and angle are copied back to the fields so GetEllipseHotPoints
                        // and GetDiscretePoints see the new shape.
                        radiusX = ellipse.RadiusX;
                        radiusY = ellipse.RadiusY;
                        angle = rotateTransform.Angle;
                    }
                    break;
                case ShapeType.Circle:
                    if (geometry is EllipseGeometry circle)
                    {
                        // The radius becomes the cursor's distance from the centre, and the hot
                        // points are scaled about the centre by new over old radius; going from 50
                        // to 75 scales them by 1.5 so they keep their place relative to the
                        // circle.
                        double newRadiusX = (lastPoint - Center).Length;
                        double oldRadiusX = circle.RadiusX;
                        double circleChangeRatio = newRadiusX / oldRadiusX;
                        Matrix circleTransformMatrix = default(Matrix);
                        circleTransformMatrix.ScaleAt(circleChangeRatio, circleChangeRatio, Center.X, Center.Y);
                        for (int i = 0; i < HotPoints.Count; i++)
                        {
                            HotPoints[i] = circleTransformMatrix.Transform(HotPoints[i]);
                        }
                        circle.RadiusX = radiusX = newRadiusX;
                        circle.RadiusY = radiusY = newRadiusX;
                    }
                    break;
                case ShapeType.Line:
                    if (geometry is LineGeometry line)
                    {
                        // Only the end follows the cursor; the start, HotPoints[0], stays fixed,
                        // and the last hot point is kept equal to the new end.
                        line.EndPoint = LastPoint;
                        HotPoints[HotPoints.Count - 1] = LastPoint;
                    }
                    break;
                case ShapeType.Other:
                    break;
            }

            // Returns the field, which for most types is still null when Geometry was not read
            // before the call or when Type is Other.
            return geometry;
        }
        #endregion

        /// <summary>

        /// 确定该多边形是否规则（两个访问求解两直线是否相交，复杂度n*n）
        /// </summary>
        /// <param name="points">按顺时针排序的点序列.</param>
        /// <returns><c>true</c> if the specified points is irregular shape; otherwise, <c>false</c>.</returns>
        private bool IsIrregularShape(List<Point> points)
        {
            // Fewer than four points cannot cross themselves, since each of a triangle's edges
            // shares a vertex with both others, so they count as regular.
            if (points == null || points.Count < 4)
            {
                return false;
            }
            bool result = false;
            // For each edge from point i to i+1, the list is rotated to start after i and only
            // edges sharing no vertex with it are tested, from i+2 round to i-1; the order (0,0),
            // (10,10), (10,0), (0,10) has its first edge cross (10,0)-(0,10) at (5,5), so the
            // result is true.
            for (int i = 0; i < points.Count; i++)
            {
                Point p1 = points[i];
                int p2Index = (i + points.Count + 1) % points.Count;
                List<Point> list = points.Skip(i + 1).ToList();
                List<Point> toList = points.Take(i).ToList();
                list.AddRange(toList);
                for (int k = 0; k < list.Count - 2; k++)
                {
                    result = IsIntersect(p1, points[p2Index], list[k + 1], list[(k + 2)]);
                    if (result)
                        return true;
                }
            }
            return result;
        }

        /// <summary>
        ///  快速排斥实验与跨立实验验证线段是否相交
        /// </summary>
        /// <param name="p1">线段1端点1.</param>
        /// <param name="p2">线段1端点2.</param>
        /// <param name="q1">线段2端点1.</param>
        /// <param name="q2">线段2端点2.</param>
        /// <returns><c>true</c> 是否相交; otherwise, <c>false</c>.</returns>
        private bool IsIntersect(Point p1, Point p2, Point q1, Point q2)
        {
            // Bounding boxes that do not overlap rule out an intersection before any cross product
            // is needed.
            if (Math.Max(p1.X, p2.X) < Math.Min(q1.X, q2.X)) { return false; }
            if (Math.Min(p1.X, p2.X) > Math.Max(q1.X, q2.X)) { return false; }
            if (Math.Max(p1.Y, p2.Y) < Math.Min(q1.Y, q2.Y)) { return false; }
            if (Math.Min(p1.Y, p2.Y) > Math.Max(q1.Y, q2.Y)) { return false; }
            // Cross(p1, q2, p2) is the negated side of q2 from p1 toward p2, so a non-negative
            // product means q1 and q2 lie on opposite sides of line p1p2 or on it; the same holds
            // for p1 and p2 against q1q2, and touching counts as intersecting.
            double lineCross11 = Cross(p1, p2, q1);
            double lineCross12 = Cross(p1, q2, p2);
            double lineCross21 = Cross(q1, q2, p1);
            double lineCross22 = Cross(q1, p2, q2);
            return (lineCross11 * lineCross12 >= 0) && (lineCross21 * lineCross22 >= 0);
        }

        /// <summary>
        /// 向量叉乘,判断方向
        /// </summary>
        /// <param name="p1">线段1端点1.</param>
        /// <param name="p2">线段1端点2.</param>
        /// <param name="p3">线段2端点1.</param>
        private double Cross(Point p1, Point p2, Point p3)
        {

            // In y-up axes the result is positive when p3 lies counterclockwise from p2 about p1,
            // negative when clockwise and zero when the three points are collinear; callers use
            // only its sign.
            double x1 = (p2.X - p1.X) * (p3.Y - p1.Y); //（x2-x1）*（y3-y1）
            double x2 = (p2.Y - p1.Y) * (p3.X - p1.X); //（y2-y1）*（x3-x1）

            return x1 - x2;
        }

        #region 获取形状对象
        /// <summary>
        /// 获取形状对象
        /// </summary>
        /// <returns>Geometry.</returns>
        private Geometry GetShapeGeometry()
        {
            // All polygon types share one builder; Other yields null, and the point-count checks
            // inside the builders throw ArgumentException out of the Geometry getter.
            switch (Type)
            {
                case ShapeType.Triangle:
                case ShapeType.IsoscelesTriangle:
                case ShapeType.IsoscelesRightTriangle:
                case ShapeType.EquilateralTriangle:
                case ShapeType.RightTriangle:
                case ShapeType.Rectangle:
                case ShapeType.Square:
                case ShapeType.Quadrilateral:
                case ShapeType.Diamond:
                case ShapeType.Trapezoid:
                case ShapeType.RightTrapezoid:
                case ShapeType.IsoscelesTrapezoid:
                case ShapeType.Parallelogram:
                case ShapeType.Pentagon:
                case ShapeType.RegularPentagon:
                case ShapeType.Hexagon:
                case ShapeType.RegularHexagon:
                case ShapeType.Heptagonal:
                case ShapeType.RegularHeptagonal:
                case ShapeType.Octagonal:
                case ShapeType.RegularOctagonal:
                case ShapeType.Enneagon:
                case ShapeType.RegularEnneagon:
                case ShapeType.Decagonal:
                case ShapeType.RegularDecagonal:
                    return GeneratePolygon();
                case ShapeType.Ellipse:
                    return GenerateEllipse();
                case ShapeType.Circle:
                    return GenerateCircle();
                case ShapeType.Line:
                    return GenerateLine();
                case ShapeType.Other:

                    break;
            }

            return null;
        }

        /// <summary>
        /// 获取离散点集：
        ///
        /// </summary>
        /// <returns>StylusPointCollection.</returns>
        public StylusPointCollection GetDiscretePoints()
        {
            // A new collection is built on every call, while the StylusPoints property keeps only
            // the first result.
            StylusPointCollection points = new StylusPointCollection();
            switch (Type)
            {
                case ShapeType.Triangle:
                case ShapeType.IsoscelesTriangle:
                case ShapeType.IsoscelesRightTriangle:
                case ShapeType.EquilateralTriangle:
                case ShapeType.RightTriangle:
                case ShapeType.Rectangle:
                case ShapeType.Square:
                case ShapeType.Quadrilateral:
                case ShapeType.Diamond:
                case ShapeType.Trapezoid:
                case ShapeType.RightTrapezoid:
                case ShapeType.IsoscelesTrapezoid:
                case ShapeType.Parallelogram:
                case ShapeType.Pentagon:
                case ShapeType.RegularPentagon:
                case ShapeType.Hexagon:
                case ShapeType.RegularHexagon:
                case ShapeType.Heptagonal:
                case ShapeType.RegularHeptagonal:
                case ShapeType.Octagonal:
                case ShapeType.RegularOctagonal:
                case ShapeType.Enneagon:
                case ShapeType.RegularEnneagon:
                case ShapeType.Decagonal:
                case ShapeType.RegularDecagonal:
                    // Polygon outlines are taken from the hot points in their stored order, so
                    // they follow any vertex changes made by GeneratePolygon or Move.
                    points = Utils.Bresenham.GetPolygonDiscreteStylusPoints(HotPoints, 4);
                    Console.WriteLine(HotPoints.Count);
                    break;
                case ShapeType.Ellipse:
                    // GenerateEllipse is called only to refresh radiusX, radiusY, angle and
                    // possibly Center from the hot points; the geometry it returns is discarded,
                    // the cached Geometry is not replaced, and fewer than four hot points throw
                    // here.
                    GenerateEllipse();
                    points = Utils.Bresenham.GetEllipseDiscreteStylusPoints(Center, angle, radiusX, radiusY, 0.01);
                    break;
                case ShapeType.Circle:
                    // The circle's radius comes from the distance between LastPoint and Center
                    // rather than from the stored radius fields.
                    points = Utils.Bresenham.GetCircleDiscreteStylusPoints(Center, (LastPoint - Center).Length, 0.1);
                    break;
                case ShapeType.Line:
                    // Line and Other need at least two hot points, otherwise the list indexing
                    // throws.
                    points = Utils.Bresenham.GetLineDiscreteStylusPoints(HotPoints[0], HotPoints[1], 4);
                    break;
                case ShapeType.Other:
                    points = Utils.Bresenham.GetLineDiscreteStylusPoints(HotPoints[0], HotPoints[1], 4);
                    break;
            }
            return points;
        }
        #endregion

        #region 生成图形

        /// <summary>
        /// 生成线段图形
        /// </summary>
        /// <returns>Geometry.</returns>
        /// <exception cref="ArgumentException">线段必须有两个端点</exception>
        private Geometry GenerateLine()
        {
            // Two hot points are required, but the segment runs from HotPoints[0] to LastPoint;
            // unlike the other builders this one also stores its result in the field directly.
            if (!HotPoints.Any() || HotPoints.Count < 2)
            {
                throw new ArgumentException("线段必须有两个端点");
            }
            geometry = new LineGeometry(HotPoints[0], LastPoint);
            return geometry;
        }

        /// <summary>
        /// 生成多边形
        /// </summary>
        /// <returns>Geometry.</returns>
        private Geometry GeneratePolygon()
        {
            // At least three hot points are required, and the rectangle mode is reset so a rebuild
            // starts from uniform scaling unless the rectangle checks below pick another rule.
            if (!HotPoints.Any() || HotPoints.Count < 3)
            {
                throw new ArgumentException("多边形必须具有三个以上端点");
            }

            rectangleSizeChangedMode = 0;
            PathGeometry pathGeometry = new PathGeometry();

            Point firstPoint = HotPoints.First();
            PathFigure pathFigure = new PathFigure();
            Vector vector = default(Vector);
            switch (Type)
            {
                case ShapeType.Rectangle:
                    // Each edge from i to i+1 is tested against LastPoint: it is picked when the
                    // foot of the perpendicular lies within 30 units, or when the angle at
                    // LastPoint between the edge's two ends is within 30° of 180°, that is, the
                    // point sits roughly between them; a later edge that also passes replaces an
                    // earlier one.
                    for (int i = 0; i < HotPoints.Count; i++)
                    {
                        Point p = HotPoints[i];
                        int p1 = (i + 1 + HotPoints.Count) % HotPoints.Count;
                        int p2 = (i - 1 + HotPoints.Count) % HotPoints.Count;
                        Point nextPoint;
                        nextPoint = HotPoints[p1];
                        Vector v1 = LastPoint - p;
                        Vector v2 = LastPoint - nextPoint;
                        // 允许角的平行允许误差
                        double factAngle = Vector.AngleBetween(v1, v2);

                        // 求点到线的垂点
                        var foot = GetFootOfPerpendicular(LastPoint, HotPoints[i], HotPoints[p1]);

                        var factDis = (foot - LastPoint).Length;
                        if (factDis < 30 || Math.Abs(Math.Abs(factAngle) - 180) < 30)
                        {
                            vector = LastPoint - foot;
                            lastPointIndex = i;
                            nextPointIndex = p1;
                        }
                    }
                    break;
                case ShapeType.Triangle:
                case ShapeType.Quadrilateral:
                case ShapeType.Trapezoid:
                case ShapeType.Pentagon:
                case ShapeType.Hexagon:
                case ShapeType.Heptagonal:
                case ShapeType.Octagonal:
                case ShapeType.Enneagon:
                case ShapeType.Decagonal:
                    // The hot point nearest LastPoint becomes the dragged vertex and is moved onto
                    // LastPoint; on a tie the earlier index wins because the comparison is strict.
                    double minDistance = double.MaxValue;
                    for (int i = 0; i < HotPoints.Count; i++)
                    {
                        Point hotPoint = HotPoints[i];
                        var dis = (hotPoint - LastPoint).Length;
                        if (minDistance > dis)
                        {
                            lastPointIndex = i;
                            minDistance = dis;
                        }
                    }
                    HotPoints[lastPointIndex] = LastPoint;
                    break;
                // These regular types, and the polygon types not listed here, keep their hot
                // points exactly as given.
                case ShapeType.Square:
                    break;
                case ShapeType.Diamond:
                    break;
                case ShapeType.RegularPentagon:
                    break;
                case ShapeType.RegularHexagon:
                    break;
                case ShapeType.RegularHeptagonal:
                    break;
                case ShapeType.RegularOctagonal:
                    break;
                case ShapeType.RegularEnneagon:
                    break;
            }
            if (Type == ShapeType.Rectangle)
            {
                Rect bounds = pathGeometry.Bounds;
                Point centerPoint = new Point(bounds.X + bounds.Width / 2, bounds.Y + bounds.Height / 2);
                // lastPointAndNextPointV is the picked edge, and angle is its unsigned direction
                // against the X axis in degrees, so about 90 means a vertical edge and about 0 or
                // 180 a horizontal one.
                Vector lastPointAndNextPointV = HotPoints[lastPointIndex] - HotPoints[nextPointIndex];
                var distance2 = (HotPoints[lastPointIndex] - LastPoint).Length;
                var distance = (HotPoints[nextPointIndex] - LastPoint).Length;
                var distance3 = (HotPoints[nextPointIndex] - HotPoints[lastPointIndex]).Length;
                // isVertexScale holds when the difference of LastPoint's distances to the two ends
                // is within 10 of the edge length, which happens when LastPoint lies near the
                // edge's line beyond one end; an edge of length 100 with LastPoint 20 past one end
                // gives 120 - 20 = 100.
                bool isVertexScale = Math.Abs(Math.Abs(distance2 - distance) - distance3) < 10;
                double angle = Math.Abs(Vector.AngleBetween(lastPointAndNextPointV, new Vector(1, 0)));
                // Once an edge is picked nextPointIndex differs from lastPointIndex, so both at
                // zero means no edge has ever been picked; the points are then left as they are
                // and the mode stays 0.
                if (lastPointIndex != 0 || nextPointIndex != 0)
                {
                    Console.WriteLine($"{distance2}   {distance}   {angle}");
                    // An end within 30 units (lastPointIndex checked first), or a point past a
                    // corner along the edge, selects corner dragging: that end becomes
                    // scalePointIndex and the whole rectangle is translated so the corner sits on
                    // LastPoint.
                    if ((distance2 < 30 || distance < 30) | isVertexScale)
                    {
                        scalePointIndex = distance2 < 30 ? lastPointIndex : nextPointIndex;

                        if (isVertexScale)
                        {
                            scalePointIndex = distance < distance2 ? nextPointIndex : lastPointIndex;
                        }

                        rectangleSizeChangedMode = 3;
                        Vector moveVector = LastPoint - HotPoints[scalePointIndex];
                        //移动矩形
                        for (int i = 0; i < HotPoints.Count; i++)
                        {
                            HotPoints[i] += moveVector;
                        }
                    }
                    else if (Math.Abs(angle - 90) <= 1)
                    {
                        // A near-vertical edge, within 1° of 90, gets mode 1 and both its ends
                        // take LastPoint's X, so the edge jumps to the cursor and stays vertical.
                        rectangleSizeChangedMode = 1;
                        //保证正交
                        HotPoints[lastPointIndex] = new Point(LastPoint.X, HotPoints[lastPointIndex].Y);
                        HotPoints[nextPointIndex] = new Point(LastPoint.X, HotPoints[nextPointIndex].Y);
                    }
                    else if (Math.Abs(angle - 180) <= 1 || angle < 1)
                    {
                        // A near-horizontal edge gets mode 2 and both its ends take LastPoint's Y.
                        rectangleSizeChangedMode = 2;
                        //保证正交
                        HotPoints[lastPointIndex] = new Point(HotPoints[lastPointIndex].X, LastPoint.Y);
                        HotPoints[nextPointIndex] = new Point(HotPoints[nextPointIndex].X, LastPoint.Y);
                    }
                    else
                    {
                        // A tilted edge falls back to uniform scaling about the centre.
                        rectangleSizeChangedMode = 0;
                    }
                }
            }

            // One line segment is added for every hot point, the first one included, so the first
            // segment has zero length and Segments[i] ends at HotPoints[i]; Move relies on that
            // alignment when it replaces a single segment.
            pathFigure.StartPoint = HotPoints[0];
            foreach (Point p in HotPoints)
            {
                LineSegment segment = new LineSegment(p, true);
                segment.IsSmoothJoin = true;
                pathFigure.Segments.Add(segment);
            }
            pathFigure.IsClosed = true;
            pathGeometry.FillRule = FillRule.Nonzero;
            pathGeometry.Figures.Add(pathFigure);
            Console.WriteLine(rectangleSizeChangedMode);

            return pathGeometry;
        }

        /// <summary>
        /// 生成椭圆
        /// </summary>
        /// <returns>Geometry.</returns>
        /// <exception cref="ArgumentException">椭圆必须有四个关键点位</exception>
        private Geometry GenerateEllipse()
        {
            // Four hot points are required, but only the first two set the radii, as their
            // distances from Center.
            if (!HotPoints.Any() || HotPoints.Count < 4)
            {
                throw new ArgumentException("椭圆必须有四个关键点位");
            }

            Point[] ellipsePoint = new Point[2];

            List<Point> hotPoints = HotPoints.ToList();

            ellipsePoint[0] = hotPoints[0];
            ellipsePoint[1] = hotPoints[1];
            radiusX = (ellipsePoint[0] - Center).Length;
            radiusY = (ellipsePoint[1] - Center).Length;
            //如果长度差小于10%，则视为圆
            if (radiusX > radiusY && radiusX <= 1.1 * radiusY)
            {
                // Radii within 10% of each other are set to the larger one, so 105 and 100 both
                // become 105 and a near-circle is drawn as a circle.
                radiusY = radiusX;
            }
            else if (radiusY > radiusX && radiusY <= 1.1 * radiusX)
            {
                radiusX = radiusY;
            }

            // orignPoint1为重点上的点，用以计算与Center的夹角angle
            Point orignPoint1 = new Point(ellipsePoint[0].X, Center.Y);
            // The angle is measured from the horizontal on the first hot point's side of the
            // centre to that point, in degrees, so a first point straight left or right of the
            // centre gives 0.
            Vector orignPointTocurPoint1AbousCenterVector = orignPoint1 - Center;
            double angle = Vector.AngleBetween(orignPointTocurPoint1AbousCenterVector, ellipsePoint[0] - Center);
         

            //更贴合
            if (Math.Abs(angle - 90) < 5)
            {
                // Within 5° of 0, ±90 or ±180 the angle is rounded to that value before
                // CheckAngleAttach is applied.
                angle = 90;
            }
            else if (Math.Abs(angle + 90) < 5)
            {
                angle = -90;
            }
            else if (Math.Abs(angle - 180) < 5)
            {
                angle = 180;
            }
            else if (Math.Abs(angle + 180) < 5)
            {
                angle = -180;
            }
            else if (Math.Abs(angle) < 5)
            {
                angle = 0;
            }

            // The field keeps the snapped angle the rotate transform below uses, so the discrete
            // points and hot points match the geometry shown.
            CheckAngleAttach(ref angle);
            this.angle = angle;

            //如果中心点没有初始化，则赋值一个值
            double xx = (hotPoints[0].X + hotPoints[2].X) / 2;
            double yy = (hotPoints[0].Y + hotPoints[2].Y) / 2;
            // Center is filled from the midpoint of hot points 0 and 2 only while it is still
            // (0,0); the radii above were already measured from the centre as it stood.
            if (Center == default(Point))
            {
                Center = new Point(xx, yy);
            }

            // The rotation is wrapped in a TransformGroup as its first child, which is where Move
            // looks for it on later drags.
            EllipseGeometry ellipse = new EllipseGeometry();
            ellipse.Center = Center;
            ellipse.RadiusX = radiusX;
            ellipse.RadiusY = radiusY;
            TransformGroup transformGroup = new TransformGroup();
            transformGroup.Children.Add(new RotateTransform(angle, Center.X, Center.Y));
            ellipse.Transform = transformGroup;
            return ellipse;
        }

        /// <summary>
        /// 生成圆形
        /// </summary>
        /// <returns>Geometry.</returns>
        /// <exception cref="ArgumentException">椭圆必须有四个关键点位</exception>
        private Geometry GenerateCircle()
        {
            // Four hot points are required even though the radius comes only from the distance
            // between Center and LastPoint.
            if (!HotPoints.Any() || HotPoints.Count() < 4)
            {
                throw new ArgumentException("椭圆必须有四个关键点位");
            }
            double radius = (Center - LastPoint).Length;
            EllipseGeometry geo = new EllipseGeometry();
            radiusX = radiusY = radius;
            geo.Center = Center;
            geo.RadiusX = radiusX;
            geo.RadiusY = radiusY;
            return geo;
        }


        /// <summary>

        /// 自动贴合外部角度（10°以内）为90°的整数倍

        /// </summary>
        /// <param name="angle">Angle.</param>
        /// <returns><c>true</c> 以贴合角度; otherwise, <c>false</c>.</returns>
        private bool CheckAngleAttach(ref double angle)
        {
            // The C# remainder keeps the sign of the angle, so only angles up to 10° past a
            // multiple of 90, away from zero, snap: 95 becomes 90, -93 becomes -90 and 5 becomes
            // 0, while 85 leaves remainder 85 and stays as it is; the result reports whether a
            // snap happened.
            if (Math.Abs(angle % 90) <= 10)
            {
                double a = angle % 90;
                angle = angle - a;
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取垂线交点
        /// </summary>
        /// <param name="pt">垂线点.</param>
        /// <param name="begin">被垂直线端点1.</param>
        /// <param name="end">被垂直线端点2.</param>
        /// <returns>Point.</returns>
        private Point GetFootOfPerpendicular(Point pt, Point begin, Point end)
        {
            // The point is projected onto the line through begin and end: r is the dot product of
            // pt - begin with begin - end, divided by that direction's squared length; begin
            // (0,0), end (10,0) and pt (3,5) give r = -0.3 and foot (3,0), and the foot may lie
            // beyond either end.
            double dx = begin.X - end.X;
            double dy = begin.Y - end.Y;

            //线段的长度 
            double dyz = dx * dx + dy * dy;
            // Coincident ends give no direction, so begin is returned instead of dividing by zero.
            if (Math.Abs(dx) < 0.00000001 && Math.Abs(dy) < 0.00000001)
            {
                return begin;
            }

            //得出（向量点乘） 
            double r = (pt.X - begin.X) * (begin.X - end.X) + (pt.Y - begin.Y) * (begin.Y - end.Y);
            r = r / dyz;

            //垂足坐标 
            return new Point(begin.X + (r * dx), begin.Y + (r * dy));
        }
        #endregion
    }
}
