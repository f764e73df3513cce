using System;
using System.Windows;

namespace RG.WPF.Toolkit.Controls.CommonTool
{
    public partial class TimerWindow
    {
        /// <summary>
        /// The timer reads its colours from Application.Resources; a program that defines none
        /// gets the toolkit's Themes/Brushes.xaml merged there before the first timer opens.
        /// </summary>
        static TimerWindow()
        {
            ResourceDictionary resources = Application.Current?.Resources;
            if (resources == null || resources.Contains("Brushes.Brand.Main"))
            {
                return;
            }
            resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/RG.WPF.Toolkit;component/Themes/Brushes.xaml", UriKind.Absolute)
            });
        }
    }
}
