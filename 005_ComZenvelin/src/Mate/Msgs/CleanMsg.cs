/*
 * Builds a message that asks for a page of a file to be cleared, sent under the shape command
 * type.
 */
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.Mate.Msgs
{
    public class CleanMsg : TextMsg
    {
        [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
        public ActionType ActionType
        {
            get { return actionType; }
            set { actionType = value; }
        }

        [JsonProperty("fileId")]
        public string FileId { get; set; }

        [JsonProperty("pageId")]
        public string PageId { get; set; }

        /// <summary>
        /// The action defaults to CleanSlide and is written as a string under "type".
        /// </summary>
        private ActionType actionType = ActionType.CleanSlide;
        public CleanMsg(string fileId, string pageId)
        {
            FileId = fileId;
            PageId = pageId;
            // Because the command type is Shape, TextMsgConverter reads this JSON back as a
            // ShapeMsg, or as a BatchMsg if "type" is written as "batch".
            CommandType = Com.Zenvelin.MQTTInteraction.Model.MqttType.Shape;
        }

    }
}
