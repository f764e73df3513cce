/*
 * Second envelope form. The non-generic base carries cmd, status, reason, an integer type, a pver
 * starting at 1 and a sequence number, and the generic subclass adds typed params. ToString
 * serializes the runtime object, so a subclass instance also writes params, and it drops nulls.
 */
using MateLuncher.Data.Converter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;

namespace MateLuncher.Data
{
    public class ScreenProtocolData<T> : ScreenProtocolDataBase
    {
        [JsonProperty(PropertyName = "params")]
        public T Params { get; set; }
    }

    public class ScreenProtocolDataBase
    {
        /// <summary>
        /// Unlike ProtocolJsonData, there is no id, and cmd goes through StringEnumConverter, so
        /// keeplive is written as "keeplive" rather than 1.
        /// </summary>
        [JsonProperty(PropertyName = "cmd")]
        [JsonConverter(typeof(StringEnumConverter))]
        public CmdDataType Cmd { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty(PropertyName = "status")]
        public DataState? Status { get; set; }

        [JsonProperty(PropertyName = "reason")]
        public string Reason { get; set; }

        [JsonProperty(PropertyName = "type")]
        public int Type { get; set; }

        /// <summary>
        /// pver and sequence have no JsonProperty, so their JSON keys are the C# names as written.
        /// </summary>
        public int pver { get; set; } = 1;

        public int sequence { get; set; }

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
