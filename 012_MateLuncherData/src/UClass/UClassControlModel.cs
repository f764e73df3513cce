/*
 * Carries a UClass control command by name plus a free-text parameter, and SIMControlModel reuses
 * the same enum. None is the zero member, so an unset control goes out as "None".
 */
using MateLuncher.Data.Converter;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.UClass
{
    public class UClassControlModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public UClassControlType Control { get; set; }

        public string Parameter { get; set; }
    }
    /// <summary>
    /// UClass控制类型
    /// </summary>
    public enum UClassControlType
    {
        None,
        Open,
        Exit,
        QuitUClass,
        /// <summary>
        /// 控制触屏
        /// </summary>
        TouchControl,
    }
}
