/*
 * Requests one SCH operation, written by name. An unset request carries None, the zero member.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.SCH
{
    public class SCHOperationModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public SCHOperationType SCHOperation { get; set; }
    }
    /// <summary>
    /// SCH执行操作
    /// </summary>
    public enum SCHOperationType
    {
        None,
        OpenGuideWindow,
        PlayScreen,
    }
}
