/*
 * Reports an IP address with an on or off state. The state serializes as "off" or "on", and an
 * unset state is off because off is the zero member.
 */
using MateLuncher.Data.Converter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.Plugin
{
    public class OnLineModel
    {
        /// <summary>
        /// IP地址
        /// </summary>
        public string IPAddress { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public OnLineState State { get; set; }
    }

    public enum OnLineState
    {
        off,
        on,
    }
}
