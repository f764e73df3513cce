/*
 * Sends a UClassControlType value by name, reusing the UClass control enum rather than a
 * SIM-specific one.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using MateLuncher.Data.UClass;

namespace MateLuncher.Data.SIM
{
    /// <summary>
    /// SIMC控制模型
    /// </summary>
    public class SIMControlModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public UClassControlType Control { get; set; }
    }
}
