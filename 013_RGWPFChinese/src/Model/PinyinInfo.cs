using System.Globalization;
using System.Text;

namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// One reading of a character, as tone-marked pinyin ("hǎo").
    /// </summary>
    public class PinyinInfo
    {
        public string Pinyin { get; set; }

        /// <summary>
        /// The reading as a SAPI phoneme, syllable and tone number: "hǎo" gives "hao 3", "lǜ"
        /// gives "lv 4", a syllable without a tone mark gives tone 5 ("de 5"); empty gives "".
        /// </summary>
        public static string ToPhoneme(string pinyin)
        {
            if (string.IsNullOrWhiteSpace(pinyin))
            {
                return string.Empty;
            }

            int tone = 5;
            var letters = new StringBuilder();
            foreach (char c in pinyin.Trim().ToLowerInvariant().Normalize(NormalizationForm.FormD))
            {
                switch (c)
                {
                    case '\u0304': tone = 1; break;
                    case '\u0301': tone = 2; break;
                    case '\u030C': tone = 3; break;
                    case '\u0300': tone = 4; break;
                    case '\u0308': letters.Length--; letters.Append('v'); break;
                    default:
                        if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                        {
                            letters.Append(c);
                        }
                        break;
                }
            }
            return letters + " " + tone;
        }
    }
}
