namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// The reading of one character as the word it stands in gives it.
    /// </summary>
    public class PinyinExact
    {
        public string Phrase { get; set; }

        public string Character { get; set; }

        public string Pinyin { get; set; }
    }
}
