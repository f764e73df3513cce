//构件的移动类型
namespace Com.Zenvelin.MateFiles.Pages.Events
{

    /// <summary>
    /// Phases of one drag. MoveStart and MovedEnd bracket any number of Moving steps.
    /// </summary>
    public enum MoveType
    {
        /// <summary>
        /// 移动开始
        /// </summary>
        MoveStart = 0,
        /// <summary>
        /// 正在移动
        /// </summary>
        Moving = 1,
        /// <summary>
        /// 移动结束
        /// </summary>
        MovedEnd = 2,
    }
}
