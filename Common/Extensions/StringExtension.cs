using System.Linq;

namespace Com.Zenvelin.Extensions
{
    public static class StringExtension
    {
        /// <summary>
        /// The length in GB2312 bytes: two for a Chinese character, one for an ASCII one.
        /// </summary>
        public static long GetBytesLength(this string text)
        {
            return string.IsNullOrEmpty(text) ? 0 : text.Sum(c => c > 0x7F ? 2L : 1L);
        }
    }
}
