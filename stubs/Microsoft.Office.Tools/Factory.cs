// Stands in for Microsoft.Office.Tools.Factory (the VSTO runtime): the object the host hands an
// add-in, from which the add-in's ribbons and ribbon collection get their one RibbonFactory.
namespace Microsoft.Office.Tools
{
    using Microsoft.Office.Tools.Ribbon;

    public class Factory
    {
        readonly RibbonFactory ribbonFactory = new RibbonFactory();

        public RibbonFactory GetRibbonFactory()
        {
            return ribbonFactory;
        }
    }
}
