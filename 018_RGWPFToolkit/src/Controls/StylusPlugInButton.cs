using RG.WPF.Toolkit.Controls.Helper;
using RG.WPF.Toolkit.StylusplugIn;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// A button that also works under an ink surface: a pen press on it is handed to the ink
    /// surface (InkPassThroughProcess), which runs InvokeAction for a tap. Mouse and touch
    /// clicks go the ordinary way. A button given no content shows its ControlsHelper.Iconfont
    /// glyph.
    /// </summary>
    public class StylusPlugInButton : Button
    {
        public StylusPlugInButton()
        {
            PassThrough = new InkPassThroughProcess();
            StylusPlugIns.Add(PassThrough);
            SetBinding(ContentProperty, new Binding { Path = new PropertyPath(ControlsHelper.IconfontProperty), RelativeSource = RelativeSource.Self });
        }

        /// <summary>
        /// What a pen tap passed through the ink surface does.
        /// </summary>
        public Action InvokeAction { get; set; }

        internal InkPassThroughProcess PassThrough { get; private set; }
    }
}
