/*
 * Holds the state of one multipart upload: the server's upload id and key, the creation time, the
 * user and parent folder ids, a local temporary path, and the parts. Parts wait in Chunks, objects
 * in progress sit in CurUploadObjs, and PartTagModel entries collect in Tags. Count adds the first
 * two lists together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using log4net;
using Com.Zenvelin.Extensions;

namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class FileInitModel
    {
        /// <summary>
        /// Only the reference is readonly; callers add and remove entries, and Count includes them.
        /// </summary>
        public readonly List<Object> CurUploadObjs = new List<Object>();
        #region 上传部分
        public int MaxActiveNum = 2;//最大活跃量
        private String filePathTemp = "";
        public String FilePathTemp
        {
            get { return filePathTemp; } set { filePathTemp = value; }
        }
        private string uploadId;
        [JsonProperty]
        public string UploadId
        {
            get { return uploadId; }
            set { uploadId = value; }
        }

        private string uploadKey;
        [JsonProperty]
        public string UploadKey
        {
            get { return uploadKey; }
            set { uploadKey = value; }
        }

        private Int64 createTime;
        [JsonProperty]
        public Int64 CreateTime
        {
            get { return createTime; }
            set { createTime = value; }
        }

        private long userId;
        [JsonProperty]
        public long UserId
        {
            get
            {
                return userId;
            }
            set
            {
                userId = value;
            }
        }
        private List<ChunkModel> chunks;
        internal List<ChunkModel> Chunks
        {
            get { return chunks; }
        }

        /// <summary>
        /// The setter is internal, so code outside this assembly can read Metadata but cannot
        /// replace it.
        /// </summary>
        private Dictionary<string, Object> metadata;
        public Dictionary<string, Object> Metadata
        {
            get
            {
                return metadata;

            }
            internal set
            {

                metadata = value;
            }

        }
        //所属父文件夹ID
        private long parentId;
        public long ParentId
        {
            get
            {
                return parentId;
            }
            set
            {
                parentId = value;
            }
        }
        private List<PartTagModel> tags;
        internal List<PartTagModel> Tags
        {
            get
            {
                return tags;
            }
        }
        /// <summary>
        /// Sums the two lists: for example, 4 parts left in Chunks and 2 in CurUploadObjs give 6.
        /// Neither list can be null here, because the constructor and the readonly field set them.
        /// </summary>
        public int Count
        {
            get
            {
                return Chunks.Count + CurUploadObjs.Count; ;
            }
        }
        #endregion

        /// <summary>
        /// Creates Chunks and Tags, which have no setters, so neither is ever null; Metadata is
        /// left null until it is assigned.
        /// </summary>
        public FileInitModel()
        {
            chunks = new List<ChunkModel>();
            
            tags = new List<PartTagModel>();
        }
        public override string ToString()
        {
            return String.Format("[UploadId = {0},UploadKey ={1}, CreateTime = {2}, ChunksCount = {3}]"
              , UploadId, UploadKey, CreateTime, Chunks.Count);
        }
    }
}
