/*
 * Holds a phrase and its translation.
 */
namespace RG.WPF.English.Model
{
    public class PhraseModel
    {
        public PhraseModel()
        {
        }
        public string Phrase { set; get; }
        public string Translation { set; get; }
    }
}
