using RG.WPF.Toolkit.StylusplugIn;
using System;
using System.Windows.Controls;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// A button that also works under an ink surface: a pen press on it is handed to the ink
    /// surface (InkPassThroughProcess), which runs InvokeAction for a tap. Mouse and touch
    /// clicks go the ordinary way.
    /// </summary>
    public class StylusPlugInButton : Button
    {
        public StylusPlugInButton()
        {
            PassThrough = new InkPassThroughProcess();
            StylusPlugIns.Add(PassThrough);
        }

        /// <summary>
        /// What a pen tap passed through the ink surface does.
        /// </summary>
        public Action InvokeAction { get; set; }

        internal InkPassThroughProcess PassThrough { get; private set; }
    }
}
