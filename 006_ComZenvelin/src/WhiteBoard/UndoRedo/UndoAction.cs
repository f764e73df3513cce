using Com.Zenvelin.MateFiles.Pages;

namespace Com.Zenvelin.WhiteBoard.UndoRedo
{
    /// <summary>
    /// none is -1, so add starts at 0 and each later value follows in order. Inserting a new entry
    /// in the middle shifts the numbers after it.
    /// </summary>
    public enum ActionType { none = -1, add, delete, update, insert, move, Eraser, DeleteList, AddList, batch, clean, multiDelete, clear,
        // the names the sync messages carry: the first five are the same actions as above, so a
        // remote edit is carried out by CloudOpera like a local one (SetIdx moves to NewIdx); a
        // "batch" message adds many shapes; the rest get values of their own
        Add = add, Delete = delete, Update = update, Insert = insert, SetIdx = move,
        AddMany = batch, DeleteAsId = clear + 1, DeleteSpecial, SetAll, Undo, Redo, EraserPaint, Delete_Brush, CleanSlide };

    /// <summary>
    /// Holds the state before and after an action, so undo restores the before object and redo the
    /// after object.
    /// </summary>
    public interface IUndoData
    {
        object OBeforeObject { get; set; }
        object OAfterObject { get; set; }
    }
}
