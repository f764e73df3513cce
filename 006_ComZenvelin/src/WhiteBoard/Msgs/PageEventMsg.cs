/*
 * Carries one slide-page operation as event data. The base EventData holds the SlidePage, and this
 * class adds the page's position plus a map of resource files to upload along with it. ToString
 * turns the whole message into JSON with Json.NET.
 */
using Com.Zenvelin.MateFiles.Pages;
using EventCore;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Com.Zenvelin.WhiteBoard.Msgs
{
    /// <summary>
    /// 页面操作的事件消息类
    /// 用于定位一个页面在页面中的位置
    /// </summary>
    public class PageEventMsg : EventData<SlidePage>
    {

        private int pageIndex;

        /// <summary>
        /// 页面的位置（这里都是倒叙，第一个位置是最后的位置的）
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set { pageIndex = value; }
        }

        /// <summary>
        /// 所有资源文件，比如说添加图片文件，这个时候需要将图片文件和附件的元素操作一起发送出去
        /// 这里有一个资源Id队列，用来保存对应的资源文件的要上传的本地路径。在上传成功后，所有的资源文件需要将Id和地址一起发送
        /// On:2015-09-03
        /// </summary>

        private Dictionary<string, string> upFiles;

        public Dictionary<string, string> UpFiles
        {
            get
            {
                // The map is created on first read, so callers can add entries without a null
                // check. Assigning null through the setter resets it, and the next read makes a
                // fresh empty map.
                if (this.upFiles == null)
                {
                    this.upFiles = new Dictionary<string, string>();
                }
                return this.upFiles;
            }
            set { this.upFiles = value; }
        }

        public PageEventMsg() : base() { }

        public PageEventMsg(long eventId, SlidePage slidePage)
            : base(eventId, slidePage) { }

        public PageEventMsg(long eventId, SlidePage slidePage, object source, object target = null)
            : this(eventId, slidePage)
        {
            this.EventSource = source;
            this.Target = target;
        }


        public override string ToString()
        {
            // Serializing reads UpFiles, so a message with no files gets an empty map in its JSON
            // rather than null.
            return JsonConvert.SerializeObject(this);
        }

    }
}
