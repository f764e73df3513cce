/*
 * Bundles several element messages for one page into a single event. It is a list of
 * ShapeEventData that is itself IEventData, carrying a fixed id, its creation time, a page id and
 * a shared upload map.
 */
using Com.Zenvelin.MateFiles.Pages;
using EventCore;
using System;
using System.Collections.Generic;

namespace Com.Zenvelin.WhiteBoard.Msgs
{
    /// <summary>
    /// 用于处理一些列复杂的元素操作
    /// </summary>
    public class ShapesEventData : List<ShapeEventData>, IEventData
    {
        private object eventSource=null;

        public long EventId
        {
            // Every instance reports the same id, 115, whatever elements it holds.
            get { return 115L; }
        }

        public DateTime EventTime
        {
            get;
            protected set;
        }

        public object EventSource
        {
            get
            {
                return this.eventSource;
            }
            protected set
            {
                // Only the first non-null source sticks. When the constructor gets a null sender,
                // a subclass can still set the source once.
                if (this.eventSource != null) return;
                this.eventSource = value;
            }
        }


        string pageId;

        public string PageId
        {
            get { return this.pageId; }
            set { this.pageId = value; }
        }


        /// <summary>
        /// 所有资源文件，比如说添加图片文件，这个时候需要将图片文件和附件的元素操作一起发送出去
        /// 这里有一个资源Id队列，用来保存对应的资源文件的要上传的本地路径。在上传成功后，所有的资源文件需要将Id和地址一起发送
        /// On:2015-09-03
        /// </summary>
        Dictionary<string, string> upFiles;

        public Dictionary<string, string> UpFiles
        {
            get { return this.upFiles; }
            set { this.upFiles = value; }
        }

        public ShapesEventData() : this(null) { }



        public ShapesEventData(object sender)
        {
            // The event is stamped with the local time, DateTime.Now, when the bundle is
            // constructed.
            this.EventTime = DateTime.Now;
            this.EventSource = sender;
            this.upFiles = new Dictionary<string, string>();
        }
    }
}
