/*
 * Binding converter that inverts a Visibility: Visible becomes Collapsed, and Hidden or Collapsed
 * become Visible. Null, or a value that cannot be unboxed as Visibility, gives Hidden rather than
 * Collapsed. ConvertBack returns null.
 */
using System;
using System.Windows.Data;
using System.Windows;
using Com.Zenvelin.Login.Variables;

namespace Com.Zenvelin.Login.Converters
{
    public class V2CConverter : IValueConverter
    {

        public virtual object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                try
                {
                    // Unboxing a value such as a string throws and falls into the catch. The byte
                    // casts compare the enum's underlying numbers.
                    return (byte)(Visibility)value == (byte)Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
                }
                catch
                {
                    return Visibility.Hidden;
                }
            }
            else
            {
                return Visibility.Hidden;
            }
        }

        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
