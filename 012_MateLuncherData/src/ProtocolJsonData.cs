/*
 * Generic message envelope made of a numeric id, a command, a typed params payload, an optional
 * status and a reason. Each member maps to a lowercase JSON key. ToString produces compact JSON
 * and drops null members, so an unset Status or Reason, or a null Params, is left out.
 */
using MateLuncher.Data.Converter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data
{
    public class ProtocolJsonData<T>
    {
        [JsonProperty(PropertyName = "id")]
        public int Id { get; set; }

        [JsonProperty(PropertyName = "cmd")]
        [JsonConverter(typeof(CmdDataTypeConverter))]
        public CmdDataType Cmd { get; set; }

        [JsonProperty(PropertyName = "params")]
        public T Params { get; set; }

        /// <summary>
        /// Status is nullable so that a message without one omits the key instead of sending
        /// "none".
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "status")]
        public DataState? Status { get; set; }

        [JsonProperty(PropertyName = "reason")]
        public string Reason { get; set; }

        /// <summary>
        /// Id is an int and so is always written, even as 0, because only null values are skipped.
        /// </summary>
        override public string ToString()
        {
            var settings = new JsonSerializerSettings
            {
                NullValueHandling = NullValueHandling.Ignore,
            };
            return JsonConvert.SerializeObject(this, Formatting.None, settings);
        }
    }
}
