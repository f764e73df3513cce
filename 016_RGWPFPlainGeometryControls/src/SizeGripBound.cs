/*
 * Places four corner grips around a resizable box. When the template is applied, it finds the four
 * SizeGripPoint parts and tags each with its corner and a back-reference to this control. It
 * shifts each grip outward by half its own size and links every corner to its diagonal opposite
 * and its two neighbours. IsInit becomes true only after all of that wiring has run.
 */
using RG.WPF.PlainGeometry.Controls.Primitives;
using System.Windows;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// 边框调整大小
    /// </summary>
    [TemplatePart(Name = "Part_LeftTop", Type = typeof(SizeGripPoint))]
    [TemplatePart(Name = "Part_RightTop", Type = typeof(SizeGripPoint))]
    [TemplatePart(Name = "Part_LeftBottom", Type = typeof(SizeGripPoint))]
    [TemplatePart(Name = "Part_RightBottom", Type = typeof(SizeGripPoint))]
    public class SizeGripBound : BaseSizeGripControl
    {
        #region ...Name...

        /// <summary>
        /// These strings must match the TemplatePart names above and the x:Name values in the
        /// control template, because FindName looks parts up by them.
        /// </summary>
        private static readonly string PartLeftTop = "Part_LeftTop";
        private static readonly string PartRightTop = "Part_RightTop";
        private static readonly string PartLeftBottom = "Part_LeftBottom";
        private static readonly string PartRightBottom = "Part_RightBottom";

        #endregion

        #region ...Property...

        /// <summary>
        /// Filled from the template in OnApplyTemplate; null until then.
        /// </summary>
        public SizeGripPoint LeftTop { get; private set; }

        public SizeGripPoint RightTop { get; private set; }

        public SizeGripPoint LeftBottom { get; private set; }

        public SizeGripPoint RightBottom { get; private set; }

        /// <summary>
        /// 当前矩形边框
        /// </summary>
        public Rect Bound { get{ return new Rect(this.Location, this.DesiredSize); } }

        /// <summary>
        /// Set to true at the end of OnApplyTemplate, once all four grips exist and are linked.
        /// </summary>
        public bool IsInit { get; set; }

        #endregion

        #region ...Cotr...

        static SizeGripBound()
        {
            // Makes WPF pick the default style keyed by this type, which is where the template
            // with the four grip parts comes from.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SizeGripBound), new FrameworkPropertyMetadata(typeof(SizeGripBound)));
        }
        #endregion

        #region ...Override...

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            double h;
            double v;
            // The null checks mean each part is looked up only on the first template application;
            // later calls keep the grips already found.
            if (LeftTop == null)
            {
                // The template must supply this part as a SizeGripPoint, because the cast gives
                // null otherwise and the next line would dereference it.
                LeftTop = base.Template.FindName(PartLeftTop, this) as SizeGripPoint;
                LeftTop.LocationType = SizeGripPointLocationType.LeftTop;
                LeftTop.SizeGripBound = this;
                // Half the grip's own size, so for a grip 10 wide and 10 high the shift is 5 left
                // and 5 up, moving it outward from the top-left corner.
                h = LeftTop.Width / 2;
                v = LeftTop.Height / 2;
                LeftTop.RenderTransform = new TranslateTransform()
                {
                    X = -h,
                    Y = -v

                };
            }

            if (LeftBottom == null)
            {
                LeftBottom = base.Template.FindName(PartLeftBottom, this) as SizeGripPoint;
                LeftBottom.LocationType = SizeGripPointLocationType.LeftBottom;
                LeftBottom.SizeGripBound = this;
                h = LeftBottom.Width / 2;
                v = LeftBottom.Height / 2;
                // Bottom corners shift down by +v and right corners shift right by +h, so each
                // grip moves away from the box in its own corner's direction.
                LeftBottom.RenderTransform = new TranslateTransform()
                {
                    X = -h,
                    Y = v
                };
            }

            if (RightTop == null)
            {
                RightTop = base.Template.FindName(PartRightTop, this) as SizeGripPoint;
                RightTop.LocationType = SizeGripPointLocationType.RightTop;
                RightTop.SizeGripBound = this;
                h = RightTop.Width / 2;
                v = RightTop.Height / 2;
                RightTop.RenderTransform = new TranslateTransform()
                {
                    X = h,
                    Y = -v
                };
            }


            if (RightBottom == null)
            {
                RightBottom = base.Template.FindName(PartRightBottom, this) as SizeGripPoint;
                RightBottom.LocationType = SizeGripPointLocationType.RightBottom;
                RightBottom.SizeGripBound = this;
                h = RightBottom.Width / 2;
                v = RightBottom.Height / 2;
                RightBottom.RenderTransform = new TranslateTransform()
                {
                    X = h,
                    Y = v
                };
            }

            // Each corner gets its diagonal opposite as DingPoint and its two adjacent corners in
            // OtherPoints, which makes the four links symmetric.
            this.LeftTop.DingPoint = RightBottom;
            this.LeftTop.OtherPoints.Add(LeftBottom);
            this.LeftTop.OtherPoints.Add(RightTop);

            this.RightBottom.DingPoint = LeftTop;
            this.RightBottom.OtherPoints.Add(LeftBottom);
            this.RightBottom.OtherPoints.Add(RightTop);

            this.LeftBottom.DingPoint = RightTop;
            this.LeftBottom.OtherPoints.Add(LeftTop);
            this.LeftBottom.OtherPoints.Add(RightBottom);

            this.RightTop.DingPoint = LeftBottom;
            this.RightTop.OtherPoints.Add(LeftTop);
            this.RightTop.OtherPoints.Add(RightBottom);

            // Marked last so IsInit only reads true once every DingPoint and OtherPoints link is
            // in place.
            this.IsInit = true;
        } 
        #endregion
    }
}
