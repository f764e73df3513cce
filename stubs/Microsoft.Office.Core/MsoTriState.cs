// Stands in for Microsoft.Office.Core.MsoTriState (Office's shared type library, office.dll):
// Office's true/false value, with the numbers Office gives them.
namespace Microsoft.Office.Core
{
    public enum MsoTriState
    {
        msoTrue = -1,
        msoFalse = 0
    }
}
