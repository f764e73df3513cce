/*
 * The kinds of page-level change an undo record can describe; none is zero.
 */
namespace Com.Zenvelin.WhiteBoard.UndoRedo
{
    public enum PageAction { none, set, multiset, unset, replace, SetLandscape }
}
