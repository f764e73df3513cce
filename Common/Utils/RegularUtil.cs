using System.IO;
using System.Text.RegularExpressions;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Checks of typed text.
    /// </summary>
    public static class RegularUtil
    {
        /// <summary>
        /// True for text of digits only (typed into a phone number or a code).
        /// </summary>
        public static bool IsNumber(string text)
        {
            return !string.IsNullOrEmpty(text) && Regex.IsMatch(text, "^[0-9]+$");
        }

        /// <summary>
        /// True when a file or folder name holds a character that names may not hold.
        /// </summary>
        public static bool IsFolderFileChar(string name)
        {
            return !string.IsNullOrEmpty(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
        }
    }
}
