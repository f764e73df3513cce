using System.Windows;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls.Helper
{
    /// <summary>
    /// Attached properties the cards set on their parts: item font sizes (the word card's list
    /// items read FontSize1 and FontSize2), corner radius, hover and pressed backgrounds, icon
    /// glyphs (the pack-up button shows Iconfont) and the arrows of popup contents. Font sizes and
    /// item brushes are inherited, so setting them on a list reaches its items.
    /// </summary>
    public static class ControlsHelper
    {
        /// <summary>
        /// The first text of an item (a word, a phrase).
        /// </summary>
        public static readonly DependencyProperty FontSize1Property =
            DependencyProperty.RegisterAttached("FontSize1", typeof(double), typeof(ControlsHelper), new FrameworkPropertyMetadata(14.0, FrameworkPropertyMetadataOptions.Inherits));

        public static double GetFontSize1(DependencyObject element)
        {
            return (double)element.GetValue(FontSize1Property);
        }

        public static void SetFontSize1(DependencyObject element, double value)
        {
            element.SetValue(FontSize1Property, value);
        }

        /// <summary>
        /// The second text of an item (its translation).
        /// </summary>
        public static readonly DependencyProperty FontSize2Property =
            DependencyProperty.RegisterAttached("FontSize2", typeof(double), typeof(ControlsHelper), new FrameworkPropertyMetadata(14.0, FrameworkPropertyMetadataOptions.Inherits));

        public static double GetFontSize2(DependencyObject element)
        {
            return (double)element.GetValue(FontSize2Property);
        }

        public static void SetFontSize2(DependencyObject element, double value)
        {
            element.SetValue(FontSize2Property, value);
        }

        /// <summary>
        /// The third text of an item.
        /// </summary>
        public static readonly DependencyProperty FontSize3Property =
            DependencyProperty.RegisterAttached("FontSize3", typeof(double), typeof(ControlsHelper), new FrameworkPropertyMetadata(14.0, FrameworkPropertyMetadataOptions.Inherits));

        public static double GetFontSize3(DependencyObject element)
        {
            return (double)element.GetValue(FontSize3Property);
        }

        public static void SetFontSize3(DependencyObject element, double value)
        {
            element.SetValue(FontSize3Property, value);
        }

        /// <summary>
        /// The small text of an item (a tag).
        /// </summary>
        public static readonly DependencyProperty FontSize4Property =
            DependencyProperty.RegisterAttached("FontSize4", typeof(double), typeof(ControlsHelper), new FrameworkPropertyMetadata(14.0, FrameworkPropertyMetadataOptions.Inherits));

        public static double GetFontSize4(DependencyObject element)
        {
            return (double)element.GetValue(FontSize4Property);
        }

        public static void SetFontSize4(DependencyObject element, double value)
        {
            element.SetValue(FontSize4Property, value);
        }

        /// <summary>
        /// The corner radius of the control's frame.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.RegisterAttached("CornerRadius", typeof(CornerRadius), typeof(ControlsHelper), new FrameworkPropertyMetadata(new CornerRadius(0), FrameworkPropertyMetadataOptions.None));

        public static CornerRadius GetCornerRadius(DependencyObject element)
        {
            return (CornerRadius)element.GetValue(CornerRadiusProperty);
        }

        public static void SetCornerRadius(DependencyObject element, CornerRadius value)
        {
            element.SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// The background of an item under the mouse.
        /// </summary>
        public static readonly DependencyProperty HoverBackgroundBrushProperty =
            DependencyProperty.RegisterAttached("HoverBackgroundBrush", typeof(Brush), typeof(ControlsHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static Brush GetHoverBackgroundBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(HoverBackgroundBrushProperty);
        }

        public static void SetHoverBackgroundBrush(DependencyObject element, Brush value)
        {
            element.SetValue(HoverBackgroundBrushProperty, value);
        }

        /// <summary>
        /// The background of a pressed item.
        /// </summary>
        public static readonly DependencyProperty PressedBackgroundBrushProperty =
            DependencyProperty.RegisterAttached("PressedBackgroundBrush", typeof(Brush), typeof(ControlsHelper), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static Brush GetPressedBackgroundBrush(DependencyObject element)
        {
            return (Brush)element.GetValue(PressedBackgroundBrushProperty);
        }

        public static void SetPressedBackgroundBrush(DependencyObject element, Brush value)
        {
            element.SetValue(PressedBackgroundBrushProperty, value);
        }

        /// <summary>
        /// The icon-font glyph the control shows (a StylusPlugInButton with no content of its own).
        /// </summary>
        public static readonly DependencyProperty IconfontProperty =
            DependencyProperty.RegisterAttached("Iconfont", typeof(string), typeof(ControlsHelper), new FrameworkPropertyMetadata("", FrameworkPropertyMetadataOptions.None));

        public static string GetIconfont(DependencyObject element)
        {
            return (string)element.GetValue(IconfontProperty);
        }

        public static void SetIconfont(DependencyObject element, string value)
        {
            element.SetValue(IconfontProperty, value);
        }

        /// <summary>
        /// The whether a popup content shows its arrow pointing at its anchor.
        /// </summary>
        public static readonly DependencyProperty ShowAdorProperty =
            DependencyProperty.RegisterAttached("ShowAdor", typeof(bool), typeof(ControlsHelper), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None));

        public static bool GetShowAdor(DependencyObject element)
        {
            return (bool)element.GetValue(ShowAdorProperty);
        }

        public static void SetShowAdor(DependencyObject element, bool value)
        {
            element.SetValue(ShowAdorProperty, value);
        }

        /// <summary>
        /// The visibility of a popup content's arrow (angle).
        /// </summary>
        public static readonly DependencyProperty ContenControlAngleVisibilityProperty =
            DependencyProperty.RegisterAttached("ContenControlAngleVisibility", typeof(Visibility), typeof(ControlsHelper), new FrameworkPropertyMetadata(Visibility.Visible, FrameworkPropertyMetadataOptions.None));

        public static Visibility GetContenControlAngleVisibility(DependencyObject element)
        {
            return (Visibility)element.GetValue(ContenControlAngleVisibilityProperty);
        }

        public static void SetContenControlAngleVisibility(DependencyObject element, Visibility value)
        {
            element.SetValue(ContenControlAngleVisibilityProperty, value);
        }
    }
}
