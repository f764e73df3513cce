/*
 * Holds a video source both as text and as an integer.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.SIM
{
    /// <summary>
    /// 视频源模型
    /// </summary>
    public class VideoSourceModel
    {
        public string source_str { get; set; }
        public int source { get; set; }

        /// <summary>
        /// Sets only the text, so source stays 0 until it is assigned.
        /// </summary>
        public VideoSourceModel(string source_)
        {
            source_str = source_;
        }
    }
}
