/*
 * Turns a resource download status into an icon string taken from the application resources, for
 * use in a binding. When there is nothing to show, it returns an empty string.
 */
using Com.Zenvelin.WhiteBoard.Enums;
using System;
using System.Windows;
using System.Windows.Data;

namespace Com.Zenvelin.WhiteBoard.Converters
{
    public class ResourcesStatusToVisibilityConverter : IValueConverter
    {
        public string Icon_downloading;
        public string Icon_update;

        public ResourcesStatusToVisibilityConverter()
        {
            // Both resource keys are read once, when the converter is built, so later changes to
            // those resources are not picked up.
            Icon_downloading = Application.Current.Resources["icon_downloading"].ToString();
            Icon_update = Application.Current.Resources["icon_update"].ToString();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is ResourcesStatus item)
            {
                switch (item)
                {
                    case ResourcesStatus.NeedDownloaded:
                        return Icon_downloading;
                    case ResourcesStatus.Downloaded:
                        return string.Empty;
                    case ResourcesStatus.NeedUpdate:
                        return Icon_update;
                }
            }
            // Any value that is not a ResourcesStatus, including null, also gives the empty
            // string.
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter is one-way, so writing back through it throws.
            throw new NotSupportedException();
        }
    }
}
