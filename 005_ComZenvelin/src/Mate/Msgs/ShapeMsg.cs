/*
 * Records an action on one shape of a page under the Shape command type; the shape id and the
 * action name form KeyId, and Clone copies by a JSON round trip.
 */
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.Mate.Msgs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ShapeMsg : FileBaseMsg
    {
        public override string Id => ShapeId;

        /// <summary>
        /// Not marked JsonProperty, so it is never sent and a Clone always gets false.
        /// </summary>
        public bool IsTemp
        {
            get; set;
        } = false;

        [JsonProperty("shapeId")]
        public string ShapeId { get; set; }

        [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
        private ActionType actionType;
        public ActionType ActionType { get => actionType; set => actionType = value; }

        [JsonProperty("shapeIdx")]
        private int shapeIdx = -1;
        public int ShapeIdx { get => shapeIdx; set => shapeIdx = value; }
        public override string KeyId => ShapeId + ActionType.ToString();

        public ShapeMsg()
        {
            CommandType = MqttType.Shape;
        }
        public ShapeMsg(string pageId) : this()
        {
            PageId = pageId;
        }

        public ShapeMsg(IAtom atom, string pageId) : this(pageId)
        {
            // A null atom leaves ShapeId and Tag null, so KeyId is just the action name.
            if (atom != null)
                ShapeId = atom.Id;
            Tag = atom;
        }

        /// <summary>
        /// Serializes only members marked JsonProperty, because the class opts in.
        /// </summary>
        public override string GetJsonText()
        {
            return JsonConvert.SerializeObject(this);
        }

        public override TextMsg Clone()
        {
            return JsonConvert.DeserializeObject<ShapeMsg>(JsonConvert.SerializeObject(this));
        }
    }
}
