using System;
using System.Windows;

namespace RG.WPF.SolidGeometry
{
    public partial class GeometryWindow
    {
        /// <summary>
        /// The window takes its fades from Application.Resources; a program that defines none
        /// gets Themes/Storyboards.xaml merged there before the first window opens.
        /// </summary>
        static GeometryWindow()
        {
            ResourceDictionary resources = Application.Current?.Resources;
            if (resources == null || resources.Contains("RG.Storyboard.Window.Show.FadeIn"))
            {
                return;
            }
            resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/RG.WPF.SolidGeometry;component/Themes/Storyboards.xaml", UriKind.Absolute)
            });
        }
    }
}
