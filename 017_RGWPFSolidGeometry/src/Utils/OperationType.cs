using RG.WPF.SolidGeometry.Controls;
using System.Windows.Media.Media3D;
using RG.WPF.SolidGeometry.Constans;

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
        Unfold,
        /// <summary>
        /// The whiteboard's name for Unfold.
        /// </summary>
        expand = Unfold
    }
}
