/*
 * Describes undoable actions. UndoRedoObject records the kind of action, whether it touched a page
 * or a shape, that item's index, the affected object and an IUndoData payload. UndoRedoList is
 * itself an UndoRedoObject that keeps several entries in order, so a group of actions can be
 * stored as a single entry.
 */
using System.Collections.Generic;

namespace Com.Zenvelin.WhiteBoard.UndoRedo
{
    /// <summary>
    /// 撤销操作基类
    /// </summary>
    public class UndoRedoObject
    {
        /// <summary>
        /// 创建或者删除
        /// </summary>
        private ActionType eActionType;
        /// <summary>
        /// Page或者Shape
        /// </summary>
        private ObjectType eObjectType;
        /// <summary>
        /// 当eObjectType为EOT_PAGE时有意义
        /// 表示操作的页面在进行操作前的索引
        /// </summary>
        private int iPageIndex = -1;

        /// <summary>
        ///  当eObjectType为EOT_SHAPE时有意义
        /// 表示操作的对象在页面的的ArrayList中的位置（索引）
        /// </summary>
        private int iShapeIndex = -1;

        /// <summary>
        /// 操作的Shape对象或者Page对象
        /// </summary>
        private object oActionObject;

        /// <summary>
        /// 用于保存undo，redo信息
        /// </summary>
        private IUndoData oUndoRedoData;

        public ActionType EActionType { get => eActionType; set => eActionType = value; }
        public ObjectType EObjectType { get => eObjectType; set => eObjectType = value; }

        public bool IsInnerOperation { get; set; }

        /// <summary>
        /// Both indices start at -1, which means no position has been recorded.
        /// </summary>
        public int IPageIndex { get => iPageIndex; set => iPageIndex = value; }
        public int IShapeIndex { get => iShapeIndex; set => iShapeIndex = value; }
        public object OActionObject { get => oActionObject; set => oActionObject = value; }
        public IUndoData OUndoRedoData { get => oUndoRedoData; set => oUndoRedoData = value; }
    }

    /// <summary>
    /// 列表所有撤销操作
    /// </summary>
    public class UndoRedoList : UndoRedoObject
    {
        /// <summary>
        /// 存储撤销列表数据
        /// </summary>
        readonly List<UndoRedoObject> undoRedoObjects = new List<UndoRedoObject>(); // 存储撤销列表数据

        /// <summary>
        /// Returns the live list, so changes made through it alter this group directly; Add and
        /// Insert work on that same list.
        /// </summary>
        public List<UndoRedoObject> UndoRedoObjects => undoRedoObjects;
        public int Count { get => undoRedoObjects.Count; }

        public void Add(UndoRedoObject uro)
        {
            undoRedoObjects.Add(uro);
        }

        /// <summary>
        /// Insert follows List rules: index 0 puts the entry first, index Count appends it, and any
        /// index outside 0..Count throws ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, UndoRedoObject uro)
        {
            undoRedoObjects.Insert(index, uro);
        }
    }
}
