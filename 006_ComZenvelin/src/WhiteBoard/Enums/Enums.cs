/*
 * Defines the whiteboard's shared enums: editing modes for class tools, the MenuType bit flags
 * that say which menu items an element offers, resource download states, and the pointer, pen,
 * eraser and lasso tools.
 */
namespace Com.Zenvelin.WhiteBoard.Enums
{
    /// <summary>
    /// Default is 0, the value an unset mode field holds.
    /// </summary>
    public enum ClassToolEditMode
    {
        Default,
        Handwriting,
        Penwriting,
        KeyboardInput
    }

    /// <summary>
    /// The shared buttons each take one bit, from 0x1 to 0x80_0000, and the converters test them as
    /// a mask, so a flag's bit position decides whether it counts as highest or lowest. Aliases
    /// give one bit several names, so ToString on such a value may return any of those names.
    /// </summary>
    public enum MenuType
    {
        CanPie = 0x08_0000,
        Can2DLine = 0x04_0000,
        Can3DStretch = 0x02_0000,
        Can3DRotate = 0x01_0000,
        Can3DFill = 0x00_8000,
        Can3DExpand = 0x00_4000,
        Can3DFold = 0x00_2000,
        Separator = 0x00_1000,


        CanClassToolEdit = 0x00_0800,
        CanPaintBrush = 0x00_0400,
        CanKeyInput = 0x00_0200,
        CanRoate = 0x00_0100,
        CanBring = 0x00_0080,
        CanEdit = 0x00_0040,
        CanColor = 0x00_0020,
        CanSelAll = 0x00_0010,
        CanCopy = 0x00_0008,
        CanClone = 0x00_0004,
        CanPaste = 0x00_0002,
        CanDelete = 0x00_0001,
        CanNone = 0x00_0000,
        /// <summary>
        /// Sets all 24 low bits: every flag from CanDelete through CanPie plus Separator, but none
        /// of the flags from image upward.
        /// </summary>
        CanAll = 0xFF_FFFF,

        // items of an atom's own menu beyond the shared buttons
        image = 0x0100_0000,
        ScreenShot = 0x0200_0000,
        CanMove = 0x0400_0000,
        CanResize = 0x0800_0000,
        WebShape = 0x1000_0000,
        Hanzi = 0x2000_0000,
        // set with a full-screen menu; every other flag is below it
        IsFullScreen = 0x4000_0000,

        // the names the shapes and cards give the shared buttons
        ALL = CanAll,
        Null = CanNone,
        CanRotate = CanRoate,
        Delete = CanDelete,
        RemoveAble = CanDelete,
        Clear = CanDelete,
        Select = CanSelAll,
        Selete = CanSelAll,
        Slector = CanSelAll,
        AttrOnly = CanColor,
        Attribute = CanColor,
        Reset = CanEdit,
        Recovery = CanEdit,
        Undo = CanEdit,
        Redo = CanEdit,
        Shade = CanPie,
        TopCenter = Can2DLine,
        TopLeft = Can2DLine,
        TopRight = Can2DLine,
        BottomCenter = Can2DLine,
        BottomLeft = Can2DLine,
        BottomRight = Can2DLine,
        Left = Can2DLine,
        Right = Can2DLine,
        AI_SOLIDGEOMETRY = Can3DExpand,
        ANIMATION = Can3DFold
    }

    public enum ResourcesStatus
    {
        /// <summary>
        /// NeedDownloaded is 0, so it is what an unset status holds.
        /// </summary>
        NeedDownloaded,
        Downloaded,
        NeedUpdate,
    }

    /// <summary>
    /// 工具类型
    /// </summary>
    public enum ToolType
    {
        /// <summary>
        /// 空
        /// </summary>
        Pointer,
        /// <summary>
        /// 画笔
        /// </summary>
        Pen,
        /// <summary>
        /// 橡皮
        /// </summary>
        Eraser,
        /// <summary>
        /// 套索
        /// </summary>
        Lasso
    }
}
