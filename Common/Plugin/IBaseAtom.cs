using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// An item placed on a whiteboard page: the cards of RG.WPF.Chinese/English/Letter and the
    /// whiteboard's own atoms (MateFiles IAtom) are moved, selected, scaled and copied through it.
    /// </summary>
    public interface IBaseAtom
    {
        string Id { get; set; }

        string Name { get; }

        double Width { get; set; }

        double Height { get; set; }

        /// <summary>
        /// Top-left corner on the page.
        /// </summary>
        Point Location { get; set; }

        /// <summary>
        /// Bounds on the page.
        /// </summary>
        Rect Bound { get; }

        Thickness MarginBound { get; }

        bool IsSelected { get; set; }

        /// <summary>
        /// Changed since it was last saved.
        /// </summary>
        bool Dirty { get; set; }

        Matrix ScaleMatrix { get; set; }

        bool Resizable { get; }

        bool KeepScale { get; }

        bool CanRotate { get; }

        bool CanTransPoint { get; }

        double Rotate { get; set; }

        IBaseAtom Clone();

        /// <summary>
        /// A hit code for the point (-1 when the point misses the item).
        /// </summary>
        int HitShape(Point point);

        /// <summary>
        /// Moves or resizes to the new bounds; index tells which handle drove it.
        /// </summary>
        void MoveTo(Rect newRect, int index = 0);
    }
}
