/*
 * Turns a roll flag and a page count into a WPF visibility: collapsed when the flag is true or
 * there is exactly one page, visible otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Com.Zenvelin.WhiteBoard.Converters
{
    public class GridRightVisibilityMultiConverter : IMultiValueConverter
    {
        private static GridRightVisibilityMultiConverter instance;

        public static GridRightVisibilityMultiConverter Instance
        {
            get { return instance ?? (instance = new GridRightVisibilityMultiConverter()); }
        }

        public object Convert(object[] values, System.Type targetType, object parameter, CultureInfo culture)
        {
            // Both inputs are unboxed directly, so values[0] must be a bool and values[1] an int,
            // or the casts throw.
            var isRoll = (bool)values[0];
            var pageCount = (int)values[1];
            // For example, false with 1 page collapses; false with 0 or 3 pages falls through to
            // Visible.
            if (!isRoll && pageCount == 1)
            {
                return Visibility.Collapsed;
            }

            if (isRoll)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, System.Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Conversion runs one way only.
            throw new NotSupportedException();
        }
    }
}
