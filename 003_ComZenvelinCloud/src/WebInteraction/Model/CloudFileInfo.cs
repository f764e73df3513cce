using Com.Zenvelin.Cloud.ViewModels;
using System.Collections.Generic;
using System.Linq;

namespace Com.Zenvelin.Cloud.WebInteraction.Model
{
    /// <summary>
    /// A file or folder as the server sends it. It is read into this plain shape and then made
    /// a list model, so reading an answer needs nothing of the view.
    /// </summary>
    public class CloudFileInfo
    {
        public long Id { get; set; }

        public long ParentId { get; set; }

        public string Name { get; set; }

        public bool IsDir { get; set; }

        public string Md5 { get; set; }

        public string FileAddress { get; set; }

        public string ThumbnailAddress { get; set; }

        public long Size { get; set; }

        public long LastModifiedDate { get; set; }

        public List<CloudFileInfo> External { get; set; }

        public CloudFileModel ToModel()
        {
            return new CloudFileModel
            {
                Id = Id, ParentId = ParentId, Name = Name, IsDir = IsDir, Md5 = Md5, FileAddress = FileAddress,
                ThumbnailAdress = ThumbnailAddress, FileSize = Size, LastModifiedDate = LastModifiedDate,
                External = External?.Select(e => e.ToModel()).ToList(),
            };
        }
    }
}
