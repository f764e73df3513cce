// Event-bus ids the whiteboard sends. The numbers follow the ids the files already use as
// literals: 101 page added and 102 page removed (005 FileListControl), 103 current page, 105 a
// batch of pages, 106 shape updated (undo replay), 107 thumbnail/files to upload, 110 shape
// added, 111 inserted, 112 deleted, 113 a card's own step, 115 a batch of shapes, 18 and 130 the
// module events 005 EditControl registers (ShowGestureEventId, OneStrokeChangedEventId).
namespace Com.Zenvelin.Plugin
{
    /// <summary>
    /// Ids of the ShapeEventData sent for a local atom change (WhiteBoardCanvas.UpdateAtom,
    /// OperaAtoms, AddErasorUndo); the same numbers the undo replay sends for add, insert, delete
    /// and update.
    /// </summary>
    public static class UpdateAtomEvents
    {
        public const long Default = 110;
        public const long UpdateAtomInsert = 111;
        public const long UpdateAtomDelete = 112;
        public const long UpdateAtomUpdate = 106;
        /// <summary>
        /// Layer change (ActionType.move). No literal in the folders gives its number; 108 is free
        /// in the whiteboard's 101-119 range.
        /// </summary>
        public const long UpdateAtomMove = 108;
    }
}

namespace Com.Zenvelin.WhiteBoard
{
    using Com.Zenvelin.Plugin;

    public static class PageUpdateType
    {
        public const long PAGE_ADD = 101;
        public const long PAGE_REMOVE = 102;
    }

    public static class ShapeUpdateType
    {
        /// <summary>
        /// A class tool card added (CloudUpdate); an add like any other.
        /// </summary>
        public const long SHAPE_ADD = UpdateAtomEvents.Default;
    }

    public static class PPTInteractionEventConstants
    {
        /// <summary>
        /// A new ink stroke on the board; it is stored and uploaded like any added shape.
        /// </summary>
        public const long GET_ATOM_WHITEBOARD = UpdateAtomEvents.Default;
    }

    public enum MsgType : long
    {
        /// <summary>
        /// Page colour changed; sent with the page, before the recoloured shapes. 104 is free in
        /// the whiteboard's range.
        /// </summary>
        PageBackGroundChange = 104,
        ShapeChange = UpdateAtomEvents.UpdateAtomUpdate,
        /// <summary>
        /// Files to upload (UpFiles id -> local file), as the thumbnail message 107.
        /// </summary>
        FileUploadNotify = 107,
        ShapeAdd = UpdateAtomEvents.Default,
    }

    public enum WhiteBoardEventTypes : long
    {
        /// <summary>
        /// A 3D card's own step, the id the plain cards' Upload sends (113).
        /// </summary>
        SolidGeometryChange = 113,
    }

    public enum ComentTriggerEvent : long
    {
        /// <summary>
        /// The annotations of an atom follow its layer change.
        /// </summary>
        AtomMoveLayer = UpdateAtomEvents.UpdateAtomMove,
    }

    public enum SysEventType
    {
        /// <summary>
        /// The "oneStroke" notice 005 EditControl handles on id 18 (ShowGestureHandler).
        /// </summary>
        RockerInit = 18,
    }

    public enum PenSettingEventType
    {
        /// <summary>
        /// One-stroke shapes switched on or off; 005 EditControl passes it on (id 130).
        /// </summary>
        Checked = 130,
    }

    /// <summary>
    /// Hit codes of a card (IBaseAtom.HitShape) and the index MoveTo gets.
    /// </summary>
    public enum ShapeControlType
    {
        /// <summary>
        /// The whole card is under the pointer (HanziCard returns the same 10).
        /// </summary>
        RemovePoint = 10,
        /// <summary>
        /// A move of the whole card (MoveTo treats 11 as a move).
        /// </summary>
        BorderMove = 11,
    }
}
