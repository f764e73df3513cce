using Com.Zenvelin.Cloud.Dictionaries;
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;

namespace Com.Zenvelin.Cloud.ViewModels
{
    /// <summary>
    /// One file or folder of the user's cloud: what the server sends (id, parent, name, MD5,
    /// addresses, size, time, attachments) and the list's state. Its local copy lies at
    /// ActualPath, the parent folder's path plus the name, the root being the user's
    /// "my resources" folder.
    /// </summary>
    public class CloudFileModel : NotifyProperty
    {
        /// <summary>
        /// Matched against the lower-cased Extension, so every entry must be lower case and start
        /// with a dot.
        /// </summary>
        private static readonly string[] Pictures = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".svg", ".tif", ".tiff" };
        private static readonly string[] Audios = { ".mp3", ".wav", ".wma", ".ogg", ".aac" };
        private static readonly string[] Videos = { ".3gp", ".mkv", ".flv", ".avi", ".mov", ".mp4", ".rmvb", ".rm", ".wmv", ".mpg", ".swf" };

        private string name;
        private HasSync hasSync;
        private string snapThumbsFilePath;
        /// <summary>
        /// isVisibility starts true, so a new item is shown until it is hidden.
        /// </summary>
        private bool isSelect, isHover, isDroping, isStylusHover, showCheck, isVisibility = true;
        private bool bshowUpdateTitle, isEnterSpecilWord, isNetError;
        private string tootipString;
        private int uploadPartCount, uploadSuccessPartCount;
        private long lastModifiedDate;

        public long Id { get; set; }

        /// <summary>
        /// The number of the file's local record.
        /// </summary>
        public long LocalId { get; set; }

        public long ParentId { get; set; }

        public string Name
        {
            get { return name; }
            // ShowName is derived from Name, so both changes are raised.
            set { name = value; SetPropretyChanged(this, "Name"); SetPropretyChanged(this, "ShowName"); }
        }

        public bool IsDir { get; set; }

        public string Md5 { get; set; }

        /// <summary>
        /// Where the file's content is downloaded from.
        /// </summary>
        public string FileAddress { get; set; }

        /// <summary>
        /// Where the server's thumbnail of the file is downloaded from.
        /// </summary>
        public string ThumbnailAdress { get; set; }

        public long FileSize { get; set; }

        public long LastModifiedDate
        {
            get { return lastModifiedDate; }
            set { lastModifiedDate = value; SetPropretyChanged(this, "LastModifiedDate"); }
        }

        /// <summary>
        /// The files that go with this one (a presentation's media); only their Id is sent.
        /// </summary>
        public List<CloudFileModel> External { get; set; }

        public CloudFileModel ParentModel { get; set; }

        /// <summary>
        /// The folder a copy of this file is made in, in the cloud, when the copy lands in "my
        /// resources".
        /// </summary>
        public CloudFileModel CopyParentModel { get; set; }

        /// <summary>
        /// Where a copy of the file is to be made once it is local; empty when none is asked for.
        /// </summary>
        public string CopyToLocalPath { get; set; }

        /// <summary>
        /// The placeholder put on the clipboard for a file that is not local.
        /// </summary>
        public string CopyTempPath { get; set; }

        /// <summary>
        /// The upload under way on the server, empty before it starts.
        /// </summary>
        public string UploadId { get; set; }

        public string ActualPath
        {
            get
            {
                // Worked out again on every read from the current user's folder, so it follows a
                // change of user.
                string root = Constants.GetMyResourceFolder(CloudGlobal.CloudUserModel.Id);
                // A negative ParentId marks the root folder itself.
                if (ParentId < 0)
                {
                    return root;
                }
                // Walks up ParentModel. The chain must end at null or at the root, or this never
                // returns. A missing parent puts the item straight under root. With root R, folder
                // "A" and name "b.txt" this gives R\A\b.txt; a null Name gives the parent's path.
                return Path.Combine(ParentModel != null ? ParentModel.ActualPath : root, Name ?? "");
            }
        }

        /// <summary>
        /// The name without its extension, as it is shown and edited; a folder keeps its name.
        /// </summary>
        public string ShowName
        {
            // "report.v2.pptx" shows as "report.v2". A name with no extension, or a null name, is
            // shown as it is.
            get { return IsDir || string.IsNullOrEmpty(Path.GetExtension(Name)) ? Name : Path.GetFileNameWithoutExtension(Name); }
        }

        private string Extension
        {
            // Lower-cased so that "A.JPG" matches ".jpg"; a folder gives "".
            get { return IsDir ? "" : Path.GetExtension(Name ?? "").ToLower(); }
        }

        /// <summary>
        /// The filter the file falls under; folders (所有类型) show under every filter, and
        /// files of no other kind count as documents.
        /// </summary>
        public SourceType FileType
        {
            get
            {
                string ext = Extension;
                // Needed because a folder's Extension is empty, so without this check it would
                // fall through to 文档.
                if (IsDir)
                {
                    return SourceType.所有类型;
                }
                if (ext == ".ppt" || ext == ".pptx")
                {
                    return SourceType.课件;
                }
                if (Pictures.Contains(ext))
                {
                    return SourceType.图片;
                }
                if (Audios.Contains(ext))
                {
                    return SourceType.音频;
                }
                // Anything unmatched, including a name with no extension at all, counts as 文档.
                return Videos.Contains(ext) ? SourceType.视频 : SourceType.文档;
            }
        }

        public bool IsZip
        {
            // Case-insensitive through Extension; a folder is never a zip.
            get { return Extension == ".zip" || Extension == ".rar"; }
        }

        /// <summary>
        /// The colour ("#AARRGGBB") of the file's icon, by its kind (a folder's as a name with no
        /// extension).
        /// </summary>
        public string ThumbnailColor
        {
            // A null Name is passed as "", the same as a folder.
            get { return FileListContent.GetThumbnailColor(IsDir ? "" : Name ?? ""); }
        }

        /// <summary>
        /// The glyph of the file's icon, by its kind.
        /// </summary>
        public string ThumbnailFontIcon
        {
            get { return FileListContent.GetThumbnailFontIcon(IsDir ? "" : Name ?? ""); }
        }

        public HasSync HasSync
        {
            get { return hasSync; }
            set { hasSync = value; SetPropretyChanged(this, "HasSync"); }
        }

        /// <summary>
        /// The local thumbnail of the file, null when there is none.
        /// </summary>
        public string SnapThumbsFilePath
        {
            get { return snapThumbsFilePath; }
            set
            {
                snapThumbsFilePath = value;
                // SnapThumbsLocal and IsThumbnail derive from the path, so bindings must be told
                // to read them again.
                SetPropretyChanged(this, "SnapThumbsFilePath");
                SetPropretyChanged(this, "SnapThumbsLocal");
                SetPropretyChanged(this, "IsThumbnail");
            }
        }

        public bool IsThumbnail
        {
            // Checks the disk on each read. A path set before its file is written reads false
            // until the next change notice.
            get { return !string.IsNullOrEmpty(SnapThumbsFilePath) && File.Exists(SnapThumbsFilePath); }
        }

        /// <summary>
        /// The thumbnail read into memory, so the file stays free.
        /// </summary>
        public ImageSource SnapThumbsLocal
        {
            // Loads the image again on each read.
            get { return IsThumbnail ? ImageUtil.GetSource(SnapThumbsFilePath) : null; }
        }

        /// <summary>
        /// Set once making a local thumbnail failed, so it is not tried again.
        /// </summary>
        public bool ExportThumbError { get; set; }

        public bool IsSelect
        {
            get { return isSelect; }
            set { isSelect = value; SetPropretyChanged(this, "IsSelect"); }
        }

        public bool IsHover
        {
            get { return isHover; }
            set { isHover = value; SetPropretyChanged(this, "IsHover"); }
        }

        public bool IsDroping
        {
            get { return isDroping; }
            set { isDroping = value; SetPropretyChanged(this, "IsDroping"); }
        }

        public bool IsStylusHover
        {
            get { return isStylusHover; }
            set { isStylusHover = value; SetPropretyChanged(this, "IsStylusHover"); }
        }

        public bool ShowCheck
        {
            get { return showCheck; }
            set { showCheck = value; SetPropretyChanged(this, "ShowCheck"); }
        }

        public bool IsVisibility
        {
            get { return isVisibility; }
            set { isVisibility = value; SetPropretyChanged(this, "IsVisibility"); }
        }

        /// <summary>
        /// True while the name is being edited.
        /// </summary>
        public bool BshowUpdateTitle
        {
            get { return bshowUpdateTitle; }
            set { bshowUpdateTitle = value; SetPropretyChanged(this, "BshowUpdateTitle"); }
        }

        /// <summary>
        /// True while the name being typed cannot be used; TootipString says why.
        /// </summary>
        public bool IsEnterSpecilWord
        {
            get { return isEnterSpecilWord; }
            set { isEnterSpecilWord = value; SetPropretyChanged(this, "IsEnterSpecilWord"); }
        }

        public string TootipString
        {
            get { return tootipString; }
            set { tootipString = value; SetPropretyChanged(this, "TootipString"); }
        }

        public bool IsNetError
        {
            get { return isNetError; }
            set { isNetError = value; SetPropretyChanged(this, "IsNetError"); }
        }

        /// <summary>
        /// Open the file once its download ends.
        /// </summary>
        public bool IsOpen { get; set; }

        /// <summary>
        /// The PowerPoint add-in waits for this file: tell it once the download ends.
        /// </summary>
        public bool IsPPTReq { get; set; }

        /// <summary>
        /// The file's content is to be uploaded again.
        /// </summary>
        public bool IsUpload { get; set; }

        /// <summary>
        /// The parts of the transfer under way, and how many of them are done.
        /// </summary>
        public int UploadPartCount
        {
            get { return uploadPartCount; }
            set { uploadPartCount = value; SetPropretyChanged(this, "UploadPartCount"); }
        }

        public int UploadSuccessPartCount
        {
            get { return uploadSuccessPartCount; }
            set { uploadSuccessPartCount = value; SetPropretyChanged(this, "UploadSuccessPartCount"); }
        }

        /// <summary>
        /// A new model of the same file with the same state, bound to nothing yet.
        /// </summary>
        public CloudFileModel Clone()
        {
            // Shallow: External and ParentModel are shared with this model, not copied. Selection,
            // hover, editing, open and copy fields and ExportThumbError are not carried over, so
            // they start at their defaults.
            return new CloudFileModel
            {
                Id = Id, LocalId = LocalId, ParentId = ParentId, Name = Name, IsDir = IsDir, Md5 = Md5,
                FileAddress = FileAddress, ThumbnailAdress = ThumbnailAdress, FileSize = FileSize,
                LastModifiedDate = LastModifiedDate, External = External, ParentModel = ParentModel,
                HasSync = HasSync, UploadId = UploadId, SnapThumbsFilePath = SnapThumbsFilePath,
                IsUpload = IsUpload, UploadPartCount = UploadPartCount, UploadSuccessPartCount = UploadSuccessPartCount,
            };
        }

        /// <summary>
        /// The local record of this file.
        /// </summary>
        public SQLite.Model.CloudFileModel ToSqlitModel()
        {
            // ActualPath is a snapshot taken now. HasSync is cast by its number, so both HasSync
            // enums must keep the same values.
            return new SQLite.Model.CloudFileModel
            {
                Id = Id, LocalId = LocalId, ParentId = ParentId, IsDir = IsDir,
                ActualPath = ActualPath, Md5 = Md5, HasSync = (SQLite.Model.HasSync)(int)HasSync,
            };
        }
    }
}
