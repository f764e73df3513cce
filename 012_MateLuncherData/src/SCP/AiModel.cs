/*
 * A start or stop switch whose enum type itself forces name serialization as "start" or "stop".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCP
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AiModel
    {
        start, stop
    }
}
