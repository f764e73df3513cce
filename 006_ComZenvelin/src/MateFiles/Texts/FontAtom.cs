/*
 * Defines a text shape whose content is a list mixing plain strings and nested instances of
 * itself, laid out on one line. GetTextGeometry turns that list into a single geometry group,
 * placing each piece after the previous one and reporting the total size. Clone copies the list
 * item by item, and OnRender draws a background or selection box and then the shape's Geometry in
 * the font colour. Its font style lives in AtomAttr and is serialized under "style".
 */
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Texts
{
    /// <summary>
    /// 支持排版的文本形状
    /// </summary>
    [AtomIgnore]
    [JsonObject(MemberSerialization.OptIn)]
    public class FontAtom : Shape
    {
        /// <summary>
        /// While true, OnRender draws nothing and leaves Dirty set, so the shape is drawn on the
        /// first render after editing ends.
        /// </summary>
        private bool isEditing = false;

        /// <summary>
        /// Holds string and FontAtom items. It has no JsonProperty, so with opt-in serialization
        /// this class does not write it.
        /// </summary>
        private List<object> strArray;

        public override ShapeType Name
        {
            get { return ShapeType.fontAtom; }
        }

        /// <summary>
        /// 文本列表，支持递归的插入大字
        /// </summary>
        public List<object> StrArray
        {
            // Created on first read, so callers never get null, even after null was assigned.
            get {
                if (strArray == null)
                    strArray = new List<object>();
                return strArray;
            }
            set { strArray = value; }
        }

        [JsonProperty("style")]
        public FontAttr FontAttr
        {
            get { return AtomAttr.FontAttr; }
            set { AtomAttr.FontAttr = value; }
        }

        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (isEditing != value)
                {
                    isEditing = value;
                }
            }
        }

        /// <summary>
        /// The out parameters of GetTextGeometry share these names and hide these fields, so that
        /// method does not update them.
        /// </summary>
        protected double textWidth = 0, textHeight = 0;

        public FontAtom() { }

        /// <summary>
        /// Pieces are placed left to right from location: the widths add up and the height is that
        /// of the tallest piece. Example: "ab" 20 wide and 14 high, then a nested atom 30 by 18,
        /// gives 50 by 18, with the nested part starting 20 to the right. Nested atoms are laid out
        /// with the caller's fontAttr, not their own. Pieces with no width, including items of any
        /// other type, are left out of the group.
        /// </summary>
        internal Geometry GetTextGeometry(Point location, FontAttr fontAttr, out double textWidth, out double textHeight)
        {
            var geoGroup = new GeometryGroup();
            textWidth = textHeight = 0;
            var nextlocation = location;
            foreach (var item in StrArray)
            {
                double textwidth = 0, textheight = 0;
                Geometry geometry = null;
                if (item is string)
                {
                    var text = new TextBody(item + "", fontAttr, nextlocation);
                    geometry = text.TextGeometry;
                    textwidth = text.TextWidth;
                    textheight = text.TextHeight;
                }
                else if (item is FontAtom nestedAtom)
                {
                    geometry = nestedAtom.GetTextGeometry(nextlocation, fontAttr, out textwidth, out textheight);
                }

                if (textwidth > 0)
                {
                    nextlocation.Offset(textwidth, 0);
                    textWidth += textwidth;
                    textHeight = System.Math.Max(textHeight, textheight);
                    geoGroup.Children.Add(geometry);
                }
            }
            return geoGroup;
        }

        public override Shape Clone()
        {
            // Null items are dropped. Strings are shared because they are immutable, while other
            // items are cloned as shapes, so the copy owns its own nested atoms.
            var clone = base.Clone() as FontAtom;
            foreach (var c in StrArray)
            {
                if (c != null)
                {
                    if (c is string)
                    {
                        clone.StrArray.Add(c);
                    }
                    else
                    {
                        clone.StrArray.Add((c as Shape).Clone());
                    }
                }
            }
            return clone;
        }

        public override void OnRender(DrawingContext drawingContext)
        {
            if (!Dirty)
                return;

            if (isEditing)
                return;

            // 奇数像素丢失问题像下偏移0.5像素，默认都是认为偶数
            if (System.Convert.ToInt32(AtomAttr.Line.Width) % 2 == 1)//不推荐直接使用==1 浮点比较不准确
                drawingContext.PushGuidelineSet(new GuidelineSet(new double[] { -0.5, 0.5 },
                    new double[] { 0.5, -0.5 }));


            // 样式覆盖
            var drawAttribute = AtomAttr.Clone();
            if (ParentDrawingAttr != null)
            {
                drawAttribute = AtomAttribute.OverrideAttribute(ParentDrawingAttr, drawAttribute);
            }

            var brush = FontAttr.Color;

            // Falls back to the geometry's bounds when the stored Bound is under one unit wide or
            // tall.
            var bounds = Bound;
            if (bounds.Width < 1 || bounds.Height < 1)
                bounds = Geometry.Bounds;

            // 修订文字不能一行输完的显示小球滑动中会发生跳动，不能一行显示的情况是因为小球预估一行的长度和实际高亮的长度不符合造成换行
            //一种补偿方式，如果小球比高亮小，则以小球的长度为准. 此时会同时显示背景色的高亮和小球
            bounds.Width = System.Math.Max(ControlsTool.GetFontWidth(FontAttr.Font_size, FontAttr.Font_family), bounds.Width);

            Matrix matrix11 = this.ScaleMatrix;
            MatrixTransform matrixTransform1 = new MatrixTransform(matrix11);

            drawingContext.PushTransform(PageTransform);
            drawingContext.PushTransform(matrixTransform1);
            // Dividing by the page's vertical scale keeps the corner radius tied to it; at M22 = 2
            // the radius is 4.
            var radius = 8 / PagePara.Matrix.M22;
            // Background precedence: an explicit fill, then a selection highlight, then an almost
            // fully transparent box so the text area still has a drawn surface.
            if (FontAttr.Fill != null)
            {
                var bc = FontAttr.Fill;
                drawingContext.DrawRectangle(bc, null, bounds);
            }
            else if (IsSelected)
            {
                // Translucent light grey when there is an owner in normal mode; translucent white
                // in deep colour mode or when there is no owner.
                if (Owner != null && !Owner.IsDeepColorMode)
                {
                    if (ColorConverter.ConvertFromString("#75DBDBDB") is Color selectedColor)
                    {
                        var selectedBrush = new SolidColorBrush(selectedColor);
                        drawingContext.DrawRoundedRectangle(selectedBrush, null, bounds, radius, radius);
                    }
                }
                else
                {
                    drawingContext.DrawRoundedRectangle(new SolidColorBrush(Colors.White) { Opacity = 0.6 }, null, bounds, radius, radius);
                }
            }
            else
            {
                //修复全透明白板文字不能选中的问题
                if (ColorConverter.ConvertFromString("#01000000") is Color selectedColor)
                {
                    var selectedBrush = new SolidColorBrush(selectedColor);
                    drawingContext.DrawRoundedRectangle(selectedBrush, null, bounds, radius, radius);
                }
            }
            drawingContext.DrawGeometry(brush, null, Geometry);

            // These two pops undo the page transform and the scale transform pushed above, in
            // reverse order.
            drawingContext.Pop();
            drawingContext.Pop();

            Dirty = false;
        }
    }
}
