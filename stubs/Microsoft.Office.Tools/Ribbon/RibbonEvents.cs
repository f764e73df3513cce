// Stands in for the ribbon event types of Microsoft.Office.Tools.Ribbon (the VSTO runtime): a
// control's Click and a ribbon's Load.
namespace Microsoft.Office.Tools.Ribbon
{
    using System;

    public class RibbonControlEventArgs : EventArgs
    {
    }

    public class RibbonUIEventArgs : EventArgs
    {
    }

    public delegate void RibbonControlEventHandler(object sender, RibbonControlEventArgs e);

    public delegate void RibbonUIEventHandler(object sender, RibbonUIEventArgs e);
}
