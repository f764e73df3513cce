// Stands in for Microsoft.Office.Core.RibbonControlSize (Office's shared type library, office.dll):
// how large a ribbon control is drawn.
namespace Microsoft.Office.Core
{
    public enum RibbonControlSize
    {
        RibbonControlSizeRegular = 0,
        RibbonControlSizeLarge = 1
    }
}
