using RG.WPF.Toolkit.StylusplugIn;
using System.Windows.Controls.Primitives;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// A toggle button whose pen presses are handed to the ink surface (InkPassThroughProcess);
    /// the whiteboard toggles it for a tap.
    /// </summary>
    public class StylusPlugInToggleButton : ToggleButton
    {
        public StylusPlugInToggleButton()
        {
            PassThrough = new InkPassThroughProcess();
            StylusPlugIns.Add(PassThrough);
        }

        internal InkPassThroughProcess PassThrough { get; private set; }
    }
}
