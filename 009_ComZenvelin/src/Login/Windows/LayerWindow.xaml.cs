/*
 * Window that, once loaded, passes its native handle to WindowUtil.HideOnAltTab. The handle is
 * read in Loaded because the HwndSource exists by then.
 */
using Com.Zenvelin.Utils;
using System.Windows;

namespace Com.Zenvelin.Login.Windows
{
   public partial class LayerWindow:Window
    {
        public LayerWindow()
            : base()
        {
            InitializeComponent();
            this.Loaded += new System.Windows.RoutedEventHandler(PPTShowDialogWindow_Loaded);
        }

        void PPTShowDialogWindow_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            var pa = System.Windows.PresentationSource.FromVisual(this) as System.Windows.Interop.HwndSource;

            WindowUtil.HideOnAltTab(pa.Handle);
        }
    }
}
