/*
 * Event data for one whiteboard element. The base holds the IAtom, and this class adds the
 * element's index, its page id and a map of resource files to upload with it.
 */
using Com.Zenvelin.MateFiles.Pages;
using EventCore;
using System.Collections.Generic;

namespace Com.Zenvelin.WhiteBoard.Msgs
{
    /// <summary>
    /// 用于处理白板对象事件的消息类型
    /// </summary>
    public class ShapeEventData : EventData<IAtom>
    {
        public int ShapeIndex
        {
            get { return this.shapeIndex; }
            set { this.shapeIndex = value; }
        }

        /// <summary>
        /// Stays -1 until a caller sets an index.
        /// </summary>
        private int shapeIndex = -1;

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

        public ShapeEventData(long eventId, IAtom atom) : base(eventId, atom)
        {
            // The map is made here rather than on read. If a caller assigns null to UpFiles, later
            // reads return null.
            this.upFiles = new Dictionary<string, string>();
        }


        public ShapeEventData(long eventId, IAtom atom, object source, object target = null)
            : this(eventId, atom)
        {
            this.EventSource = source;
            this.Target = target;
        }


    }
}
