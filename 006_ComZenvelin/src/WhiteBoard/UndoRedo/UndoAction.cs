using Com.Zenvelin.MateFiles.Pages;

namespace Com.Zenvelin.WhiteBoard.UndoRedo
{
    /// <summary>
    /// none is -1, so add starts at 0 and each later value follows in order. Inserting a new entry
    /// in the middle shifts the numbers after it.
    /// </summary>
    public enum ActionType { none = -1, add, delete, update, insert, move, Eraser, DeleteList, AddList, batch, clean, multiDelete, clear};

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
