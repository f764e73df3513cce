/*
 * Snaps the vertices of a hand-drawn shape, held in RecognizedShape.HotPoints in drawing order, to
 * exact geometry for lines, triangles, quadrilaterals and regular polygons. The triangle,
 * quadrilateral and polygon methods measure the interior angle at each vertex with GetPointsAngles
 * and each side with GetPointsLengths. They compare those values with the threshold constants to
 * pick a shape kind, rebuild some vertices with RotatePoint so angles and side ratios become
 * exact, and set shape.Type. They usually finish with RotateFigure, which turns the whole figure
 * so a chosen side or diagonal lies on an axis. The shape is passed by ref: its HotPoints list is
 * edited in place and may then be swapped for a new list that starts at another vertex. Exceptions
 * inside those three methods are caught and logged by stack trace, so a shape can come back half
 * corrected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Zenvelin.Internal.Ink;
using System.Windows;
using log4net;

namespace Zenvelin.Internal.Ink.Utils
{
    /// <summary>
    /// All members are static, so the class keeps no state between calls; angle constants are in
    /// degrees and ratio constants are relative differences as computed by GetDiffRatio.
    /// </summary>
    public class ShapeCorrect
    {
        /// <summary>
        /// 矫正角阈值
        /// </summary>
        public const double ANGLE_DIFF_OF_XY = 10;

        /// <summary>
        /// IsParallel accepts two adjacent interior angles when their sum is within this many
        /// degrees of 180, used when neither angle is within 10 degrees of a right angle.
        /// </summary>
        public const double ANGLE_DIFF_OF_PARALLEL_Max = 13;
        /// <summary>
        /// The tighter sum tolerance that IsParallel applies when either angle is within 10 degrees
        /// of 90.
        /// </summary>
        public const double ANGLE_DIFF_OF_PARALLEL_Min = 9;

        /// <summary>
        /// 图形角度差异矫正
        /// </summary>
        public const double ANGLE_DIFF_OF_90 = 8;

        public const double ANGLE_DIFF_OF_45 = 5;
        /// <summary>
        /// TriangleCorrect treats a triangle as equilateral when every interior angle is within
        /// this many degrees of 60.
        /// </summary>
        public const double ANGLE_DIFF_OF_60 = 12;
        /// <summary>
        /// Allowed gap, in degrees, between a right triangle's smallest angle and 30 for it to be
        /// snapped as a 30-60-90 triangle.
        /// </summary>
        public const double ANGLE_DIFF_OF_30 = 6;

        /// <summary>
        /// 边差异比阈值
        /// </summary>
        public const double LENGTH_RATIO_DIFF = 0.15;

        /// <summary>
        /// 角差异比阈值
        /// </summary>
        public const double ANGLE_RATIO_DIFF = 0.1;

        /// <summary>
        /// Largest GetDiffRatio between some pair of sides for TriangleCorrect to try the isosceles
        /// case.
        /// </summary>
        public const double LENGTH_RATIO_DIFF_OF_ISOSCELES_TRIANGLE = 0.1;
        /// <summary>
        /// Largest GetDiffRatio between the two legs of a trapezoid for an isosceles trapezoid.
        /// </summary>
        public const double LENGTH_RATIO_DIFF_OF_ISOSCELES_TRAPEZOID = 0.2;
        /// <summary>
        /// Largest GetDiffRatio between a pair of base angles for an isosceles trapezoid.
        /// </summary>
        public const double ANGLE_RATIO_DIFF_OF_ISOSCELES_TRAPEZOID = 0.2;

        /// <summary>
        /// 多边形边差异比阈值
        /// </summary>
        public const double REGULAR_POLYGON_LENGTH_RATIO_DIFF = 0.5;
        /// <summary>
        /// 多边形角差异比阈值
        /// </summary>
        public const double REGULAR_POLYGON_ANGLE_RATIO_DIFF = 0.4;

        /// <summary>
        /// LineCorrect snaps a line whose angle to the nearer axis is under this many degrees; as a
        /// slope limit this is tan(7°), about 0.1228.
        /// </summary>
        public const double LINE_CORRECT_ANGLE = 7;
        /// <summary>
        /// 椭圆半径差异比阈值
        /// </summary>
        public const double ELLIPSE_RADIUS_CORRECT = 0.25;

        public const double ELLIPSE_CORRECT_ANGLE = 25;

        /// <summary>
        /// Passed to RotateFigure by the triangle and quadrilateral methods: a figure whose best
        /// candidate segment is more than this many degrees off an axis is not turned.
        /// </summary>
        public const double CORRECT_ANGLE_THRESHOLD = 10;

        /// <summary>
        /// Shared logger named after this class, used for the recognized-shape messages and for
        /// caught exceptions.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Uses HotPoints[0] and HotPoints[1] as the line's ends and writes both back; any further
        /// hot points are untouched.
        /// </summary>
        public static void LineCorrect(ref RecognizedShape shape)
        {
            Point hP1 = shape.HotPoints[0];
            Point hP2 = shape.HotPoints[1];
            double p1x = hP1.X, p1y = hP1.Y, p2x = hP2.X, p2y = hP2.Y;
            // Ties, where the x and y spans are equal, go to the near-vertical branch.
            if (Math.Abs(p2x - p1x) > Math.Abs(p2y - p1y))//水平 纠正y坐标
            {
                // k is the slope dy/dx and b the intercept of the line through both ends.
                double k = (p2y - p1y) / (p2x - p1x), b = p2y - k * p2x;
                // Example: ends (0,0) and (100,10) give k = 0.1, under tan(7°) ≈ 0.1228, so the
                // second end becomes (100,0) and the line is horizontal.
                if (Math.Abs(k) < Math.Tan(Math.PI * LINE_CORRECT_ANGLE / 180))
                {
                    p2y = p1y;
                }
                else
                {
                    // The line through both ends is re-evaluated at each end, so this branch keeps
                    // the direction and only rounds the y values to whole numbers.
                    p1y = (int)Math.Round(k * p1x + b);
                    p2y = (int)Math.Round(k * p2x + b);
                }
            }
            else
            {
                // Mirror of the horizontal case with x and y swapped: k is dx/dy, so a nearly
                // vertical line has a small k.
                double k = (p2x - p1x) / (p2y - p1y), b = p2x - k * p2y;
                if (Math.Abs(k) < Math.Tan(Math.PI * LINE_CORRECT_ANGLE / 180))//铅直 纠正x坐标
                {
                    // Example: ends (0,0) and (5,100) give k = 0.05, so the second end becomes
                    // (0,100).
                    p2x = p1x;
                }
                else
                {
                    // As in the horizontal branch, only the x values are rounded here.
                    p1x = (int)Math.Round(k * p1y + b);
                    p2x = (int)Math.Round(k * p2y + b);
                }
            }
            // Point is a struct, so the corrected values take effect only once stored back into
            // the list.
            shape.HotPoints[0] = new Point(p1x, p1y);
            shape.HotPoints[1] = new Point(p2x, p2y);
        }

        public static void EllipseCorrect(ref RecognizedShape shape)
        {
            double median = (shape.HotPoints[0] - shape.Center).Length;
            double length1 = (shape.HotPoints[1] - shape.Center).Length;
        }

        /// <summary>
        /// Written for three hot points: angle[i] is the interior angle at vertex i and length[i]
        /// the side from vertex i to vertex i+1, so vertex i sits between sides i-1 and i. Branches
        /// are tried in order: equilateral, right (isosceles, 30-60, general), isosceles, then any
        /// other triangle.
        /// </summary>
        public static void TriangleCorrect(ref RecognizedShape shape)
        {
            try
            {
                // This is the same list object as shape.HotPoints, so writes to shape.HotPoints[i]
                // below also change it; angles and lengths are measured before any write.
                List<Point> linePointsList = shape.HotPoints;
                List<double> angle = GetPointsAngles(linePointsList);
                List<double> length = GetPointsLengths(linePointsList);
                int pointNum = linePointsList.Count;
                Point firstPoint = linePointsList[0];
                Point secondPoint = linePointsList[1];
                Point thirdPoint = linePointsList[2];
                double firstLength = length[0];
                double secondLength = length[1];
                double thirdLength = length[2];
                // Equilateral when the angle farthest from 60 is still within 12 degrees of it.
                if (angle.Max(x => Math.Abs(x - 60)) < ANGLE_DIFF_OF_60)//正三角形
                {
                    // Turning vertex 0 about vertex 1 by 60 degrees at the same distance gives the
                    // third vertex, so side 1 equals side 0 and vertex 1 has exactly 60 degrees;
                    // vertices 0 and 1 stay put.
                    Point p3 = RotatePoint(firstPoint, secondPoint, 60, 1);
                    shape.HotPoints[2] = p3;
                    // Offers every side (0,1), (1,2), (2,0) to RotateFigure for axis alignment;
                    // each Point here is an index pair, not a position.
                    List<Point> pointList = new List<Point>();
                    for (int i = 0; i < pointNum; i++)
                    {
                        pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                    }
                    RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                    shape.Type = ShapeType.EquilateralTriangle;
                    log.Info("正三角形");
                }
                else if (angle.Min(x => Math.Abs(x - 90)) < ANGLE_DIFF_OF_90)
                {
                    // The largest angle is taken as the right angle.
                    int rtAngleIdx = angle.IndexOf(angle.Max());
                    // rtIndex is the next vertex and diff the previous one, so length[rtAngleIdx]
                    // and length[diff] are the two legs meeting at the right angle.
                    int rtIndex = (rtAngleIdx + 1 + 3) % 3;
                    int diff = (rtAngleIdx + 2 + 3) % 3;
                    Point rP0 = linePointsList[rtAngleIdx];
                    Point rP1 = linePointsList[rtIndex];
                    Point rP2 = linePointsList[2];
                    // Legs within 15% of each other, relative to the longer one, count as equal.
                    if (GetDiffRatio(length[rtAngleIdx], length[diff]) < LENGTH_RATIO_DIFF)//等腰直角三角形
                    {
                        // Turning the right-angle vertex about rP1 by 45 degrees and stretching by
                        // √2 yields the hypotenuse end: with a leg of 10, rP2 lands 14.14 from rP1
                        // and 10 from rP0, at a right angle.
                        rP2 = RotatePoint(rP0, rP1, 45, Math.Sqrt(2));
                        // The hot points are rewritten so the right-angle vertex is index 0 and
                        // its next neighbour index 1.
                        shape.HotPoints[0] = rP0;
                        shape.HotPoints[1] = rP1;
                        shape.HotPoints[2] = rP2;
                        List<Point> pointList = new List<Point>();
                        for (int i = 0; i < pointNum; i++)
                        {
                            pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                        }
                        RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                        shape.Type = ShapeType.IsoscelesRightTriangle;
                        log.Info("等腰直角三角形");
                    }
                    else if (Math.Abs(angle.Min() - 30) < ANGLE_DIFF_OF_30)//30-60度 直角三角形
                    {
                        // The longer leg sits next to the 30-degree angle, so whether rP0-rP1 is
                        // the longer leg decides the angle placed at rP1.
                        if (length[rtAngleIdx] > length[diff])
                        {
                            // Angle 30 at rP1 with hypotenuse = leg × 2/√3, since the adjacent leg
                            // is the hypotenuse times cos 30; a leg of 17.32 gives a hypotenuse of
                            // 20.
                            rP2 = RotatePoint(rP0, rP1, 30, 2 / Math.Sqrt(3));
                        }
                        else
                        {
                            // Angle 60 at rP1 with hypotenuse twice the leg, since cos 60 = 0.5; a
                            // leg of 10 gives a hypotenuse of 20 and another leg of 17.32.
                            rP2 = RotatePoint(rP0, rP1, 60, 2);
                        }
                        shape.HotPoints[0] = rP0;
                        shape.HotPoints[1] = rP1;
                        shape.HotPoints[2] = rP2;
                        List<Point> pointList = new List<Point>();
                        for (int i = 0; i < pointNum; i++)
                        {
                            pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                        }
                        RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                        shape.Type = ShapeType.RightTriangle;
                        log.Info("30-60度直角三角形");
                    }
                    else if (angle.Min(x => Math.Abs(x - 90)) < ANGLE_DIFF_OF_90)
                    {
                        // Keeps the measured angle at rP1 and sets the hypotenuse to leg /
                        // cos(angle), which forces exactly 90 degrees at rP0; angle 40 and leg 10
                        // give a hypotenuse of about 13.05. This test repeats the enclosing one,
                        // so every other right triangle lands here.
                        rP2 = RotatePoint(rP0, rP1, angle[rtIndex], 1 / Math.Cos(angle[rtIndex] * Math.PI / 180));
                        shape.HotPoints[0] = rP0;
                        shape.HotPoints[1] = rP1;
                        shape.HotPoints[2] = rP2;
                        List<Point> pointList = new List<Point>();
                        for (int i = 0; i < pointNum; i++)
                        {
                            pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                        }
                        RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                        shape.Type = ShapeType.RightTriangle;
                        log.Info("直角三角形");
                    }
                }
                else if (new List<double>() { GetDiffRatio(firstLength, secondLength), GetDiffRatio(firstLength, thirdLength), GetDiffRatio(secondLength, thirdLength) }.Min() < LENGTH_RATIO_DIFF_OF_ISOSCELES_TRIANGLE)//等腰三角形
                {
                    // Finds the apex: sides i-1 and i meet at vertex i, so the vertex between the
                    // two most similar sides is chosen; the search starts from vertex 0 and only a
                    // strictly smaller ratio moves it.
                    int baseLineIdx = 0;
                    double diffRatio = GetDiffRatio(length[baseLineIdx % 3], length[(baseLineIdx - 1 + 3) % 3]);
                    for (int i = 1; i < 3; i++)
                    {
                        double tempRatio = GetDiffRatio(length[i], length[(i - 1 + 3) % 3]);
                        if (tempRatio < diffRatio)
                        {
                            diffRatio = tempRatio;
                            baseLineIdx = i;
                        }
                    }
                    // The apex comes first, then the two base vertices in drawing order.
                    int firstPointIdx = baseLineIdx;
                    int secondPointIdx = (firstPointIdx + 1 + 3) % 3;
                    int thirdPointIdx = (firstPointIdx + 2 + 3) % 3;
                    Point fstPoint = linePointsList[firstPointIdx];
                    Point sndPoint = linePointsList[secondPointIdx];
                    Point trdPoint = linePointsList[thirdPointIdx];
                    List<Point> pointList = new List<Point>();
                    // Only when the apex has a smaller Y than both base vertices is the shape
                    // snapped to isosceles; otherwise its points are kept and it is labelled
                    // Triangle.
                    if (fstPoint.Y < Math.Min(sndPoint.Y, trdPoint.Y))//如果三角形在底边之上 = >顶点在下   如果不是顶点在下 需要旋转180度
                    {
                        // Turning the second vertex about the apex by the apex angle gives the
                        // third vertex at the same distance, so the two legs become equal while
                        // the apex angle is kept.
                        trdPoint = RotatePoint(sndPoint, fstPoint, angle[firstPointIdx], clockwise: true);
                        shape.HotPoints[0] = fstPoint;
                        shape.HotPoints[1] = sndPoint;
                        shape.HotPoints[2] = trdPoint;
                        // Only the base, from index 1 to 2, is offered for axis alignment.
                        pointList.Add(new Point(1, 2));
                        log.Info("等腰三角形");
                        shape.Type = ShapeType.IsoscelesTriangle;
                    }
                    else
                    {
                        for (int i = 0; i < pointNum; i++)
                        {
                            pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                        }
                        log.Info("三角形");
                        shape.Type = ShapeType.Triangle;
                    }
                    RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                }
                else
                {
                    // No special form matched: the points change only by the axis rotation, and
                    // shape.Type is left as it was.
                    List<Point> pointList = new List<Point>();
                    for (int i = 0; i < pointNum; i++)
                    {
                        pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                    }
                    RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                    log.Info("三角形");
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as fewer than three hot points, is logged and swallowed; edits
                // made before it stay in the shape.
                log.Error(ex.StackTrace);
            }
        }

        /// <summary>
        /// Written for four hot points in drawing order. Branch order: parallelogram family
        /// (square, rectangle, diamond, parallelogram), a diamond judged by its diagonals, then
        /// trapezoids (right, two isosceles layouts, general); a quadrilateral matching none of
        /// these is left as drawn, with no rotation and no type change.
        /// </summary>
        public static void QuadrangleCorrect(ref RecognizedShape shape)
        {
            try
            {
                // Same list object as shape.HotPoints, so in-place writes below change both;
                // angles and lengths come from the points as drawn.
                List<Point> linePointsList = shape.HotPoints;
                List<double> angleList = GetPointsAngles(linePointsList);
                List<double> lengthList = GetPointsLengths(linePointsList);
                int pointNum = linePointsList.Count;
                Point firstPoint = linePointsList[0], secondPoint = linePointsList[1], thirdPoint = linePointsList[2], fourthPoint = linePointsList[3];
                double firstAngle = angleList[0], secondAngle = angleList[1], thirdAngle = angleList[2], forthAngle = angleList[3];
                double firstLength = lengthList[0], secondLength = lengthList[1], thirdLength = lengthList[2], forthLength = lengthList[3];
                // Unit vectors along y and x, used to measure how far each diagonal is from an
                // axis.
                Vector v1 = new Vector(0.0, 1.0);
                Vector v2 = new Vector(1.0, 0.0);
                // temp11 and temp12 are the angles of diagonal 0-2 to the y and x axes, each
                // folded into 0 to 90 by taking the smaller of it and its supplement; tempMin1 is
                // that diagonal's gap to the nearer axis, and tempMin2 the same for diagonal 1-3.
                double temp11 = GetCosDistance(firstPoint - thirdPoint, v1, sign: false, acuteAngle: false);
                temp11 = Math.Min(180.0 - temp11, temp11);
                double temp12 = GetCosDistance(firstPoint - thirdPoint, v2, sign: false, acuteAngle: false);
                temp12 = Math.Min(180.0 - temp12, temp12);
                double tempMin1 = Math.Min(temp11, temp12);
                double temp21 = GetCosDistance(secondPoint - fourthPoint, v1, sign: false, acuteAngle: false);
                temp21 = Math.Min(180.0 - temp21, temp21);
                double temp22 = GetCosDistance(secondPoint - fourthPoint, v2, sign: false, acuteAngle: false);
                temp22 = Math.Min(180.0 - temp22, temp22);
                double tempMin2 = Math.Min(temp21, temp22);
                // True when at least one interior angle is within 8 degrees of 90.
                bool flg1 = angleList.Min(x => Math.Abs(x - 90)) < ANGLE_DIFF_OF_90;
                // Angles 0 and 1 summing to about 180 make sides 3 and 1 parallel; angles 0 and 3
                // doing so make sides 0 and 2 parallel; both together give a parallelogram.
                if (IsParallel(firstAngle, secondAngle) && IsParallel(firstAngle, forthAngle))//平行四边形
                {

                    // Only sides 0 and 1 are compared for the square test.
                    if (flg1 && GetDiffRatio(firstLength, secondLength) < LENGTH_RATIO_DIFF)//90 & a=b 正方形
                    {
                        // Vertices 0 and 1 stay; vertex 2 is vertex 0 turned 90 degrees about
                        // vertex 1, and vertex 3 is vertex 1 turned 90 degrees about the new
                        // vertex 2, so all sides equal side 0.
                        Point fourthPointP = RotatePoint(firstPoint, secondPoint, 90);
                        Point fifthPointP = RotatePoint(secondPoint, fourthPointP, 90);
                        shape.HotPoints[2] = fourthPointP;
                        shape.HotPoints[3] = fifthPointP;
                        List<Point> pointList = new List<Point>();
                        for (int i = 0; i < pointNum; i++)
                        {
                            pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                        }
                        // The two diagonals are offered as well as the four sides, and only the x
                        // axis is used as reference.
                        pointList.Add(new Point(0, 2));
                        pointList.Add(new Point(1, 3));
                        RotateFigure(ref shape, pointList, ReferenceAxis.X, CORRECT_ANGLE_THRESHOLD);
                        shape.Type = ShapeType.Square;
                        log.Info("正方形");
                    }
                    else if (flg1)//矩形
                    {
                        // Same construction as the square, but scaled so side 1 keeps its measured
                        // length and side 2 takes side 0's; with sides 20 and 10, vertex 2 lands
                        // 10 from vertex 1 and vertex 3 lands 20 from vertex 2.
                        Point fourthPointP = RotatePoint(firstPoint, secondPoint, 90, lengthRatio: secondLength / firstLength);
                        Point fifthPointP = RotatePoint(secondPoint, fourthPointP, 90, lengthRatio: firstLength / secondLength);
                        shape.HotPoints[2] = fourthPointP;
                        shape.HotPoints[3] = fifthPointP;
                        List<Point> pointList = new List<Point>();
                        for (int i = 0; i < pointNum; i++)
                        {
                            pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                        }
                        RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                        shape.Type = ShapeType.Rectangle;
                        log.Info("矩形");
                    }
                    else if (GetDiffRatio(firstLength, secondLength) < LENGTH_RATIO_DIFF || Math.Max(tempMin1, tempMin2) < ANGLE_DIFF_OF_XY && Math.Max(GetDiffRatio(firstLength, secondLength), GetDiffRatio(firstLength, forthLength)) < 1.5 * LENGTH_RATIO_DIFF)//a=b 菱形
                    {
                        // Reached when sides 0 and 1 differ by under 15%, or when both diagonals
                        // lie within 10 degrees of an axis and sides 1 and 3 each differ from side
                        // 0 by under 22.5%, since && binds tighter than ||. Vertex 2 keeps the
                        // measured angle at vertex 1 at side 0's length, and vertex 3 uses the
                        // supplementary angle at vertex 2, so opposite sides become parallel and
                        // equal.
                        Point fourthPointP = RotatePoint(firstPoint, secondPoint, secondAngle);
                        Point fifthPointP = RotatePoint(secondPoint, fourthPointP, 180 - secondAngle);
                        shape.HotPoints[2] = fourthPointP;
                        shape.HotPoints[3] = fifthPointP;
                        List<Point> pointList = new List<Point>();
                        for (int i = 0; i < pointNum; i++)
                        {
                            pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                        }
                        pointList.Add(new Point(0, 2));
                        pointList.Add(new Point(1, 3));
                        RotateFigure(ref shape, pointList, ReferenceAxis.X, CORRECT_ANGLE_THRESHOLD);
                        shape.Type = ShapeType.Diamond;
                        log.Info("菱形");
                    }
                    else//平行四边形
                    {
                        // Like the diamond, but scaled so side 1 keeps its measured length and
                        // side 2 takes side 0's.
                        Point fourthPointP = RotatePoint(firstPoint, secondPoint, secondAngle, lengthRatio: secondLength / firstLength);
                        Point fifthPointP = RotatePoint(secondPoint, fourthPointP, 180 - secondAngle, lengthRatio: firstLength / secondLength);
                        shape.HotPoints[2] = fourthPointP;
                        shape.HotPoints[3] = fifthPointP;
                        List<Point> pointList = new List<Point>();
                        for (int i = 0; i < pointNum; i++)
                        {
                            pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                        }
                        RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                        shape.Type = ShapeType.Parallelogram;
                        log.Info("平行四边形");
                    }
                }
                else if (Math.Max(tempMin1, tempMin2) < ANGLE_DIFF_OF_XY && Math.Max(GetDiffRatio(firstLength, secondLength), GetDiffRatio(firstLength, forthLength)) < 1.5 * LENGTH_RATIO_DIFF)//a=b 菱形
                {
                    // Reached when the angles did not show a parallelogram but both diagonals lie
                    // within 10 degrees of an axis and sides 1 and 3 are each within 22.5% of side
                    // 0; the rebuild matches the diamond branch above.
                    Point fourthPointP = RotatePoint(firstPoint, secondPoint, secondAngle);
                    Point fifthPointP = RotatePoint(secondPoint, fourthPointP, 180 - secondAngle);
                    shape.HotPoints[2] = fourthPointP;
                    shape.HotPoints[3] = fifthPointP;
                    List<Point> pointList = new List<Point>();
                    for (int i = 0; i < pointNum; i++)
                    {
                        pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                    }
                    pointList.Add(new Point(0, 2));
                    pointList.Add(new Point(1, 3));
                    RotateFigure(ref shape, pointList, ReferenceAxis.X, CORRECT_ANGLE_THRESHOLD);
                    shape.Type = ShapeType.Diamond;
                    log.Info("菱形1");
                    return;
                }
                else if (IsParallel(firstAngle, secondAngle) || IsParallel(firstAngle, forthAngle))//梯形
                {
                    // One pair of opposite sides tested parallel, not both, since both would have
                    // matched the parallelogram branch.
                    if (flg1)//直角梯形
                    {
                        //找到最垂直的一组角
                        double tempMinAngle = Math.Abs(firstAngle - 90) + Math.Abs(secondAngle - 90);
                        // Searches the four adjacent vertex pairs for the two angles that are
                        // together closest to 90 degrees; pair (0,1) is the start and a later pair
                        // wins only if strictly closer.
                        int minPointIdx = 0;
                        for (int tempPIdx = 0; tempPIdx < 4; tempPIdx++)
                        {
                            int tempPNext = (tempPIdx + 1 + 4) % 4;
                            double diff = Math.Abs(angleList[tempPIdx] - 90) + Math.Abs(angleList[tempPNext] - 90);
                            if (diff < tempMinAngle)
                            {
                                minPointIdx = tempPIdx;
                                tempMinAngle = diff;
                            }
                        }
                        int idx0 = minPointIdx;
                        int idx1 = (idx0 + 1 + 4) % 4;
                        int idx2 = (idx0 + 2 + 4) % 4;
                        int idx3 = (idx0 + 3 + 4) % 4;
                        Point p0 = linePointsList[idx0];
                        Point p1 = linePointsList[idx1];
                        // p2 is p0 turned 90 degrees about p1 at the measured length of side idx1,
                        // and p3 is p1 turned 90 degrees the other way about p0 at the length of
                        // side idx3; swapping pivot and direction sends both perpendiculars to the
                        // same side of p0-p1, so sides p1-p2 and p0-p3 are parallel.
                        Point p2 = RotatePoint(p0, p1, 90, lengthList[idx1] / lengthList[idx0]);
                        Point p3 = RotatePoint(p1, p0, 90, lengthList[idx3] / lengthList[idx0], clockwise: true);
                        // The pair with the right angles is moved to indices 0 and 1.
                        shape.HotPoints[0] = p0;
                        shape.HotPoints[1] = p1;
                        shape.HotPoints[2] = p2;
                        shape.HotPoints[3] = p3;
                        List<Point> pointList = new List<Point>();
                        pointList.Add(new Point(idx0, idx1));
                        pointList.Add(new Point(idx1, idx2));
                        pointList.Add(new Point(idx3, idx0));
                        RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                        shape.Type = ShapeType.RightTrapezoid;
                        log.Info("直角梯形");
                    }
                    else if (Math.Min(GetDiffRatio(firstAngle, secondAngle), GetDiffRatio(thirdAngle, forthAngle)) < ANGLE_RATIO_DIFF_OF_ISOSCELES_TRAPEZOID && GetDiffRatio(secondLength, forthLength) < LENGTH_RATIO_DIFF_OF_ISOSCELES_TRAPEZOID)//等腰梯形
                    {
                        // Reached when angles 0 and 1, or angles 2 and 3, are within 20% of each
                        // other and sides 1 and 3 are too, so side 0 is taken as a base with equal
                        // base angles. Both new points sit at side 3's length from vertices 0 and
                        // 1 at angle firstAngle: thirdPointP beside vertex 0 and fourthPointP
                        // beside vertex 1, which is why they are stored at indices 3 and 2.
                        Point thirdPointP = RotatePoint(secondPoint, firstPoint, firstAngle, lengthRatio: forthLength / firstLength, clockwise: true);
                        Point fourthPointP = RotatePoint(firstPoint, secondPoint, firstAngle, lengthRatio: forthLength / firstLength);
                        shape.HotPoints[2] = fourthPointP;
                        shape.HotPoints[3] = thirdPointP;
                        List<Point> pointList = new List<Point>();
                        // Sides 0 and 2, the two bases, are the only candidates for axis
                        // alignment.
                        pointList.Add(new Point(0, 1));
                        pointList.Add(new Point(2, 3));
                        RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                        shape.Type = ShapeType.IsoscelesTrapezoid;
                        log.Info("等腰梯形");
                    }
                    else if (Math.Min(GetDiffRatio(firstAngle, forthAngle), GetDiffRatio(secondAngle, thirdAngle)) < ANGLE_RATIO_DIFF_OF_ISOSCELES_TRAPEZOID && GetDiffRatio(firstLength, thirdLength) < LENGTH_RATIO_DIFF_OF_ISOSCELES_TRAPEZOID)//等腰梯形
                    {
                        // The same construction with side 1 as the base: new points at side 0's
                        // length from vertices 1 and 2 at angle secondAngle. Reached when angles 0
                        // and 3, or angles 1 and 2, are within 20% and sides 0 and 2 are too.
                        Point fourthPointP = RotatePoint(thirdPoint, secondPoint, secondAngle, lengthRatio: firstLength / secondLength, clockwise: true);
                        Point firstPointP = RotatePoint(secondPoint, thirdPoint, secondAngle, lengthRatio: firstLength / secondLength);
                        shape.HotPoints[0] = fourthPointP;
                        shape.HotPoints[3] = firstPointP;
                        List<Point> pointList = new List<Point>();
                        pointList.Add(new Point(3, 0));
                        pointList.Add(new Point(1, 2));
                        RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                        shape.Type = ShapeType.IsoscelesTrapezoid;
                        log.Info("等腰梯形1");
                    }
                    else//梯形
                    {
                        // A sum of angles 0 and 1 nearer 180 means sides 1 and 3 are the parallel
                        // pair; otherwise sides 0 and 2 are.
                        if (Math.Abs(firstAngle + secondAngle - 180) < Math.Abs(firstAngle + forthAngle - 180))
                        {
                            // Keeps vertices 0 and 1 and side 1's length, and sets the angle at
                            // vertex 0 to 180 minus the angle at vertex 1 with side 3's length,
                            // which makes sides 1 and 3 exactly parallel.
                            Point thirdPointP = RotatePoint(firstPoint, secondPoint, secondAngle, lengthRatio: secondLength / firstLength);
                            Point fourthPointP = RotatePoint(secondPoint, firstPoint, 180 - secondAngle, lengthRatio: forthLength / firstLength, clockwise: true);
                            shape.HotPoints[2] = thirdPointP;
                            shape.HotPoints[3] = fourthPointP;
                            List<Point> pointList = new List<Point>();
                            pointList.Add(new Point(3, 0));
                            pointList.Add(new Point(1, 2));
                            RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                        }
                        else
                        {
                            // Keeps vertices 0 and 3, rebuilding vertex 1 at side 0's length with
                            // the measured angle at vertex 0, and vertex 2 at side 2's length with
                            // the supplementary angle at vertex 3, so sides 0 and 2 become
                            // parallel.
                            Point secondPointP = RotatePoint(fourthPoint, firstPoint, firstAngle, lengthRatio: firstLength / forthLength);
                            Point thirdPointP = RotatePoint(firstPoint, fourthPoint, 180 - firstAngle, lengthRatio: thirdLength / forthLength, clockwise: true);
                            shape.HotPoints[1] = secondPointP;
                            shape.HotPoints[2] = thirdPointP;
                            List<Point> pointList = new List<Point>();
                            pointList.Add(new Point(0, 1));
                            pointList.Add(new Point(2, 3));
                            RotateFigure(ref shape, pointList, ReferenceAxis.XY, CORRECT_ANGLE_THRESHOLD);
                        }
                        shape.Type = ShapeType.Trapezoid;
                        log.Info("梯形");
                    }
                }
            }
            catch (Exception ex)
            {
                // As in TriangleCorrect, a failure is logged and the partly changed shape is kept.
                log.Error(ex.StackTrace);
            }
            return;
        }

        /// <summary>
        /// 内角已知
        /// 正边形矫正，矫正边、角
        /// 步骤：正多边形：矫正外角，根据内角和概念，矫正边长
        /// </summary>
        /// <param name="shape"></param>
        public static void RegularPolygonCorrect(ref RecognizedShape shape)
        {
            try
            {
                List<Point> linePointsList = shape.HotPoints;
                List<double> angle = GetPointsAngles(linePointsList);
                List<double> length = GetPointsLengths(linePointsList);
                int pointNum = linePointsList.Count;
                // The mean side length becomes the side of the rebuilt polygon.
                double lenMean = length.Sum() / length.Count;
                // Interior angle of a regular n-gon: n = 5 gives 108, n = 7 about 128.57.
                double cTheta = 180 - 360.0 / pointNum;
                //正五边形、六边形、七边形、八边形、九边形、十边形
                if (length.Max(p => Math.Abs(p - lenMean) / lenMean) < REGULAR_POLYGON_LENGTH_RATIO_DIFF && angle.Max(p => Math.Abs(p - cTheta)) / cTheta < REGULAR_POLYGON_ANGLE_RATIO_DIFF)
                {
                    // Reached when every side is within 50% of the mean length and every angle
                    // is within 40% of cTheta.
                    Point p0 = linePointsList[0];
                    // A turn of 0 degrees only rescales: vertex 1 moves along the ray from vertex
                    // 0 so side 0 has the mean length.
                    Point p1 = RotatePoint(linePointsList[1], linePointsList[0], 0, lenMean / length[0]);
                    List<Point> resultPoint = new List<Point> { p0, p1 };
                    // Adds pointNum - 2 vertices, each the second-to-last vertex turned by cTheta
                    // about the last one at the same distance, so every side keeps the mean length
                    // and every angle is cTheta; a pentagon with mean side 100 gets sides of 100
                    // and angles of 108.
                    for (int i = 0; i < pointNum - 2; i++)
                    {
                        //旋转到同一长度
                        Point newPoint = RotatePoint(resultPoint[resultPoint.Count - 2], resultPoint[resultPoint.Count - 1], cTheta, 1);
                        resultPoint.Add(newPoint);
                    }
                    // Replaces HotPoints with a new list; vertex 0 and the direction of side 0 are
                    // kept from the drawing.
                    shape.HotPoints = resultPoint;
                    // Counts outside 5 to 10 are rebuilt but keep their type.
                    switch (pointNum)
                    {
                        case 5: log.Info("正五边形"); shape.Type = ShapeType.RegularPentagon; break;
                        case 6: log.Info("正六边形"); shape.Type = ShapeType.RegularHexagon; break;
                        case 7: log.Info("正七边形"); shape.Type = ShapeType.RegularHeptagonal; break;
                        case 8: log.Info("正八边形"); shape.Type = ShapeType.RegularOctagonal; break;
                        case 9: log.Info("正九边形"); shape.Type = ShapeType.RegularEnneagon; break;
                        case 10: log.Info("正十边形"); shape.Type = ShapeType.RegularDecagonal; break;
                        default: break;
                    }
                }
                // Runs whether or not the shape passed the regularity test, so an irregular figure
                // is still turned to an axis.
                List<Point> pointList = new List<Point>();
                for (int i = 0; i < pointNum; i++)
                {
                    pointList.Add(new Point(i, (i + 1 + pointNum) % pointNum));
                }
                // Same as testing for an odd pointNum: odd polygons align only to the x axis, even
                // ones to whichever axis is nearer. A threshold of 360 always allows the turn,
                // since RotateFigure measures acute angles of at most 90.
                if ((pointNum + 2) % 2 == 1)
                {
                    RotateFigure(ref shape, pointList, ReferenceAxis.X, 360);
                }
                else
                {
                    RotateFigure(ref shape, pointList, ReferenceAxis.XY, 360);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
            return;
        }

        #region Methods Of Get Information Of Shape

        /// <summary>
        /// Relative difference of two values, divided by the larger by default or the smaller when
        /// max is false: 10 and 8.5 give 0.15 by the larger and about 0.176 by the smaller.
        /// </summary>
        private static double GetDiffRatio(double x1, double x2, bool max = true)
        {
            // Avoids dividing by zero when both are 0; the result is then 0.
            if (Math.Max(x1, x2) == 0) return 0;
            if (max)
                return Math.Abs(x1 - x2) / Math.Max(x1, x2);
            else
                return Math.Abs(x1 - x2) / Math.Min(x1, x2);
        }

        /// <summary>
        /// Averages the coordinates; an empty array gives NaN for both, since the double sums are
        /// divided by zero.
        /// </summary>
        private static Point GetCenter(Point[] points)
        {
            double xSum = 0;
            double ySum = 0;
            int count = points.Length;
            foreach (Point p in points)
            {
                xSum += p.X;
                ySum += p.Y;
            }
            return new Point(xSum / count, ySum / count);
        }

        /// <summary>
        /// 以p0为该点围绕旋转，角度positive为顺时针，反之逆时针
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p0"></param>
        /// <param name="angle"></param>
        /// <returns></returns>
        private static Point RotatePoint(Point p1, Point p0, double angle, double lengthRatio = 1, bool clockwise = false)
        {
            // Angles arrive in degrees and are converted to radians.
            angle = angle * Math.PI / 180;
            double x1 = p1.X, y1 = p1.Y, x0 = p0.X, y0 = p0.Y;
            double x = 0, y = 0;
            // The offset from p0 is scaled by lengthRatio and turned: clockwise true applies x' =
            // dx·cos − dy·sin, y' = dy·cos + dx·sin, and false the inverse turn. Example: p1
            // (10,0) about (0,0) by 90 gives (0,10) with true and (0,-10) with false; lengthRatio
            // 2 doubles the distance.
            if (clockwise)
            {
                x = lengthRatio * (x1 - x0) * Math.Cos(angle) - lengthRatio * (y1 - y0) * Math.Sin(angle) + x0;
                y = lengthRatio * (y1 - y0) * Math.Cos(angle) + lengthRatio * (x1 - x0) * Math.Sin(angle) + y0;
            }
            else
            {
                x = lengthRatio * (x1 - x0) * Math.Cos(angle) + lengthRatio * (y1 - y0) * Math.Sin(angle) + x0;
                y = lengthRatio * (y1 - y0) * Math.Cos(angle) - lengthRatio * (x1 - x0) * Math.Sin(angle) + y0;
            }
            return new Point(x, y);
        }

        /// <summary>
        /// Turns every point about p0 by the same angle with no scaling and the default direction,
        /// returning a new array.
        /// </summary>
        private static Point[] RotatePoints(Point[] points, Point p0, double angle)
        {
            List<Point> rPoints = new List<Point>();
            foreach (var p in points)
            {
                var rp = RotatePoint(p, p0, angle);
                rPoints.Add(rp);
            }
            return rPoints.ToArray();
        }

        /// <summary>
        /// Result i is the unsigned angle at vertex i between the edges to its previous and next
        /// vertex, wrapping at both ends; each corner of a square drawn (0,0),(10,0),(10,10),(0,10)
        /// gives 90.
        /// </summary>
        private static List<double> GetPointsAngles(List<Point> points)
        {
            List<double> angles = new List<double>();
            int pointNum = points.Count;
            for (int i = 0; i < points.Count; i++)
            {
                int leftIdx = (i - 1 + pointNum) % pointNum;
                int rightIdx = (i + 1 + pointNum) % pointNum;
                Vector rLine = points[rightIdx] - points[i];
                Vector lLine = points[leftIdx] - points[i];
                // Vector.AngleBetween is signed, so the absolute value gives 0 to 180 degrees; a
                // reflex corner reads as its 360-complement.
                double angle = Math.Abs(Vector.AngleBetween(lLine, rLine));
                angles.Add(angle);
            }
            return angles;
        }

        /// <summary>
        /// Result i is the distance from vertex i to vertex i+1, the last one closing back to
        /// vertex 0.
        /// </summary>
        private static List<double> GetPointsLengths(List<Point> points)
        {
            List<double> lengths = new List<double>();
            for (int i = 0; i < points.Count; i++)
            {
                int idx = (i + 1 + points.Count) % points.Count;
                Point p1 = points[idx];
                double length = (p1 - points[i]).Length;
                lengths.Add(length);
            }
            return lengths;
        }

        /// <summary>
        /// 旋转图形，使线与轴矫正
        /// </summary>
        /// <param name="shape"></param>
        /// <param name="linesList"></param>
        /// <param name="referenceAxis"></param>
        /// <param name="angleThreshold"></param>
        private static void RotateFigure(ref RecognizedShape shape, List<Point> linesList, ReferenceAxis referenceAxis = ReferenceAxis.XY, double angleThreshold = 10)
        {
            // Each Point in linesList is a pair of vertex indices (X start, Y end), not a
            // position. The method picks the listed segment closest to the x axis and the one
            // closest to the y axis, chooses the reference axis, and if that segment is within
            // angleThreshold degrees turns every vertex about the segment's start vertex so the
            // segment lies on the axis.
            List<Point> points = shape.HotPoints;
            int pointNum = points.Count;
            // 180 starts above any acute angle, so the first segment always sets the running
            // minimum.
            double angleWRefX = 180, angleWRefY = 180, angleGap = 0;
            Point lineWRefX = new Point(), lineWRefY = new Point(), refLine = new Point();
            foreach (Point p in linesList)
            {
                int tempIdx1 = (int)p.X, tempIdx2 = (int)p.Y;
                Vector vec1 = points[tempIdx2] - points[tempIdx1];
                // Both measures are folded into 0 to 90 degrees, so a segment's direction does not
                // matter here.
                double tempShiftAngleWRefX = GetCosDistance(vec1, new Vector(1, 0), acuteAngle: true);
                double tempShiftAngleWRefY = GetCosDistance(vec1, new Vector(0, 1), acuteAngle: true);
                if (tempShiftAngleWRefX < angleWRefX)
                {
                    lineWRefX = p;
                    angleWRefX = tempShiftAngleWRefX;
                }

                if (tempShiftAngleWRefY < angleWRefY)
                {
                    lineWRefY = p;
                    angleWRefY = tempShiftAngleWRefY;
                }
            }

            //按照调整量最小的原则，按横轴或纵轴向矫正

            if (referenceAxis == ReferenceAxis.X || (referenceAxis == ReferenceAxis.XY && angleWRefX - angleWRefY <= 0.0001))
            {
                // With XY the x axis wins ties, within 0.0001 degrees; if the best segment is
                // still beyond angleThreshold, the figure is returned unchanged.
                if (angleWRefX > angleThreshold) return;
                refLine = lineWRefX;
                // The signed angle is taken for the vector from the segment's end vertex to its
                // start vertex.
                angleGap = GetCosDistance(points[(int)refLine.X] - points[(int)refLine.Y], new Vector(1, 0), sign: true);
            }
            else if (referenceAxis == ReferenceAxis.Y || (referenceAxis == ReferenceAxis.XY && angleWRefX > angleWRefY))
            {
                if (angleWRefY > angleThreshold) return;
                refLine = lineWRefY;
                angleGap = GetCosDistance(points[(int)refLine.X] - points[(int)refLine.Y], new Vector(0, 1), sign: true);
            }
            // Folds a near-180 angle to an equivalent small turn: start (0,0) and end (10,1) give
            // about 174.3 to the x axis, folded to 354.3, the same as -5.7; turning the end by it
            // lands it near (10.05,0).
            if (angleGap > 90)
            {
                angleGap = 180 + angleGap;
            }
            else if (angleGap < -90)
            {
                angleGap -= 180;
            }
            // The new list starts at the reference segment's start vertex, so HotPoints come back
            // cyclically shifted with that vertex at index 0.
            int firstVeticeIdx = (int)refLine.X;
            List<Point> rotatedPoints = new List<Point>();
            rotatedPoints.Add(points[firstVeticeIdx]);
            for (int j = 1; j < pointNum; j++)//顺时针转为角小于0，反之大于0
            {
                // The pivot vertex stays fixed; every other vertex is turned about it, keeping the
                // cyclic order.
                Point pPiont = RotatePoint(points[(firstVeticeIdx + j) % pointNum], points[firstVeticeIdx], angleGap, clockwise: true);
                rotatedPoints.Add(pPiont);
            }
            // The shape gets a new list object; a list reference taken before this call still
            // holds the old points.
            shape.HotPoints = rotatedPoints;
        }

        /// <summary>
        /// 计算向量夹角，带符号
        /// </summary>
        private static double GetCosDistance(Vector vec1, Vector vec2, bool sign = false, bool acuteAngle = false)
        {
            // Lengths of both vectors; a zero-length vector makes the angle 0.
            double len1 = Math.Sqrt(vec1.X * vec1.X + vec1.Y * vec1.Y);
            double len2 = Math.Sqrt(vec2.X * vec2.X + vec2.Y * vec2.Y);
            double angle = 0;
            //两个向量至少有一个向量长度是0，则cosDis无意义
            if (!(len1 * len2 == 0))
            {
                // Vector * Vector is the dot product; the cosine is clamped to [-1,1] so rounding
                // cannot push Acos out of range.
                double temp = ((vec1) * (vec2)) / (len1 * len2);
                if (temp < -1)
                    temp = -1;
                if (temp > 1)
                    temp = 1;
                angle = Math.Acos(temp);
                angle = angle * 180 / Math.PI;
                if (sign)
                {
                    // With sign, the angle is negated when the cross product vec1.X·vec2.Y −
                    // vec1.Y·vec2.X is negative: (1,1) against (1,0) gives -45 instead of 45.
                    temp = Vector.CrossProduct(vec1, vec2) / (len1 * len2);
                    if (temp < -1)
                        temp = -1;
                    if (temp > 1)
                        temp = 1;
                    double sinDist = Math.Asin(temp);
                    if (sinDist < 0)
                    {

                        angle = -angle;
                    }
                }
                // acuteAngle folds any result into 0 to 90 and drops the sign, so with both flags
                // set the sign is lost.
                if (acuteAngle) angle = Math.Min(Math.Abs(angle), 180 - Math.Abs(angle));
            }
            else
            {
                angle = 0;
            }
            return angle;
        }

        /// <summary>
        /// 相对角差小于阈值，认为是平行
        /// </summary>
        /// <param name="a0"></param>
        /// <param name="a1"></param>
        /// <returns></returns>
        private static bool IsParallel(double a0, double a1)
        {
            // a0 and a1 are the interior angles at two adjacent vertices; they sum to 180 when the
            // two sides leaving the shared side are parallel. Near a right angle the allowed gap
            // is 9 degrees, elsewhere 13: 95 and 80 pass with a gap of 5, and 120 and 70 pass with
            // a gap of 10.
            if (Math.Min(Math.Abs(a0 - 90), Math.Abs(a1 - 90)) < 10)
            {
                if (Math.Abs(a0 + a1 - 180) < ANGLE_DIFF_OF_PARALLEL_Min)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (Math.Abs(a0 + a1 - 180) < ANGLE_DIFF_OF_PARALLEL_Max)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion Methods Of Get Information Of Shape
    }
}
