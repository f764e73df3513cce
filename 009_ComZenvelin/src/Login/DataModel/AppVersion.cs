using Newtonsoft.Json;

namespace Com.Zenvelin.Login.DataModel
{
    /// <summary>
    /// A version of the program on the server (/service-file/appFile/getLatestVersion).
    /// </summary>
    public class AppVersion
    {
        [JsonProperty("appVersion")]
        public string Version { get; set; }

        /// <summary>
        /// Where the update package is downloaded from.
        /// </summary>
        [JsonProperty("fileUrl")]
        public string Url { get; set; }

        /// <summary>
        /// The downloaded package on this machine.
        /// </summary>
        [JsonIgnore]
        public string FullName { get; set; }
    }
}
