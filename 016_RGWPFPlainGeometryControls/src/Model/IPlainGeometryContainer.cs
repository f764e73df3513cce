using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Model
{
    /// <summary>
    /// What holds a plane shape on the board (a whiteboard card): the shape, its place among its
    /// siblings and the card's transform.
    /// </summary>
    public interface IPlainGeometryContainer
    {
        IBasePlainGeometry Geometry { get; }

        int Index { get; }

        Matrix Matrix { get; }
    }
}
