/*
 * Models a whiteboard text shape and exposes it to UI Automation. Text keeps its content in
 * StrArray as string atoms separated by Tbreak markers and serializes it as "text" and
 * "actualwidth". UpdateGeometry turns that content into glyph outlines in four steps: GetTextBody
 * builds one TextBody per string, UpdateTextSize sums their sizes row by row, GetTextLocation
 * applies padding and vertical alignment, and the bodies' outlines are collected into a
 * GeometryGroup. Bound builds RenderSize from those measurements and caches it; MoveTo,
 * UpdateGeometry and RefleshOpera reset it to Rect.Empty so it is rebuilt. TextPeer and TextRange
 * report the text, font attributes and screen bounds to automation clients.
 */
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Shapes.Interface;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using Com.Zenvelin.MateFiles.Pages;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Text;
using log4net;

namespace Com.Zenvelin.MateFiles.Texts
{
    /// <summary>
    /// Opt-in serialization: of the members declared here, only ActualWidth ("actualwidth") and
    /// StrText ("text") are written, and ToString and ShapeEquals compare that JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class Text : FontAtom
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);



        /// <summary>
        /// Upper limit that the ActualWidth setter clamps the wrap width to.
        /// </summary>
        const double MaxFontWite = 357913;
        public override Shapes.ShapeType Name
        {
            get => Shapes.ShapeType.text;
        }

        /// <summary>
        /// True only when an explicit positive Width is set; UpdateGeometry uses the same Width
        /// &gt; 0 test to take the wrap width from Width.
        /// </summary>
        public bool HasSize => Width > 0;

        /// <summary>
        /// 忽略布局算出的文本宽度
        /// 文本的实际设置宽度用于文本换行判断
        /// </summary>
        [JsonProperty("actualwidth")]
        public double ActualWidth
        {
            get { return maxTextSize.Width; }
            set
            {
                // The comparison uses the unclamped value. An equal value leaves maxLineCount
                // untouched; any other value is clamped to the range 0 to MaxFontWite before it is
                // stored.
                if (maxTextSize.Width != value)
                {
                    value = Math.Max(0, value);
                    value = Math.Min(MaxFontWite, value);
                    maxTextSize.Width = value;
                    Console.WriteLine("ActualWidth:" + value);
                    // Number of half-font-size units that fit in the wrap width, e.g. width 120 at
                    // font size 24 gives floor(240 / 24) = 10; GetTextBody compares the widest
                    // line's measure against it.
                    maxLineCount = (int)Math.Floor(value * 2 / FontAttr.Font_size);
                    Console.WriteLine("ActualWidth MaxLineCount: {0}", maxLineCount);
                }
            }
        }

        /// <summary>
        /// Getter rebuilds the string: null atoms are skipped, each Tbreak becomes AppendLine and
        /// other atoms contribute ToString().
        /// </summary>
        [JsonProperty("text")]
        public string StrText {
            get {
                StringBuilder builder = new StringBuilder();
                foreach (var atom in StrArray) {

                    if (atom == null) {
                        continue;
                    }

                    if (atom is Tbreak) {
                        builder.AppendLine();
                    } else {
                        builder.Append(atom.ToString());
                    }
                }
                return builder.ToString();
            }
            set {
                // The setter always empties StrArray first, so null or "" leaves no atoms at all.
                StrArray.Clear();
                if (string.IsNullOrEmpty(value)) {
                    return;
                }
                // Splits only on "\r\n", so a lone "\n" stays inside its line. "ab \r\ncd" becomes
                // ["ab", Tbreak, "cd"], with trailing whitespace trimmed from each line.
                string[] lines = value.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                foreach (var line in lines) {
                    // The first line, even an empty one, is added before the check succeeds, so a
                    // Tbreak goes only between lines and never leads the list.
                    if (StrArray.Count > 0) {
                        StrArray.Add(new Tbreak());
                    }
                    StrArray.Add(line.TrimEnd());
                }
            }
        }

        /// <summary>
        /// Rect.Empty marks the cached bound as stale; Bound rebuilds it on its next read.
        /// </summary>
        private Rect renderSize = Rect.Empty;

        /// <summary>
        /// 布局对象大小
        /// </summary>
        public Rect RenderSize {
            get {
                return renderSize;
            }
            set {
                renderSize = value;
            }
        }



        public override MenuType MenuType {
            get {
                if (IsEditing) {
                    // While editing, only the attribute and web-shape menu flags are offered.
                    return MenuType.AttrOnly | MenuType.WebShape; //文本编辑状态
                }
                return MenuType.ALL;
            }
        }

        public override PageParameter PagePara {
            set {
                base.PagePara = value;
                // Passes the new page parameter on to each Shape atom except Tbreak markers; plain
                // string atoms have nothing to pass it to.
                foreach (var atom in StrArray) {
                    Shape shape = atom as Shape;
                    if (shape != null && !(shape is Tbreak)) {
                        shape.PagePara = PagePara;
                    }
                }
            }
        }

        /// <summary>
        /// Shared across all Text instances. Each constructor takes the current value and
        /// increments it, so Ids run "text1", "text2" and so on from the ShapeType name.
        /// </summary>
        public static int TextIndex = 1;
        public string Id { get; private set; }

        public Text()
        {
            string key = Name.ToString();
            int idIndex = TextIndex++;
            Id = key + idIndex.ToString();

            // Starting padding is 18 on the sides and one font size above and below.
            // UpdateGeometry later sets the sides to round(0.64 × font size), e.g. 28 gives
            // round(17.92) = 18.
            Padding = new Thickness(18, FontAttr.Font_size, 18, FontAttr.Font_size);
        }

        /// <summary>
        /// 返回view的Bounds
        /// </summary>
        public override Rect Bound {
            get {
                // A non-positive measured height triggers a layout pass. UpdateGeometry may return
                // without changes (wrong thread or not Dirty), and an empty text stays at 0, so it
                // runs again on every read.
                if (textHeight <= 0) {
                    UpdateGeometry();
                }

                /*非自然排版*/
                if (RenderSize.IsEmpty) {
                    /*文本宽*/
                    double width = textWidth;
                    // A set wrap width takes precedence over the measured text width, so wrapped
                    // text keeps the box width the user chose.
                    if (maxTextSize.Width > 0) {
                        width = maxTextSize.Width;
                    }
                    width = width + Padding.Left + Padding.Right;
                    /*文本高*/
                    double height = Height;
                    {
                        // A negative Height (-1) means the height follows the content. Example:
                        // textHeight 30 with top and bottom padding of 24 each gives 78. A
                        // non-negative Height is used as is.
                        if (height < 0) {
                            height = textHeight;
                            if (maxTextSize.Height > 0) {
                                height = maxTextSize.Height;
                            }
                            height = height + Padding.Top + Padding.Bottom;
                        }
                    }
                    // Cached until something resets RenderSize to Rect.Empty; later reads reuse
                    // this size and only add the current Location.
                    RenderSize = new Rect(new Size(width, height));
                }

                Vector size = new Vector(RenderSize.Width, RenderSize.Height);
                return new Rect(Location, size);
            }
        }

        public double TextWidth {
            get => textWidth;
            // Private setters, so only this class changes the measured size; UpdateTextSize
            // assigns these properties while accumulating rows.
            private set {
                if (textWidth != value) {
                    textWidth = value;
                }
            }
        }

        public double TextHeight {
            get => textHeight;
            private set {
                if (textHeight != value) {
                    textHeight = value;
                }
            }
        }
        /// <summary>
        /// GetTextBody adjusts padding.Right on this field directly. UpdateGeometry replaces the
        /// whole value at its start, so that adjustment lasts only until the next pass.
        /// </summary>
        Thickness padding;
        public Thickness Padding {
            get { return padding; }
            private set { padding = value; }
        }

        /// <summary>
        /// Width is the wrap width maintained through ActualWidth. A positive Height overrides the
        /// measured height in Bound and becomes each TextBody's Height.
        /// </summary>
        Size maxTextSize;
        /// <summary>
        /// Target value computed by the ActualWidth setter and compared against the measured lines
        /// in GetTextBody.
        /// </summary>
        long maxLineCount;
        public override bool CanRotate {
            get { return true; }
        }

        public bool IntersectsWith(Rect viewPort)
        {
            // Reading Bound may run UpdateGeometry and cache RenderSize as a side effect.
            return Bound.IntersectsWith(viewPort);
        }

        public override Shape Clone()
        {
            Text result = base.Clone() as Text;
            result.AtomAttr = AtomAttr.Clone();
            // Assigning through the StrText setter rebuilds the clone's StrArray from the text,
            // giving it new string and Tbreak atoms, with each line trimmed at the end.
            result.StrText = StrText.Clone().ToString();
            result.Height = Height;
            result.Width = Width;
            result.Rotate = Rotate;
            result.Location = Location;
            result.maxTextSize = maxTextSize;
            result.LineColor = LineColor;
            result.LineSize = LineSize;
            result.UnionAtoms = UnionAtoms;
            result.Owner = Owner;
            return result;
        }

        public override string ToString()
        {
            // The JSON holds only the opt-in properties, so two texts with equal content and
            // actual width produce the same string.
            return JsonConvert.SerializeObject(this);
        }

        public override bool ShapeEquals(object obj)
        {
            // Compares obj's string with the JSON of a clone of this text. A null obj compares ""
            // and therefore never matches non-empty JSON.
            if (string.Equals(obj?.ToString() ?? "", Clone()?.ToString() ?? "")) {
                return true;
            }
            return false;
        }

        public override void MoveTo(Rect newRect, int index = 0)
        {
            /*文本颗粒度大，移动微小距离将影响效果*/
            Vector off = newRect.Location - Location;
            Point oldCenterPoint = this.Location;
            Point center = this.Location;
            double xRatio = 1d;
            // Ratio of the new width to the current bound width. It is computed before Location
            // changes and stays 1 for a centre drag.
            if (index != (int)DragToWhere.CENTER) {
                xRatio = newRect.Size.Width / Bound.Width;
            }

            Location = newRect.Location;//文本原点设置
            // Matching width and height to 5 decimals means the shape was only moved or rotated,
            // not resized.
            if (DoubleUtil.AreClose(Math.Round(newRect.Width, 5), Math.Round(Bound.Width, 5)) &&
                DoubleUtil.AreClose(Math.Round(newRect.Height, 5), Math.Round(Bound.Height, 5))) {
                if (index != (int)DragToWhere.ROTATION) {
                    oldCenterPoint = newRect.Center();
                    center = newRect.Center();
                } else {
                    oldCenterPoint = newRect.Center();
                }
                Translate(off, 1, center, oldCenterPoint, index, Rotate);
                // Returns only when Translate left Location on the target; otherwise the code
                // falls through and Translate runs again after the geometry reset below.
                if (DoubleUtil.AreClose(Location, newRect.Location)) {
                    return;
                }
            } else {
                // Right and rotation handles rescale the glyphs. Example: bound 200 → new width
                // 300 gives ratio 1.5; text measuring 120 at the current size must then measure
                // 180, and CalculationScal returns the font size for that width.
                if (index == (int)DragToWhere.RIGHT || index == (int)DragToWhere.ROTATION) {
                    /*缩放文字大小*/
                    double newWidth = newRect.Width;
                    double xRatio1 = newWidth / Bound.Width;
                    double textWidth = MeasureTextWidth(FontAttr.Font_size, StrText).WidthIncludingTrailingWhitespace;
                    double fontSize = CalculationScal(1, 9999, textWidth * xRatio1, StrText);
                    // Truncates to 10 decimal places, e.g. 29.999999999987 becomes 29.9999999999,
                    // so the stored size never exceeds the computed one.
                    FontAttr.Font_size = Math.Floor(fontSize * 10000000000) / 10000000000;
                    // Padding follows the new font size with the same 0.64 side ratio that
                    // UpdateGeometry and UpdateFontSize use.
                    Padding = new Thickness(Math.Round(FontAttr.Font_size * 0.64), FontAttr.Font_size, Math.Round(FontAttr.Font_size * 0.64), FontAttr.Font_size);
                }

                //设置新的字体最小宽度
                double minWidth = ControlsTool.GetFontWidth(FontAttr.Font_size, FontAttr.Font_family);
                double actualWidth = Math.Round(newRect.Width, 3);
                actualWidth -= (Padding.Left + Padding.Right);
                // The wrap width is the new box width (3 decimals) minus side padding, but never
                // below GetFontWidth's value. Assigning through ActualWidth also recomputes
                // maxLineCount.
                ActualWidth = Math.Max(minWidth, actualWidth);
                // RenderSize is cleared so the next Bound read rebuilds it from the new Width and
                // Height instead of the old cache.
                RenderSize = Rect.Empty;
                Width = newRect.Width;
                Height = newRect.Height;
            }

            // Cleared so the outlines are rebuilt for the new size and font.
            Geometry = null;//几何图形重新生成

            if (index != (int)DragToWhere.ROTATION) {
                oldCenterPoint = newRect.Center();
                center = newRect.Center();
            } else {
                oldCenterPoint = newRect.Center();
            }
            Translate(off, xRatio, center, oldCenterPoint, index, Rotate);
        }

        /// <summary>
        /// Sets the font size and padding only; it neither clears Geometry nor resets RenderSize.
        /// </summary>
        internal void UpdateFontSize(double fontSize)
        {
            FontAttr.Font_size = fontSize;
            Padding = new Thickness(Math.Round(FontAttr.Font_size * 0.64), FontAttr.Font_size, Math.Round(FontAttr.Font_size * 0.64), FontAttr.Font_size);
        }

        /// <summary>
        /// 更新文本对象 文本的几何对象  文本的宽度
        /// </summary>
        public override void UpdateGeometry()
        {
            // Only managed thread 1 lays out; calls from other threads, or while Dirty is false,
            // return without changes.
            if (Thread.CurrentThread.ManagedThreadId != 1) {
                return;
            }
            if (!Dirty) {
                return;
            }

            Padding = new Thickness(Math.Round(FontAttr.Font_size * 0.64), FontAttr.Font_size, Math.Round(FontAttr.Font_size * 0.64), FontAttr.Font_size);


            // A long text with no wrap width gets a default. GB2312 stores ASCII in 1 byte and
            // Chinese characters in 2, so the first 40 bytes are about 20 Chinese or 40 Latin
            // characters, and their measured width plus 2 becomes the wrap width.
            if (StrText.Length > 20 && ActualWidth == 0) {
                byte[] byteStr = Encoding.GetEncoding("GB2312").GetBytes(StrText);
                if (byteStr.Length > 40) {
                    string str = Encoding.GetEncoding("GB2312").GetString(byteStr, 0, 40).Trim();
                    ActualWidth = ControlsTool.GetStringWidth(str, FontAttr.Font_size, FontAttr.Font_family) + 2; //按40字会算出一个宽度
                }
            }

            // A set Width wins over the default. Example: Width 236 at font size 28 gives side
            // padding 18 + 18 and a wrap width of 200, unless GetFontWidth is larger.
            if (Width > 0) {
                ActualWidth = Math.Max(Width - Padding.Right - Padding.Left, ControlsTool.GetFontWidth(FontAttr.Font_size, FontAttr.Font_family));
            }

            //文本内容分割成textbody集合
            var textBodys = GetTextBody();

            // Must run before GetTextLocation, which reads TextHeight for vertical alignment.
            UpdateTextSize(textBodys);

            //计算文本block对象的具体坐标
            Point tbOrigin = GetTextLocation();


            // Nonzero fill keeps overlapping glyph outlines from separate children filled instead
            // of cancelling out.
            GeometryGroup geometryGroup = new GeometryGroup() {
                FillRule = FillRule.Nonzero
            };
            {
                //遍历textBody集合构造geometry
                Point pt = tbOrigin;
                double rowHeight = 0;
                foreach (var textBody in textBodys) {
                    // A line break closes the row. The row height is at least one space's height,
                    // so an empty line still takes a line, and the pen returns to the left edge.
                    if (textBody is Tbreak) {
                        //换行
                        TextBody newRowBody = new TextBody(" ", FontAttr);
                        rowHeight = Math.Max(rowHeight, newRowBody.TextHeight);
                        pt.X = tbOrigin.X;
                        pt.Offset(0, rowHeight);
                        rowHeight = 0;
                        continue;
                    }
                    TextBody textBodyEx = textBody as TextBody;
                    //保持与文本等宽
                    textBodyEx.Width = double.IsNaN(textBodyEx.Width) ? TextWidth : Math.Max(textBodyEx.Width, TextWidth);
                    Geometry textGeometry = textBodyEx.GetTextGeometry(pt);
                    if (textGeometry != null) {
                        geometryGroup.Children.Add(textGeometry);
                    }
                    rowHeight = Math.Max(rowHeight, textBodyEx.TextHeight);
                    //重新计算下一个textbody的坐标
                    pt.Offset(textBodyEx.TextWidth, 0);
                }
            }

            Geometry = geometryGroup;
            // Forces Bound to rebuild its size from the new textWidth and textHeight.
            RenderSize = Rect.Empty;
        }

        /// <summary>
        /// Measures the text at maxFontsize and scales it down linearly to boxWidth. Example: 59994
        /// wide at 9999 with a box of 180 gives 9999 × 180 / 59994 ≈ 30. Text that already fits,
        /// empty text included, returns maxFontsize; the result is never below minFontsize.
        /// </summary>
        double CalculationScal(double minFontsize, double maxFontsize, double boxWidth, string stext)
        {
            double scale = 1.0;

            FormattedText text = MeasureTextWidth(maxFontsize, stext);
            if (text.WidthIncludingTrailingWhitespace > boxWidth) {
                scale = boxWidth / text.WidthIncludingTrailingWhitespace;
            } else {
                scale = 1.0;
            }

            return Math.Max(maxFontsize * scale, minFontsize);
        }

        /// <summary>
        /// Measures with normal style, weight and stretch whatever FontAttr says, whereas TextBody
        /// uses the attribute's values.
        /// </summary>
        FormattedText MeasureTextWidth(double fontSize, string stext)
        {
            return new FormattedText(
                  stext,
                  CultureInfo.CurrentCulture,
                  FlowDirection.LeftToRight,
                  new Typeface(new FontFamily(FontAttr.Font_family), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                  fontSize,
                 Brushes.Black
                );
        }

        /// <summary>
        /// 根据文本回车符分割为 list<textBody>
        /// </summary>
        /// <returns></returns>
        private List<Object> GetTextBody()
        {
            //文本内容分割成textbody
            List<Object> textBodys = new List<Object>();

            // Largest value of floor(line width × 2 / font size) over the lines: the same measure
            // the ActualWidth setter stores in maxLineCount.
            double lineCount = 0;

            foreach (var atom in StrArray) {
                if (atom is string) {
                    // Each string atom becomes one TextBody. A NaN width or height means no
                    // wrapping or fixed height. Atoms that are neither strings nor Tbreak are
                    // dropped.
                    TextBody textBody = new TextBody(atom?.ToString() ?? "", FontAttr) {
                        Width = maxTextSize.Width > 0 ? maxTextSize.Width : double.NaN,
                        Height = maxTextSize.Height > 0 ? maxTextSize.Height : double.NaN
                    };
                    lineCount = Math.Max(Math.Floor(textBody.TextWidth * 2 / FontAttr.Font_size), lineCount);
                    textBodys.Add(textBody);
                } else if (atom is Tbreak) {
                    textBodys.Add(atom);
                }
            }

            // When the measure misses the target, the wrap width is nudged by 5% of the font size.
            // With font 20 and too many units, each body and the wrap width lose 1 and right
            // padding gains 1, so the total Bound width stays the same.
            if (lineCount != maxLineCount && maxLineCount > 0) {
                Console.WriteLine("maxLineCount:{0},curLineCount:{1}", maxLineCount, lineCount);
                double fontSpace = FontAttr.Font_size * (lineCount > maxLineCount ? (-0.05) : (0.05));
                padding.Right -= fontSpace;
                // Written to the field directly, so maxLineCount keeps the value the ActualWidth
                // setter last computed.
                maxTextSize.Width += fontSpace;
                foreach (var body in textBodys) {
                    if (body is TextBody) {
                        (body as TextBody).Width += fontSpace;
                    }
                }
            }
            return textBodys;
        }

        private void UpdateTextSize(List<Object> textBodys)
        {
            // Totals restart from zero each pass. Rows add up vertically; the widest row sets the
            // width.
            textHeight = 0;
            textWidth = 0;
            double RowWidth = 0; //记录一行的宽度
            double RowHeight = 0; //记录一行的高度
            foreach (var atom in textBodys) {
                if (atom is Tbreak) {
                    TextBody newRowBody = new TextBody(" ", FontAttr);
                    // Example: ["ab", Tbreak, "cd"] with 20-high lines closes the first row at 20
                    // here and adds the last row after the loop, for 40.
                    RowHeight = Math.Max(RowHeight, newRowBody.TextHeight);
                    TextWidth = Math.Max(TextWidth, RowWidth);
                    RowWidth = 0;
                    TextHeight += RowHeight;
                    RowHeight = 0;
                } else {
                    var textBody = (atom as TextBody);
                    RowWidth += textBody.TextWidth;
                    RowHeight = Math.Max(RowHeight, textBody.TextHeight);
                }
            }
            TextHeight += RowHeight;
            TextWidth = Math.Max(TextWidth, RowWidth);
            // NaN Height becomes -1, the marker that Bound and GetTextLocation treat as "height
            // follows the content".
            if (double.IsNaN(Height)) {
                Height = -1;
            }
        }

        private Point GetTextLocation(Point? bgnLoc = null)
        {
            if (bgnLoc == null) {
                bgnLoc = Location;
            }
            // Content origin is the shape origin moved by left and top padding.
            Point result = (Point)(bgnLoc + new Vector(Padding.Left, Padding.Top));
            // Vertical alignment applies within a fixed height; a height that follows the content
            // (-1) leaves nothing to align.
            if (Height >= 0) {
                // Spare height to distribute. Example: Height 100, TextHeight 40, Center shifts
                // down 30. Text taller than the box gives a negative value and moves upward.
                double fix = Height - TextHeight;
                switch (FontAttr.Vertical) {
                    case VerticalAlignment.Top:
                        break;
                    case VerticalAlignment.Center:
                        result.Offset(0, fix / 2);
                        break;
                    case VerticalAlignment.Bottom:
                        result.Offset(0, fix);
                        break;
                    default:
                        break;
                }
            }
            return result;
        }

        public override AutomationPeer OnCreateAutomationPeer(Atom atom)
        {
            // Each atom showing a Text gets a TextPeer for UI Automation.
            return new TextPeer(atom);
        }

        public override void RefleshOpera()
        {
            base.RefleshOpera();
            // A positive fixed height that differs from the measured text height is given up in
            // favour of a content-following height (-1).
            if (this.Height > 0) {
                if (TextHeight > Height || TextHeight < Height) {
                    var oldCenter = this.Bound.Center();
                    this.Height = -1;
                    RenderSize = Rect.Empty;
                    Matrix oldReflect = Matrix.Identity;
                    oldReflect.RotateAt(Rotate, oldCenter.X, oldCenter.Y);
                    // Rotating the new centre about the old centre gives the shift that keeps a
                    // rotated shape visually in place. At rotation 0 the offset is zero; it is
                    // rounded to 3 decimals.
                    var offset = oldReflect.Transform(this.Bound.Center()) - this.Bound.Center();
                    offset = new Vector(Math.Round(offset.X, 3), Math.Round(offset.Y, 3));
                    this.Location = this.Location + offset;
                    Geometry = null;
                    ScaleMatrix = Matrix.Identity;
                    // Geometry, scale and Dirty are reset so the next UpdateGeometry rebuilds the
                    // outlines at the moved Location.
                    Dirty = true;
                }
                ("RefleshOpera:" + this.Bound.ToString()).WriteToConsoleLine();
            }
            // Runs in every case, so after this call the height always follows the content.
            this.Height = -1;
        }
    }

    /// <summary>
    /// Automation peer for a Text: Value is the full text, the name is the shape type and the
    /// automation id is the Text's Id. textModel is null when the owner's shape is not a Text.
    /// </summary>
    internal class TextPeer : AtomPeer, ITextProvider
    {
        private Text textModel;

        /// <summary>
        /// Character offsets into StrText that GetSelection uses; both start at 0, so the initial
        /// selection is empty.
        /// </summary>
        public int Start { get; set; } = 0;

        public override string Value {
            get { return textModel.StrText; }
        }

        protected override string GetNameCore()
        {
            return textModel.Name.ToString();
        }
        protected override string GetAutomationIdCore()
        {
            return textModel.Id;
        }

        public int End { get; set; } = 0;

        public TextPeer(Atom owner) : base(owner)
        {
            textModel = owner.Shape as Text;
        }

        protected override string GetClassNameCore()
        {
            return "TextShape";
        }

        protected override Rect GetBoundingRectangleCore()
        {
            return base.GetBoundingRectangleCore();
        }

        public ITextRangeProvider DocumentRange {
            get {
                // Each read returns a new range with no text set, so its Text reads "_".
                return new TextRange(this);
            }
        }

        public SupportedTextSelection SupportedTextSelection {
            get {
                return SupportedTextSelection.Single;
            }
        }



        #region ITextProvider Methods
        public ITextRangeProvider[] GetSelection()
        {
            string text = "";
            // The selection is returned only for 0 <= Start < End <= length. Otherwise an empty
            // range is returned, which Text reports as "_".
            if (Start > -1 && Start < End && End <= textModel.StrText.Length) {
                // Example: StrText "hello" with Start 1 and End 4 gives "ell".
                text = textModel.StrText.Substring(Start, End - Start);
            }
            // Location is the model's position; GetBoundingRectangles converts it to screen
            // coordinates.
            TextRange[] ranges = { new TextRange(this) { Text = text, Location = textModel.Location } };
            return ranges;
        }


        public ITextRangeProvider[] GetVisibleRanges()
        {
            // The whole text is reported as one visible range.
            TextRange[] ranges = { new TextRange(this) { Text = textModel.StrText, Location = textModel.Location } };
            return ranges;
        }

        public ITextRangeProvider RangeFromChild(IRawElementProviderSimple childElement)
        {
            return null;
        }

        public ITextRangeProvider RangeFromPoint(Point screenLocation)
        {
            return null;
        }
        #endregion ITextProvider Methods
    }

    /// <summary>
    /// Range handed to automation clients: a text snapshot, an origin point and a selection flag.
    /// Move and endpoint methods change nothing and return 0.
    /// </summary>
    internal class TextRange : ITextRangeProvider
    {
        bool isSelected;

        public bool IsSelected => isSelected;

        public bool IsVisible {
            get => isVisible; set { isVisible = value; }
        }

        string text;
        TextPatternRangeEndpoint endpoint;
        private readonly ITextProvider textPattern;

        public string Text {
            get {
                // Null or empty text reads as "_", so GetText and GetBoundingRectangles always
                // have at least one character.
                if (string.IsNullOrEmpty(text))
                    return "_";
                else
                    return text;
            }
            set {
                text = value;
            }
        }

        public TextPatternRangeEndpoint Endpoint {
            get => endpoint;
            set {
                endpoint = value;
            }
        }
        bool isVisible = true;
        public Point Location { set; get; }
        public ITextProvider TextPattern => textPattern;

        Text TextModel {
            get {
                try {
                    // A pattern that is not a TextPeer, or an owner that is not an Atom, raises a
                    // NullReferenceException, which the catch turns into null.
                    return ((TextPattern as TextPeer).Owner as Atom).Shape as Text;
                } catch {
                    return null;
                }
            }
        }

        public TextRange(ITextProvider textPattern)
        {
            this.textPattern = textPattern;
        }

        internal static TextRange Wrap(ITextProvider pattern)
        {
            return new TextRange(pattern);
        }

        public void AddToSelection()
        {
            isSelected = true;
        }

        public ITextRangeProvider Clone()
        {
            // Only the pattern and selection flag carry over; text, Location and endpoint take
            // defaults, so a clone's Text reads "_". FindAttribute and FindText return such
            // clones.
            return new TextRange(textPattern) {
                isSelected = this.isSelected
            };
        }

        public bool Compare(ITextRangeProvider range)
        {
            // Two ranges count as equal when they share the same provider, whatever their text;
            // the argument must be a TextRange.
            return TextPattern.Equals((range as TextRange).TextPattern);
        }

        public int CompareEndpoints(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
        {
            // Returns 1 for any pair of endpoints.
            return 1;
        }

        public void ExpandToEnclosingUnit(TextUnit unit)
        {

        }

        public ITextRangeProvider FindAttribute(int attribute, object value, bool backward)
        {
            return Clone();
        }

        public ITextRangeProvider FindText(string text, bool backward, bool ignoreCase)
        {
            return Clone();
        }


        public object GetAttributeValue(int attribute)
        {
            Console.WriteLine("ID:" + attribute);
            // Font family, size and colour come from the owning Text; a null colour gives "". Any
            // other attribute id is returned as the boxed id itself.
            switch ((TextAttribute)attribute) {
                case TextAttribute.FontNameAttribute:
                    return TextModel.FontAttr.Font_family;
                case TextAttribute.FontSizeAttribute:
                    return TextModel.FontAttr.Font_size;
                case TextAttribute.ForegroundColorAttribute:
                    return TextModel.FontAttr.Color?.ToString() ?? "";
                default:
                    return attribute;
            }
        }

        public double[] GetBoundingRectangles()
        {
            // Measures Text as a single unwrapped line, since no MaxTextWidth is set, using the
            // model's full font attributes.
            var tf = new FormattedText(Text,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface(new FontFamily(TextModel.FontAttr.Font_family), TextModel.FontAttr.Font_style, TextModel.FontAttr.Font_weight, TextModel.FontAttr.Font_stretch),
                TextModel.FontAttr.Font_size,
                Brushes.Black);
            // Location is converted through the owner element's PointToScreen, so the returned
            // values are screen coordinates, in the order left, top, right, bottom.
            Point point = (textPattern as UIElementAutomationPeer).Owner.PointToScreen(Location);
            Rect rect = tf.BuildGeometry(point).Bounds;
            return new double[] { rect.Left, rect.Top, rect.Right, rect.Bottom };
        }

        public IRawElementProviderSimple[] GetChildren()
        {
            return null;
        }

        public IRawElementProviderSimple GetEnclosingElement()
        {
            return null;
        }

        public string GetText(int maxLength)
        {
            // -1 or a length beyond the text returns all of it. Example: "hello" with 3 gives
            // "hel"; anything below -1 throws.
            if (maxLength < -1) {
                throw new ArgumentOutOfRangeException("maxLength");
            }
            if (maxLength == -1 || maxLength > Text.Length) {
                return Text;
            }
            return Text.Substring(0, maxLength);
        }

        public int Move(TextUnit unit, int count)
        {
            return 0;
        }

        public void MoveEndpointByRange(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
        {
        }

        public int MoveEndpointByUnit(TextPatternRangeEndpoint endpoint, TextUnit unit, int count)
        {
            return 0;
        }

        public void RemoveFromSelection()
        {
            isSelected = false;
        }

        public void ScrollIntoView(bool alignToTop)
        {

        }

        public void Select()
        {
            isSelected = true;
        }
    }

    public class TextArea : FontAtom
    {
        public override Shapes.ShapeType Name {
            get => Shapes.ShapeType.textarea;
        }
    }

    #region TextBody

    /// <summary>
    /// One line of text with its font. FormattedText is built on first use and discarded when Width
    /// or Height changes. A NaN Width means no wrapping; a set Width wraps and aligns the text.
    /// </summary>
    public class TextBody
    {
        /********************************  字属性  ********************************/
        private Point location = new Point();
        /// <summary>
        /// 字属性
        /// </summary>
        private readonly Attributes.FontAttr fontAttr;
        private double width = double.NaN;
        private double height = double.NaN;
        /// <summary>
        /// GetTextGeometry divides the origin by this factor before building outlines.
        /// </summary>
        private double scal = 1;

        private readonly string text;
        private FormattedText formattedText;

        public double Scal => scal;

        public Com.Zenvelin.MateFiles.Attributes.FontAttr FontAttr => fontAttr;

        public double Width {
            get { return width; }
            set {
                if (width != value) {
                    width = value;
                    formattedText = null;
                }
            }
        }


        public double Height {
            get => height;
            set {
                if (height != value) {
                    height = value;
                    formattedText = null;
                }
            }
        }

        public string Text => text;
        public Point Location {
            get => location;
            set {
                if (location != value) {
                    location = value;
                }
            }
        }

        /// <summary>
        /// These helpers use Width and Height directly, so they give NaN coordinates while those
        /// are unset.
        /// </summary>
        public Point AlignCenter => Location + new Vector(Width / 2, 0);
        public Point AlignRight => Location + new Vector(Width, 0);
        public Point VerticalCenter => Location + new Vector(0, Height / 2);
        public Point VeiticalButtom => Location + new Vector(0, Height);

        public FormattedText FormattedText {
            get {
                if (formattedText == null) {
                    UpdateTextFormatte();
                }
                return formattedText;
            }
        }

        public Geometry TextGeometry {
            get {
                Point tPoint = Location;
                // With a fixed height the outline moves by the spare height for centre or bottom
                // alignment. UpdateGeometry calls GetTextGeometry instead, which applies no such
                // shift.
                if (!double.IsNaN(Height)) {
                    var fix = Height - TextHeight;
                    switch (FontAttr.Vertical) {
                        case VerticalAlignment.Top:
                            break;
                        case VerticalAlignment.Center:
                            tPoint.Offset(0, fix / 2);
                            break;
                        case VerticalAlignment.Bottom:
                            tPoint.Offset(0, fix);
                            break;
                        default:
                            break;
                    }
                }
                return FormattedText.BuildGeometry(tPoint);
            }
        }

        public double TextWidth {
            get {
                if (string.IsNullOrEmpty(this.Text)) {
                    return 0;
                }
                // With MaxTextWidth set, FormattedText.Width is the widest wrapped line without
                // trailing whitespace, and Height covers all lines.
                return FormattedText.Width;
            }
        }

        public double TextHeight {
            get {
                if (string.IsNullOrEmpty(this.Text)) {
                    return 0;
                }
                return FormattedText.Height;
            }
        }

        public TextBody(string text)
        {
            location = new Point();
            fontAttr = Com.Zenvelin.MateFiles.Attributes.FontAttr.DefaultFontAttr;
            width = double.NaN;
            height = double.NaN;
            // Null or empty text becomes a single space, so an empty line still measures one line
            // height.
            if (string.IsNullOrEmpty(text)) {
                text = " ";
            }
            this.text = text;

        }

        public TextBody(string text, Com.Zenvelin.MateFiles.Attributes.FontAttr attr)
            : this(text)
        {
            fontAttr = attr;
        }

        public TextBody(string text, Com.Zenvelin.MateFiles.Attributes.FontAttr attr, Point location)
            : this(text, attr)
        {
            this.location = location;
        }

        #region Public Method

        public Geometry GetTextGeometry(Point origin)
        {
            origin = new Point(origin.X / Scal, origin.Y / Scal);
            if (string.IsNullOrEmpty(this.Text)) {
                return null;
            }
            return FormattedText.BuildGeometry(origin);
        }

        #endregion Public Method

        #region Private Method

        private void UpdateTextFormatte()
        {
            if (!string.IsNullOrEmpty(this.Text)) {
                Typeface typeface = new Typeface(
                    new FontFamily(FontAttr.Font_family),
                    FontAttr.Font_style,
                    FontAttr.Font_weight,
                    FontAttr.Font_stretch);
                // Height is not passed to the formatter; changing it only clears the cache and
                // shifts the outline in TextGeometry.
                formattedText = new FormattedText(
                    this.Text,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface,
                    FontAttr.Font_size,
                    FontAttr.Color)
                {
                    Trimming = TextTrimming.None
                };
                // Alignment is applied only with a wrap width; without one the text stays at the
                // default left alignment.
                if (!double.IsNaN(Width)) {
                    formattedText.MaxTextWidth = Width;
                    formattedText.TextAlignment = FontAttr.Text_align;
                }
                if (FontAttr.UnderLine) {
                    formattedText.SetTextDecorations(TextDecorations.Underline);
                }
            }
        }

        #endregion Private Method
    }

    #endregion TextBody

    #region TextSpan

    public class TextSpan : FontAtom
    {
        /// <summary>
        /// Shape type tspan; it adds nothing else to FontAtom.
        /// </summary>
        public override Shapes.ShapeType Name {
            get => Shapes.ShapeType.tspan;
        }
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    #endregion TextSpan
}
