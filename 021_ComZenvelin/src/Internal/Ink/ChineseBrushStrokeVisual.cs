/*
 * Draws a brush-style stroke by stamping a tinted brush image again and again along the stylus
 * points onto this DrawingVisual. The attribute constructors load the brush image coloured with
 * the pen colour and freeze it. The three-argument constructor also wraps the points in a Stroke,
 * which the parameterless Redraw uses. Redraw opens the render context, and DrawChineseBrush
 * places square stamps about one unit apart toward each point except the last one. Stamp size
 * varies with the spacing between points, so wider gaps give thinner lines; the points' pressure
 * values are not read.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Ink;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Com.Zenvelin.Internal.Extensions;

namespace Com.Zenvelin.Internal.Ink
{
    internal class ChineseBrushStrokeVisual : DrawingVisual
    {
        /// <summary>
        /// 绘画属性
        /// </summary>
        private readonly PenDrawingAttributes _drawingAttributes;
        /// <summary>
        /// 笔迹
        /// </summary>
        private Stroke _stroke;
        /// <summary>
        /// 毛笔线宽
        /// </summary>
        private double ChineseStrokeWidth;

        public Stroke Stroke { get => _stroke; set => _stroke = value; }
        /// <summary>
        /// 绘画线条会用到的画刷
        /// </summary>
        public System.Windows.Media.ImageSource brushImg;
        public ChineseBrushStrokeVisual()
        {
            this.ChineseStrokeWidth = 10;
        }
        public ChineseBrushStrokeVisual(PenDrawingAttributes drawingAttributes)
        {
            this.ChineseStrokeWidth = 10;
            this._drawingAttributes = drawingAttributes;
            // Width / 6 * 10 turns a width of 6 into 10; this value lasts only until the next
            // Redraw resets it.
            this.ChineseStrokeWidth = (drawingAttributes.Width / 6) * 10;
            //加载毛笔图片并根据颜色进行着色处理
            Uri uri = new Uri("pack://application:,,,/Zenvelin.Internal.Ink;component/Source/ChineseBrushImg/ChineseBrush.png");
            // The pen colour goes to StrokeImageHelper together with the resource URI, and the
            // returned image becomes the stamp.
            BitmapImage bitmapImage = StrokeImageHelper.GetBitmapImage(uri, this._drawingAttributes.Color);
            this.brushImg = bitmapImage;
            //让画刷能跨线程访问
            this.brushImg.Freeze();
        }
        /// <summary>
        /// 笔画构造函数
        /// </summary>
        /// <param name="drawingAttributes"></param>
        /// <param name="stylusPointCollection"></param>
        public ChineseBrushStrokeVisual(PenDrawingAttributes drawingAttributes, StylusPointCollection stylusPointCollection)
            : this(drawingAttributes)
        {
            // The stroke gets the pen attributes, so the parameterless Redraw has both points and
            // attributes at hand.
            Stroke stroke = new Stroke(stylusPointCollection);
            stroke.DrawingAttributes = this._drawingAttributes;
            this.Stroke = stroke;
        }
        /// <summary>
        /// 重绘笔画
        /// </summary>
        public void Redraw()
        {
            // Depends on _stroke, which is assigned only by the three-argument constructor or the
            // Stroke setter.
            Redraw(this._stroke.StylusPoints);
        }

        /// <summary>
        /// 重绘点
        /// </summary>
        /// <param name="stylusPoints"></param>
        public void Redraw(StylusPointCollection stylusPoints)
        {
            // Null or empty input returns before RenderOpen, so the visual keeps whatever it drew
            // last. Otherwise RenderOpen discards the previous content and the stamps drawn here
            // replace it.
            if (stylusPoints != null && stylusPoints.Count > 0)
            {
                using (DrawingContext drawingContext = RenderOpen())
                {
                    // Replaces the constructor's scaled width on every redraw, so stamp sizes
                    // follow the attribute Width directly.
                    this.ChineseStrokeWidth = this._drawingAttributes.Width;
                    DrawChineseBrush(stylusPoints, drawingContext);
                }
            }

        }

        /// <summary>
        /// 绘画毛笔
        /// </summary>
        /// <param name="stylusPoints">坐标点</param>
        /// <param name="drawingContext">绘图上下文</param>
        private void DrawChineseBrush(StylusPointCollection stylusPoints, DrawingContext drawingContext)
        {
            //记录上一个绘制的点,首次绘制上一个点为负无穷
            Point prePoint = new Point(double.NegativeInfinity, double.NegativeInfinity);
            //线宽
            double lineMinWidth = this.ChineseStrokeWidth < 1 ? 1 : this.ChineseStrokeWidth;
            Console.WriteLine(lineMinWidth);
            //线的最大宽度，在最小宽度上加10，确保快速绘画的时候适当的变细,防止突然变太大
            double lineMaxWidth = lineMinWidth + 10d;
            // Only a minimum of exactly 6 scales both bounds by 0.6: 6 and 16 become 3.6 and 9.6.
            if (lineMinWidth == 6d)
            {
                lineMaxWidth *= 0.6d;
                lineMinWidth *= 0.6d;
            }
            //线条宽度,根据速度改变线条的宽度
            double drawinglineWidth = lineMinWidth;
            //当前点下的x,y
            double x = 0, y = 0;
            //逐个相连坐标点
            for (int i = 0; i < stylusPoints.Count - 1; i++)
            {
                //当前坐标点
                StylusPoint stylusPoint = stylusPoints[i];
                //当前坐标点与上一个点坐标差
                Vector differenceVector = Point.Subtract(prePoint, stylusPoint.ToPoint());
                //用于记录当前坐标点与上一坐标点的y轴差
                double differenceY = (stylusPoint.Y - prePoint.Y) / differenceVector.Length;
                //用于记录当前坐标点与上一坐标点的x轴差
                double differenceX = (stylusPoint.X - prePoint.X) / differenceVector.Length;
                // The width aims at lineMaxWidth minus the gap from the previous stamp and changes
                // by at most 1 per point. A gap larger than max minus min steps it down toward the
                // minimum. Point 1 jumps straight to the target with Convert.ToInt32, which rounds
                // to nearest with ties to even; later points truncate with (int). Example: bounds
                // 4 and 14 with a gap of 3.2 give a target of 11, so a current width of 8 becomes
                // 9.
                if (lineMaxWidth - differenceVector.Length < lineMinWidth)
                {
                    // On point 0 the gap to the negative-infinity start is infinite, so this
                    // branch gives it the minimum width.
                    drawinglineWidth = i == 0 ? lineMinWidth : drawinglineWidth - lineMinWidth >= 1 ? drawinglineWidth - 1 : lineMinWidth;
                }
                else if (i == 1)
                {
                    drawinglineWidth = lineMaxWidth - Convert.ToInt32(differenceVector.Length);
                }
                else if (drawinglineWidth > lineMaxWidth - (int)differenceVector.Length)
                {
                    drawinglineWidth = drawinglineWidth - (lineMaxWidth - (int)differenceVector.Length) >= 1 ? drawinglineWidth - 1 : lineMaxWidth - (int)differenceVector.Length;
                }
                else
                {
                    // A repeated point, with gap 0, targets the maximum, so it widens the line by
                    // 1 even though the inner loop draws nothing for it.
                    drawinglineWidth = drawinglineWidth - (lineMaxWidth - (int)differenceVector.Length) <= -1 ? drawinglineWidth + 1 : lineMaxWidth - (int)differenceVector.Length;
                }
                //差点一样粗绘制
                for (int j = 0; j < differenceVector.Length; j++)
                {
                    // 利用所出左边差计算补充点下个点的坐标，补充点是每次增加一个线宽度的距离
                    if (prePoint.X != double.NegativeInfinity && prePoint.Y != double.NegativeInfinity && double.PositiveInfinity != prePoint.X && double.PositiveInfinity != prePoint.Y)
                    {
                        // Each stamp moves one unit from the previous stamp toward the current
                        // point, and the loop runs ceil(gap) times. A gap of 3.5 gives 4 stamps,
                        // the last one 0.5 past the point. prePoint ends on that last stamp, and
                        // the next gap is measured from it rather than from the stylus point.
                        y = prePoint.Y + differenceY;
                        x = prePoint.X + differenceX;
                    }
                    else
                    {
                        // Only the first point reaches this branch, because the start is negative
                        // infinity; the first stamp sits on the point itself.
                        y = stylusPoint.Y;
                        x = stylusPoint.X;
                    }
                    //由补充点开始绘制，差多少个点就画多少次
                    drawingContext.DrawImage(brushImg, new Rect(x - drawinglineWidth / 2, y - drawinglineWidth / 2, drawinglineWidth, drawinglineWidth));
                    //赋当前点为下个坐标作为上一个点
                    prePoint = new Point(x, y);
                    // On the first point the gap is infinite, so this break ends the inner loop
                    // after its single stamp.
                    if (double.IsNegativeInfinity(differenceVector.Length) || double.IsPositiveInfinity(differenceVector.Length))
                        break;
                }
            }
        }
    }
}
