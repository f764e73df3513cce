/*
 * Describes one part of a file being uploaded: its number, its size before and after change, the
 * upload id it belongs to, the file's name, MD5 and path, and a Stream. It is a plain data holder
 * with pass-through properties. Nothing here checks the values or ties them to one another, so
 * callers must keep PartNumber, the sizes and the stream consistent.
 */
using System.IO;
using log4net;
using Newtonsoft.Json;
namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    /// <summary>
    /// Under OptOut, Json.NET writes every public member that is not marked JsonIgnore, whether or
    /// not it carries JsonProperty.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class ChunkModel
    {
        #region 上传部分
        private int partNumber;
        [JsonProperty]
        public int PartNumber
        {
            get
            {
                return partNumber;
            }
            set
            {
                partNumber = value;
            }
        }
        //原始分片长度
        private long partSize;
        [JsonProperty]
        public long PartSize
        {
            get
            {
                return partSize;
            }
            set
            {
                partSize = value;
            }
        }
        //变化后的分片长度
        private long partNewSize;
        [JsonProperty]
        public long PartNewSize
        {
            get
            {
                return partNewSize;
            }
            set
            {
                partNewSize = value;
            }
        }
        private string uploadId;
        [JsonProperty]
        public string UploadId
        {
            get
            {
                return uploadId;
            } 
            set
            {
              uploadId = value;
            } 
        }
        private string fileName;
        [JsonProperty]
        public string FileName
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
        private string md5;
        [JsonProperty]
        public string Md5
        {
            get
            {
                return md5;
            }
            set
            {
                md5 = value;
            }
        }
        private FileInfo fileFullName;//全路径名
        [JsonProperty]
        public FileInfo FileFullName
        {
            get
            {
                return fileFullName;
            }
            set
            {
                fileFullName = value;
            }
        }
        /// <summary>
        /// The model never opens, closes or disposes this stream, so whoever assigns it stays
        /// responsible for its lifetime.
        /// </summary>
        private Stream stream;

        public Stream Stream
        {
            get
            {
                return stream;
            }
            set
            {
                stream = value;
            }
        }
        #endregion

        public ChunkModel()
        {
        }
        /// <summary>
        /// The log text omits Md5, PartNewSize, the path and the stream, e.g. "[UploadId =
        /// u1,PartNumber =3, PartSize = 1048576, FileName = a.pptx]".
        /// </summary>
        public override string ToString()
        {
            return string.Format("[UploadId = {0},PartNumber ={1}, PartSize = {2}, FileName = {3}]"
              , UploadId, PartNumber, PartSize,FileName);
        }
    }
}
