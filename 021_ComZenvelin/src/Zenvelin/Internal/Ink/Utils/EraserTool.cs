using Com.Zenvelin.Internal;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Zenvelin.Internal.Ink.Utils
{
    /// <summary>
    /// Cuts the part of a stroke that an eraser sweep covers.
    /// </summary>
    public static class EraserTool
    {
        /// <summary>
        /// The pieces of point_list left outside the eraser's sweep, in order. The sweep runs from
        /// _bgnPoint to _endPoint, its half-width going from _width to endwidth, with round ends
        /// (the outline of EraserInfo.GetGeometry). A point inside it is dropped, and a segment
        /// between two kept points that passes through it is cut there too. bChangeFlag tells
        /// whether anything was cut.
        /// </summary>
        public static List<StylusPointCollection> SubPointForArea(StylusPointCollection point_list, EraserInfo eraserInfo, out bool bChangeFlag)
        {
            bChangeFlag = false;
            List<StylusPointCollection> result = new List<StylusPointCollection>();
            StylusPointCollection piece = new StylusPointCollection(point_list.Description);
            for (int i = 0; i < point_list.Count; i++)
            {
                Point point = point_list[i].ToPoint();
                if (IsInArea(point, eraserInfo))
                {
                    bChangeFlag = true;
                    if (piece.Count > 0)
                    {
                        result.Add(piece);
                        piece = new StylusPointCollection(point_list.Description);
                    }
                    continue;
                }
                // A non-empty piece ends with point i - 1.
                if (piece.Count > 0 && SegmentCrosses(point_list[i - 1].ToPoint(), point, eraserInfo))
                {
                    bChangeFlag = true;
                    result.Add(piece);
                    piece = new StylusPointCollection(point_list.Description);
                }
                piece.Add(point_list[i]);
            }
            if (piece.Count > 0)
            {
                result.Add(piece);
            }
            return result;
        }

        private static bool IsInArea(Point point, EraserInfo eraserInfo)
        {
            Vector direct = eraserInfo.derectVec;
            double t = direct.LengthSquared > 0 ? (point - eraserInfo._bgnPoint) * direct / direct.LengthSquared : 0;
            t = Math.Max(0, Math.Min(1, t));
            double halfWidth = eraserInfo._width + (eraserInfo.endwidth - eraserInfo._width) * t;
            return (point - (eraserInfo._bgnPoint + direct * t)).Length <= halfWidth;
        }

        /// <summary>
        /// Whether the segment a-b enters the sweep, tested at points no further apart than the
        /// sweep's narrower half-width.
        /// </summary>
        private static bool SegmentCrosses(Point a, Point b, EraserInfo eraserInfo)
        {
            double step = Math.Max(1, Math.Min(eraserInfo._width, eraserInfo.endwidth));
            int count = (int)Math.Ceiling((b - a).Length / step);
            for (int i = 1; i < count; i++)
            {
                if (IsInArea(a + (b - a) * i / count, eraserInfo))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
