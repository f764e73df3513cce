namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// A word of the phrase table with its pinyin, one tone-marked syllable per character,
    /// separated by spaces ("rén kǒu").
    /// </summary>
    public class Phrases
    {
        public string Phrase { get; set; }

        public string Pinyin { get; set; }
    }
}
