/*
 * Holds one cloud file's name, ID, type, length, change time and preview image for data binding,
 * and raises change notifications from the Name, Length, ChangedTime and Thumbnail setters. Unlike
 * CloudDirectoryInfo, every value here is stored as assigned: FileType is not inferred from the
 * name, and the thumbnail is not loaded from disk.
 */
using Com.Zenvelin;
using SollaRo.Dictionaries;
using System.Windows.Media.Imaging;

namespace SollaRo
{
    public class CloudFileInfo : NotifyProperty
    {
        string name;

        /// <summary>
        /// 文件名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                this.SetPropretyChanged(this, "Name");
            }
        }

        /// <summary>
        /// 文件ID
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public EnumFileType FileType { get; set; }

        long length;
        /// <summary>
        /// 文件长度
        /// </summary>
        public long Length
        {
            get
            {
                return length;
            }
            // Only Length is notified; there is no derived Size to refresh here.
            set
            {
                length = value;
                this.SetPropretyChanged(this, "Length");
            }
        }

        /// <summary>
        /// 文件更新时间
        /// </summary>
        string changedTime;
        public string ChangedTime
        {
            get { return changedTime; }
            set
            {
                changedTime = value;
                this.SetPropretyChanged(this, "ChangedTime");
            }
        }

        #region 预览界面成员
        System.Windows.Media.Imaging.BitmapSource thumbnail;

        /// <summary>
        /// 文件预览图
        /// </summary>
        public System.Windows.Media.Imaging.BitmapSource Thumbnail
        {
            // Returns exactly what was last assigned, and null until a caller sets it.
            get
            {
                return this.thumbnail;
            }
            set { this.thumbnail = value; this.SetPropretyChanged(this, "Thumbnail"); }

        }
        #endregion
    }
}
