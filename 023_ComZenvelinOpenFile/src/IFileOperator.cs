namespace Com.Zenvelin.OpenFile
{
    /// <summary>
    /// 文档查看器。
    /// PPt,Word,Excel,PPS,WPS
    /// </summary>
    public interface  IFileOperator
    {
        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="fileName"></param>
        bool OpenFile(string fileName);
        /// <summary>
        /// 关闭文件
        /// </summary>
        /// <returns></returns>
        bool CloseFile();
        /// <summary>
        /// 下一页
        /// </summary>
        void GoNext();
        /// <summary>
        /// 上一页
        /// </summary>
        void GoPre();
        /// <summary>
        /// 释放内存
        /// </summary>
        void Uinit();
        /// <summary>
        /// 重置表格视图到表格首位
        /// </summary>
        void Reset();
        /// <summary>
        /// 获取最后一次异常信息
        /// </summary>
        /// <returns></returns>
        string GetLastError();
        /// <summary>
        /// 获取缩略图数据
        /// </summary>
        /// <param name="index">在第几面获取</param>
        /// <param name="thumbsFolder">缩略图生成的目录</param>
        /// <returns>生成的文件名</returns>
        string ThumbImage(int index, string thumbsFolder = null);
    }
}
