using Com.Zenvelin.Constant;
using System.Windows.Input.StylusPlugIns;

namespace RG.WPF.Toolkit.StylusplugIn
{
    /// <summary>
    /// A stylus plug-in that hands a pen press on its control through to the ink surface: it
    /// records the control as Constants.StylusPlugInObject, and the ink surface takes a short
    /// stroke there as a tap on it (which runs the control's InvokeAction). Runs on the pen thread.
    /// </summary>
    public class InkPassThroughProcess : StylusPlugIn
    {
        protected override void OnStylusDown(RawStylusInput rawStylusInput)
        {
            base.OnStylusDown(rawStylusInput);
            Constants.StylusPlugInObject = this.Element;
        }
    }
}
