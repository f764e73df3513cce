/*
 * Event payload describing one download item and its state, serialized to JSON through opt-in
 * members only. Each instance gets a new GUID as MsgID. Equality compares MsgID, State, Id,
 * ActualPath and FileName, and the hash mixes only MsgID with Id, so equal objects always hash
 * alike. Clone keeps the MsgID, so a clone compares equal to its source.
 */
using EventCore;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Net.NetMsgModel
{
    /// <summary>
    /// With OptIn, only members marked JsonProperty are written or read; members without the
    /// attribute, including inherited ones, are skipped.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PPTDownloadFileMsg : EventData
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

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

        [JsonProperty("md5")]
        public string MD5 { get; set; }

        [JsonProperty("cloudInitialied")]
        public bool CloudInitialied { get; set; }

        [JsonProperty("msgID")]
        public string MsgID { get; set; }

        [JsonProperty("iType")]
        public int IType { get; set; }
        public PPTDownloadFileMsg()
        {
            MsgID = System.Guid.NewGuid().ToString();
        }

        public override bool Equals(object obj)
        {
            if (obj is PPTDownloadFileMsg msg && msg.MsgID == MsgID && msg.State == State && msg.Id == Id && msg.ActualPath == ActualPath && msg.FileName == FileName)
            {
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication wrap on overflow; a null MsgID contributes 0,
                // so the hash is then just Id's hash.
                return ((MsgID?.GetHashCode() ?? 0) * 397) ^ Id.GetHashCode();
            }
        }

        public PPTDownloadFileMsg Clone()
        {
            // The initializer runs after the constructor, so the fresh GUID the constructor makes
            // is replaced by the source's MsgID.
            var msg = new PPTDownloadFileMsg
            {
                ActualPath = ActualPath,
                CloudInitialied = CloudInitialied,
                CurDownMode = CurDownMode,
                State = State,
                EventSource = EventSource,
                ISource = ISource,
                EventTime = EventTime,
                FileName = FileName,
                Id = Id,
                MD5 = MD5,
                Progress = Progress,
                Request = Request,
                MsgID = MsgID,
            };
            return msg;
        }
    }
}
