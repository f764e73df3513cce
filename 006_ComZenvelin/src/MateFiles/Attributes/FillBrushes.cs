/*
 * Describes how a shape is filled (solid colour, two-colour linear gradient or image) and builds
 * the matching WPF Brush in GetBrush, choosing by FillStyle. Fill, Href and FillImagePath are
 * competing sources: setting one through its property clears the others. Every field has an
 * initial value that IsDefault checks. OverrideFillBrushes uses those same values as not-set
 * markers when it merges one fill onto another. Clone and the merge write fields directly and
 * bypass the setters.
 */
namespace Com.Zenvelin.MateFiles.Attributes
{
    using System;
    using System.IO;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// 填充画刷
    /// </summary>
    [Serializable]
    public class FillBrushes : NotifyProperty
    {
        /// <summary>
        /// The initial values below are the not-set markers compared by IsDefault and
        /// OverrideFillBrushes; changing one changes what counts as default in both.
        /// </summary>
        private Color fill = Colors.Transparent;
        private double opacity = 1;
        private Color colorDes;
        private int fillStyle = -1;
        private int fillStyleDetails = 0;
        private string fillImagePath;
        /// <summary>
        /// Cast to Stretch when a local image is drawn; the initial 2 gives Stretch.Uniform.
        /// </summary>
        private int fillImageDetails = 2;
        private string href;
        private string baseFilePath;

        /// <summary>
        /// 填色
        /// </summary>
        public Color Fill
        {
            get { return fill; }
            set
            {
                // Choosing a colour discards any image source, so GetBrush never sees a colour and
                // an image set together through these setters.
                fill = value;
                href = null;
                fillImagePath = null;
            }
        }

        /// <summary>
        /// 地址
        /// </summary>
        public string Href
        {
            get
            {
                return href;
            }
            set
            {
                href = value;
                // Only a non-empty address resets the colour and the image path. Assigning null or
                // empty just clears href.
                if (!string.IsNullOrEmpty(href))
                {
                    fill = Colors.Transparent;
                    fillImagePath = null;
                }
            }
        }

        /// <summary>
        /// 图片适应模式
        /// </summary>
        public int FillImageDetails
        {
            get
            {
                return fillImageDetails;
            }

            set
            {
                fillImageDetails = value;
            }
        }

        /// <summary>
        /// 图片路径
        /// </summary>
        public string FillImagePath
        {
            get
            {
                return fillImagePath;
            }

            set
            {
                fillImagePath = value;
                // Same rule as Href: a non-empty path drops the colour and the address.
                if (!string.IsNullOrEmpty(fillImagePath))
                {
                    href = null;
                    fill = Colors.Transparent;
                }
            }
        }

        /// <summary>
        /// 色彩渐变方式
        /// </summary>
        public int FillStyleDetails
        {
            get { return fillStyleDetails; }
            set { fillStyleDetails = value; }
        }

        /// <summary>
        /// 填充方式:实例 单色-1，渐变-1，图片-2，
        /// </summary>
        public int FillStyle
        {
            get { return fillStyle; }
            set { fillStyle = value; }
        }

        /// <summary>
        /// 填充方式 : 实例     渐变 结束颜色
        /// </summary>
        public Color ColorDes
        {
            get { return colorDes; }
            set { colorDes = value; }
        }

        /// <summary>
        /// 不透明度
        /// </summary>
        public double Opacity
        {
            get { return opacity; }
            set { opacity = value; }
        }

        #region 方法
        /// <summary> 
        /// 设置填充画刷
        /// </summary>
        /// <param name="basePath">相对路径</param>
        /// <returns></returns>
        public Brush GetBrush(string basePath = null)
        {
            // Transparent is only a starting value; every branch of the switch overwrites it.
            Brush brush = Brushes.Transparent;
            switch (FillStyle)
            {
                // Case 1 is a gradient, and 2 and 3 both draw an image. Case 0, the initial -1 and
                // any other number fall to a solid colour. Example: a new object has FillStyle -1,
                // so it yields a Transparent SolidColorBrush at opacity 1.
                case 1:
                    brush = CreateLinearGradientBrush();
                    break;
                case 2:
                case 3:
                    brush = CreateImageBrush(basePath);
                    break;
                case 0:
                default: // 单色
                    brush = new SolidColorBrush(Fill);
                    break;
            }
            // CreateImageBrush returns null when it finds no image, and that null is passed back
            // to the caller.
            if (brush != null)
            {
                brush.Opacity = opacity;
            }
            return brush;
        }
        #endregion

        /// <summary>
        /// 是否是默认背景
        /// </summary>
        /// <returns></returns>
        #region IDefault
        public bool IsDefault()
        {
            bool defaultBg = fill == Colors.Transparent
                            && opacity == 1
                            && colorDes == default(Color) 
                            && fillStyle == -1
                            && fillStyleDetails == 0
                            && fillImagePath == null
                            && fillImageDetails == 2
                            && href == null
                            && baseFilePath == null;
            return defaultBg;
        }
        #endregion
        /// <summary>
        /// 背景覆盖
        /// </summary>
        /// <param name="baseFill"></param>
        /// <param name="overrideFill"></param>
        /// <returns></returns>
        #region Override
        public static FillBrushes OverrideFillBrushes(FillBrushes baseFill, FillBrushes overrideFill)
        {
            // The early returns give back the argument itself, not a copy, so a caller who edits
            // the result also edits that argument.
            if (baseFill == null || baseFill.IsDefault())
            {
                return overrideFill;
            }
            if (overrideFill == null || overrideFill.IsDefault())
            {
                return baseFill;
            }
            // Each override field replaces the base field only when it differs from its initial
            // value, so an override cannot reset a field to its default. Example: a base of Red at
            // opacity 0.5 merged with an override holding FillStyle 1 and ColorDes Blue gives Red,
            // 0.5, style 1 and end colour Blue.
            FillBrushes result = baseFill.Clone();
            // Fields are assigned directly, so the clearing done by the Fill, Href and
            // FillImagePath setters does not run, and the result can hold more than one source.
            if (overrideFill.fill != Colors.Transparent)
            {
                result.fill = overrideFill.fill;
            }
            if (overrideFill.opacity != 1)
            {
                result.opacity = overrideFill.opacity;
            }
            if (overrideFill.colorDes != default(Color))
            {
                result.colorDes = overrideFill.colorDes;
            }
            if (overrideFill.fillStyle != -1)
            {
                result.fillStyle = overrideFill.fillStyle;
            }
            if (overrideFill.fillStyleDetails != 0)
            {
                result.fillStyleDetails = overrideFill.fillStyleDetails;
            }
            if (overrideFill.fillImagePath != null)
            {
                result.fillImagePath = overrideFill.fillImagePath;
            }
            if (overrideFill.fillImageDetails != 2)
            {
                result.fillImageDetails = overrideFill.fillImageDetails;
            }
            if (overrideFill.href != null)
            {
                result.href = overrideFill.href;
            }
            if (overrideFill.baseFilePath != null)
            {
                result.baseFilePath = overrideFill.baseFilePath;
            }
            return result;
        }
        #endregion
        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        #region clone
        public FillBrushes Clone()
        {
            return new FillBrushes
            {
                fill = this.fill,
                opacity = this.opacity,
                colorDes = this.colorDes,
                fillStyle = this.fillStyle,
                fillStyleDetails = this.fillStyleDetails,
                fillImagePath = this.fillImagePath,
                fillImageDetails = this.fillImageDetails,
                href = this.href,
                baseFilePath = this.baseFilePath
            };
        }
        #endregion

        #region 画刷填充类型
        /// <summary>
        /// 图片填充
        /// </summary>
        /// <returns></returns>
        private Brush CreateImageBrush(string basePath = null)
        {
            if (href != null)
            {
                Uri uri = new Uri(href, UriKind.RelativeOrAbsolute);
                if (basePath != null)
                {
                    uri = new Uri(new Uri(System.IO.Path.GetFullPath(basePath), UriKind.Absolute), uri);
                }
                // Images from an address always stretch to fill, whatever FillImageDetails holds.
                return new ImageBrush(new BitmapImage(uri))
                {
                    Stretch = Stretch.Fill,
                    Opacity = opacity
                };
            }
            // The local path is used only if the file exists on disk. Its stretch mode comes from
            // FillImageDetails.
            if (fillImagePath != null && System.IO.File.Exists(fillImagePath))
            {
                return new ImageBrush(new BitmapImage(new Uri(fillImagePath, UriKind.RelativeOrAbsolute)))
               {
                    Stretch = (Stretch)fillImageDetails,
                    Opacity = opacity
                };
            }
            // Reached when there is no address and no existing file.
            return null;
        }

        /// <summary>
        /// 判断渐变方式
        /// </summary>
        /// <returns></returns>
        private Brush CreateLinearGradientBrush()
        {
            Point pStat = new Point();
            Point pEnd = new Point();
            // The points are in the brush's default relative coordinates, running 0 to 1 across
            // the shape's bounds. Example: style 3 runs from bottom-left (0,1) to top-right (1,0).
            switch (this.fillStyleDetails)
            {
                case 0: //水平
                    pStat = new Point(0, 0);
                    pEnd = new Point(1, 0);
                    break;
                case 1: //垂直
                    pStat = new Point(0, 0);
                    pEnd = new Point(0, 1);
                    break;
                case 2: //左上至右下
                    pStat = new Point(0, 0);
                    pEnd = new Point(1, 1);
                    break;
                case 3: //左下至右上
                    pStat = new Point(0, 1);
                    pEnd = new Point(1, 0);
                    break;
                // Any other value makes the start and end points equal.
                default:
                    pStat = new Point(0, 0);
                    pEnd = new Point(0, 0);
                    break;
            }

            // The gradient runs from Fill to ColorDes.
            return new LinearGradientBrush(this.fill, colorDes, pStat, pEnd);
        }

        #endregion
    }
}
