using System;
using System.Globalization;
using System.Windows.Data;

namespace Com.Zenvelin.WhiteBoard.Converters
{
    /// <summary>
    /// The page counter shows the 0-based SlideIndex as a page number (index 0 is page 1).
    /// </summary>
    public class SlideNumberConverter : IValueConverter
    {
        public static readonly SlideNumberConverter Instance = new SlideNumberConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int index ? (index + 1).ToString(culture) : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
