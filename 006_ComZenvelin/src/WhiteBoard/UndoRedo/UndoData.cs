/*
 * Stores two untyped objects behind the IUndoData interface: the object before an operation and
 * the object after it. Either one stays null until it is set.
 */
namespace Com.Zenvelin.WhiteBoard.UndoRedo
{
    /// <summary>
    /// 撤销数据基类
    /// </summary>
    public class UndoData : IUndoData
    {
        /// <summary>
        /// 操作前的对象
        /// </summary>
        private object beforeObject;
        /// <summary>
        /// 操作后的对象
        /// </summary>
        private object afterObject;

        public object OBeforeObject { get => beforeObject; set => beforeObject = value; }
        public object OAfterObject { get => afterObject; set => afterObject = value; }
    }
}
