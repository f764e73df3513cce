using Com.Zenvelin.WhiteBoard.UndoRedo;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Com.Zenvelin.Mate.Msgs
{
    /// <summary>
    /// Several shape edits of one page in one message: {"type":"batch", "operations":[shape
    /// message, ...]}, sent with the Shape command type; TextMsgConverter knows it by its type.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class BatchMsg : ShapeMsg
    {
        [JsonProperty("operations")]
        private List<ShapeMsg> operations = new List<ShapeMsg>();

        public List<ShapeMsg> Operations { get => operations; }

        public BatchMsg()
        {
            ActionType = ActionType.batch;
        }
    }
}
