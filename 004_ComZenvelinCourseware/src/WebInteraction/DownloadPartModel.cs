using System.Collections.Generic;

namespace Com.Zenvelin.Courseware.WebInteraction
{
    /// <summary>
    /// One chunked download: the chunks still to ask for, those asked for and not yet answered,
    /// the target file and the folder of the finished parts.
    /// </summary>
    public class DownloadPartModel
    {
        /// <summary>
        /// At most this many chunks are asked for at once.
        /// </summary>
        public int MaxActiveNum = 6;

        public readonly List<object> CurDownloadObjs = new List<object>();

        internal List<DownChunkModel> Chunks { get; } = new List<DownChunkModel>();

        public string FileName { get; set; }

        public string PartDir { get; set; }

        public override string ToString()
        {
            return string.Format("[FileName = {0}, ChunksCount = {1}]", FileName, Chunks.Count);
        }
    }
}
