/*
 * Describes a change to one page's attributes under the PageAttr command type. The constructors
 * chain from the (slidePage, pageId) form down to the parameterless one, so every instance gets
 * PageAttr, the owner, and the current file's id and version. TextMsgConverter has no PageAttr
 * case, so such JSON is read back as a plain TextMsg and these fields are lost.
 */
using Com.Zenvelin.MQTTInteraction.Model;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;

namespace Com.Zenvelin.Mate.Msgs
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PageAttrMsg : FileBaseMsg
    {
        [JsonProperty("propertyName", DefaultValueHandling = DefaultValueHandling.Ignore)]
        private string propertyName;

        [JsonProperty("propertyValue", DefaultValueHandling = DefaultValueHandling.Ignore)]
        private string propertyValue;

        [JsonProperty("removeKeys", DefaultValueHandling = DefaultValueHandling.Ignore, NullValueHandling = NullValueHandling.Ignore)]
        private List<dynamic> removeKeys;

        public override string Id => PageId;

        /// <summary>
        /// Joins the page id and the action name, e.g. page "p1" with SetLandscape gives
        /// "p1SetLandscape", so different actions on one page get distinct keys.
        /// </summary>
        public override string KeyId => PageId + actionType.ToString();

        public PageAction PageAction { get => actionType; set => actionType = value; }

        public string PropertyName { get => propertyName; set => propertyName = value; }
        public string PropertyValue { get => propertyValue; set => propertyValue = value; }
        public List<dynamic> RemoveKeys { get => removeKeys; set => removeKeys = value; }

        [JsonProperty("type"), JsonConverter(typeof(StringEnumConverter))]
        private PageAction actionType = PageAction.SetLandscape;

        public PageAttrMsg()
        {
            CommandType = MqttType.PageAttr;
        }

        public PageAttrMsg(string pageId) : this()
        {
            PageId = pageId;
        }

        public PageAttrMsg(dynamic slidePage, string pageId) : this(pageId)
        {
            Tag = slidePage;
        }
    }
}
