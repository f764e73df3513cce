using Com.Zenvelin.Utils;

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
            ControlsTool.MergeResourcesWhenMissing("pack://application:,,,/RG.WPF.Toolkit;component/Themes/Brushes.xaml", "Brushes.Brand.Main");
        }
    }
}
