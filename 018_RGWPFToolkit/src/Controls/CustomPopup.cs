using System.Windows;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// A toolbar popup. LostFocusClose marks it as one its host closes when the user presses
    /// anywhere outside it.
    /// </summary>
    public class CustomPopup : PopupEx
    {
        public static readonly DependencyProperty LostFocusCloseProperty =
            DependencyProperty.Register(nameof(LostFocusClose), typeof(bool), typeof(CustomPopup), new PropertyMetadata(true));

        public bool LostFocusClose
        {
            get { return (bool)GetValue(LostFocusCloseProperty); }
            set { SetValue(LostFocusCloseProperty, value); }
        }
    }
}
