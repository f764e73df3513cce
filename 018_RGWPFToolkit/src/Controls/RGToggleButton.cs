using System.Windows.Controls.Primitives;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// An on/off switch; it takes the ToggleButton style.
    /// </summary>
    public class RGToggleButton : ToggleButton
    {
    }
}
