/*
 * Describes the stroke of a shape and turns it into a WPF Pen for rendering or into ink
 * DrawingAttributes for pen input. The colour can come from Stroke or from StrokeBrush; the
 * StrokeBrush setter copies a solid colour into Stroke. GetPen prefers Stroke and falls back to
 * the brush only while Stroke is transparent. The initial field values are the not-set markers
 * that IsDefault and OverrideLine compare against: transparent colour, opacity 1, width -1, flat
 * caps, miter join and no dashes. OverrideLine merges an edited line onto a copy of the current
 * one, field by field.
 */
using Com.Zenvelin.Internal.Ink;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows.Ink;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes
{
    public class Line:NotifyProperty
    {
        /// <summary>
        /// 线条样式类型
        /// </summary>
        public enum LineType
        {
            none = 0,
            arrow = 1,
            circle = 2,
            line = 3
        }
        private Brush strokeBrush;
        private PenLineCap startlinecap;
        private PenLineCap linecap;
        private PenLineJoin linejoin;
        private List<double> dasharray;
        private PaintStyle paintStyle;
        private LineType lineshape_start;
        private LineType lineshape_end;

        /// <summary>
        /// 线条颜色
        /// </summary>
        public Color Stroke
        {
            get { return stroke; }
            set
            {
                stroke = value;
            }
        }
        /// <summary>
        /// 线条背景颜色
        /// </summary>
        public Brush StrokeBrush
        {
            get { return strokeBrush; }
            set {
                strokeBrush = value;
                // A solid brush pushes its colour into Stroke, and null resets Stroke to
                // Transparent. Other brushes leave Stroke as it was, so GetPen uses them only
                // while Stroke is still transparent.
                if (strokeBrush is SolidColorBrush)
                {
                    Stroke = (strokeBrush as SolidColorBrush).Color;
                }
                if (strokeBrush == null)
                {
                    Stroke = Colors.Transparent;
                }
            }
        }

        /// <summary>
        /// 获取MatrixM11值
        /// </summary>
        public double MatrixM11Value { get; set; } = 1.0;

        /// <summary>
        /// 线条宽度
        /// </summary>
        public double Width
        {
            get { return width; }
            set { width = value; }
        }
        

        /// <summary>
        /// 不透明度
        /// </summary>
        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        /// <summary>
        /// 起点线条样式
        /// </summary>
        public PenLineCap Startlinecap
        {
            get { return startlinecap; }
            set { startlinecap = value; }
        }

        /// <summary>
        /// 终点线条样式
        /// </summary>
        public PenLineCap Linecap
        {
            get { return linecap; }
            set { linecap = value; }
        }

        /// <summary>
        /// 线段结合类型
        /// </summary>
        public PenLineJoin Linejoin
        {
            get { return linejoin; }
            set { linejoin = value; }
        }

        /// <summary>
        /// 虚线类型
        /// </summary>
        public List<double> Dasharray
        {
            get { return dasharray; }
            set { dasharray = value; }
        }

        /// <summary>
        /// 起点线条类型
        /// </summary>
        public LineType Lineshape_start
        {
            get { return lineshape_start; }
            set { lineshape_start = value; }
        }

        /// <summary>
        /// 终点线条类型
        /// </summary>
        public LineType Lineshape_end
        {
            get { return lineshape_end; }
            set { lineshape_end = value; }
        }
        /// <summary>
        /// 绘制方式
        /// </summary>
        public PaintStyle PaintStyle
        {
            get { return paintStyle; }
            set { paintStyle = value; }
        }
        /// <summary>
        /// 获取DrawingAttributes
        /// </summary>
        /// <returns></returns>
        #region
        public DrawingAttributes GetDrawingAttributes()
        {
            // A width outside 1 to MaxWidth, or a height outside 1 to MaxHeight, falls back to 1.
            // The unset -1 therefore gives a 1 by 1 tip, while 5 stays 5.
            return new PenDrawingAttributes()
            {
                Color = stroke,
                PenType = PenType.CIRCLE,
                UseQuad = false,//线条形状倾斜
                Height = this.width >= 1 && this.width <= DrawingAttributes.MaxHeight ? this.width : 1,
                Width = this.width >= 1 && this.width <= DrawingAttributes.MaxWidth ? this.width:1
            };
        }
        #endregion
        /// <summary>
        /// 获取中文毛笔DrawingAttributes
        /// </summary>
        #region
        public DrawingAttributes GetChineseBrushDrawingAttributes()
        {
            // Height is taken from MatrixM11Value (1 unless set) rather than from width. Width has
            // a floor of 1 but no upper limit. Example: width 0.5 gives 1, and width 8 gives 8.
            return new PenDrawingAttributes()
            {
                Color = Stroke,
                Height = MatrixM11Value,
                Width = width > 1 ? width : 1,
                PenType = PenType.CIRCLE,
                UseQuad = true//线条形状倾斜
            };
        }
        #endregion

        private Color stroke = Colors.Transparent;

        /// <summary>
        /// -1 marks an unset width.
        /// </summary>
        private double width = -1;

        private double opacity = 1;

        /// <summary>
        /// 构造函数
        /// </summary>
        public Line()
        {

        }
        
        /// <summary>
        /// 设置画笔
        /// </summary>
        public Pen GetPen()
        {
            // Opacity is applied only to the brush built from Stroke; a StrokeBrush used instead
            // keeps its own opacity.
            Brush strokeFill = new SolidColorBrush(this.stroke) { Opacity = this.Opacity };
            if (Stroke == Colors.Transparent && StrokeBrush != null)
            {
                strokeFill = StrokeBrush;
            }
            // Negative widths, including the unset -1, become a pen of thickness 0.
            Pen result = new Pen(strokeFill, this.width < 0 ? 0D : this.width)
            {
                StartLineCap = this.Startlinecap,
                EndLineCap = this.linecap,
                LineJoin = this.linejoin,
            };
            // Dashes are converted only when a list is present; otherwise the pen stays solid.
            if (this.dasharray != null)
            {
                result.DashStyle = GetDashType();
            }           
            return result;
        }

        /// <summary>
        /// drawCanvas 的 setupDefaultAttributes 方法使用
        /// </summary>
        /// <param name="drawingAttributes"></param>
        public void FromDrawingAttributes(DrawingAttributes drawingAttributes)
        {
            // Copies the colour and width through the setters; the ink height is ignored.
            Stroke = drawingAttributes.Color;
            Width = drawingAttributes.Width;
        }

        /// <summary>
        /// 判断是否为默认
        /// </summary>
        /// <returns></returns>
        public bool IsDefault()
        {
            // Only these seven fields are checked. StrokeBrush, PaintStyle, the line shapes and
            // MatrixM11Value do not affect the result.
            return this.stroke == Colors.Transparent
                && this.opacity == 1
                && this.startlinecap == PenLineCap.Flat
                && this.width == -1
                && this.linecap == PenLineCap.Flat
                && this.linejoin == PenLineJoin.Miter
                && this.dasharray == null;
        }

        /// <summary>
        /// Line覆盖
        /// </summary>
        /// <param name="baseLine"></param>
        /// <param name="overrideLine"></param>
        /// <returns></returns>
        #region Override
        public static Line OverrideLine(Line baseLine, Line overrideLine)
        {
            if(baseLine == null || baseLine.IsDefault())
            {
                // On this path overrideLine must be non-null, because Clone is called on it
                // directly.
                return overrideLine.Clone();
            }
            // Merging into a clone leaves baseLine unchanged.
            var line = baseLine.Clone();
            line.OverrideLine(overrideLine);
            return line;
        }
        /// <summary>
        /// 线条编辑后覆盖当前Line属性
        /// </summary>
        /// <param name="overrideLine"></param>
        public void OverrideLine(Line overrideLine)
        {
            // An override that is null or entirely default leaves this line as it is.
            if (overrideLine == null || overrideLine.IsDefault())
            {
                return;
            }
            // Each field replaces the current one only when it differs from its not-set marker, so
            // an override cannot set a value back to transparent, width -1, flat caps or miter
            // join. Example: a red line of width 3 merged with an override that sets only width 5
            // gives a red line of width 5.
            if (overrideLine.stroke != Colors.Transparent)
            {
                this.stroke = overrideLine.stroke;
            }
            if (overrideLine.opacity != 1)
            {
                this.opacity = overrideLine.opacity;
            }
            if (overrideLine.startlinecap != PenLineCap.Flat)
            {
                this.startlinecap = overrideLine.startlinecap;
            }
            if (overrideLine.width != -1)
            {
                this.width = overrideLine.width;
            }
            if (overrideLine.linecap != PenLineCap.Flat)
            {
                this.linecap = overrideLine.linecap;
            }
            if(overrideLine.linejoin != PenLineJoin.Miter)
            {
                this.linejoin = overrideLine.linejoin;
            }
            if(overrideLine.dasharray != null)
            {
                // The override's dash list is copied, so the two lines do not share one list.
                this.dasharray = new List<double>(overrideLine.dasharray);
            }
        }
        #endregion

        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        #region clone
        internal Line Clone()
        {
            // The dash list is copied, but the brush is shared by reference.
            return new Line
            {
                paintStyle = this.paintStyle,
                lineshape_start = this.lineshape_start,
                lineshape_end = this.lineshape_end,
                MatrixM11Value = this.MatrixM11Value,
                strokeBrush = this.strokeBrush,
                stroke = this.stroke,
                opacity = this.opacity,
                startlinecap = this.startlinecap,
                linecap = this.linecap,
                width = this.width,
                linejoin = this.linejoin,
                dasharray = this.dasharray == null ? null : new List<double>(this.dasharray)
            };
        }
        #endregion

        #region 线条类型
        /// <summary>
        /// 转换虚线类型
        /// </summary>
        /// <returns></returns>
        public DashStyle GetDashType()
        {
            if (this.dasharray != null)
            {
                List<double> dashtype = new List<double>();
                // Even positions (dashes) shrink by 1 and odd positions (gaps) grow by 1. Example:
                // [4, 2] becomes [3, 3]. WPF reads these values as multiples of the pen thickness.
                for (int i = 0; i < this.dasharray.Count; i++)
                {
                    if(i%2 == 0)
                    {
                        dashtype.Add(this.dasharray[i]-1);
                    }
                    else
                    {
                        dashtype.Add(this.dasharray[i]+1);
                    }
                }
                // The offset of -1 shifts where the pattern starts along the line.
                return new DashStyle(dashtype, -1);
            }
            // Returns null when there is no dash list; GetPen checks for a list before calling.
            return null;
        }
        #endregion

    }
}
