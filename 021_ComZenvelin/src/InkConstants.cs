/*
 * Holds process-wide, static ink settings that the stroke geometry code in InkOperation reads on
 * every call, so a change affects every stroke built afterwards on any thread. Most members are
 * plain fields or pass-through properties. PenType is the one setter with side effects: it resets
 * Opacity and, for four pen types, also MinWidthScal and StartPenScale. Set PenType first and
 * override those values afterwards, because a later PenType change overwrites them. PreWeightRatio
 * is computed from WeightRatio once, when the class is initialized, and does not follow later
 * assignments to WeightRatio.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.Internal.Ink;

namespace Com.Zenvelin
{
    /// <summary>
    /// 与墨迹相关的全局配置属性
    /// </summary>
    public static class InkConstants
    {
        /// <summary>
        /// 最低线宽比例，亳米笔默认0.25（最细的地方是最粗的地方的：25%）,记号笔需要改成1
        /// </summary>
        public static double MinWidthScal
        {
            // GetCursize uses this as the floor for 1 − segment length ÷ pen width before halving,
            // so with 0.25 the thinnest soft-pen node gets a target pressure of 0.125, against 0.5
            // at full width.
            get
            {
                return _minWidthScale;
            }
            set
            {
                _minWidthScale = value;
            }
        }

        /// <summary>
        /// 最低线宽比例（枫叶笔）
        /// </summary>
        public static double MinHeadScal
        {
            // The StrokePlusLine, DoubleHeadLine and tip-update tapers clamp pressure at half of
            // this value, so with the default 0.3 the tip narrows to 0.15; CreateHeadGeometry only
            // uses it to size the per-length decrease and floors at 0.001 instead.
            get
            {
                return _minHeadScale;
            }
            set
            {
                if (_minHeadScale != value)
                {
                    _minHeadScale = value;
                }
            }
        }

        /// <summary>
        /// 透明度
        /// </summary>
        public static double Opacity
        {
            get
            {
                return _opacity;
            }
            set
            {
                // Values outside 0 to 1 throw and leave the stored opacity unchanged.
                if (value < 0 || value > 1)
                {
                    throw new System.ArgumentOutOfRangeException("透明度范围的取值范围为0到1（包括0和1）");
                }

                _opacity = value;
            }
        }

        /// <summary>
        /// 墨迹新权重
        /// </summary>
        public static double WeightRatio = 0.282;

        /// <summary>
        /// 墨迹历史权重
        /// </summary>
        public static double PreWeightRatio = 1.0 - WeightRatio;

        /// <summary>
        /// 最大线宽比率
        /// </summary>
        public static double MaxWidthScal = 1.0;

        /// <summary>
        /// 最大线长比率
        /// </summary>
        public static double MaxLengthScal = 10.0;

        /// <summary>
        /// 笔开始书写时的大小
        /// </summary>
        public static double StartPenScale
        {
            get
            {
                return _startPenScale;
            }
            set
            {
                _startPenScale = value;
            }
        }

        /// <summary>
        /// 毛笔阴影时，斜边点的个数
        /// </summary>
        public static int RearPointCount
        {
            // Number of trailing points that the head-style geometries in InkOperation taper; a
            // stroke with no more points than this tapers from its first point.
            get {
                return rearPointCount;
            }
            set {
                rearPointCount = value;
            }
        }

        /// <summary>
        /// 墨迹颜色
        /// </summary>
        public static readonly List<Color> colors = new List<Color>() { Colors.Red, Colors.Green, Colors.Yellow };

        /// <summary>
        /// The plug-in button under the pen (Constants.StylusPlugInObject, which the buttons set
        /// and InkControl reads): while set, a tap raises InkControl.StylusPluginObjectEvent
        /// instead of leaving a stroke.
        /// </summary>
        public static object StylusPlugInObject
        {
            // Has no storage of its own: reads and writes go straight to
            // Constant.Constants.StylusPlugInObject, so both names share one value.
            get { return Constant.Constants.StylusPlugInObject; }
            set { Constant.Constants.StylusPlugInObject = value; }
        }

        /// <summary>
        /// Only stored and returned here; nothing in this class applies the offset.
        /// </summary>
        public static Size AndroidOffset
        {
            get
            {
                return androidOffset;
            }
            set
            {
                androidOffset = value;
            }
        }

        public static PenType PenType
        {
            get
            {
                return _penType;
            }
            set
            {
                // Assigning the current pen type again does nothing, so it does not restore an
                // Opacity or width that was changed since.
                if (_penType != value)
                {
                    _penType = value;

                    // Every change resets opacity to 0.4 for HighlightPen and to 1 for every other
                    // type, discarding any value set through Opacity.
                    Opacity = _penType == PenType.HighlightPen ? 0.4 : 1;

                    switch (_penType)
                    {
                        case PenType.StrokeLine:
                            MinWidthScal = 0.25;
                            StartPenScale = 1.25;
                            break;
                        case PenType.StrokePlusLine:
                            MinWidthScal = 0.3;
                            StartPenScale = 1.25;
                            break;
                        case PenType.PolyLine:
                        case PenType.HeadLine:
                            MinWidthScal = 1.0;
                            StartPenScale = 1.0;
                            break;
                        // Other pen types, HighlightPen among them, keep the current MinWidthScal
                        // and StartPenScale.
                        default: break;
                    }
                }
            }
        }

        /// <summary>
        /// Initial values match the StrokeLine branch of the PenType setter, except _startPenScale,
        /// which starts at 1.0 rather than 1.25.
        /// </summary>
        private static double _minWidthScale = 0.25;  //默认亳米笔
        private static int rearPointCount = 8;
        private static double _startPenScale = 1.0;
        private static double _opacity = 1;
        private static PenType _penType = PenType.StrokeLine;
        private static double _minHeadScale = 0.3;
        private static Size androidOffset = new Size(0, 0);


        #region 水墨画笔参数
        /// <summary>
        /// 水墨画笔每段笔画包含的点个数
        /// </summary>
        public static int ChineseBrushSegmentPointCount { get; set; } = 1000;

        /// <summary>
        /// 水墨画笔笔锋点个数
        /// </summary>
        public static int ChineseBrushTipPointCount { get; set; } = 8;

        /// <summary>
        /// 水墨画笔笔锋最低线宽比例
        /// </summary>
        public static double ChineseBrushMinHeadScal { get; set; } = 0.3;

        #endregion
    }
}
