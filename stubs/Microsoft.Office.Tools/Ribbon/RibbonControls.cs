// Stands in for the ribbon controls of Microsoft.Office.Tools.Ribbon (the VSTO runtime): tab,
// group, button and menu, holding what the add-in sets on them. The host clicks a button with
// PerformClick.
namespace Microsoft.Office.Tools.Ribbon
{
    using System.Collections.Generic;
    using System.Drawing;
    using Microsoft.Office.Core;

    public class RibbonComponent
    {
        public string Name { get; set; }

        public string Label { get; set; }

        public bool Visible { get; set; } = true;

        /// <summary>
        /// The stand-in draws no ribbon, so there is no layout to hold back or redo.
        /// </summary>
        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLayout()
        {
        }
    }

    public class RibbonTab : RibbonComponent
    {
        public IList<RibbonGroup> Groups { get; } = new List<RibbonGroup>();
    }

    public class RibbonGroup : RibbonComponent
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }

    public class RibbonControl : RibbonComponent
    {
        public RibbonControlSize ControlSize { get; set; }

        public Image Image { get; set; }

        public bool ShowImage { get; set; }

        public string ScreenTip { get; set; }

        public string SuperTip { get; set; }
    }

    public class RibbonButton : RibbonControl
    {
        public event RibbonControlEventHandler Click;

        public void PerformClick()
        {
            Click?.Invoke(this, new RibbonControlEventArgs());
        }
    }

    public class RibbonMenu : RibbonControl
    {
        public IList<RibbonControl> Items { get; } = new List<RibbonControl>();
    }
}
