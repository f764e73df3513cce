/*
 * Holds one example sentence and its translation for binding. Each of the three properties
 * remembers its first non-empty value as a baseline. Tag is cleared while Sentence or Translation
 * differs from its baseline, and restored when both match again.
 */
using System.ComponentModel;

namespace RG.WPF.English.Model
{
    public class Example : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        private string baseSentence;

        private string baseTranslation;

        private string baseTag;

        private string sentence;
        public string Sentence
        {
            get { return sentence; }
            // Example: Sentence "A" is set first, then Tag "x". Setting Sentence to "B" sets Tag
            // to "", and setting it back to "A" restores "x". The Translation setter applies the
            // same check.
            set { if (string.IsNullOrEmpty( this.baseSentence)) { this.baseSentence = value; } sentence = value; if (translation != baseTranslation || sentence != baseSentence) { Tag = ""; } else { Tag = baseTag; }; OnPropertyChanged("Sentence"); }
        }
        private string translation;
        public string Translation
        {
            get { return translation; }
            set { if (string.IsNullOrEmpty(this.baseTranslation)) { this.baseTranslation = value; }  translation = value; if (translation != baseTranslation || sentence != baseSentence) { Tag = ""; } else { Tag = baseTag; }; OnPropertyChanged("Translation"); }
        }
        private string tag;
        public string Tag
        {
            get { return tag; }
            // The baseline is kept only once it is non-empty, so the "" written by the other
            // setters never overwrites a captured baseTag.
            set { if (string.IsNullOrEmpty(this.baseTag)) { this.baseTag = value; } tag = value; OnPropertyChanged("Tag"); }
        }

    }
}
