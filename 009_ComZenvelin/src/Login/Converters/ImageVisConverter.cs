/*
 * Binding converter that turns a bound value into a Visibility. An ImageSource gives Visible,
 * while null or any other type gives Collapsed. ConvertBack only returns null, so the binding
 * works one way.
 */
using System;
using System.Windows.Data;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Login.Converters
{
    public class ImageVisConverter : IValueConverter
    {

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    if (value is ImageSource)
                    {
                        return (value is ImageSource) ? Visibility.Visible : Visibility.Collapsed;
                    }
                }
                catch
                {
                    return Visibility.Collapsed;
                }
            }
            // This return covers null and any value that is not an image, such as a path string,
            // so only an actual ImageSource makes the element appear.
            return Visibility.Collapsed;
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
