/*
 * Builds an eraser's area for strokes: an EraserShape holds an eraser width, a list of EraserPoint
 * positions with their own widths and an erase type, and turns them into a Geometry through
 * InkOperation.CreateGeometry, caching the result. LineShape unions these geometries over a
 * stroke's erasers. Only the JsonProperty-marked members of EraserShape are serialized, while
 * EraserPoint, having no opt-in attribute, is serialized through its public Point and Width.
 */
using Com.Zenvelin.Internal;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Shapes
{
    [JsonObject(MemberSerialization.OptIn)]
    public class EraserShape
    {
        private double eraseWidth;
        private double eraseHeight;
        private List<EraserPoint> points;
        private int eraseType;

        /// <summary>
        /// Filled by the first successful build in GetGemoetry; later calls return it even if
        /// Points or EraseWidth are reassigned afterwards.
        /// </summary>
        private Geometry gemetryCatch;

        [JsonProperty("points")]
        public List<EraserPoint> Points
        {
            get { return points; }
            set { points = value; }
        }

        [JsonProperty("erasewidth")]
        public double EraseWidth
        {
            get { return eraseWidth; }
            set { eraseWidth = value; }
        }
        [JsonProperty("eraseheight")]
        public double EraseHeight
        {
            get { return eraseHeight; }
            set { eraseHeight = value; }
        }

        [JsonProperty("erasetype")]
        public int EraseType
        {
            get { return eraseType; }
            set { eraseType = value; }
        }

        public EraserShape()
        {

        }

        /// <summary>
        /// 获取Gemitry
        /// </summary>
        /// <returns></returns>
        internal Geometry GetGemoetry()
        {
            if (gemetryCatch == null)
            {
                // An eraser with zero width or no points gives Geometry.Empty without filling the
                // cache, so this check runs again on the next call.
                if (eraseWidth == 0 || points.Count < 1)
                {
                    return Geometry.Empty;
                }

                StylusPointCollection pts = new StylusPointCollection();
                for (int i = 0; i < points.Count; i++)
                {
                    // Each point's width relative to the eraser width becomes its pressure, capped
                    // at 1: width 5 with EraseWidth 10 gives 0.5, width 20 gives 1.
                    StylusPoint sp = new StylusPoint(points[i].Point.X, points[i].Point.Y, Math.Min(1f, (float)(points[i].Width / eraseWidth)));
                    pts.Add(sp);
                }

                DrawingAttributes attr = new DrawingAttributes()
                {
                    Width = eraseWidth,
                    Height = eraseWidth,
                    IgnorePressure = true
                };
                Rect rtInkBound = Rect.Empty;
                InkOperation.CreateGeometry(pts, attr, true, out gemetryCatch, out rtInkBound);
            }
            return gemetryCatch;
        }
    }

    public class EraserPoint
    {
        private Point point;

        private double width;

        public Point Point
        {
            get { return point; }
            set { point = value; }
        }

        public double Width
        {
            get { return width; }
            set { width = value; }
        }

    }

}
