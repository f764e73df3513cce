/*
 * Records a page-level action in the current file, carrying the page's position and the ids to
 * delete, under the Page command type; TextMsgConverter turns Page JSON back into this class.
 */
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace Com.Zenvelin.Mate.Msgs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PageMsg : FileBaseMsg
    {
        public override string Id => PageId;

        public override string KeyId => PageId + actionType.ToString();

        [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
        private ActionType actionType;

        public ActionType ActionType { get => actionType; set => actionType = value; }

        [JsonProperty("pageIdx")]
        private int pageIdx = -1;

        public int PageIdx { get => pageIdx; set => pageIdx = value; }

        /// <summary>
        /// Starts as an empty list, so the JSON holds [] rather than null when nothing is deleted.
        /// </summary>
        [JsonProperty("deleteIds")]
        private List<string> deleteIds = new List<string>();
        public List<string> DeleteIds { get => deleteIds; set => deleteIds = value; }

        public PageMsg()
        {
            CommandType = MqttType.Page;
        }
        public PageMsg(string pageId) : this()
        {
            PageId = pageId;
        }

        public PageMsg(SlidePage slidePage) : this(slidePage.Id)
        {
            Tag = slidePage;
        }

        public override TextMsg Clone()
        {
            // Copies by a JSON round trip: only members marked JsonProperty carry over, and
            // anything else, such as UpFiles, is left as the parameterless constructor sets it.
            return JsonConvert.DeserializeObject<PageMsg>(JsonConvert.SerializeObject(this));
        }
    }
}
