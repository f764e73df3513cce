namespace Com.Zenvelin.MateFiles.Pages.Events
{
    /// <summary>
    /// 构件编辑类型
    /// </summary>
    public enum AtomType
    {
        /// <summary>
        /// 选择PPT页面的构件
        /// </summary>
        Select = 0,
        /// <summary>
        /// 更新了构件
        /// </summary>
        Updated = 1,
        /// <summary>
        /// 删除了构件
        /// </summary>
        Deleted = 2,
        /// <summary>
        /// 清除了构件
        /// </summary>
        Clear = 3,
    }
}
