using System;
using System.Windows;

namespace RG.WPF.English.Controls
{
    /// <summary>
    /// The word cards read their scroll-bar brushes from Application.Resources; a program that
    /// defines none gets Themes/Brushes.xaml merged there before the first card is made.
    /// </summary>
    internal static class EnglishResources
    {
        internal static void MergeBrushes()
        {
            ResourceDictionary resources = Application.Current?.Resources;
            if (resources == null || (resources.Contains("Brushes.Border.02") && resources.Contains("Brushes.Border.03")))
            {
                return;
            }
            resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/RG.WPF.English;component/Themes/Brushes.xaml", UriKind.Absolute)
            });
        }
    }

    public partial class WordControl
    {
        static WordControl()
        {
            EnglishResources.MergeBrushes();
        }
    }

    public partial class ECDictControl
    {
        static ECDictControl()
        {
            EnglishResources.MergeBrushes();
        }
    }
}
