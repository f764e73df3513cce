using System;
using System.Windows;
using System.Windows.Data;

namespace Com.Zenvelin.Login.Converters
{
    /// <summary>
    /// Visible when the value's text equals the parameter or one of its items separated by '|' (page
    /// numbers of MainViewModel.CurControl, or True/False), collapsed otherwise.
    /// </summary>
    public class ValueVisConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Array.IndexOf((parameter as string ?? "").Split('|'), value?.ToString()) >= 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
