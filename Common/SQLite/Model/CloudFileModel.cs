namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// The local record of one cloud file or folder (table CloudFile): where its copy lies and
    /// the MD5 of the copy last synced, so a changed or renamed file on the server is noticed.
    /// </summary>
    public class CloudFileModel : ModelBase
    {
        /// <summary>
        /// The row's own number, given by the database.
        /// </summary>
        public long LocalId { get; set; }

        /// <summary>
        /// The file's id on the server.
        /// </summary>
        public long Id { get; set; }

        public long ParentId { get; set; }

        public bool IsDir { get; set; }

        public string ActualPath { get; set; }

        public string Md5 { get; set; }

        public HasSync HasSync { get; set; }
    }

    /// <summary>
    /// The sync state kept with the record; the values are those of the list's state.
    /// </summary>
    public enum HasSync
    {
        None = -1,
        Cloud,
        Normal,
        UpLoad,
        UpLoading,
        DownLoad,
        DownLoading,
        Delete,
        CloudRename,
        LocalRename
    }
}
