/*
 * Holds a handwritten stroke stored as 'points' with per-point 'widths', plus optional erasers.
 * StylusPoints is built lazily from these two lists and cached. Setting Points, Widths or
 * StylusPoints clears or replaces that cache. UpdateGeometry turns the stylus points into an
 * outline through the ink helpers, writes the pressure factors back into widths, and cuts the
 * eraser union out of the outline.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 书写的路径图形类
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class WritingShape : LineShape
    {
        public override ShapeType Name
        {
            get
            {
                return ShapeType.polyLine;
            }
        }

        public override List<Point> Points
        {
            get
            {
                // Derived from StylusPoints on every read, so each call returns a new list built
                // from the cache rather than the raw points field.
                return StylusPoints.ConvertAll(x => x.ToPoint()).ToList();
            }
            set
            {
                points = value;
                stylusPoints = null;
            }
        }

        public List<float> Widths
        {
            get { return widths; }
            set
            {
                widths = value;
                stylusPoints = null;
            }
        }

        public override StylusPointCollection StylusPoints
        {
            get
            {
                // An empty cache counts as missing, so it is rebuilt from points.
                if (stylusPoints == null || stylusPoints.Count == 0)
                {
                    stylusPoints = new StylusPointCollection();
                    for (int i = 0; i < points.Count; i++)
                    {
                        // Each width is used as the pressure, capped at 0.5, and points without a
                        // width get 0.5. For example, widths [0.3, 0.8] with three points give
                        // pressures 0.3, 0.5 and 0.5.
                        double pressureFactor = i < widths.Count ? (widths[i] > 0.5f ? 0.5f : widths[i]) : 0.5f;
                        StylusPoint sp = new StylusPoint(points[i].X, points[i].Y, (float)pressureFactor);
                        stylusPoints.Add(sp);
                    }
                }

                return stylusPoints;
            }
            set
            {
                stylusPoints = value;
                // Assigning null only clears the cache, so the next read rebuilds it from the
                // existing points. A non-null collection also replaces points.
                if (value != null)
                {
                    points = new List<Point>(stylusPoints.ConvertAll(x => x.ToPoint()));
                }
            }
        }

        public bool IsFirstDraw
        {
            get { return isFirstDraw; }
            set { isFirstDraw = value; }
        }

        [JsonProperty("points")]
        List<Point> points = new List<Point>();
        [JsonProperty("widths")]
        List<float> widths = new List<float>();

        /// <summary>
        /// 橡皮图形
        /// </summary>
        public override List<EraserShape> Erasers
        {
            get { return erasers; }
            set { erasers = value; }
        }

        [JsonProperty("erases", NullValueHandling = NullValueHandling.Ignore)]
        List<EraserShape> erasers = new List<EraserShape>();

        Geometry eraserGeo = Geometry.Empty;
        protected StylusPointCollection stylusPoints;
        private bool isFirstDraw;

        public WritingShape()
        {
        }

        public override int HitShape(Point point)
        {
            return -1;
        }

        public override void UpdateGeometry()
        {
            Rect r;
            Geometry geo = null;
            // With no stylus points, Geometry is left unchanged.
            if (StylusPoints.Count > 0)
            {
                // The first build after IsFirstDraw is set uses CreateStrokeGeometry, and the flag
                // is then reset. Later builds use CreateGeometry.
                if (IsFirstDraw)
                {
                    Com.Zenvelin.Internal.InkOperation.CreateStrokeGeometry(StylusPoints, AtomAttr.Line.GetDrawingAttributes(), true, out geo, out r);
                    // widths now mirrors the pressure factors of StylusPoints, so a later save
                    // stores those values.
                    this.widths = StylusPoints.ConvertAll(x => { return x.PressureFactor; }).ToList();
                    IsFirstDraw = false;
                }
                else
                {
                    Com.Zenvelin.Internal.InkOperation.CreateGeometry(StylusPoints, AtomAttr.Line.GetDrawingAttributes(), true, out geo, out r);
                    this.widths = StylusPoints.ConvertAll(x => { return x.PressureFactor; }).ToList();
                }
                // Rebuilt from scratch each call so erasers removed from the list stop cutting the
                // stroke; erased areas are subtracted from the outline.
                eraserGeo = EraserUnion();
                // Exclusion is skipped when there is no outline or the eraser union is empty, so
                // Geometry can end up null.
                Geometry = geo != null && !eraserGeo.IsEmpty() ? Geometry.Combine(geo, eraserGeo, GeometryCombineMode.Exclude, null) : geo;
            }
        }

        public override Shape Clone()
        {
            var obj = Shape.TryParse(Name);
            (obj as WritingShape).Points = Points.Clone();
            (obj as WritingShape).StylusPoints = StylusPoints.Clone();
            (obj as WritingShape).BaseAngle = BaseAngle;
            (obj as WritingShape).CurrentAngle = CurrentAngle;
            obj.AtomAttr = AtomAttr.Clone();
            obj.Height = Height;
            obj.Width = Width;
            obj.Rotate = Rotate;
            obj.Location = Location;
            obj.LineColor = LineColor;
            obj.LineSize = LineSize;
            return obj;
        }
    }
}
