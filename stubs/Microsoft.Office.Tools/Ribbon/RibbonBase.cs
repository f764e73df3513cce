// Stands in for Microsoft.Office.Tools.Ribbon.RibbonBase, RibbonFactory and RibbonCollectionBase
// (the VSTO runtime): a ribbon made through a factory, the factory that makes its controls and
// keeps the ribbons made on it, and the add-in's collection that finds a ribbon by its class.
// The host loads and closes a ribbon with PerformLoad and PerformClose.
namespace Microsoft.Office.Tools.Ribbon
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    public class RibbonFactory
    {
        internal readonly List<RibbonBase> Ribbons = new List<RibbonBase>();

        public RibbonTab CreateRibbonTab()
        {
            return new RibbonTab();
        }

        public RibbonGroup CreateRibbonGroup()
        {
            return new RibbonGroup();
        }

        public RibbonButton CreateRibbonButton()
        {
            return new RibbonButton();
        }

        public RibbonMenu CreateRibbonMenu()
        {
            return new RibbonMenu();
        }
    }

    public class RibbonBase : Component
    {
        protected RibbonBase(RibbonFactory factory)
        {
            Factory = factory;
            factory.Ribbons.Add(this);
        }

        public RibbonFactory Factory { get; }

        public string Name { get; set; }

        /// <summary>
        /// The host window type the ribbon belongs to, e.g. "Microsoft.PowerPoint.Presentation".
        /// </summary>
        public string RibbonType { get; set; }

        public IList<RibbonTab> Tabs { get; } = new List<RibbonTab>();

        public event RibbonUIEventHandler Load;

        public event EventHandler Close;

        /// <summary>
        /// The stand-in draws no ribbon, so there is no layout to hold back or redo.
        /// </summary>
        public void SuspendLayout()
        {
        }

        public void ResumeLayout(bool performLayout)
        {
        }

        public void PerformLoad()
        {
            Load?.Invoke(this, new RibbonUIEventArgs());
        }

        public void PerformClose()
        {
            Close?.Invoke(this, EventArgs.Empty);
        }
    }

    public class RibbonCollectionBase
    {
        readonly RibbonFactory factory;

        protected RibbonCollectionBase(RibbonFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// The first ribbon of class T made on this collection's factory, or null before one is.
        /// </summary>
        protected T GetRibbon<T>() where T : RibbonBase
        {
            return factory.Ribbons.OfType<T>().FirstOrDefault();
        }
    }
}
