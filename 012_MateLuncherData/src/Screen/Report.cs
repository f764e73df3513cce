/*
 * Reports a download's status, written by name, and its integer percent, along with the file type,
 * link and MD5.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MateLuncher.Data.Screen
{
    public class ReportModel
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public DownloadStatus downloadstatus { get; set; }
        public int percent { get; set; }
        public string filetype { get; set; }
        public string href { get; set; }
        public string md5 { get; set; }
    }
    /// <summary>
    /// completed is the zero member, so an unset status serializes as "completed".
    /// </summary>
    public enum DownloadStatus
    {
        completed,
        downloading,
        failed
    }
}
