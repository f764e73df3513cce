/*
 * Carries PPT playback state as an EventData: file name and MD5, the action type, the current page
 * and total pages, the play window handle, a list of opened file paths, and a list of further
 * Info4Pipe entries. Because of OptIn serialization, only members marked JsonProperty reach the
 * JSON. Every public property is marked and the private fields are not. Since CurPlayedPPT holds
 * more Info4Pipe objects, the serialized form can nest.
 */
using Com.Zenvelin.Login.Interaction.Net.Parsers;
using Com.Zenvelin.MsgCore;
using EventCore;
using Org.Mentalis.Files;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Com.Zenvelin.Login.Interaction.Net.NetMsgModel
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Info4Pipe : EventData
    {
        #region 成员变量
        string fullName;
        string md5;
        PPTActionType actionType;
        int curPageNum;
        int totalPage;
        /// <summary>
        /// A native window handle. Serialized, it is only a number, and it refers to a window only
        /// on the machine that produced it.
        /// </summary>
        System.IntPtr wndHandle;
        #endregion

        /// <summary>
        /// 7.0.0版本请求中获取
        /// </summary>
        [JsonProperty]
        public string FullName { set { fullName = value; } get { return fullName; } }

        /// <summary>
        /// 文件MD5值(enDataType3没有此数据)
        /// </summary>
        [JsonProperty]
        public string MD5 { get { return md5; } set { md5 = value; } }

        [JsonProperty]
        public PPTActionType InfoActionType { set { actionType = value; } get { return actionType; } }
        /// <summary>
        /// Nothing is range-checked. The page index and the total are set independently, so nothing
        /// keeps CurPageIndex within TotalPageCount.
        /// </summary>
        [JsonProperty]
        public int CurPageIndex
        {
            set
            {
                curPageNum = value;
            }
            get
            {
                return curPageNum;
            }
        }
        [JsonProperty]
        public int TotalPageCount
        {
            set
            {
                totalPage = value;
            }
            get
            {
                return totalPage;
            }
        }

        [JsonProperty]
        public IntPtr PlayWndHandle
        {
            set
            {
                wndHandle = value;
            }
            get
            {
                return wndHandle;
            }
        }
        /// <summary>
        /// ppt是否从云空间打开过
        /// </summary>
        [JsonProperty]
        public bool IsNewPPTPlayed
        {
            set;get;
        }

        /// <summary>
        /// 已经打开的ppt文件路径
        /// </summary>
        [JsonProperty]
        public List<string> OpenedPPTFile
        {
            set;
            get;
        }

        /// <summary>
        /// 服务端没缓存打开的ppt
        /// </summary>
        [JsonProperty]
        public List<Info4Pipe> CurPlayedPPT
        {
            set;
            get;
        }
    }
}
