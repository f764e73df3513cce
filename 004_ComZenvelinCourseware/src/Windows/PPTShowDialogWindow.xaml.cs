/*
 * Dialog window that removes itself from the Alt+Tab list once it has loaded.
 */
using System.Windows;
using System.Windows.Controls;

namespace Com.Zenvelin.Courseware.Windows
{
    /// <summary>
    /// PPTShowDialogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PPTShowDialogWindow : Window
    {
        public PPTShowDialogWindow()
        {
            InitializeComponent();
            Loaded += PPTShowDialogWindow_Loaded;
        }

        private void PPTShowDialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The window handle exists only after the window has been shown, which is why this
            // runs in Loaded rather than in the constructor.
            var source = PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;
            Com.Zenvelin.Utils.WindowUtil.HideOnAltTab(source.Handle);
        }
    }
}
