using System;

namespace Com.Zenvelin.Net
{
    /// <summary>
    ///     Socket配置常数
    /// </summary>
    [Serializable]
    public class NetConfig
    {
        /// <summary>
        ///     最大连接数
        /// </summary>
        public const Int32 MaxConnection = 5;

        /// <summary>
        ///     Socket缓存大小
        /// </summary>
        public const Int32 BufferLength = 1024*1024;

        /// <summary>
        ///     默认监听端口
        /// </summary>
        public const Int32 DefaultCtrolPort = 10023;

        /// <summary>
        ///     默认文件传输端口
        /// </summary>
        public const Int32 DefaultFilePort = 10033;
    }
}
