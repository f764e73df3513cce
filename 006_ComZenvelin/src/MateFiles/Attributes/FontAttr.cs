/*
 * Describes text styling for a shape and exposes it both to WPF bindings and to Json.NET. Only
 * members marked JsonProperty are serialised. Colour, weight and style pass through private
 * adapter properties that convert them to a colour string and to 0/1 numbers. Several setters call
 * SetPropretyChanged, raising change notices for derived flags such as Bold, Italic and the
 * alignment checks. A static template behind DefaultFontAttr supplies copies and is also the
 * reference that OverrideFontAttr compares against. The system font list and the default family
 * are looked up lazily and cached in statics.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Attributes
{
    /// <summary>
    /// 字体样式
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FontAttr : NotifyProperty
    {
        /// <summary>
        /// Shared template, created on the first DefaultFontAttr read and never handed out
        /// directly.
        /// </summary>
        private static FontAttr fontAttr;
        private static List<string> fontFamilys;
        private static string defaultFontFamily;
        /// <summary>
        /// 默认样式
        /// </summary>
        public static FontAttr DefaultFontAttr
        {
            get
            {
                if (fontAttr == null)
                {
                    fontAttr = new FontAttr();
                }
                // Each read returns a copy, so edits to the result never change the template.
                return fontAttr.Clone();
            }
        }

        /// <summary>
        /// 本机系统字体
        /// </summary>
        public static List<string> FontFamilys
        {
            get
            {
                if (fontFamilys == null)
                {
                    // Filled once from the installed fonts; a later set replaces the cached list.
                    fontFamilys = GetFontNames();
                }
                return fontFamilys;
            }

            set
            {
                fontFamilys = value;
            }
        }
        /// <summary>
        /// 获取系统默认字体样式
        /// </summary>
        public static string DefaultFontFamily
        {
            get
            {
                // Resolved once from a new WPF Control's FontFamily. The Control has to be created
                // on the UI thread.
                if(defaultFontFamily == null)
                {
                    if(Application.Current == null)
                    {
                        // Without a running Application the value stays null and is not cached, so
                        // the next read tries again.
                        return null;
                    }
                    else if (!Application.Current.Dispatcher.Thread.Equals(System.Threading.Thread.CurrentThread))
                    {
                        // When called from another thread, the lookup is sent to the UI thread
                        // with a blocking Dispatcher.Invoke, and the result is stored in the
                        // static.
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            defaultFontFamily = new Control().FontFamily.ToString();
                        });
                    }
                    else
                    {
                        defaultFontFamily = new Control().FontFamily.ToString();
                    }
                }
                return defaultFontFamily;
            }
            set
            {
                defaultFontFamily = value;
            }
        }

        private Brush fill;
        /// <summary>
        /// 画刷
        /// </summary>
        public Brush Fill
        {
            get { return fill; }
            set
            {
                fill = value;
                // Notifies listeners through the base class after every assignment, even when the
                // value is unchanged.
                base.SetPropretyChanged(this, nameof(Fill));
            }
        }

        /// <summary>
        /// Private adapter so that JSON carries the colour as text. Example: the initial White is
        /// written as #FFFFFFFF. On load, ColorConverter parses the string, and null or empty keeps
        /// the current colour.
        /// </summary>
        [JsonProperty("fontcolor")]
        private string Fontcolor
        {
            get { return color.ToString(); }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    return;
                }
                this.color = (Color)ColorConverter.ConvertFromString(value);
            }
        }
        private Color color = Colors.White;
        /// <summary>
        /// 字体颜色
        /// </summary>
        public Brush Color
        {
            // A new brush is built on each read; only the colour is stored.
            get { return new SolidColorBrush(color); }
            set
            {
                // Only a SolidColorBrush changes the colour. Any other brush, or null, leaves it
                // as it was, yet the change notice is still raised.
                if(value is SolidColorBrush)
                {
                    this.color = (value as SolidColorBrush).Color;
                }
                base.SetPropretyChanged(this, nameof(Color));
            }
        }

        private string font_family = "";
        /// <summary>
        /// 字体名称
        /// </summary>
        [JsonProperty("fontfamily")]
        public string Font_family
        {
            get {
                // An empty name is replaced by DefaultFontFamily on read and stored, so
                // serialisation writes the resolved family. If that lookup yields null, later
                // reads try again.
                if (string.IsNullOrEmpty(font_family))
                {
                    font_family = FontAttr.DefaultFontFamily;
                }
                return font_family; }
            set {
                font_family = value;
                base.SetPropretyChanged(this, nameof(Font_family));
            }
        }
        private double font_size = 28D;
        /// <summary>
        /// 字体大小
        /// </summary>
        [JsonProperty("fontsize")]
        public double Font_size
        {
            get {
                // Zero or negative sizes are replaced on read. Example: after Font_size = 0, the
                // next read returns 28 and keeps it.
                if(font_size <= 0D)
                {
                    font_size = 28D;
                }
                return font_size; }
            set
            {
                font_size = value;
                base.SetPropretyChanged(this, nameof(Font_size));
            }
        }

        /// <summary>
        /// Maps bold to 1 and normal to 0 for JSON. On load any value above 0 sets Bold, so 1 and
        /// 700 both mean bold, while 0 or a negative clears it.
        /// </summary>
        [JsonProperty("fontweight")]
        private double Fontweight
        {
            get { return this.Bold ? 1 : 0; }
            set { this.Bold = value > 0; }
        }

        private FontStretch font_stretch = FontStretches.Normal;
        /// <summary>
        /// 字体拉伸参数
        /// </summary>
        public FontStretch Font_stretch
        {
            get { return font_stretch; }
            set { font_stretch = value; }
        }
        private FontStyle font_style = FontStyles.Normal;
        /// <summary>
        /// 斜体标记样式
        /// </summary>
        public FontStyle Font_style
        {
            get { return font_style; }
            set {
                font_style = value;
                // Raises the notice for Italic, the bool that bindings read, rather than for this
                // property.
                base.SetPropretyChanged(this, nameof(Italic));
            }
        }

        [JsonProperty("fontstyle")]
        private double Fontstyle
        {
            // Same 0/1 scheme as Fontweight, applied to italic.
            get { return this.Italic ? 1 : 0; }
            set { this.Italic = value > 0; }
        }

        private FontWeight font_weight = FontWeights.Normal;
        /// <summary>
        /// 粗体标记样式
        /// </summary>
        public FontWeight Font_weight
        {
            get { return font_weight; }
            set {
                font_weight = value;
                // The notice goes to Bold, for the same reason as in Font_style.
                base.SetPropretyChanged(this, nameof(Bold));
            }
        }

        private TextAlignment text_align = TextAlignment.Left;
        /// <summary>
        /// 水平alight布局方式
        /// </summary>
        public TextAlignment Text_align
        {
            get { return text_align; }
            set
            {
                text_align = value;
                // All three alignment flags derive from text_align, so all three are refreshed.
                base.SetPropretyChanged(this, nameof(IsAlignLeft));
                base.SetPropretyChanged(this, nameof(IsAlignCenter));
                base.SetPropretyChanged(this, nameof(IsAlignRight));
            }
        }

        private VerticalAlignment vertical = VerticalAlignment.Top;
        /// <summary>
        /// 垂直alight布局方式
        /// </summary>
        public VerticalAlignment Vertical
        {
            get { return vertical; }
            set {
                // Unlike Text_align, notices are raised only when the value really changes.
                if (vertical != value)
                {
                    vertical = value;
                    base.SetPropretyChanged(this, nameof(IsVerticalTop));
                    base.SetPropretyChanged(this, nameof(IsVerticalCenter));
                    base.SetPropretyChanged(this, nameof(IsVerticalBottom));
                }
            }
        }

        private string type_tspan = "normal";
        /// <summary>
        /// 文本类型
        /// </summary>
        public string Type_tspan
        {
            get { return type_tspan; }
            set { type_tspan = value; }
        }

        private bool underLine = false;
        /// <summary>
        /// 是否文本划线
        /// </summary>
        public bool UnderLine
        {
            get { return underLine; }
            set {
                underLine = value;
                base.SetPropretyChanged(this, nameof(UnderLine));
            }
        }

        private string list_style_type = "circle";
        /// <summary>
        /// 列表样式类型
        /// </summary>
        public string List_style_type
        {
            get { return list_style_type; }
            set { list_style_type = value; }
        }
        private Brush background_fill;
        /// <summary>
        /// 字体背景颜色
        /// </summary>
        public Brush Background_fill
        {
            get { return background_fill; }
            set { background_fill = value; }
        }
        private Brush highlight_fill;
        /// <summary>
        /// 字体高亮背景颜色
        /// </summary>
        public Brush Highlight_fill
        {
            get { return highlight_fill; }
            set { highlight_fill = value; }
        }
        private Brush list_style_type_fill = Brushes.Black;
        /// <summary>
        /// 列表样式类型颜色
        /// </summary>
        public Brush List_style_type_fill
        {
            get { return list_style_type_fill; }
            set { list_style_type_fill = value; }
        }

        private bool editable = true;
        /// <summary>
        /// 是否可编辑
        /// </summary>
        public bool Editable
        {
            get { return editable; }
            set { editable = value; }
        }

        public bool Bold
        {
            // Only FontWeights.Bold counts, so ExtraBold reads as false. Setting false resets the
            // weight to Normal.
            get { return this.Font_weight == FontWeights.Bold; }
            set { this.Font_weight = value ? FontWeights.Bold : FontWeights.Normal; }
        }
        public bool Italic
        {
            // Only FontStyles.Italic counts; Oblique reads as false.
            get { return this.Font_style == FontStyles.Italic; }
            set { this.Font_style = value ? FontStyles.Italic : FontStyles.Normal; }
        }
        public bool IsAlignLeft => text_align == TextAlignment.Left;
        public bool IsAlignCenter => text_align == TextAlignment.Center;
        public bool IsAlignRight => text_align == TextAlignment.Right;
        public bool IsVerticalTop => vertical == VerticalAlignment.Top;
        public bool IsVerticalCenter => vertical == VerticalAlignment.Center;
        public bool IsVerticalBottom => vertical == VerticalAlignment.Bottom;

        public FontAttr Clone()
        {
            // Every field is copied. Brush values are shared by reference, not duplicated.
            return new FontAttr
            {
                color = this.color,
                fill = this.fill,
                font_family = this.font_family,
                font_size = this.font_size,
                background_fill = this.background_fill,
                editable = this.editable,
                font_stretch = this.font_stretch,
                font_style = this.font_style,
                font_weight = this.font_weight,
                highlight_fill = this.highlight_fill,
                list_style_type = this.list_style_type,
                list_style_type_fill = this.list_style_type_fill,
                text_align = this.text_align,
                vertical = this.vertical,
                type_tspan = this.type_tspan,
                underLine = this.underLine,

            };
        }

        public bool IsDefault()
        {
            // Compares this object with a fresh copy from DefaultFontAttr using Equals. Reading
            // DefaultFontAttr here also creates the static template that OverrideFontAttr reads.
            return this.Equals(DefaultFontAttr);
        }

        internal static FontAttr OverrideFontAttr(FontAttr baseFontAttr, FontAttr overrideFontAttr)
        {
            // Calling IsDefault on a non-null base creates the template before the merge below
            // reads FontAttr.fontAttr. The early returns give back the argument itself, not a
            // copy.
            if (baseFontAttr == null || baseFontAttr.IsDefault())
            {
                return overrideFontAttr;
            }
            // Example for the merge below, with the template's size of 28: a base of 20 and an
            // override of 28 give 20, and an override of 36 gives 36. Brushes are compared by
            // reference.
            if (overrideFontAttr == null || overrideFontAttr.IsDefault())
            {
                return baseFontAttr;
            }
            // A field from the override wins only when it differs from the shared default.
            return new FontAttr
            {
                color = overrideFontAttr.color == FontAttr.fontAttr.color ? baseFontAttr.color : overrideFontAttr.color,
                fill = overrideFontAttr.fill == FontAttr.fontAttr.fill ? baseFontAttr.fill : overrideFontAttr.fill,
                vertical = overrideFontAttr.vertical == FontAttr.fontAttr.vertical ? baseFontAttr.vertical : overrideFontAttr.vertical,
                font_family = overrideFontAttr.font_family == FontAttr.fontAttr.font_family ? baseFontAttr.font_family : overrideFontAttr.font_family,
                font_size = overrideFontAttr.font_size == FontAttr.fontAttr.font_size ? baseFontAttr.font_size : overrideFontAttr.font_size,
                background_fill = overrideFontAttr.background_fill == FontAttr.fontAttr.background_fill ? baseFontAttr.background_fill : overrideFontAttr.background_fill,
                editable = overrideFontAttr.editable == FontAttr.fontAttr.editable ? baseFontAttr.editable : overrideFontAttr.editable,
                font_stretch = overrideFontAttr.font_stretch == FontAttr.fontAttr.font_stretch ? baseFontAttr.font_stretch : overrideFontAttr.font_stretch,
                font_style = overrideFontAttr.font_style == FontAttr.fontAttr.font_style ? baseFontAttr.font_style : overrideFontAttr.font_style,
                font_weight = overrideFontAttr.font_weight == FontAttr.fontAttr.font_weight ? baseFontAttr.font_weight : overrideFontAttr.font_weight,
                highlight_fill = overrideFontAttr.highlight_fill == FontAttr.fontAttr.highlight_fill ? baseFontAttr.highlight_fill : overrideFontAttr.highlight_fill,
                list_style_type = overrideFontAttr.list_style_type == FontAttr.fontAttr.list_style_type ? baseFontAttr.list_style_type : overrideFontAttr.list_style_type,
                list_style_type_fill = overrideFontAttr.list_style_type_fill == FontAttr.fontAttr.list_style_type_fill ? baseFontAttr.list_style_type_fill : overrideFontAttr.list_style_type_fill,
                text_align = overrideFontAttr.text_align == FontAttr.fontAttr.text_align ? baseFontAttr.text_align : overrideFontAttr.text_align,
                type_tspan = overrideFontAttr.type_tspan == FontAttr.fontAttr.type_tspan ? baseFontAttr.type_tspan : overrideFontAttr.type_tspan,
                underLine = overrideFontAttr.underLine == FontAttr.fontAttr.underLine ? baseFontAttr.underLine : overrideFontAttr.underLine,
            };
        }
        /// <summary>
        /// 获取系统字体
        /// </summary>
        /// <returns></returns>
        public static List<string> GetFontNames()
        {
            // Names come from the System.Drawing installed font collection, in the order that
            // collection lists them.
            List<string> list = new List<string>();
            System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
            foreach (System.Drawing.FontFamily family in fonts.Families)
            {
                list.Add(family.Name);
            }
            return list;
        }
    }
}
