using RG.WPF.SolidGeometry.Controls;
using System.Windows.Media.Media3D;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Display;

namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// Kinds of user step recorded for undo and redo.
    /// </summary>
    public enum OperationType
    {
        Stretch,
        Rotate,
        Fill,
        Unfold
    }
}
