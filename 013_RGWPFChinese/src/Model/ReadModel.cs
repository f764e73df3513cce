namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// A character to read aloud and its SAPI phoneme ("hao 3").
    /// </summary>
    public class ReadModel
    {
        public string Character { get; set; }

        public string Phoneme { get; set; }
    }
}
