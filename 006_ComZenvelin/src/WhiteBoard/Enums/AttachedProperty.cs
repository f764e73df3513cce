/*
 * Turns a MenuType bit mask into values for the menu's XAML, and slides a toolbar indicator when
 * the selected tool changes. The two thickness converters take the mask as the value and one flag
 * name as the parameter. They look at whether any flag above and any flag below that one is set in
 * the mask, and each case picks its own string. PopGeometryFillXOffsetConverter and
 * MenuTypeConverter test the mask against a fixed flag or the given flag. The attached property
 * animates the element's TranslateTransform.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Com.Zenvelin.WhiteBoard.Enums
{
    public class MenuBorderThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                int nMenuMode = (int)value;
                if (parameter != null)
                {
                    // The parameter is parsed case-insensitively, so alias names such as Delete
                    // also work; a name that is not a MenuType makes Enum.Parse throw.
                    MenuType eMenuMode = (MenuType)Enum.Parse(typeof(MenuType), parameter == null ? "" : parameter.ToString(), true);
                    string cBorderThickness = "";
                    // True when no set bit in the mask lies above this flag; for example, with
                    // mask CanCopy|CanDelete = 9 and flag CanCopy = 8, 16 > 9 holds, so the left,
                    // top and bottom borders are drawn.
                    if (((int)eMenuMode << 1) > nMenuMode)
                    {
                        cBorderThickness = "1,1,0,1";
                    };
                    // True when no set bit lies below this flag; for CanDelete = 1 the test is 0 &
                    // 9 = 0, which gives "0,1,1,1", and a flag that is the only one set passes
                    // both tests and gets "1" on every side.
                    if ((((int)eMenuMode - 1) & nMenuMode) == 0)
                    {
                        if (string.IsNullOrEmpty(cBorderThickness))
                        {
                            cBorderThickness = "0,1,1,1";
                        }
                        else
                        {
                            cBorderThickness = "1";
                        };
                    };
                    // A flag with set bits both above and below it keeps only its top and bottom
                    // borders.
                    if (string.IsNullOrEmpty(cBorderThickness))
                    {
                        cBorderThickness = "0,1";
                    };
                    return cBorderThickness;
                };
            };
            // A null value or a null parameter falls back to the middle-button border.
            return "0,1";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }

    public static class ToolTypeAttachedProperty
    {
        /// <summary>
        /// No default value is given, so the property starts as Pointer; setting Pointer first
        /// therefore raises no change and runs no animation.
        /// </summary>
        public static DependencyProperty ToolTypeProperty = DependencyProperty.RegisterAttached("ToolType", typeof(ToolType), typeof(ToolTypeAttachedProperty), new FrameworkPropertyMetadata(OnToolTypeChanged));

        public static ToolType GetToolType(DependencyObject obj)
        {
            return (ToolType)obj.GetValue(ToolTypeProperty);
        }

        public static void SetToolType(DependencyObject obj, ToolType value)
        {
            obj.SetValue(ToolTypeProperty, value);
        }


        private static void OnToolTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement fe)
            {
                // The animation drives X on the element's own TranslateTransform, so any other
                // RenderTransform is rejected with an exception.
                if (!(fe.RenderTransform is TranslateTransform trans))
                {
                    throw new Exception("RenderTransform Must be TranslateTransform");
                }

                // Each tool sits 72 units further along, in ToolType order; a value not listed
                // leaves toX at 0.
                var toX = 0;
                switch ((ToolType)e.NewValue)
                {
                    case ToolType.Pointer:
                        toX = 0;
                        break;
                    case ToolType.Pen:
                        toX = 72;
                        break;
                    case ToolType.Eraser:
                        toX = 144;
                        break;
                    case ToolType.Lasso:
                        toX = 216;
                        break;
                }

                // A single spline key frame at 100% makes one eased move to toX, spread over the
                // 280 ms duration.
                var frame = new SplineDoubleKeyFrame
                {
                    KeySpline = new KeySpline
                    {
                        ControlPoint1 = new Point(0.4, 0),
                        ControlPoint2 = new Point(0.2, 1)
                    },
                    KeyTime = KeyTime.FromPercent(1),
                    Value = toX
                };

                var animation = new DoubleAnimationUsingKeyFrames
                {
                    Duration = TimeSpan.FromMilliseconds(280)
                };
                animation.KeyFrames.Add(frame);

                // No From value is set, so the move starts from the current X even in the middle
                // of a slide, and it replaces any animation already running.
                trans.BeginAnimation(TranslateTransform.XProperty, animation);
            }
        }
    }

    public class MenuThicknessConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                int nMenuMode = (int)value;
                if (parameter != null)
                {
                    MenuType eMenuMode = (MenuType)Enum.Parse(typeof(MenuType), parameter == null ? "" : parameter.ToString(), true);
                    string cBorderThickness = "";
                    // This uses the same highest and lowest tests as MenuBorderThicknessConverter,
                    // but with values of 16 instead of 1.
                    if (((int)eMenuMode << 1) > nMenuMode)
                    {
                        cBorderThickness = "16, 0, 0, 16";
                    };
                    if ((((int)eMenuMode - 1) & nMenuMode) == 0)
                    {
                        if (string.IsNullOrEmpty(cBorderThickness))
                        {
                            cBorderThickness = "0,16,16,0";
                        }
                        else
                        {
                            cBorderThickness = "16";
                        };
                    };
                    if (string.IsNullOrEmpty(cBorderThickness))
                    {
                        cBorderThickness = "0";
                    };
                    return cBorderThickness;
                };
            };
            return "0";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Whatever is passed in, this returns CanNone.
            return MenuType.CanNone;
        }
    }

    public class PopGeometryFillXOffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                int nMenuMode = (int)value;
                // Returns -120 only when no flag above Can3DFill is set, that is, when the mask is
                // below 0x1_0000; for example, 0x8020 gives -120, while adding Can3DRotate
                // (0x1_0000) gives -3.
                if ((int)MenuType.Can3DFill << 1 > nMenuMode)
                {
                    return -120;
                };
            };
            return -3;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class MenuTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                MenuType nMenuMode = (MenuType)value;
                if (parameter != null)
                {
                    MenuType eMenuMode = (MenuType)Enum.Parse(typeof(MenuType), parameter == null ? "" : parameter.ToString(), true);
                    // Visible only when every bit of the parameter flag is in the mask; for
                    // example, Select (CanSelAll, 0x10) with mask 0x19 is Visible, and CanNone (0)
                    // is always Visible.
                    if ((nMenuMode & eMenuMode) == eMenuMode)
                    {
                        return Visibility.Visible;
                    };
                };
            };

            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return MenuType.CanNone;
        }
    }
}
