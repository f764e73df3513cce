using System.Windows;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// The pen settings pinned as a floating window (PenSettingControl's pin button opens it over
    /// the popup). Its DataContext is the canvas the settings edit; inside it the panel offers
    /// close instead of pin.
    /// </summary>
    public partial class PenSettingWindow : Window
    {
        public PenSettingWindow()
        {
            InitializeComponent();
            penSettingControl.BtnZhiDing.Visibility = Visibility.Collapsed;
            penSettingControl.BtnClose.Visibility = Visibility.Visible;
        }
    }
}
