/*
 * Carries the state of one PPT file download as a JSON event. Each new instance gets a fresh GUID
 * message ID, Equals matches messages by that ID plus state, record ID, path and name, and Clone
 * copies the other fields into a new instance.
 */
using Newtonsoft.Json;
using System;

namespace Com.Zenvelin.Cloud.RequestMsg
{
    /// <summary>
    /// With OptIn, only members marked JsonProperty are serialized, so any new property needs the
    /// attribute to appear in JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PPTDownloadFileMsg : EventCore.EventData
    {
        [JsonProperty("id")]
        public Int64 Id { get; set; }

        [JsonProperty("fileName")]
        public String FileName { get; set; }

        [JsonProperty("actualPath")]
        public string ActualPath { get; set; }

        [JsonProperty("state")]
        public State State { get; set; }

        [JsonProperty("iSource")]
        public int ISource { get; set; }

        [JsonProperty("progress")]
        public double Progress { get; set; }

        [JsonProperty("request")]
        public RequestType Request { get; set; }

        [JsonProperty("curDownMode")]
        public DownloadMode CurDownMode { get; set; }

        /// <summary>
        /// 物理文件的Md5
        /// </summary>
        [JsonProperty("md5")]
        public string MD5 { get; set; }

        [JsonProperty("cloudInitialied")]
        public bool CloudInitialied { get; set; }

        [JsonProperty("msgID")]
        public string MsgID { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        [JsonProperty("iType")]
        public int IType { get; set; }

        public PPTDownloadFileMsg()
        {
            // Json.NET calls this constructor first, so any "msgID" in the JSON then overwrites
            // the generated GUID.
            MsgID = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// 根据消息内部信息重写Equals方法
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            PPTDownloadFileMsg target = obj as PPTDownloadFileMsg;
            // Progress, MD5, mode and the other fields are not compared, so two messages that
            // differ only in progress count as equal.
            if (target != null && target.MsgID == this.MsgID && target.State == this.State && target.Id == this.Id && target.ActualPath == this.ActualPath && target.FileName == this.FileName)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// MsgID is not copied, so the clone keeps the GUID from its own constructor and Equals
        /// against the original returns false.
        /// </summary>
        public PPTDownloadFileMsg Clone()
        {
            return new PPTDownloadFileMsg()
            {
                ActualPath = this.ActualPath,
                CloudInitialied = this.CloudInitialied,
                CurDownMode = this.CurDownMode,
                State = this.State,
                EventSource = this.EventSource,
                ISource = this.ISource,
                EventTime = this.EventTime,
                FileName = this.FileName,
                Id = this.Id,
                MD5 = this.MD5,
                Progress = this.Progress,
                Request = this.Request,
                IType = this.IType
            };
        }
    }
}
