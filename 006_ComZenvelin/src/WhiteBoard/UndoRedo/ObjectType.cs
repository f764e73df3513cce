/*
 * Marks whether an undo record concerns a whole page or one atom.
 */
using Com.Zenvelin.MateFiles.Pages;

namespace Com.Zenvelin.WhiteBoard.UndoRedo
{
    public enum ObjectType
    {
        Page,
        Atom
    }
}
