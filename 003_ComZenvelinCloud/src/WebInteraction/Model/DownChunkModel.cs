/*
 * Describes one part of a file being downloaded: its number, size and file name, plus a count of
 * bytes read and a destination path. The class only stores these values; whoever downloads the
 * part must update ReadLength as it goes.
 */
using Newtonsoft.Json;
using System;

namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    [JsonObject(MemberSerialization = MemberSerialization.OptOut)]
    public class DownChunkModel
    {
        private Int32 partNumber;
        [JsonProperty]
        public Int32 PartNumber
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
        private Int64 partSize;
        [JsonProperty]
        public Int64 PartSize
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
        
        private String fileName;
        [JsonProperty]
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
        

        /// <summary>
        /// This is an Int32 while PartSize is an Int64, so it can record at most 2,147,483,647
        /// bytes of progress for a single part.
        /// </summary>
        private Int32 readLength;//已读大小
        public Int32 ReadLength
        {
            get
            {
                return readLength;
            }
            set
            {
                readLength = value;
            }
        }
        /// <summary>
        /// This property is not tagged JsonProperty, but it is public, so OptOut serialization
        /// still writes it, as it does ReadLength.
        /// </summary>
        private String desFilePath;

        public String DesFilePath
        {
            get
            {
                return desFilePath;
            }
            set
            {
                desFilePath = value;
            }
        } 

        public DownChunkModel()
        {
        }
        /// <summary>
        /// The log text omits ReadLength and DesFilePath.
        /// </summary>
        public override string ToString()
        {
            return String.Format("[FileName = {0},PartNumber ={1}, PartSize = {2}]"
              , FileName, PartNumber, PartSize);
        }
    }
}
