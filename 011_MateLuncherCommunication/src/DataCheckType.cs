namespace MateLuncher.Communication
{
    /// <summary>
    /// 校验方式
    /// </summary>
    public enum DataCheckType
    {
        /// <summary>
        /// Default value; CreateReceiveHead never returns it.
        /// </summary>
        None,
        /// <summary>
        /// 长度错误
        /// </summary>
        LengthError,
        /// <summary>
        /// 校验方式不正确
        /// </summary>
        FcsError,
        /// <summary>
        /// 校验成功
        /// </summary>
        Success
    }
}
