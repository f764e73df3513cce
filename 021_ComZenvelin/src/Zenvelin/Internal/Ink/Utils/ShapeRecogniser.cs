/*
 * Turns one WPF ink stroke into a recognised shape: a line, a circle or ellipse, or a polygon with
 * three to ten corners, each with hot points and a correction step from ShapeCorrect. Control runs
 * from Recognition through OtherRecognise, which turns any exception into a null result, to
 * GetPoints, which thins and truncates the stylus points, and then to CheckGeometryV2. That method
 * applies a straightness test, a self-crossing test, end trimming and a closure test in turn. A
 * closed stroke is then sent either to a least-squares circle fit or to corner detection followed
 * by a convex hull. Between calls the class holds only its logger and the lazily created single
 * instance.
 */
using log4net;
using Com.Zenvelin.Internal.Ink;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Zenvelin.Internal.Ink.Utils
{
    public class ShapeRecogniser
    {
        public bool move = false;

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static ShapeRecogniser instance = null;
        /// <summary>
        /// Creates the single recogniser on first access and returns the same object on every later
        /// access.
        /// </summary>
        public static ShapeRecogniser Instance
        {
            get
            {
                if (instance != null)
                {
                    return instance;
                }
                else
                {
                    instance = new ShapeRecogniser();
                    return instance;
                }
            }
        }
        /// <summary>
        /// The two distance constants form the split threshold used by the Douglas-Peucker helpers,
        /// max(0.09 × path length, 10). A 200-unit path gives 18, while an 80-unit path gives 7.2
        /// and so falls back to 10. POINTS_COUNT_MAX sets the sampling step in GetPoints.
        /// </summary>
        private const double DISTANCE_THRESHOLD_MIN = 10;
        private const double DISTANCE_THRESHOLD_RATIO = 0.09;
        private const int POINTS_COUNT_MAX = 500;

        /// <summary>
        /// Returns a new RecognizedShape whose LastPoint is the stroke's final stylus point, or
        /// null when OtherRecognise reports failure.
        /// </summary>
        public RecognizedShape Recognition(Stroke stroke)
        {
            RecognizedShape shape = null;
            //识别
            if (shape == null ||
                    (shape != null &&
                    (shape.Type == ShapeType.Circle
                    || shape.Type == ShapeType.Ellipse)
                    ))
            {
                RecognizedShape shapeTemp = new RecognizedShape();
                // LastPoint keeps the raw final stylus position before any thinning or integer
                // truncation happens in GetPoints.
                StylusPoint last = (stroke.StylusPoints).LastOrDefault();
                Point tempPoint = new Point(last.X, last.Y);
                shapeTemp.LastPoint = tempPoint;
                if (OtherRecognise(stroke, ref shapeTemp))
                {
                    shape = shapeTemp;
                }
            }
            // The logged type is empty when the stroke was not recognised, because shape is still
            // null at that point.
            log.Info(string.Format("一笔画 识别结果:{0}", shape?.Type));
            return shape;
        }

        /// <summary>
        /// Any exception thrown while extracting or classifying the points is logged with its stack
        /// trace and turned into false, so Recognition returns null rather than throwing.
        /// </summary>
        private bool OtherRecognise(Stroke stroke, ref RecognizedShape shape)
        {
            try
            {
                Point[] points = GetPoints(stroke);
                return CheckGeometryV2(points, ref shape);
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
                return false;
            }
        }

        #region 降低点的密度
        /// <summary>
        /// Samples every n-th stylus point so that roughly 500 remain, then thins the samples again
        /// in a pairwise pass.
        /// </summary>
        private Point[] GetPoints(Stroke stroke)
        {
            // Integer division gives the step. For example, 1200 points give 1200 / 500 = 2 and
            // every second point is taken, while anything under 1000 points gives a step of 1.
            int n1 = Math.Max(stroke.StylusPoints.Count / POINTS_COUNT_MAX, 1);
            List<Point> points = new List<Point>();
            for (int i = 0; i < stroke.StylusPoints.Count; i += n1)
            {
                // Coordinates are cast to int, so every later step works on whole-pixel positions.
                points.Add(new Point((int)stroke.StylusPoints[i].X, (int)stroke.StylusPoints[i].Y));
            }
            // The final stylus point is appended even if the sampling step skipped it, so the
            // thinned curve ends where the stroke ends.
            points.Add(new Point((int)stroke.StylusPoints[stroke.StylusPoints.Count - 1].X, (int)stroke.StylusPoints[stroke.StylusPoints.Count - 1].Y));
            int n1Z = points.Count;
            List<Point> newPoints = new List<Point>();
            // A pair of differing neighbours contributes only its first point, and i++ then jumps
            // past the second. Equal neighbours contribute nothing. Tracing A, A, B gives the
            // single point A.
            for (int i = 0; i < n1Z - 1; i++)
            {
                if (points[i] != points[i + 1])
                {
                    newPoints.Add(points[i]);
                    i++;
                }
            }
            points = newPoints;
            return points.ToArray();
        }
        #endregion

        #region LinearRegression
        /// <summary>
        /// 线性回归
        /// </summary>
        /// <param name="parray"></param>
        private void LinearRegression(Point[] parray)
        {
            if (parray.Length < 2)
            {
                Console.WriteLine("点的数量小于2，无法进行线性回归");
                return;
            }

            // 计算点的平均值
            double avgX = 0, avgY = 0;
            foreach (var point in parray)
            {
                avgX += point.X;
                avgY += point.Y;
            }
            avgX /= parray.Length;
            avgY /= parray.Length;

            // 计算斜率和截距
            double sum1 = 0, sum2 = 0;
            foreach (var point in parray)
            {
                sum1 += (point.X - avgX) * (point.Y - avgY);
                sum2 += (point.X - avgX) * (point.X - avgX);
            }
            double slope = sum1 / sum2;
            double intercept = avgY - (slope * avgX);

            // 最小二乘法思想（误差平方和）

            double SquareError = 0;
            double SquareTotalError = 0;
            foreach (var parr in parray)
            {
                SquareError += (parr.Y - intercept - (slope * parr.X)) * (parr.Y - intercept - (slope * parr.X));
                SquareTotalError += (intercept + slope * parr.X - avgY) * (intercept + slope * parr.X - avgY);
            }
        } 
        #endregion

        private bool CheckGeometry(Point[] points, ref RecognizedShape shape)
        {
            if (points.Length < 2)
            {
                return false;
            }
            double len = GetCureTotalLength(points);
            double len2 = (points[0] - (points[points.Length - 1])).Length;
            double ratio2 = len2 / len;
            if (len2 != 0 && len < 1.1 * len2)
            {
                Point a = points[0];
                Point b = points[points.Length - 1];
                shape.Type = ShapeType.Line;
                shape.HotPoints.Add(a);
                shape.HotPoints.Add(b);
                return true;
            }
            else if (len2 == 0 || len / len2 > 10)
            {
                Point[] points2 = ConvexHull(points);
                points2 = DouglasPeukerClose(points2);

                if (points2.Length > 6)
                {
                    #region 识别圆形
                    Point center = new Point();
                    Point pointA = new Point();
                    Point pointB = new Point();
                    double radiusX = 0;
                    double radiusY = 0;
                    double angle = 0;
                    bool resultFit = LeastSquaresFit(points, ref center, ref radiusX, ref radiusY, ref angle, ref pointA, ref pointB);
                    if (resultFit)
                    {
                        shape.Center = center;
                        if (radiusX == radiusY)
                        {
                            shape.Type = ShapeType.Circle;
                            shape.HotPoints.Add(new Point(shape.Center.X + radiusX, shape.Center.Y));
                            shape.HotPoints.Add(new Point(shape.Center.X, shape.Center.Y + radiusY));
                            shape.HotPoints.Add(new Point(shape.Center.X - radiusX, shape.Center.Y));
                            shape.HotPoints.Add(new Point(shape.Center.X, shape.Center.Y - radiusY));
                        }
                        else
                        {
                            shape.Type = ShapeType.Ellipse;
                            shape.HotPoints.Add(pointA);
                            shape.HotPoints.Add(pointB);
                            shape.HotPoints.Add(pointA);
                            shape.HotPoints.Add(pointB);
                        }
                        return true;
                    }
                    #endregion
                }
                else if (points2.Length > 2)
                {
                    switch (points2.Length)
                    {
                        case 3:
                            shape.Type = ShapeType.Triangle;
                            break;
                        case 4:
                            shape.Type = ShapeType.Quadrilateral;
                            break;
                        case 5:
                            shape.Type = ShapeType.Pentagon;
                            break;
                        case 6:
                            shape.Type = ShapeType.Hexagon;
                            break;
                    }
                    foreach (var item in points2)
                    {
                        shape.HotPoints.Add(item);
                    }
                    return true;
                }
            }
            shape.Type = ShapeType.Other;
            return false;
        }
        private bool CheckGeometryV1(Point[] points, ref RecognizedShape shape)
        {
            if (points.Length < 2)
            {
                return false;
            }
            double len = GetCureTotalLength(points);
            double len2 = (points[0] - (points[points.Length - 1])).Length;
            if (len2 != 0 && len / len2 < 1.1)
            {
                Point a = points[0];
                Point b = points[points.Length - 1];
                shape.Type = ShapeType.Line;
                shape.HotPoints.Add(a);
                shape.HotPoints.Add(b);
                return true;
            }
            var newPoints = GetCureCrossPoints(points);
            if (newPoints.Count > 2)
            {
                shape.Type = ShapeType.Other;
                return false;
            }
            Point[] points2 = CutCureEndPoints(points, 0.1);
            len = GetCureTotalLength(points2);
            len2 = (points2[0] - (points2[points2.Length - 1])).Length;
            if (!(len2 == 0 || len / len2 > 10))
            {
                shape.Type = ShapeType.Other;
                return false;
            }
            points2 = ConvexHull(points2);
            points2 = DouglasPeukerClose(points2);

            if (points2.Length > 6)
            {
                #region 识别圆形
                Point center = new Point();
                Point pointA = new Point();
                Point pointB = new Point();
                double radiusX = 0;
                double radiusY = 0;
                double angle = 0;
                bool resultFit = LeastSquaresFit(points2, ref center, ref radiusX, ref radiusY, ref angle, ref pointA, ref pointB);
                if (resultFit)
                {
                    shape.Center = center;
                    if (radiusX == radiusY)
                    {
                        shape.Type = ShapeType.Circle;
                        shape.HotPoints.Add(new Point(shape.Center.X + radiusX, shape.Center.Y));
                        shape.HotPoints.Add(new Point(shape.Center.X, shape.Center.Y + radiusY));
                        shape.HotPoints.Add(new Point(shape.Center.X - radiusX, shape.Center.Y));
                        shape.HotPoints.Add(new Point(shape.Center.X, shape.Center.Y - radiusY));

                    }
                    else
                    {
                        shape.Type = ShapeType.Ellipse;
                        shape.HotPoints.Add(pointA);
                        shape.HotPoints.Add(pointB);
                        shape.HotPoints.Add(pointA);
                        shape.HotPoints.Add(pointB);
                    }
                    return true;
                }
                #endregion
            }
            else if (points2.Length > 2)
            {
                switch (points2.Length)
                {
                    case 3:
                        shape.Type = ShapeType.Triangle;
                        break;
                    case 4:
                        shape.Type = ShapeType.Quadrilateral;
                        break;
                    case 5:
                        shape.Type = ShapeType.Pentagon;
                        break;
                    case 6:
                        shape.Type = ShapeType.Hexagon;
                        break;
                }
                foreach (var item in points2)
                {
                    shape.HotPoints.Add(item);
                }
                return true;
            }
            shape.Type = ShapeType.Other;
            return false;

        }

        /// <summary>
        /// Returns true and fills shape once a test classifies the points. Returns false for open
        /// strokes, for strokes with more than two self-crossings, for failed fits and for hulls of
        /// more than ten corners.
        /// </summary>
        private bool CheckGeometryV2(Point[] points, ref RecognizedShape shape)
        {
            if (points.Length < 2)
            {
                return false;
            }
            //保存一笔画json
            SaveData(points);
            double len = GetCureTotalLength(points);
            double len2 = (points[0] - (points[points.Length - 1])).Length;
            // Straightness test: the path length must be under 1.1 times the distance between the
            // endpoints. For example, a chord of 100 with a path of 105 gives 1.05, which counts
            // as a line. A zero chord means a closed stroke and skips this branch.
            if (len2 != 0 && len / len2 < 1.1)
            {
                Point a = points[0];
                Point b = points[points.Length - 1];
                shape.Type = ShapeType.Line;
                shape.HotPoints.Add(a);
                shape.HotPoints.Add(b);
                // LineCorrect receives the two endpoints already stored as hot points.
                ShapeCorrect.LineCorrect(ref shape);
                return true;
            }
            var newPoints = GetCureCrossPoints(points);
            // Each entry counts one pair of crossing segments, so a stroke that loops over itself
            // three or more times is rejected before any fitting.
            if (newPoints.Count > 2)
            {
                shape.Type = ShapeType.Other;
                return false;
            }
            // Trims up to 20% of the path length from each end, so that a closed stroke starts and
            // ends where its two ends come closest.
            Point[] points2 = CutCureEndPoints(points, 0.2);
            len = GetCureTotalLength(points2);
            len2 = (points2[0] - (points2[points2.Length - 1])).Length;
            // Closure test on the trimmed curve: the path must be more than 8 times the gap
            // between its ends. For example, a path of 400 with a gap of 40 gives 10, which counts
            // as closed, while a gap of 60 gives about 6.7, which counts as open.
            if (!(len2 == 0 || len / len2 > 8))
            {
                shape.Type = ShapeType.Other;
                return false;
            }
            Point center = new Point();
            double ratio2 = 0;
            // points3 holds the surviving corner points, and ratio2 is the number of corners
            // judged curved, or positive infinity when fewer than three candidate corners were
            // found.
            Point[] points3 = DouglasPeukerPro(points2, out ratio2);
            int num2 = points3.Length;
            // Curve test. With 4 or fewer corners, strictly more than half must be curved: for 4
            // corners, 3 pass and 2 do not. With more corners, at least half must be curved. An
            // infinite ratio2 always passes.
            if (((num2 <= 4 && ratio2 > 0.5 * num2) || (num2 > 4 && ratio2 >= 0.5 * num2)))
            {
                // The circle fit runs on the hull of the trimmed stroke rather than on its
                // corners, so inward wobbles do not pull the centre or the radii.
                Point[] points4 = ConvexHull(points2);
                #region 识别圆形
                center = new Point();
                Point pointA = new Point();
                Point pointB = new Point();
                double radiusX = 0;
                double radiusY = 0;
                radiusX = 0;
                radiusY = 0;
                double angle = 0;
                bool resultFit = LeastSquaresFit(points4, ref center, ref radiusX, ref radiusY, ref angle, ref pointA, ref pointB);


                // Radii above 9999 are rejected, and so are NaN radii from a degenerate fit,
                // because comparisons with NaN are false. Either way the code falls through to the
                // polygon branch.
                if (resultFit && radiusX <= 9999 && radiusY <= 9999)
                {
                    shape.Center = center;
                    bool isError = false;
                    // isError is true when the larger radius is within 10% of the smaller one. For
                    // example, 105 against 100 sets it, while 115 against 100 does not.
                    if (radiusX > radiusY)
                        isError = radiusX < 1.1 * radiusY;
                    else
                        isError = radiusY < 1.1 * radiusX;
                    if (isError)
                    {
                        radiusX = radiusX > radiusY ? radiusX : radiusY;
                    }
                    // LeastSquaresFit sets both radii to the same circle radius when its own
                    // spread test passes, and that case becomes a circle with four hot points on
                    // the axes.
                    if (radiusX == radiusY)
                    {
                        shape.Type = ShapeType.Circle;
                        shape.HotPoints.Add(new Point(shape.Center.X + radiusX, shape.Center.Y));
                        shape.HotPoints.Add(new Point(shape.Center.X, shape.Center.Y + radiusY));
                        shape.HotPoints.Add(new Point(shape.Center.X - radiusX, shape.Center.Y));
                        shape.HotPoints.Add(new Point(shape.Center.X, shape.Center.Y - radiusY));

                    }
                    else
                    {
                        shape.Type = ShapeType.Ellipse;
                        // Rotating by 180° about the centre reflects pointA and pointB through it,
                        // giving four ellipse hot points: the two measured points and their
                        // opposites.
                        Matrix transformMatrix = new Matrix();
                        transformMatrix.RotateAt(180, center.X, center.Y);
                        shape.HotPoints.Add(pointA);
                        shape.HotPoints.Add(pointB);
                        shape.HotPoints.Add(transformMatrix.Transform(pointA));
                        shape.HotPoints.Add(transformMatrix.Transform(pointB));
                    }
                    return true;
                }
                #endregion
            }

            // The hull of the corner points decides the polygon. Corners that lie inside or on a
            // straight hull edge are dropped, so a concave stroke is counted by its outer corners
            // only.
            Point[] points5 = ConvexHull(points3);
            if (points5.Length > 2)
            {
                // Hot points are added before the switch so the ShapeCorrect calls see them. More
                // than 10 hull points are not recognised.
                foreach (var item in points5)
                {
                    shape.HotPoints.Add(item);
                }
                switch (points5.Length)
                {
                    case 3:
                        shape.Type = ShapeType.Triangle;
                        ShapeCorrect.TriangleCorrect(ref shape);
                        break;
                    case 4:
                        shape.Type = ShapeType.Quadrilateral;
                        ShapeCorrect.QuadrangleCorrect(ref shape);
                        break;
                    case 5:
                        shape.Type = ShapeType.Pentagon;
                        ShapeCorrect.RegularPolygonCorrect(ref shape);
                        break;
                    case 6:
                        shape.Type = ShapeType.Hexagon;
                        ShapeCorrect.RegularPolygonCorrect(ref shape);
                        break;
                    case 7:
                        shape.Type = ShapeType.Heptagonal;
                        ShapeCorrect.RegularPolygonCorrect(ref shape);
                        break;
                    case 8:
                        shape.Type = ShapeType.Octagonal;
                        ShapeCorrect.RegularPolygonCorrect(ref shape);
                        break;
                    case 9:
                        shape.Type = ShapeType.Enneagon;
                        ShapeCorrect.RegularPolygonCorrect(ref shape);
                        break;
                    case 10:
                        shape.Type = ShapeType.Decagonal;
                        ShapeCorrect.RegularPolygonCorrect(ref shape);
                        break;
                    default:
                        return false;
                }
                return true;
            }
            // Reached when the curve fit failed and the corner hull has fewer than three points.
            shape.Type = ShapeType.Other;
            return false;

        }

        /// <summary>
        /// Writes the points as JSON to a new file under a fixed data folder, creating the folder
        /// first if needed. Any I/O or serialisation error is swallowed, so recognition carries on
        /// regardless.
        /// </summary>
        private void SaveData(Point[] points)
        {
            try
            {
                if (!Directory.Exists("C:\\ProgramData\\Zenvelin\\RG_IIB_Mate\\onestroke"))
                {
                    Directory.CreateDirectory("C:\\ProgramData\\Zenvelin\\RG_IIB_Mate\\onestroke");
                }
                var data = JsonConvert.SerializeObject(points);
                // The file name is the current local time down to milliseconds, so two strokes
                // saved within the same millisecond would write to the same name.
                using (var sw = new StreamWriter("C:\\ProgramData\\Zenvelin\\RG_IIB_Mate\\onestroke\\" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".json"))
                {
                    sw.Write(data);
                }
            }catch(Exception)
            { }
        }
        private Point[] ReadData()
        {
            var data = "";
            using (StreamReader sr = new StreamReader(@"G:\01ruijie\1Project\54-test\PC\Code\BasicFuncLib\InkTest\bin\Debug\20211222150957465.json"))
            {
                    data = sr.ReadToEnd();
            }
            return JsonConvert.DeserializeObject<Point[]>(data);
        }

        /// <summary>
        /// Sets center to the weighted curve centre from GetCurveCenter, a and pointA to the
        /// distance and point farthest from it, and b and pointB to the nearest ones. The four LINQ
        /// orderings rescan the same points and need at least one point.
        /// </summary>
        private void FitEllipse(Point[] points, ref Point center, ref double a, ref double b, ref double angle, ref Point pointA, ref Point pointB)
        {
            Point centerTemp = GetCurveCenter(points);
            center = centerTemp;
            var pointInfoes = points
                .Select(p => new { length = (p - centerTemp).Length, p = p });
            var pointA1 = pointInfoes.OrderByDescending(p => p.length).FirstOrDefault().p;
            a = pointInfoes.OrderByDescending(p => p.length).FirstOrDefault().length;
            var pointB1 = pointInfoes.OrderBy(p => p.length).FirstOrDefault().p;
            b = pointInfoes.OrderBy(p => p.length).FirstOrDefault().length;
            // Gives the signed angle, in degrees, from the centre-to-farthest-point vector round
            // to the positive X axis.
            angle = Vector.AngleBetween(pointA1 - center, new Vector(1, 0));
            pointA = pointA1;
            pointB = pointB1;
        }
        /// <summary>
        /// Estimates the centre of a polyline as the average of segment midpoints, where each X is
        /// weighted by the segment's horizontal extent and each Y by its vertical extent.
        /// Consecutive pairs come from list1 and list2, which are the points offset by one.
        /// </summary>
        private Point GetCurveCenter(Point[] points)
        {
            if (points.Length == 1)
                return points[0];
            List<Point> list1 = new List<Point>();
            List<Point> list2 = new List<Point>();
            foreach (var item in points)
            {
                list1.Add(item);
                list2.Add(item);
            }
            list1.Remove(list1.LastOrDefault());
            list2.RemoveAt(0);
            List<Point> list3 = new List<Point>();
            List<Point> list4 = new List<Point>();
            List<Point> list5 = new List<Point>();
            double sumWX = 0;
            double sumWY = 0;
            double sumW = 0;
            double sumH = 0;
            for (int i = 0; i < list1.Count; i++)
            {
                // Weighting by |dx| and |dy| lets long horizontal runs decide the X centre and
                // long vertical runs decide the Y centre, while short segments count for little.
                Point p = new Point((list1[i].X + list2[i].X) / 2, (list1[i].Y + list2[i].Y) / 2);
                Point p2 = new Point(Math.Abs(list1[i].X - list2[i].X), Math.Abs(list1[i].Y - list2[i].Y));
                list3.Add(p);
                list4.Add(p2);
                sumWX += p.X * p2.X;
                sumWY += p.Y * p2.Y;
                sumW += p2.X;
                sumH += p2.Y;
            }
            // Worked example for (0,0), (10,0), (10,10), (0,10). The midpoints are (5,0), (10,5)
            // and (5,10), with weights (10,0), (0,10) and (10,0). X = (50 + 0 + 50) / 20 = 5 and Y
            // = 50 / 10 = 5, giving (5,5) after truncation to int.
            Point result = new Point((int)(sumWX / sumW), (int)(sumWY / sumH));

            return result;
        }
        /// <summary>
        /// Finds an index i in the first half and an index j in the second half, each within the
        /// threshold fraction of path length from its own end, where points i and j are closest. It
        /// then returns the points from i to j inclusive.
        /// </summary>
        private Point[] CutCureEndPoints(Point[] points, double threshold)
        {
            double len = GetCureTotalLength(points);
            int startIndex = -1;
            int endIndex = -1;
            double decX = double.MaxValue;
            int count = points.Length;
            int half = (int)(0.5 * count);
            // For 100 evenly spaced points and a threshold of 0.2, i runs from 0 to about 20 and j
            // from 99 down to about 80. Each loop stops after the first index whose prefix or tail
            // length passes 20% of the total.
            for (int i = 0; i < half; i++)
            {
                for (int j = count - 1; j > half; j--)
                {
                    Double tmpX = (points[i] - points[j]).Length;
                    if (tmpX < decX)
                    {
                        startIndex = i;
                        endIndex = j;
                        decX = tmpX;
                    }
                    // The tail length is tested after the distance check, so the first j beyond
                    // the threshold is still considered as a candidate.
                    double currentLength = GetCureTotalLength(points.Skip(j).ToArray());
                    if (currentLength > threshold * len)
                        break;
                }
                //都没有满足
                double currentLength2 = GetCureTotalLength(points.Take(i + 1).ToArray());
                if (currentLength2 > threshold * len)
                    break;

            }
            // If a self-crossing lies within two segment indices of the chosen pair, the cut snaps
            // onto it, so the trimmed curve starts and ends exactly at the crossing point.
            var newPoints = GetCureCrossPoints(points);
            foreach (var item in newPoints)
            {
                if (Math.Abs(item.Key.X - startIndex) <= 2 && Math.Abs(item.Key.Y - endIndex) <= 2)
                {
                    // Writes the crossing point into the caller's array in place, so the points
                    // passed in are changed as well as the slice returned.
                    points[(int)item.Key.X] = item.Value;
                    points[(int)item.Key.Y] = item.Value;
                    startIndex = (int)item.Key.X;
                    endIndex = (int)item.Key.Y;
                    break;
                }
            }
            // Skip and Take keep indices startIndex to endIndex inclusive, which is endIndex + 1 −
            // startIndex points.
            return points.Skip(startIndex).Take(endIndex + 1 - startIndex).ToArray();
        }
        /// <summary>
        /// Tests every pair of segments with an O(n²) double loop and returns each proper
        /// intersection. Segments that only touch at a shared endpoint, including neighbouring
        /// segments, are not counted.
        /// </summary>
        private Dictionary<Point, Point> GetCureCrossPoints(Point[] points)
        {
            Dictionary<Point, Point> newPoints = new Dictionary<Point, Point>();
            for (int i = 0; i < points.Length - 1; i++)
            {
                for (int j = i + 1; j < points.Length - 1; j++)
                {
                    Vector va1 = points[i] - (points[i + 1]);
                    Vector va2 = points[j] - (points[j + 1]);
                    Point p_cross = new Point();
                    if (IsCross(points[i], points[i + 1], points[j], points[j + 1], ref p_cross))
                    {
                        // The key stores the two segment indices as a Point (i as X, j as Y), and
                        // CutCureEndPoints reads them back. Each i, j pair occurs once, so Add
                        // never meets a duplicate key.
                        newPoints.Add(new Point(i, j), p_cross);
                    }
                }
            }
            return newPoints;
        }
        /// <summary>
        /// Reports whether segments ab and cd cross strictly. Each segment must have the other's
        /// endpoints on opposite sides, and a zero cross product (touching or collinear) counts as
        /// no crossing.
        /// </summary>
        private bool IsCross(Point a, Point b, Point c, Point d, ref Point p_cross)
        {
            Vector ab = (b - a);
            Vector ac = (c - a);
            Vector ad = (d - a);

            double acMultiplyADZ = Vector.CrossProduct(ab, ac);
            double adMultiplyACZ = Vector.CrossProduct(ab, ad);
            // acMultiplyADZ holds ab × ac and adMultiplyACZ holds ab × ad. A product that is zero
            // or positive means c and d are not strictly on opposite sides of line ab.
            if ((acMultiplyADZ * adMultiplyACZ) >= 0)
            {
                return false;
            }

            Vector cd = (d - c);
            Vector ca = (a - c);
            Vector cb = (b - c);

            double caMultiplyCBZ = Vector.CrossProduct(cd, ca);
            double cbMultiplyCAZ = Vector.CrossProduct(cd, cb);
            if ((caMultiplyCBZ * cbMultiplyCAZ) >= 0)
            {
                return false;
            }
            // source is the fraction along ab where the crossing lies. For a=(0,0), b=(10,0),
            // c=(5,−5) and d=(5,5), the cross products are −50 and 50 along ab and 50 along cd, so
            // source = |50 / (50 + 50)| = 0.5 and the crossing point is (5,0).
            double source = System.Math.Abs(caMultiplyCBZ / (adMultiplyACZ - acMultiplyADZ));
            double xt = source * (b.X - a.X);
            double yt = source * (b.Y - a.Y);
            p_cross = new Point(a.X + xt, a.Y + yt);
            return true;
        }



        /// <summary>
        /// Sums the lengths of consecutive segments. A single point gives 0. The method needs at
        /// least one point, because points2 is sized Length − 1.
        /// </summary>
        private double GetCureTotalLength(Point[] points)
        {
            double x = 0;
            Point[] points2 = new Point[points.Length - 1];
            Array.Copy(points, 1, points2, 0, points2.Length);
            for (int i = 0; i < points.Length - 1; i++)
            {
                Point pa = points[i];
                Point pb = points2[i];
                x += (pb - pa).Length;
            }
            return x;
        }
        /// <summary>
        /// Closes the polygon by repeating its first point, simplifies it with Douglas-Peucker, and
        /// keeps the start point of each piece. The first vertex is dropped when it lies within the
        /// distance threshold of the line through its two neighbours.
        /// </summary>
        private Point[] DouglasPeukerClose(Point[] points)
        {
            Point[] points2 = new Point[points.Length + 1];
            Array.Copy(points, points2, points.Length);
            points2[points2.Length - 1] = points2[0];
            List<Point[]> list_p = DouglasPeuker(points2);
            List<Point> pointList = new List<Point>();
            foreach (var item in list_p)
            {
                pointList.Add(item[0]);
            }
            // The threshold here uses the length of the two edges meeting at the first vertex. For
            // example, edges summing to 300 give max(27, 10) = 27.
            if (pointList.Count >= 3)
            {
                double dec = GetDistanceFromPointToLine(pointList[0], pointList[1], pointList.LastOrDefault());
                double len = GetCureTotalLength(new Point[] { pointList.LastOrDefault(), pointList[0], pointList[1] });
                double ratio = Math.Max(DISTANCE_THRESHOLD_RATIO * len, DISTANCE_THRESHOLD_MIN);
                if (dec < ratio)
                {
                    pointList.RemoveAt(0);
                }
            }


            return pointList.ToArray();
        }

        /// <summary>
        /// Recursive Douglas-Peucker on an open polyline. It splits at the interior point farthest
        /// from the chord whenever that distance reaches the threshold, and returns the resulting
        /// straight pieces. index is the offset of this sub-array in the original, so iCornerList
        /// collects global indices of every piece end.
        /// </summary>
        private List<Point[]> DouglasPeuker(Point[] points, int index, ref List<int> iCornerList)
        {
            //索引记录
            if (points.Length == 2)
            {
                List<Point[]> x1 = new List<Point[]>() { points };
                iCornerList.Add(index);
                iCornerList.Add(index + 1);
                return x1;
            }
            List<Point[]> list_p = new List<Point[]> { points };
            double dlen = 0;
            int maxIndex = 0;
            for (int j = 0; j < list_p.Count; j++)
            {
                for (int i = 0; i < list_p[j].Length - 1; i++)
                {
                    // The last point is left out of the scan. A split only happens when dlen is
                    // positive, which makes maxIndex between 1 and Length − 2, so both halves keep
                    // at least two points and the recursion ends.
                    double newDlen = GetDistanceFromPointToLineV2(list_p[j][i], list_p[j][0], (list_p[j].LastOrDefault()));
                    if (newDlen > dlen)
                    {
                        maxIndex = i;
                        dlen = newDlen;
                    }
                }
            }
            double len2 = GetCureTotalLength(points);
            // The threshold grows with the length of the sub-path, so long sides tolerate larger
            // wobble before being split.
            double threshold = Math.Max(DISTANCE_THRESHOLD_RATIO * len2, DISTANCE_THRESHOLD_MIN);
            if (dlen >= threshold)
            {
                // Both halves include the split point, so neighbouring pieces share an end and
                // that index is added to iCornerList twice.
                Point[] points2 = points.Take(maxIndex + 1).ToArray();
                var resultA = DouglasPeuker(points2, index, ref iCornerList);
                Point[] points3 = points.Skip(maxIndex).Take(points.Length - maxIndex).ToArray();
                var resultB = DouglasPeuker(points3, index + maxIndex, ref iCornerList);
                List<Point[]> result = new List<Point[]>();
                foreach (var item in resultA)
                {
                    result.Add(item);
                }
                foreach (var item in resultB)
                {
                    result.Add(item);
                }
                return result;
            }
            else
            {
                Point[] points2 = new Point[2];
                points2[0] = points[0];
                points2[1] = points.LastOrDefault();
                List<Point[]> result = new List<Point[]> { points2 };
                iCornerList.Add(index);
                // The end index is the global position of this sub-array's last point.
                iCornerList.Add(points.Length - 1 + index);
                return result;
            }
        }
        //曲线长度 平均角度
        private Point[] DouglasPeukerPro(Point[] points, out double usefulRatio)
        {

            #region 识别角点位置
            List<int> cornerIndexList = new List<int>();
            List<Point[]> list_p = DouglasPeuker(points, 0, ref cornerIndexList);
            // Distinct removes the duplicates left by the shared split points, so each corner
            // index appears once, in stroke order.
            cornerIndexList = cornerIndexList.Distinct().ToList<int>();
            List<Point> pointList = new List<Point>();
            // Takes the start of every piece plus the end of the last piece, giving the corner
            // points in the same order as cornerIndexList.
            for (int i = 0; i < list_p.Count; i++)
            {
                pointList.Add(list_p[i][0]);
                if (i == list_p.Count - 1)
                {
                    pointList.Add(list_p[i][1]);
                }
            }
            //曲线图形尚未封闭（仅当点候选角点小于3个时）
            if (pointList.Count < 3)
            {
                // Too few corners to form a polygon. Infinity makes the curve test in
                // CheckGeometryV2 pass, and the unchanged points go to the circle fit.
                usefulRatio = double.PositiveInfinity;
                return points;
            }
            #endregion
            #region 删除不符合期望的角点
            List<double> ratioList = new List<double>();
            // Each pass scores every corner and then removes at most one, so the loop repeats
            // until no corner qualifies for removal.
            while (pointList.Count >= 3)
            {
                ratioList = new List<double>();
                double curveLen = GetCureTotalLength(points);
                //DouglasPeuker -----折角1--------折角2 --------折角3
                double maxDLen = 0;
                double maxRatio = double.PositiveInfinity;
                double maxBLen = 0;
                double maxAngle1 = 0;
                double maxLen1 = 0;
                double maxLen2 = 0;
                int iPointDel = 0;
                for (int i = 0; i < cornerIndexList.Count; i++)
                {
                    // Neighbour indices wrap around, so the first and last corners count as
                    // adjacent and the stroke is treated as a closed loop.
                    int iPre = (i - 1 + pointList.Count) % pointList.Count;
                    int iNex = (i + 1 + pointList.Count) % pointList.Count;
                    int iPointCurrBefore = cornerIndexList[iPre];
                    int iPointCurr = cornerIndexList[i];
                    int iPointCurrAfter = cornerIndexList[iNex];
                    Point p = points[iPointCurrBefore];
                    Point pCurr = points[iPointCurr];
                    Point pnext = points[iPointCurrAfter];
                    //角1
                    double pCurr12Ratio = 0.2;
                    List<Point> ps1 = new List<Point>();
                    // This counts the points from the previous corner up to the current one, going
                    // backwards with wrap-around. For example, with corners at 10 and 30 in 100
                    // points, count1 = (30 − 9 + 100) % 100 = 21, which covers indices 30 down to
                    // 10.
                    int count1 = (iPointCurr - (iPointCurrBefore - 1) + points.Length) % points.Length;
                    int tmpIndex = iPointCurr;
                    for (int j = 0; j < count1; j++)
                    {
                        tmpIndex = (iPointCurr - j + points.Length) % points.Length;
                        ps1.Add(points[tmpIndex]);
                    }
                    double sumLength1 = GetCureTotalLength(ps1.ToArray());
                    ps1 = new List<Point>();
                    for (int j = 0; j < count1; j++)
                    {
                        tmpIndex = (iPointCurr - j + points.Length) % points.Length;
                        ps1.Add(points[tmpIndex]);
                        double curLen = GetCureTotalLength(ps1.ToArray());
                        // The walk stops once the path length passes 20% of the arc to the
                        // neighbouring corner, which gives a local tangent point near the corner.
                        if (curLen > pCurr12Ratio * sumLength1)
                        {
                            break;
                        }
                    }
                    // vA is the local tangent leaving the corner backwards, and vB, built the same
                    // way, is the local tangent going forwards.
                    Vector vA = points[tmpIndex] - points[iPointCurr];
                    //角2
                    List<Point> ps2 = new List<Point>();
                    int tmpIndex2 = iPointCurr;
                    int count2 = (iPointCurrAfter + 1 - iPointCurr + points.Length) % points.Length;
                    for (int j = 0; j < count2; j++)
                    {
                        tmpIndex2 = (iPointCurr + j + points.Length) % points.Length;
                        ps2.Add(points[tmpIndex2]);
                    }
                    double sumLength2 = GetCureTotalLength(ps2.ToArray());
                    tmpIndex2 = iPointCurr;
                    ps2 = new List<Point>();
                    for (int j = 0; j < count2; j++)
                    {
                        tmpIndex2 = (iPointCurr + j + points.Length) % points.Length;
                        ps2.Add(points[tmpIndex2]);
                        double curLen2 = GetCureTotalLength(ps2.ToArray());
                        if (curLen2 > pCurr12Ratio * sumLength2)
                        {
                            break;
                        }
                    }
                    Vector vB = points[tmpIndex2] - points[iPointCurr];

                    //AB两点之间夹角  
                    var angle = Math.Abs(Vector.AngleBetween(vA, vB));




                    Vector v1 = points[iPointCurrBefore] - (points[iPointCurr]);
                    Vector v2 = points[iPointCurrAfter] - (points[iPointCurr]);
                    var angle1 = Math.Abs(Vector.AngleBetween(v1, v2));
                    var angle2 = Math.Abs(Vector.AngleBetween(vA, v1));
                    var angle3 = Math.Abs(Vector.AngleBetween(vB, v2));
                    usefulRatio = double.PositiveInfinity;
                    // Tangents within 5° of straight give infinity. A sharp local angle gives 0.
                    // Otherwise the stray angles are scaled by the bend: with angle 90, angle1 60
                    // and strays of 10 and 10, the result is (30 + 20) / 90 ≈ 0.56. Values above
                    // 0.8 later count as curved.
                    if (angle > 175)
                    {
                        usefulRatio = double.PositiveInfinity;
                    }
                    else if (angle < angle1)
                    {
                        usefulRatio = 0;
                    }
                    else
                    {
                        var z2 = Math.Max(angle - angle1, 0) + angle2 + angle3;
                        usefulRatio = z2 / (180 - angle);
                    }
                    ratioList.Add(usefulRatio);

                    // currbLen is the corner's height above the line through its neighbours
                    // divided by the arc length on both sides. The corner with the smallest value
                    // is the candidate for removal.
                    double currDLen = GetDistanceFromPointToLineV2(pCurr, p, pnext);
                    double bLen = sumLength2 + sumLength1;
                    double currbLen = double.PositiveInfinity;
                    if (bLen == 0)
                    {
                        currbLen = double.PositiveInfinity;
                    }
                    else
                    {
                        currbLen = currDLen / bLen;
                    }
                    if (currbLen < maxRatio)
                    {
                        maxDLen = currDLen;
                        maxRatio = currbLen;
                        iPointDel = i;
                        maxAngle1 = usefulRatio;
                        // The arcs on each side are measured relative to the average arc per
                        // corner (curve length / corner count), so a value of 0.3 means an arc
                        // under 30% of that average.
                        maxLen1 = sumLength1 / (curveLen / pointList.Count);
                        maxLen2 = sumLength2 / (curveLen / pointList.Count);
                    }
                }

                //删除不期望的角点
                if ((pointList.Count > 3) && (((maxRatio < 0.09) || (maxDLen < 10) || (maxRatio < 0.105 && maxAngle1 > 0.8) || (maxRatio < 0.05 * maxAngle1) || (maxLen1 < 0.3)) || maxLen2 < 0.3))
                {
                    // Removal happens when more than three corners remain and any of these holds:
                    // a flat ratio, a height under 10, a curved-looking shallow corner, or a short
                    // arc before the corner. It also happens whenever the arc after the corner is
                    // under 0.3 of the average, whatever the count.
                    pointList.RemoveAt(iPointDel);
                    cornerIndexList.RemoveAt(iPointDel);
                }
                else
                {
                    break;
                }

            }
            #endregion

            //判断可用折角置信度
            usefulRatio = ratioList.Where(p => p > 0.8).Count();
            // usefulRatio becomes the number of scores above 0.8 from the last pass, infinities
            // included. The corners are then rotated so that the one nearest the stroke's first
            // point leads.
            Point point0 = points[0];
            int minCornerIndex = 0;
            double minLen = double.MaxValue;
            for (int i = 0; i < pointList.Count; i++)
            {
                double currLen = (pointList[i] - point0).Length;
                if (currLen < minLen)
                {
                    minLen = currLen;
                    minCornerIndex = i;
                }
            }
            //重新排序
            List<Point> listCorners = new List<Point>();
            if (minCornerIndex != 0)
            {
                List<Point> list2 = pointList.GetRange(0, minCornerIndex);
                List<Point> list = pointList.GetRange(minCornerIndex, pointList.Count - minCornerIndex);
                listCorners.AddRange(list);
                listCorners.AddRange(list2);
            }
            else
            {
                listCorners = pointList;
            }
            return listCorners.ToArray();

        }

        /// <summary>
        /// Same recursive split as the indexed overload, but it measures with the segment-based
        /// GetDistanceFromPointToLine and does not record corner indices.
        /// </summary>
        private List<Point[]> DouglasPeuker(Point[] points)
        {
            if (points.Length == 2)
            {
                return new List<Point[]>() { points };
            }
            List<Point[]> list_p = new List<Point[]> { points };

            double dlen = 0;
            int maxIndex = 0;
            for (int j = 0; j < list_p.Count; j++)
            {
                for (int i = 0; i < list_p[j].Length - 1; i++)
                {
                    // The last point is excluded, and the first point measures as 0 against its
                    // own chord, so any split happens at an interior point.
                    double newDlen = GetDistanceFromPointToLine(list_p[j][i], list_p[j][0], (list_p[j].LastOrDefault()));
                    if (newDlen > dlen)
                    {
                        maxIndex = i;
                        dlen = newDlen;
                    }
                }
            }
            double len2 = GetCureTotalLength(points);
            double threshold = Math.Max(DISTANCE_THRESHOLD_RATIO * len2, DISTANCE_THRESHOLD_MIN);
            if (dlen >= threshold)
            {
                Point[] points2 = points.Take(maxIndex + 1).ToArray();
                var resultA = DouglasPeuker(points2);
                Point[] points3 = points.Skip(maxIndex).Take(points.Length - maxIndex).ToArray();
                var resultB = DouglasPeuker(points3);
                List<Point[]> result = new List<Point[]>();
                foreach (var item in resultA)
                {
                    result.Add(item);
                }
                foreach (var item in resultB)
                {
                    result.Add(item);
                }
                return result;
            }
            else
            {
                Point[] points2 = new Point[2];
                points2[0] = points[0];
                points2[1] = (points.LastOrDefault());
                return new List<Point[]> { points2 };


            }
        }
        /// <summary>
        /// Returns 0 when p0 coincides with either end, and b when p1 and p2 coincide. When the
        /// angle at p1 or at p2 is right or obtuse, it returns the distance from p0 to that
        /// endpoint. Otherwise it returns the Heron area of the triangle divided by the base a.
        /// </summary>
        private double GetDistanceFromPointToLine(Point p0, Point p1, Point p2)
        {
            double x = 0;
            double a = (p1 - p2).Length;
            double b = (p1 - p0).Length;
            double c = (p2 - p0).Length;
            if (c <= 0.000001 || b <= 0.000001)
            {
                x = 0;
                return x;
            }
            if (a <= 0.000001)
            {
                x = b;
                return x;
            }
            if (c * c >= a * a + b * b)
            {
                x = b;
                return x;
            }
            if (b * b >= a * a + c * c)
            {
                x = c;
                return x;
            }
            double p = (a + b + c) / 2;
            double s = Math.Sqrt(p * (p - a) * (p - b) * (p - c));
            x = s / a;
            return x;
        }


        /// <summary>
        /// Returns the perpendicular distance from p0 to the infinite line through p1 and p2, which
        /// is |vA × vB| / |p1p2|. For example, p0=(0,5), p1=(0,0) and p2=(10,0) give 50 / 10 = 5.
        /// When p1 equals p2 it returns the distance to p1.
        /// </summary>
        private double GetDistanceFromPointToLineV2(Point p0, Point p1, Point p2)
        {
            Vector v0 = p1 - p2;
            Vector vA = p1 - p0;
            Vector vB = p2 - p0;


            double sumAR = 0;
            if (v0.Length == 0)
            {
                sumAR = vA.Length;
            }
            else
            {
                sumAR = Math.Abs(Vector.CrossProduct(vA, vB)) / v0.Length;
            }
            return sumAR;
        }

        /// <summary>
        /// Graham scan. It takes the point with the smallest Y as the pivot, sorts the rest by
        /// polar angle and keeps only left turns. The hull is then rotated so that the point
        /// nearest the input's first point comes first, which keeps the hull in roughly the
        /// stroke's order.
        /// </summary>
        private Point[] ConvexHull(Point[] points)
        {
            Point[] list = points;
            Point[] listSource = new Point[list.Length];
            System.Array.Copy(list, listSource, list.Length);
            int bottomPoint = GetBottomPoint(list);
            Point pc = list[bottomPoint];
            var newList = list.ToList<Point>();
            newList.RemoveAt(bottomPoint);
            list = newList.ToArray();
            Point[] points1 = SortByPolarAngleCos(list, pc);
            // With fewer than two points besides the pivot no hull can be formed, so a copy of the
            // input is returned unchanged.
            if (points1.Length < 2)
            {
                return listSource;
            }
            List<Point> pointList = new List<Point> { pc, points1[0], points1[1] };
            for (int i = 2; i < points1.Length; i++)
            {
                Point p1 = pointList.ElementAt(pointList.Count - 1);
                Point p2 = pointList.ElementAt(pointList.Count - 2);
                Vector v1 = points1[i] - (p2);
                Vector v2 = p1 - (p2);
                double dValue = Vector.CrossProduct(v1, v2);
                // A cross product of zero or more means the last kept point is not a strict turn,
                // so it is popped. Collinear points on hull edges are dropped, and the pivot plus
                // one other point always stay.
                while (dValue >= 0)
                {
                    if (pointList.Count >= 3)
                    {
                        pointList.RemoveAt(pointList.Count - 1);
                        p1 = pointList.ElementAt(pointList.Count - 1);
                        p2 = pointList.ElementAt(pointList.Count - 2);
                        v1 = (points1[i] - p2);
                        v2 = (p1 - p2);
                        dValue = Vector.CrossProduct(v1, v2);
                    }
                    else
                    {
                        break;
                    }
                }
                pointList.Add(points1[i]);
            }
            // The rotation keeps hull order and only changes the starting point, so ShapeCorrect
            // sees corners starting near where the pen went down.
            Point startPoint = listSource[0];
            int bP = 0;
            double Ld = double.MaxValue;
            for (int i = 0; i < pointList.Count; i++)
            {
                var currLd = (pointList[i] - startPoint).Length;
                if (currLd < Ld)
                {
                    Ld = currLd;
                    bP = i;
                }
            }
            //重新排序
            List<Point> listCorners = new List<Point>();
            if (bP != 0)
            {
                List<Point> list2 = pointList.GetRange(0, bP);
                List<Point> list1 = pointList.GetRange(bP, pointList.Count - bP);
                listCorners.AddRange(list1);
                listCorners.AddRange(list2);
            }
            else
            {
                listCorners = pointList;
            }
            return listCorners.ToArray();
        }

        /// <summary>
        /// Orders the points by the cosine of their angle from the positive X axis around pc,
        /// largest first, which means increasing angle from 0° to 180°. For pc=(0,0), the points
        /// (1,1), (−1,1) and (1,0) sort as (1,0), (1,1), (−1,1).
        /// </summary>
        private Point[] SortByPolarAngleCos(Point[] list, Point pc)
        {
            var sortValue = new List<double>();
            List<int> index = new List<int>();     //存放索引
            List<double> positionLengt = new List<double>();
            for (int i = 0; i < list.Length; i++)
            {
                index.Add(i);
                Vector position = list[i] - (pc);
                var length = position.Length;
                positionLengt.Add(length);
                // A point equal to the pivot gets cosine 1, which puts it first.
                if (length == 0)
                {
                    sortValue.Add(1);
                }
                else
                    sortValue.Add(position.X / length);
            }
            for (int i = 0; i < list.Length - 1; i++)
            {
                // Insertion sort that moves the index and length lists in step with sortValue.
                // Ties on angle put the farther point first.
                for (int j = i + 1; j > 0; j--)
                {
                    if (sortValue[j] > sortValue[j - 1])
                    {
                        var temp = sortValue[j];
                        var temp1 = index[j];
                        var temp2 = positionLengt[j];
                        sortValue[j] = sortValue[j - 1];
                        index[j] = index[j - 1];
                        positionLengt[j] = positionLengt[j - 1];
                        sortValue[j - 1] = temp;
                        index[j - 1] = temp1;
                        positionLengt[j - 1] = temp2;

                    }
                    else if (sortValue[j] == sortValue[j - 1] && positionLengt[j] > positionLengt[j - 1])
                    {
                        var temp = sortValue[j];
                        var temp1 = index[j];
                        var temp2 = positionLengt[j];
                        sortValue[j] = sortValue[j - 1];
                        index[j] = index[j - 1];
                        positionLengt[j] = positionLengt[j - 1];
                        sortValue[j - 1] = temp;
                        index[j - 1] = temp1;
                        positionLengt[j - 1] = temp2;
                    }
                    else
                        break;
                }
            }
            List<Point> points = new List<Point>();
            foreach (var item in index)
            {
                points.Add(list[item]);
            }
            return points.ToArray();
        }


        /// <summary>
        /// Picks the smallest Y and breaks ties on the smallest X. For (3,2), (1,2) and (5,4), it
        /// returns the index of (1,2).
        /// </summary>
        private int GetBottomPoint(Point[] list)
        {
            int bottomIndex = 0;
            for (int i = 0; i < list.Length; i++)
            {
                if (list[i].Y < list[bottomIndex].Y || (list[i].Y == list[bottomIndex].Y && list[i].X < list[bottomIndex].X))
                {
                    bottomIndex = i;
                }
            }
            return bottomIndex;
        }

        /// <summary>
        /// Fits a circle x² + y² + Ax + By + C = 0 by least squares, then measures the farthest and
        /// nearest points from the weighted curve centre. It reports a circle when their ratio lies
        /// between 0.7 and 1.3, and two unequal radii otherwise. With three or more points it
        /// returns true.
        /// </summary>
        private bool LeastSquaresFit(Point[] points, ref Point center, ref double radiusX, ref double radiusY, ref double angle, ref Point pointA, ref Point pointB)
        {
            Console.WriteLine("最小二乘法拟合成圆");
            if (points.Length < 3)
            {
                return false;
            }
            double sum_x = 0.0;
            double sum_y = 0.0;
            double sum_x2 = 0.0;
            double sum_y2 = 0.0;
            double sum_x3 = 0.0;
            double sum_y3 = 0.0;
            double sum_xy = 0.0;
            double sum_x1y2 = 0.0;
            double sum_x2y1 = 0.0;
            int N = points.Length;
            for (int i = 0; i < N; ++i)
            {
                double x = points[i].X;
                double y = points[i].Y;
                double x2 = x * x;
                double y2 = y * y;
                sum_x += x;
                sum_y += y;
                sum_x2 += x2;
                sum_y2 += y2;
                sum_x3 += x2 * x;
                sum_y3 += y2 * y;
                sum_xy += x * y;
                sum_x1y2 += x * y2;
                sum_x2y1 += x2 * y;
            }
            //解法：克拉默法则
            double a = N * sum_x2 - sum_x * sum_x;
            double b = N * sum_xy - sum_x * sum_y;
            double c = N * sum_x3 + N * sum_x1y2 - (sum_x2 + sum_y2) * sum_x;
            double d = N * sum_y2 - sum_y * sum_y;
            double e = N * sum_x2y1 + N * sum_y3 - (sum_x2 + sum_y2) * sum_y;
            // A and B are solved from the 2×2 normal equations by Cramer's rule. When all points
            // are collinear the denominator is zero, and A, B and r come out infinite or NaN.
            double A = (e * b - c * d) / (a * d - b * b);
            double B = (e * a - c * b) / (b * b - d * a);
            // C makes the mean of x² + y² + Ax + By + C equal to zero over all points.
            double C = -(A * sum_x + B * sum_y + sum_x2 + sum_y2) / N;
            double a2 = A / (-2);//圆的横坐标
            double b2 = B / (-2);//圆的纵坐标
            // Worked example: for (1,0), (0,1), (−1,0) and (0,−1), the odd sums vanish and sum_x2
            // = sum_y2 = 2. This gives A = B = 0 and C = −4/4 = −1, so r = √4 / 2 = 1 with the
            // centre at (0,0).
            double r = Math.Sqrt(A * A + B * B - 4 * C) / 2;//圆的半径
            double dR = 0;
            //最长弦与最短弦
            bool isChangeXY = false;
            double dRMin = 9999;
            angle = 0;
            center = new Point(a2, b2);
            Point pointA1 = new Point();
            double centerA = 0;
            double centerB = 0;
            double centerE = 0;
            // FitEllipse overwrites center with the weighted curve centre and sets pointB to the
            // nearest point. The distances below are therefore measured from that centre, while a2
            // and b2 keep the algebraic circle centre.
            FitEllipse(points, ref center, ref centerA, ref centerB, ref centerE, ref pointA1, ref pointB);
            //遍历

            Vector pt1 = new Vector(1, 0);
            // The else-if means a point that sets a new maximum is not also checked as the
            // minimum. dR starts at 0, so the first point always becomes the farthest.
            for (int i = 0; i < N; i++)
            {
                Vector pt = points[i] - center;
                double len = pt.Length;
                if (len > dR)
                {
                    dR = len;
                    // isChangeXY compares the farthest point's X and Y offsets from the algebraic
                    // centre and decides which radius the longer distance is assigned to.
                    isChangeXY = points[i].X - a2 > points[i].Y - b2 ? true : false;
                    angle = Vector.AngleBetween(pt, pt1);
                    pointA = points[i];
                }
                else if (len < dRMin)
                {
                    dRMin = len;
                    pointB = points[i];
                }
            }

            double len2 = (points[N - 1] - (points[0])).Length;
            double ratio3 = dR / dRMin;
            // For example, distances of 120 and 100 give 1.2, which is a circle of radius r, while
            // 150 and 100 give 1.5, which is an ellipse with radii 150 and 100.
            if (ratio3 < 1.3 && ratio3 > 0.7)
            {
                radiusX = radiusY = r;
                pointA = pointB;
            }
            else
            {
                // The farthest distance goes to radiusX when isChangeXY is true and to radiusY
                // otherwise, and the nearest distance takes the other radius.
                if (isChangeXY)
                {
                    radiusX = dR;
                    radiusY = dRMin;
                }
                else
                {
                    radiusX = dRMin;
                    radiusY = dR;
                }
            }
            return true;
        }
    }
}
