/*
 * Carries one RTSP stream URL as a plain string field named url.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.SIM
{
    /// <summary>
    /// RTSP码流地址模型
    /// </summary>
    public class RTSPUrlModel
    {
        public string url { get; set; }
    }
}
