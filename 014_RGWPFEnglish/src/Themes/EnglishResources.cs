using Com.Zenvelin.Utils;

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
            ControlsTool.MergeResourcesWhenMissing("pack://application:,,,/RG.WPF.English;component/Themes/Brushes.xaml", "Brushes.Border.02", "Brushes.Border.03");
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
