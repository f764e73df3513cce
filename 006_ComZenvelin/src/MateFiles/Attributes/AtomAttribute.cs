/*
 * Holds the drawing attributes of one shape (fill, line, font and transform) and turns them into
 * WPF Pen, Brush and Transform objects. The FillBrush, Line and FontAttr getters create defaults
 * on first read, so the properties never return null. OverrideAttribute merges two attribute sets
 * by handing fill, line and font to the FillBrushes, Line and FontAttr override helpers. Each
 * helper treats a value equal to its default as not set. DefaultDrawingAttribute and Clone return
 * fresh copies, so shared templates are never changed by callers.
 */
using Com.Zenvelin.Internal.Ink;
using Newtonsoft.Json;
using System.Windows.Ink;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes
{
    /// <summary>
    /// 画笔属性领域模型
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AtomAttribute : NotifyProperty, IAtomAttribute
    {
        private FillBrushes fillBrush;
        private Line line;
        /// <summary>
        /// 字体配置
        /// </summary>
        private FontAttr fontAttr;

        /// <summary>
        /// 画刷属性
        /// </summary>
        public FillBrushes FillBrush
        {
            get
            {
                // Because creation is lazy, reading FillBrush stores a new default instance in the
                // field, even when the read comes from IsDefault or Clone.
                if (fillBrush == null)
                {
                    fillBrush = new FillBrushes();
                }
                return fillBrush;
            }
            set
            {
                fillBrush = value;
            }
        }

        /// <summary>
        /// 画笔
        /// </summary>
        public Line Line
        {
            get
            {
                if (line == null)
                {
                    line = new Line();
                }
                return line;
            }
            set
            {
                line = value;
            }
        }

        /// <summary>
        /// 字体样式
        /// </summary>
        public FontAttr FontAttr
        {
            get
            {
                if (fontAttr == null)
                {
                    // Stores a copy of the font default rather than the shared template, so later
                    // edits to this object's font leave the template untouched.
                    fontAttr = FontAttr.DefaultFontAttr;
                }
                return fontAttr;
            }
            set
            {
                fontAttr = value;
            }
        }

        /// <summary>
        /// 变换矩阵
        /// </summary>
        public ShapeTransform ShapeTransform
        {
            get
            {
                return transform;
            }
            set
            {
                transform = value;
            }
        }
        /// <summary>
        /// 当一笔墨迹的属性信息未知的时候，并不是简单的复制当前的绘画属性，而是使用默认属性；原因为，当前的绘画属性可能已经改变
        /// </summary>
        public static AtomAttribute DefaultDrawingAttribute
        {
            get
            {
                // The template is built once and kept. Each read returns a Clone, so a caller that
                // changes the result cannot alter later defaults.
                if (defaultDrawingAttribute == null)
                {
                    defaultDrawingAttribute = new AtomAttribute
                    {
                        FillBrush = new FillBrushes(),
                        Line = new Line()
                    };
                }
                // With base null and override null, OverrideAttribute returns this fresh copy.
                return defaultDrawingAttribute.Clone();
            }
        }

        /// <summary>
        /// Starts as an identity ShapeTransform, so GetTransform and IsDefault can read its Matrix
        /// on a newly created object.
        /// </summary>
        private ShapeTransform transform = new ShapeTransform();
        private static AtomAttribute defaultDrawingAttribute;
        #region method
        /// <summary>
        /// 接口实现，转规范化
        /// </summary>
        /// <returns></returns>
        IAtomAttribute IAtomAttribute.Clone()
        {
            // Explicit interface form, so IAtomAttribute callers get the same copy as the typed
            // Clone.
            return this.Clone();
        }
        /// <summary>
        /// 克隆
        /// </summary>
        /// <returns></returns>
        public AtomAttribute Clone()
        {
            // Each part is read through its getter, which first fills a null field with a default.
            // That is why fontAttr is already set when fontAttr.Clone() runs. The transform is
            // copied straight into the field.
            return new AtomAttribute
            {
                FillBrush = this.FillBrush == null ? null : FillBrush.Clone(),
                Line = this.Line == null ? null : this.Line.Clone(),
                transform = this.transform == null ? null : this.ShapeTransform.Clone(),
                FontAttr = this.FontAttr == null ? null : fontAttr.Clone(),
            };
        }
        /// <summary>
        /// 设置画笔(从Line中获取)
        /// </summary>
        /// <returns></returns>
        public Pen GetPen()
        {
            // Reading Line here creates a default line if none was set, so a pen is always
            // produced.
            return this.Line.GetPen();
        }
        /// <summary>
        /// 设置填充画刷(从背景中获取)
        /// </summary>
        /// <param name="basePath">相对路径</param>
        /// <returns></returns>
        public Brush GetBrush(string basePath = null)
        {
            return this.FillBrush.GetBrush(basePath);
        }
        /// <summary>
        /// 设置Transform(从变换矩阵中获取)
        /// </summary>
        /// <returns></returns>
        public Transform GetTransform()
        {
            // Builds a new MatrixTransform from the stored matrix on every call.
            return new MatrixTransform(this.transform.Matrix);
        }
        /// <summary>
        /// 如果画笔为默认属性返回Ture，否则返回False
        /// </summary>
        /// <returns></returns>
        #region IDefault
        public bool IsDefault()
        {
            // fontAttr is read as a field, so a font that was never touched counts as default
            // without the getter creating one. FillBrush and Line are read through their getters
            // and may be created here.
            return this.FillBrush.IsDefault() && this.Line.IsDefault()
                && (this.fontAttr == null || this.fontAttr.IsDefault())
                && this.ShapeTransform.Matrix == System.Windows.Media.Matrix.Identity;
        }
        #endregion
        #region Override
        /// <summary>
        /// 绘画属性覆盖(返回新绘画属性)
        /// </summary>
        /// <param name="baseAttr"></param>
        /// <param name="overrideAttr"></param>
        /// <returns></returns>
        public static AtomAttribute OverrideAttribute(AtomAttribute baseAttr, AtomAttribute overrideAttr)
        {
            if (baseAttr == null || baseAttr.IsDefault())
            {
                // Traced cases: a default base with an override gives a clone of the override. A
                // default base with no override gives a clone of the base. No base and no override
                // gives a new default.
                return overrideAttr != null ? overrideAttr.Clone()
                    : (baseAttr != null ? baseAttr.Clone() : DefaultDrawingAttribute);
            }
            // Here baseAttr is non-default; a null or default override keeps a clone of the base.
            if (overrideAttr == null || overrideAttr.IsDefault())
            {
                return baseAttr.Clone();
            }
            // Merging works on a clone, so baseAttr itself is left unchanged.
            var atomAttribute = baseAttr.Clone();
            atomAttribute.OverrideAttribute(overrideAttr);
            return atomAttribute;
        }
        /// <summary>
        /// 绘画属性覆盖(原绘画属性被改变)
        /// </summary>
        /// <param name="iovrAttr"></param>
        public void OverrideAttribute(IAtomAttribute iovrAttr)
        {
            var overrideAttr = iovrAttr as AtomAttribute;
            // Only fill, line and font are merged; the object's transform stays as it was.
            this.FillBrush = FillBrushes.OverrideFillBrushes(this.FillBrush, overrideAttr.FillBrush);
            this.Line = Line.OverrideLine(this.Line, overrideAttr.Line);
            this.FontAttr = FontAttr.OverrideFontAttr(this.FontAttr, overrideAttr.FontAttr);
        }
        #endregion
        #endregion
    }
}
