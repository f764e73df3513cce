/*
 * Holds one dictionary entry for data binding: the word, phonetics, translations, word forms,
 * example sentences, synonyms and phrases. The setters of Word, ShowTranslation, Exchange,
 * Sentence, Synonyms and Phrase raise PropertyChanged. Word and Exchange also announce HighLight,
 * which is rebuilt from those two on every read. Synonyms and Phrase hold further ECDict
 * instances, so entries can nest.
 */
using Com.Zenvelin.SQLite.Model;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace RG.WPF.English.Model
{
    /// <summary>
    /// 通用Bean，已经持久化数据库了
    /// </summary>
    public class ECDict : ModelBase, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged under the given name. Nothing happens when no handler is
        /// attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        public int ID { get; set; }

        /// <summary>
        /// 单词
        /// </summary>
        private string _Word = "";

        public string Word
        {
            get { return _Word; }
            // HighLight is also announced because its getter reads Word.
            set { _Word = value;OnPropertyChanged("Word");OnPropertyChanged("HighLight"); }
        }

        /// <summary>
        /// ShowPhonetic, Phonetic, Translation and Tag are plain auto-properties, so changing them
        /// raises no notification.
        /// </summary>
        public string ShowPhonetic { get; set; } = "";
        public ObservableCollection<string> Phonetic { get; set; } = new ObservableCollection<string>();
        private string _ShowTranslation = "";
        public string ShowTranslation
        {
            get { return _ShowTranslation; }
            set { _ShowTranslation = value; OnPropertyChanged("ShowTranslation"); }
        }
        public List<string> Translation { get; set; } = new List<string>();
        public string Tag { get; set; } = string.Empty;
        private ObservableCollection<GeneralBean> _exchange = new ObservableCollection<GeneralBean>();
        /// <summary>
        /// 单词外形
        /// </summary>
        public ObservableCollection<GeneralBean> Exchange
        {
            get { return _exchange; }
            // Only replacing the whole collection announces Exchange and HighLight. Adding items
            // to the current collection calls neither.
            set { _exchange = value; OnPropertyChanged("Exchange");OnPropertyChanged("HighLight"); }
        }

        private string highLight;
        /// <summary>
        /// 用于词典查询时高亮
        /// </summary>
        public string HighLight
        {
            get
            {
                // The getter rebuilds the text on every read: Word "go" with Exchange items whose
                // Minor values are "went" and "gone" gives "go,went,gone". With no items it is
                // just Word.
                highLight = Word;
                foreach (var item in Exchange)
                {
                    highLight += ",";
                    highLight += item.Minor;
                }
                return highLight;
            }
            // The stored value is replaced by the next get, since the getter rebuilds the field.
            set { highLight = value; }
        }

        private ObservableCollection<Example> _sentence = new ObservableCollection<Example>();
        /// <summary>
        /// 此单词为核心的情景简短句子翻译
        /// </summary>
        public ObservableCollection<Example> Sentence
        {
            get { return _sentence; }
            set { _sentence = value; OnPropertyChanged("Sentence"); }
        }
        /// <summary>
        /// 同义词
        /// </summary>
        public List<string> Synonym { get; set; } = new List<string>();
        private ObservableCollection<ECDict> _synonyms { get; set; } = new ObservableCollection<ECDict>();
        public ObservableCollection<ECDict> Synonyms
        {
            get { return _synonyms; }
            set { _synonyms = value; OnPropertyChanged("Synonyms"); }
        }

        private ObservableCollection<ECDict> _phrase { get; set; } = new ObservableCollection<ECDict>();
        public ObservableCollection<ECDict> Phrase
        {
            get { return _phrase; }
            set { _phrase = value; OnPropertyChanged("Phrase"); }
        }
        public string ShamString { get; set; }

        public override string ToString()
        {
            // A null or empty ShamString yields "", so ToString never returns null.
            if (string.IsNullOrEmpty(ShamString))
                return "";
            return ShamString;
        }

    }
}
