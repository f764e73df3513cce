/*
 * Binding converter that shows an element only when the bound value's string form is exactly "1".
 * Null, any other text or a failing ToString all give Collapsed, and ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Com.Zenvelin.Login.Variables;

namespace Com.Zenvelin.Login.Converters
{
    public class TootipsConverter : IValueConverter
    {

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    // The ToString output is compared as exact text, so an int 1 or the string "1"
                    // shows the element, but "01", " 1" or a bool true (which prints "True") do
                    // not.
                    return value.ToString() == "1" ? Visibility.Visible : Visibility.Collapsed;
                }
                catch
                {
                    return Visibility.Collapsed;
                }
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
