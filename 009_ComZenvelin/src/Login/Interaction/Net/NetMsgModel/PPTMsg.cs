/*
 * A PPT playback message exchanged as JSON, made of eleven properties: cloud file id, name,
 * transition, page and total pages, message, progress, MD5, a transferable flag, client id and a
 * return code. Clone builds a new instance that copies all eleven by assignment.
 */
using Com.Zenvelin.Login.Interaction.Net.Parsers;
using EventCore;
using Newtonsoft.Json;
using System;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    /// <summary>
    /// OptIn means the JsonProperty attributes alone decide what goes into the JSON. Serializable
    /// additionally marks the type for .NET runtime serialization.
    /// </summary>
    [Serializable, JsonObject(MemberSerialization.OptIn)]
    public class PPTMsg : EventData
    {
        /// <summary>
        /// Any property added later has to be added here too, or clones will silently lose it.
        /// </summary>
        public PPTMsg Clone()
        {
            // Strings are shared rather than duplicated, which is harmless because .NET strings
            // are immutable.
            return new PPTMsg()
            {
                CloudFileId = CloudFileId,
                FileName = FileName,
                Transition = Transition,
                Page = Page,
                PageSum = PageSum,
                Message = Message,
                Progress = Progress,
                MD5 = MD5,
                Transferable = Transferable,
                ClientID = ClientID,
                Code = Code
            };
        }

        #region 属性定义
        /// <summary>
        /// ppt在文件管理中心Id
        /// </summary>
        [JsonProperty("cloudFileId")]
        public long CloudFileId { get; set; }

        /// <summary>
        /// 文件名称
        /// </summary>
        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// 动画过度
        /// </summary>
        [JsonProperty("transition")]
        public string Transition { get; set; }

        /// <summary>
        /// 当前页数
        /// </summary>
        [JsonProperty("page")]
        public int Page { get; set; }

        /// <summary>
        /// 总页数
        /// </summary>
        [JsonProperty("pageSum")]
        public int PageSum { get; set; }

        /// <summary>
        /// 提示信息
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// 播放进程
        /// </summary>
        [JsonProperty("progress")]
        public string Progress { get; set; }

        /// <summary>
        /// 文件校验和
        /// </summary>
        [JsonProperty("md5")]
        public string MD5 { get; set; }

        /// <summary>
        /// 手机端当前视角下的幻灯片是否可以传输到PC端
        /// true：表示可以传输
        /// false：表示不可以传输
        /// </summary>
        [JsonProperty("transferable")]
        public bool Transferable { get; set; }

        /// <summary>
        /// 终端标识
        /// </summary>
        [JsonProperty("clientId")]
        public string ClientID { get; set; }

        /// <summary>
        /// PPT播放信息返回码
        /// 表示成功
        /// 10000表示当前没有选择幻灯片
        /// 10001表示当前选择的幻灯片视角不满足传输要求
        /// 10002表示播放完毕
        /// 10003表示表示播放中断
        /// </summary>
        [JsonProperty("code")]
        public int Code { get; set; }
        #endregion
    }
}
