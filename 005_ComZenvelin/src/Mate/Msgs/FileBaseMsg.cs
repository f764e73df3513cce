/*
 * Base for file-scoped messages: the TextMsg constructor first sets the owner, then this one
 * stamps the current file's version and id, so callers only need to add page details.
 */
using Com.Zenvelin.MQTTInteraction.Model;
using Newtonsoft.Json;

namespace Com.Zenvelin.Mate.Msgs
{
    public class FileBaseMsg : TextMsg
    {
        [JsonProperty("fileVer")]
        private string fileVer;

        [JsonProperty("pageVer")]
        private string pageVer;

        [JsonProperty("fileId")]
        private string fileId;

        [JsonProperty("pageId")]
        private string pageId;

        public string FileVer { get => fileVer; set => fileVer = value; }
        public string PageVer { get => pageVer; set => pageVer = value; }
        public string FileId { get => fileId; set => fileId = value; }
        public string PageId { get => pageId; set => pageId = value; }
        public int NewIdx { get => newIdx; set => newIdx = value; }

        /// <summary>
        /// Include writes the field even when it holds its default, so receivers see -1 when no new
        /// index was set.
        /// </summary>
        [JsonProperty("newIdx", DefaultValueHandling = DefaultValueHandling.Include)]
        private int newIdx = -1;

        public FileBaseMsg()
        {
            // With no current file, or on any exception from the lookup, FileVer and FileId stay
            // null.
            try
            {
                if (Dictionaries.MateGlobal.Instance.CurrentFile == null)
                    return;

                FileVer = Dictionaries.MateGlobal.Instance.CurrentFile.Ver;
                FileId = Dictionaries.MateGlobal.Instance.CurrentFile.FileId;
            }
            catch { }
        }
    }
}
