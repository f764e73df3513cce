namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    /// <summary>
    /// 用于定义PPT所需常量
    /// </summary>
    internal class PPTConstants
    {

        /// <summary>
        /// 打开PPT 操作
        /// </summary>
        public const string Open = "open";
        /// <summary>
        /// 退出PPT操作
        /// </summary>
        public const string Close = "close";
        /// <summary>
        /// 上一页
        /// </summary>
        public const string Previous = "pre";
        /// <summary>
        /// 下一页
        /// </summary>
        public const string Next = "next";
        /// <summary>
        /// 跳转指定页
        /// </summary>
        public const string Jump = "jump";
        /// <summary>
        /// 取消操作
        /// </summary>
        public const string Cancel = "cancel";
        /// <summary>
        /// 重新同步当前页
        /// </summary>
        public const string ReSync = "resync";
        /// <summary>
        /// 快速打开
        /// </summary>
        public const string QuickOpen = "quickOpen";
        /// <summary>
        /// SID成功打开PPT
        /// </summary>
        public const string Opened = "opened";
        /// <summary>
        /// 关闭PPT
        /// </summary>
        public const string Closed = "closed";
        /// <summary>
        /// 文件未找到
        /// </summary>
        public const string FileNotExist = "file_not_exist";
        /// <summary>
        /// 不能同步
        /// </summary>
        public const string OutSync = "out_of_sync";
        /// <summary>
        /// 翻页
        /// </summary>
        public const string Page = "page";
        /// <summary>
        /// 下载中
        /// </summary>
        public const string Downloading = "downloading";
        /// <summary>
        /// 显示等待层提示
        /// </summary>
        public const string Showinfo = "showinfo";
        /// <summary>
        /// 打开PPT失败
        /// </summary>
        public const string OpenError = "openError";
    }
}
