/*
 * Holds a shape whose outline comes from a path-markup string stored as 'svgdata', with optional
 * eraser shapes cut out of it. Setting StrGeometry drops the built Geometry and marks the shape
 * dirty. UpdateGeometry then parses the string and subtracts the union of the eraser outlines, and
 * OnRender draws the result once per dirty cycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Newtonsoft.Json;
using Com.Zenvelin.MateFiles.Attributes;
using Newtonsoft.Json.Converters;
using System.Windows;

namespace Com.Zenvelin.MateFiles.Shapes
{
    /// <summary>
    /// 字符串表示的路径图形类
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class StringShape : LineShape
    {
        [JsonProperty("svgdata")]
        string strGeometry;
        public override ShapeType Name
        {
            get
            {
                return ShapeType.svg;
            }
        }

        public string StrGeometry
        {
            get { return strGeometry; }
            set
            {
                // Only a real change clears Geometry and sets Dirty, so assigning the same string
                // forces no rebuild or redraw.
                if (strGeometry != value)
                {
                    strGeometry = value;
                    this.Geometry = null;
                    Dirty = true;
                }
            }
        }
        /// <summary>
        /// 橡皮图形
        /// </summary>
        [JsonProperty("erases", NullValueHandling = NullValueHandling.Ignore)]
        List<EraserShape> erasers = new List<EraserShape>();

       
        /// <summary>
        /// Holds the union of the eraser outlines, rebuilt from Geometry.Empty on every
        /// UpdateGeometry call.
        /// </summary>
        Geometry eraserGeo = Geometry.Empty;


        public StringShape() { }

        public override int HitShape(Point point)
        {
            return -1;
        }

        public override void UpdateGeometry()
        {
            // With a null or empty string, the previous Geometry is left unchanged.
            if (!string.IsNullOrEmpty(StrGeometry))
            {
                eraserGeo = Geometry.Empty;
                if (erasers != null)
                {
                    foreach (var item in erasers)
                    {
                        eraserGeo = Geometry.Combine(eraserGeo, item.GetGemoetry(), GeometryCombineMode.Union, null);
                    }
                }
                // Example: a filled square with one eraser circle over a corner becomes the square
                // minus that circle.
                Geometry = Geometry.Combine(Geometry.Parse(strGeometry), eraserGeo, GeometryCombineMode.Exclude, null);
            }
        }

        public override void OnRender(DrawingContext drawingContext)
        {
            // Drawing happens only while Dirty is set. The flag is cleared at the end, so a second
            // call without a change draws nothing.
            if (!Dirty)
            {
                return;
            }
            // Odd integer widths get a half-pixel guideline set: width 3 qualifies, width 4 does
            // not.
            if (Convert.ToInt32(AtomAttr.Line.Width) % 2 == 1)
            {
                drawingContext.PushGuidelineSet(new GuidelineSet(new double[] { -0.5, 0.5 }, new double[] { 0.5, -0.5 }));
            }
            // Works on a clone, so merging in the parent's attributes leaves this shape's own
            // AtomAttr unchanged.
            var attribute = AtomAttr.Clone();
            if (ParentDrawingAttr != null)
            {
                attribute = AtomAttribute.OverrideAttribute(ParentDrawingAttr, attribute);
            }
            var pen = attribute.GetPen();
            var transform = attribute.GetTransform();
            // A zero-thickness pen becomes 5 thick, and the width 5 is also written back into
            // AtomAttr.
            if (pen.Thickness == 0)
            {
                pen.Thickness = 5;
                AtomAttr.Line.Width = 5;
            }
            drawingContext.PushTransform(PageTransform);
            if (ScaleMatrix.M11 != 0)
            {
                drawingContext.PushTransform(transform);
            }
            switch (AtomAttr.Line.PaintStyle)
            {
                // Fill paints with the pen's brush. Stroke below forces a 1 px outline whatever
                // the configured width.
                case Com.Zenvelin.Internal.Ink.PaintStyle.Fill:
                    drawingContext.DrawGeometry(pen.Brush, null, Geometry);
                    break;
                case Com.Zenvelin.Internal.Ink.PaintStyle.Stroke:
                    pen.Thickness = 1;
                    drawingContext.DrawGeometry(null, pen, Geometry);
                    break;
                case Com.Zenvelin.Internal.Ink.PaintStyle.FillAndStroke:
                    drawingContext.DrawGeometry(pen.Brush, pen, Geometry);
                    break;
                default:
                    break;
            }
            // These Pops match the page transform and, when pushed, the shape transform above.
            drawingContext.Pop();
            if (ScaleMatrix.M11 != 0)
            {
                drawingContext.Pop();
            }
            Dirty = false;
        }

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public override Shape Clone()
        {
            // The casts assume Shape.TryParse returns a StringShape for this Name. The erasers
            // list is assigned rather than copied, so both shapes share one list object.
            var obj = Shape.TryParse(Name);
            (obj as StringShape).StrGeometry = StrGeometry;
            (obj as StringShape).erasers = erasers;
            obj.AtomAttr = AtomAttr.Clone();
            obj.Height = Height;
            obj.Width = Width;
            obj.Location = Location;
            return obj;
        }

    }
}
