using Com.Zenvelin.Utils;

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
            ControlsTool.MergeResourcesWhenMissing("pack://application:,,,/RG.WPF.SolidGeometry;component/Themes/Storyboards.xaml", "RG.Storyboard.Window.Show.FadeIn");
        }
    }
}
