using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Com.Zenvelin.Courseware
{
    /// <summary>
    /// What a courseware message asks of the PowerPoint add-in (sent by name).
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RequestType
    {
        /// <summary>be ready: this file is on its way</summary>
        Active,
        /// <summary>show this file</summary>
        RequestPlay,
    }
}
