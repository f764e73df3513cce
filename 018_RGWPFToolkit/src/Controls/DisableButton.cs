using System.Windows.Controls;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// A toolbar button: behaves and looks as a Button (it takes the Button style).
    /// </summary>
    public class DisableButton : Button
    {
    }
}
