/*
 * Static settings holder that cannot be instantiated. DefaultEncoding is the UTF-8 encoding passed
 * to readers, writers and TLVConvertor, and BaseDate is the Unix epoch in UTC.
 */
using System;

using System.Text;
namespace Com.Zenvelin.SC.Network.RDEP {
    /// <summary>
    /// 一些设置
    /// </summary>
    public class Settings {
        private Settings() { }

        /// <summary>
        /// 默认的字符串编码，使用UTF-8
        /// </summary>
        public static readonly Encoding DefaultEncoding = Encoding.UTF8;

        /// <summary>
        /// 时间基准，1970年1月1日
        /// </summary>
        public static readonly DateTime BaseDate = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    }
}
