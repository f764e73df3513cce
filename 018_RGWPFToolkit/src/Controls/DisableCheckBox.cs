using System.Windows.Controls;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// A toolbar check box (a menu button that stays pressed while its menu is open); it takes
    /// the CheckBox style.
    /// </summary>
    public class DisableCheckBox : CheckBox
    {
    }
}
