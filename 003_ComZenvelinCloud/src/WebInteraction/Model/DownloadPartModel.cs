/*
 * Groups the parts of one download: a file name, a PartDir path, a list of DownChunkModel parts, a
 * list of objects in progress, and a limit of six active ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    public class DownloadPartModel
    {
        /// <summary>
        /// readonly fixes only the list object; its entries can still be added and removed.
        /// </summary>
        public readonly List<Object> CurDownloadObjs = new List<Object>();
        #region 下载部分
        public int MaxActiveNum = 6;//最大活跃量
        private List<DownChunkModel> chunks;
        internal List<DownChunkModel> Chunks { get { return chunks; } }
        private String fileName;
        public String FileName
        {
            get
            {
                return fileName;
            }
            set
            {
                fileName = value;
            }
        }
        private String partDir;
        public String PartDir
        {
            get
            {
                return partDir;
            }
            set
            {
                partDir = value;
            }
        }
        #endregion
        #region 转化成字符串打印部分
        public DownloadPartModel()
        {
            // Chunks has no setter, so this is the only list it ever holds, and it is never null.
            chunks = new List<DownChunkModel>();
        }
        public override string ToString()
        {
            return String.Format("[FileName = {0}, ChunksCount = {1}]"
              , FileName, Chunks.Count);
        }
        #endregion
    }
}
