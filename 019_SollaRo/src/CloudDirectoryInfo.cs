/*
 * Models one node of a cloud file tree for data binding. Each node keeps its children in
 * CloudDirectoryInfos and a Parent link, and most setters raise a change notification through
 * SetPropretyChanged. Several values are derived on every read rather than stored: FileType from
 * the extension of Name, Size from Length, ThumbnailPath from a scan of the thumbs folder by ID,
 * and Thumbnail from the image at that path. Setting LocalFilePath also updates IsDownLoaded, and
 * setting Length also notifies Size, so bound views refresh the dependent values.
 */
using Com.Zenvelin;
using Com.Zenvelin.Constant;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;
using SollaRo.Dictionaries;
using SollaRo.Utils;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;

namespace SollaRo
{
    public class CloudDirectoryInfo : NotifyProperty
    {
        ObservableCollection<CloudDirectoryInfo> cloudDirectoryInfos;
        /// <summary>
        /// 云文件夹信息
        /// </summary>
        public ObservableCollection<CloudDirectoryInfo> CloudDirectoryInfos
        {
            get { return cloudDirectoryInfos; }
            // Only replacing the whole collection raises this notification; items added or removed
            // later are reported by the ObservableCollection itself.
            set
            {
                cloudDirectoryInfos = value;
                this.SetPropretyChanged(this, "CloudDirectoryInfos");
            }
        }

        /// <summary>
        /// 父节点
        /// </summary>
        public CloudDirectoryInfo Parent { get; set; }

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

        string localFilePath;
        /// <summary>
        /// 本地文件路径
        /// </summary>
        /// <returns></returns>
        public string LocalFilePath
        {
            get
            {
                return this.localFilePath;
            }
            // IsDownLoaded is checked against the disk only when this path is assigned, and a path
            // to either an existing file or an existing folder counts as downloaded. A file
            // created or deleted later leaves the flag as it was until the path is set again or
            // the flag is set directly.
            set
            {
                this.localFilePath = value;
                if (File.Exists(this.localFilePath) || Directory.Exists(this.localFilePath))
                {
                    this.IsDownLoaded = true;
                }
                else
                {
                    this.IsDownLoaded = false;
                }
                this.SetPropretyChanged(this, "LocalFilePath");
            }
        }


        bool isDownLoaded;
        /// <summary>
        /// 标识是否已经下载
        /// </summary>
        public bool IsDownLoaded
        {
            get { return isDownLoaded; }
            set
            {
                isDownLoaded = value;
                this.SetPropretyChanged(this, "IsDownLoaded");
            }
        }

        /// <summary>
        /// 文件ID
        /// </summary>
        public long ID { get; set; }

        /// <summary>
        /// 文件类型
        /// </summary>
        public EnumFileType FileType
        {
            get
            {
                // The extension is lowercased so matching ignores case: "Photo.JPG" gives ".jpg"
                // and maps to Pic.
                string extention = Path.GetExtension(this.Name).ToLower();
                switch (extention)
                {
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".bmp":
                    case ".gif":
                    case ".tif":
                    case ".tiff":
                        return EnumFileType.Pic;
                    case ".mp3":
                    case ".wav":
                    case ".wma":
                    case ".m4a":
                        return EnumFileType.Audio;
                    case ".wm":
                    case ".wmx":
                    case ".wmd":
                    case ".avi":
                    case ".mk3d":
                    case ".mpeg":
                    case ".wmv":
                    case ".wvx":
                    case ".mkv":
                    case ".mov":
                    case ".mp4":
                        return EnumFileType.Video;
                    // A name with no extension, such as "Reports", yields an empty extension and
                    // is classed as Dir, whether or not it is really a folder.
                    case "":
                        return EnumFileType.Dir;
                    // Any extension not listed above, such as ".pdf", falls to None.
                    default:
                        return EnumFileType.None;
                }
            }
        }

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
            // Size is computed from Length and has no setter of its own, so it is notified here as
            // well.
            set
            {
                length = value;
                this.SetPropretyChanged(this, "Length");
                this.SetPropretyChanged(this, "Size");
            }
        }

        string size;
        /// <summary>
        /// 文件格式化后大小
        /// </summary>
        public string Size
        {
            get
            {
                // Recomputed on every read through UtilTools.GetSize; the size field only holds
                // the last formatted result.
                size = UtilTools.GetSize(this.Length);
                return size;
            }
        }

        /// <summary>
        /// 文件更新时间
        /// </summary>
        string changedTime;
        /// <summary>
        /// Kept as the text it was given; no date parsing happens here.
        /// </summary>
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
            // When a thumbnail file exists for this ID, every read reloads it from disk and
            // replaces any value assigned through the setter. The stored value is returned only
            // when no such file is found. Every read also runs the folder scan in ThumbnailPath.
            get
            {
                if (!string.IsNullOrEmpty(this.ThumbnailPath))
                {
                    // BitmapCacheOption.OnLoad reads the whole image into memory when it loads.
                    this.thumbnail = ImageUtil.GetExifSource(this.ThumbnailPath, -1, -1, 0d, BitmapCacheOption.OnLoad);
                }
                return this.thumbnail;
            }
            set { this.thumbnail = value; this.SetPropretyChanged(this, "Thumbnail"); }

        }
        #endregion

        /// <summary>
        /// 文件夹路径
        /// </summary>
        public string ResourceFolderPath
        {
            // Recomputed from UserId on every read, so changing UserId changes the folder that is
            // returned.
            get
            {
                return Constants.GetMyResourceFolder(this.UserId);
            }
        }
        /// <summary>
        /// 缩略图网络地址
        /// </summary>
        public string ThumbnailAddress { get; set; }

        /// <summary>
        /// 缩略图路径
        /// </summary>
        public string ThumbnailPath
        {
            // Scans the thumbs folder on every read and returns the first file whose name starts
            // with the ID, or an empty string. The ID must not be followed by another digit, so
            // ID 12 does not match "123.jpg".
            get
            {
                // All items share Constants.ThumbsFolder, so their files are told apart only by
                // the ID prefix.
                DirectoryInfo dir = new DirectoryInfo(Constants.ThumbsFolder);
                string idText = this.ID.ToString();
                // With ID 12, both "12.png" and "12_s.jpg" match, because the character after the
                // ID is not a digit.
                var fileInfos = dir.GetFiles().Where(p => p.Name.StartsWith(idText) && (p.Name.Length == idText.Length || !char.IsDigit(p.Name[idText.Length])));
                // When several files match, the first one in GetFiles enumeration order is used.
                if (fileInfos.Count() > 0)
                {
                    return fileInfos.First().FullName;
                }
                return String.Empty;
            }
        }

        bool isDirectory;
        /// <summary>
        /// Set by callers and independent of FileType, which infers Dir from the name alone.
        /// </summary>
        public bool IsDirectory
        {
            get { return isDirectory; }
            set { isDirectory = value; this.SetPropretyChanged(this, "IsDirectory"); }
        }


        /// <summary>
        /// 用户ID
        /// </summary>
        public int UserId { get; set; }
    }
}
