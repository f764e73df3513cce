/*
 * Pairs own and sub IP strings with a SetIPSourceType, which is written by name and is None by
 * default.
 */
using MateLuncher.Data.SCH;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.UClass
{
    public class UClassBindModel
    {
        public string OwnIP { get; set; }
        public string SubIP { get; set; }
        [JsonConverter(typeof(StringEnumConverter))]
        public SetIPSourceType SetIPSourceType { get; set; } = SetIPSourceType.None;
    }
}
