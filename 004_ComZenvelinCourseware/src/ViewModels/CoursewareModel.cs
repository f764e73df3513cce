/*
 * Holds one courseware entry from the server together with the display state bound to it in WPF.
 * Most members are plain properties filled from the request. The derived ones are recomputed on
 * every read: ShowSize from Size, the thumbnail color and icon from the extension of Name,
 * ExtensionType from FileExt, and IsThumbnail and SnapThumbsLocal from the local thumbnail path.
 * Setters that matter to the UI raise change notifications through NotifyProperty, sometimes for a
 * different property that depends on them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.Courseware.ViewModels
{
    public class CoursewareModel : NotifyProperty, IDisposable
    {
        private string snapThumbsFilePath = null;
        private BitmapImage snapThumbsImage = null;
        private bool isStylusHover = false;
        private bool isVisibility = true;
        /// <summary>
        /// -1 marks an upload time that has not been set, and nothing in this class replaces it.
        /// </summary>
        private long uploadTime = -1;
        /// <summary>
        /// -1 marks a date that has not been set; the LastModifiedDate getter replaces it on the
        /// first read.
        /// </summary>
        private long lastModifiedDate = -1;
        private string thumbnailAddress;
        private string name;
        /// <summary>
        /// Both collections start out empty rather than null, so callers can add to them straight
        /// away.
        /// </summary>
        private CoursewareCollection associatedResources = new CoursewareCollection();
        private List<CoursewareModel> externalResources = new List<CoursewareModel>();

        /// <summary>
        /// 关键id,主键
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// 大小，字节,KB,MB,GB  为请求所返回的值
        /// </summary>
        public long Size { get; set; }

        /// <summary>
        /// 换算为KB、MB或GB的显示文本（例 1.21GB）
        /// </summary>
        public string ShowSize { get { return CountSize(Size); } }
        /// <summary>
        /// 最后编辑日期
        /// </summary>
        public long LastModifiedDate
        {
            get
            {
                // Reading while the date is unset stamps the current time and keeps it, so later
                // reads return that same moment rather than a fresh one.
                if (lastModifiedDate < 0)
                {
                    lastModifiedDate = BasicUtil.ConvertDateTimeToLong(DateTime.Now);
                }
                return lastModifiedDate;
            }
            set
            {
                lastModifiedDate = value;
                // Bindings are told that StrEditTime changed, not LastModifiedDate.
                base.SetPropretyChanged(this, "StrEditTime");
            }
        }
        /// <summary>
        /// 缩略图服务端目录
        /// </summary>
        public string ThumbnailAddress
        {
            get { return thumbnailAddress; }
            set
            {
                thumbnailAddress = value;
                // Raising SnapThumbsLocal makes bindings reread the image, which is always loaded
                // from the local path and never from this address.
                base.SetPropretyChanged(this, "SnapThumbsLocal");
            }
        }
        /// <summary>
        /// 本地缩略图资源地址
        /// </summary>
        public string SnapThumbsFilePath
        {
            get { return snapThumbsFilePath; }
            set
            {
                // Only an actual change of path has any effect. Assigning null to SnapThumbsLocal
                // raises its notification, so the image reloads from the new path.
                if (snapThumbsFilePath != value)
                {
                    snapThumbsFilePath = value;
                    base.SetPropretyChanged(this, "SnapThumbsFilePath");//通知
                    SnapThumbsLocal = null;
                    base.SetPropretyChanged(this, "IsThumbnail");//通知
                }
            }
        }
        public BitmapImage SnapThumbsLocal
        {
            get
            {
                // Any earlier image, including one assigned through the setter, is dropped, and
                // every read builds a fresh BitmapImage from SnapThumbsFilePath.
                if (snapThumbsImage != null)
                {
                    snapThumbsImage = null;
                }

                try
                {
                    snapThumbsImage = new BitmapImage();
                    snapThumbsImage.BeginInit();
                    // OnLoad reads the whole file during EndInit, so the thumbnail file is not
                    // held open afterwards.
                    snapThumbsImage.CacheOption = BitmapCacheOption.OnLoad;
                    snapThumbsImage.UriSource = new Uri(SnapThumbsFilePath);

                    snapThumbsImage.EndInit();
                }
                catch (Exception)
                {
                    // A null path (the Uri constructor throws), a malformed path, or a missing or
                    // damaged file all end up here and yield null.
                    snapThumbsImage = null;
                }
                return snapThumbsImage;
            }

            set 
            {
                // A stored image is replaced on the next read, because the getter always rebuilds
                // it from the path.
                snapThumbsImage = value;
                base.SetPropretyChanged(this, "SnapThumbsLocal");
            }
        }

        /// <summary>
        /// 是否有效缩略图
        /// </summary>
        public bool IsThumbnail {
            get
            {
                // Checked against the disk on every read, so the result turns false if the file is
                // deleted, but bindings are only notified when the path changes.
                if (SnapThumbsFilePath == null || !File.Exists(SnapThumbsFilePath))
                    return false;
                else return true;
            }
        }
        /// <summary>
        /// 缩略图颜色值
        /// </summary>
        public string ThumbnailColor
        {
            get
            {
                // The extension comes from Name and is lower-cased, so "Lesson.MP4" gives ".mp4"
                // and the Color.Rainbow.08 resource. A null Name, or one without an extension,
                // falls through to the default.
                switch ((System.IO.Path.GetExtension(this.Name) ?? string.Empty).ToLower())
                {
                    case ".ppt":
                    case ".pptx":
                        return SR.GetString("Color.Rainbow.Orange");
                    case ".doc":
                    case ".docx":
                    case ".zip":
                    case ".rar":
                    case ".7z":
                        return SR.GetString("Color.Rainbow.Blue");
                    case ".pdf":
                        return SR.GetString("Color.Rainbow.Red");
                    case ".txt":
                        return SR.GetString("Color.Rainbow.Violet");
                    case ".xls":
                    case ".xlsx":
                    case ".xlsm":
                    case ".xlsb":
                    case ".xlt":
                    case ".xltx":
                    case ".xltm":
                    case ".xlam":
                        return SR.GetString("Color.Rainbow.Green");
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".bmp":
                    case ".gif":
                    case ".tif":
                    case ".tiff":
                        // Images share the blue resource with documents and archives, and .svg is
                        // not listed here, so it gets the default green.
                        return SR.GetString("Color.Rainbow.Blue");
                    case ".mp3":
                    case ".wav":
                    case ".wma":
                    case ".ogg":
                    case ".aac":
                        return SR.GetString("Color.Rainbow.05");
                    case ".avi":
                    case ".mkv":
                    case ".mov":
                    case ".rm":
                    case ".mp4":
                    case ".3gp":
                    case ".rmvb":
                    case ".wmv":
                    case ".flv":
                    case ".swf":
                    case ".mpg":
                        return SR.GetString("Color.Rainbow.08");
                    default:
                        return SR.GetString("Color.Rainbow.Green");
                }
            }
        }

        /// <summary>
        /// 缩略图字体图标
        /// </summary>
        public string ThumbnailFontIcon
        {
            get
            {
                // Uses the same extension rule as ThumbnailColor but different groups: .tif, .tiff
                // and .7z fall through to the default icon here, although the color switch lists
                // them.
                switch ((System.IO.Path.GetExtension(this.Name) ?? string.Empty).ToLower())
                {
                    case ".ppt":
                    case ".pptx":
                        return SR.GetString("icon_file_ppt_2");
                    case ".doc":
                    case ".docx":
                        return SR.GetString("icon_file_doc_2");
                    case ".pdf":
                        return SR.GetString("icon_file_pdf_2");
                    case ".txt":
                        return SR.GetString("icon_file_txt_2");
                    case ".xls":
                    case ".xlsx":
                    case ".xlsm":
                    case ".xlsb":
                    case ".xlt":
                    case ".xltx":
                    case ".xltm":
                    case ".xlam":
                        return SR.GetString("icon_file_xls_2");
                    case ".png":
                    case ".jpg":
                    case ".jpeg":
                    case ".gif":
                    case ".bmp":
                    case ".svg":
                        return SR.GetString("icon_file_img_2");
                    case ".mp3":
                    case ".wav":
                    case ".wma":
                    case ".ogg":
                    case ".aac":
                        return SR.GetString("icon_file_mp3_2");
                    case ".3gp":
                    case ".mkv":
                    case ".flv":
                    case ".avi":
                    case ".mov":
                    case ".wmv":
                    case ".mp4":
                    case ".rmvb":
                    case ".rm":
                    case ".mpg":
                    case ".swf":
                        return SR.GetString("icon_file_video_2");
                    case ".zip":
                    case ".rar":
                        return SR.GetString("icon_file_zip_2");
                    default:
                        return SR.GetString("icon_file_default_2");
                }
            }
        }
        private bool isHover = false;
        /// <summary>
        /// 是否开启web鼠标悬浮事件 true开启
        /// </summary>
        public bool IsHover
        {
            get { return isHover; }
            set
            {
                isHover = value;
                base.SetPropretyChanged(this, "IsHover");
            }
        }
        /// <summary>
        /// 是否可见
        /// </summary>
        public bool IsVisibility {
            get { return isVisibility; }
            set
            {
                isVisibility = value;
                base.SetPropretyChanged(this, "IsVisibility");
            }
        }
        /// <summary>
        /// 打开鼠标悬浮风格
        /// </summary>
        public bool IsStylusHover
        {
            get { return isStylusHover; }
            set
            {
                isStylusHover = value;
                base.SetPropretyChanged(this, "IsStylusHover");
            }
        }
        /// <summary>
        /// 是否取消转换
        /// </summary>
        public bool IsCancel { get; set; }

        /// <summary>
        /// 资源名
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                base.SetPropretyChanged(this, "Name");
            }
        }
        /// <summary>
        /// 所属章节ID
        /// </summary>
        public long Chapterid { get; set; }
        /// <summary>
        /// 文件后缀名称
        /// </summary>
        public string FileExt { get; set; }
        /// <summary>
        /// 文件类型
        /// </summary>
        public long FileType { get; set; }
        /// <summary>
        /// 分支个数
        /// </summary>
        public long Forks { get; set; }
        /// <summary>
        /// 组Id
        /// </summary>
        public long GroupId { get; set; }
        public long Inline { get; set; }
        public long Master { get; set; }
        public long MasterId { get; set; }
        public string Md5 { get; set; }
        public string Path { get; set; }
        public long TypeId { get; set; }
        public long UploadTime
        {
            get { return uploadTime; }
            set { uploadTime = value; }
        }
        /// <summary>
        /// 上传者userId
        /// </summary>
        public long UploadUser { get; set; }
        public long Version { get; set; }
        public long Year { get; set; }
        /// <summary>
        /// 缩略图资源文件的md5值
        /// </summary>
        public string ThimbnailMd5 { get; set; }
        /// <summary>
        /// 转码资源文件的md5值
        /// </summary>
        public string TransitMd5 { get; set; }
        /// <summary>
        /// 转码资源目录
        /// </summary>
        public string TransitAddress { get; set; }

        /// <summary>
        /// 子副本资源转成的原文件名称结合
        /// </summary>
        public CoursewareCollection AssociatedResources
        {
            get { return associatedResources; }
            set { associatedResources = value; }
        }
        /// <summary>
        /// 外部资源，资源列表附属资源
        /// </summary>
        public List<CoursewareModel> ExternalResources
        {
            get { return externalResources; }
            set { externalResources = value; }
        }

        public SourceType ExtensionType {
            get
            {
                // Unlike the thumbnail switches, this reads FileExt and compares it exactly as
                // given, so ".PDF" or a null FileExt takes the default branch.
                switch (this.FileExt)
                {
                    case ".ppt":
                    case ".pptx":
                    case ".doc":
                    case ".pdf":
                    case ".txt":
                    case ".docx"://WPS office生成文档
                    case ".xlsx":
                    case ".xls":
                    case ".xlsm":
                    case ".xlsb":
                    case ".xlt":
                    case ".xltx":
                    case ".xltm":
                    case ".xlam":
                        return SourceType.文档;
                    case ".png":
                    case ".jpg":
                    case ".bmp":
                    case ".jpeg":
                    case ".gif":
                    case ".svg":
                        return SourceType.图片;
                    case ".mp3":
                    case ".wav":
                    case ".wma":
                    case ".ogg":
                    case ".aac":
                        return SourceType.音频;
                    case ".3gp":
                    case ".mkv":
                    case ".flv":
                    case ".avi":
                    case ".mov":
                    case ".mp4":
                    case ".rmvb":
                    case ".rm":
                    case ".wmv":
                    case ".mpg":
                    case ".swf":
                        return SourceType.视频;
                    default:
                        return SourceType.文档; //zip 文档类型打开，类型默认文档
                }
            }
        }
        private string sourceAddress;
        /// <summary>
        /// 课件源文件
        /// </summary>
        public string SourceAddress
        {
            get { return sourceAddress; }
            set { sourceAddress = value; }
        }
        private bool isOpen = false;

        /// <summary>
        /// 是否处于打开状态
        /// </summary>
        public bool IsOpen
        {
            get { return isOpen; }
            set { isOpen = value; }
        }
        /// <summary>
        /// 如果是压缩原文件（朵特式课件）解压到到的路径,打开movie文件索引文件
        /// </summary>
        public string MainFilePath { get; set; }

        /// <summary>
        /// 换算文件大小
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public static string CountSize(long size)
        {
            

            string strSize = "";

            long factSize = 0;

            factSize = size;

            // 1048576 is 1024*1024 and 1073741824 is 1024^3. For example, 1300000000 divides to
            // about 1.2107 and shows as "1.21GB", while 500 shows as "0.49KB". Negative sizes land
            // in the KB branch, and the decimal separator follows the current culture.
            if (factSize < 1048576)

                strSize = (factSize / 1024.00).ToString("F2") + "KB";

            else if (factSize >= 1048576 && factSize < 1073741824)

                strSize = (factSize / 1024.00 / 1024.00).ToString("F2") + "MB";

            else if (factSize >= 1073741824)

                strSize = (factSize / 1024.00 / 1024.00 / 1024.00).ToString("F2") + "GB"; 

            return strSize;
        }

        #region IDisposable Support
        private bool disposedValue = false; // 要检测冗余调用

        protected virtual void Dispose(bool disposing)
        {
            // Disposing only sets the flag: no resources are released, and repeated calls have no
            // further effect.
            if (!disposedValue)
            {
                disposedValue = true;
            }
        }


        public void Dispose()
        {

            Dispose(true);
        }
        #endregion
    }
}
