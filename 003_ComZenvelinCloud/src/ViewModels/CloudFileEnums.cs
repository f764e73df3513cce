/*
 * These are file categories for filtering and a file's sync state. Not is only another name for
 * Cloud, so the two compare equal.
 */
namespace Com.Zenvelin.Cloud.ViewModels
{
    public enum SourceType
    {
        所有类型 = 0,
        课件 = 1,
        文档 = 2,
        图片 = 3,
        音频 = 4,
        视频 = 5
    }

    /// <summary>
    /// 是否上传下载
    /// </summary>
    public enum HasSync
    {
        None=-1,
        Cloud,//显示云端标记
        Not = Cloud,//仅在云端，本地没有
        Normal,//无标记
        UpLoad,
        UpLoading,
        DownLoad,
        DownLoading,
        Delete,
        CloudRename,//云端重命名文件
        LocalRename//本地重命名文件
    }
}
