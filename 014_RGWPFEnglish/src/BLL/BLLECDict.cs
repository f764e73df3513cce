/*
 * Reads English–Chinese dictionary entries from the SQLite table "ECDict" and turns its
 * JSON-encoded text columns into ECDict model objects for display. Every query opens its own
 * connection from the stored connection string, fills a DataTable and maps each row into a new
 * ECDict. The async methods run the same blocking work through Task.Run. ConvertStringToBean is
 * the shared JSON decoder for the list columns, and it returns an empty instance when the JSON
 * yields null. Errors are logged and swallowed, so callers get null, an empty list or a partly
 * built result instead of an exception.
 */
using RG.WPF.English.Model;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.SQLite.Bll;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using log4net;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;

namespace RG.WPF.English.BLL
{
    /// <summary>
    /// The table name "ECDict" goes to the base class as TableName and is concatenated directly
    /// into every SQL string below.
    /// </summary>
    public class BLLECDict : BLLBase<ECDict>
    {
        /// <summary>
        /// Kept for the object's lifetime; each query opens and disposes a fresh connection with it
        /// instead of holding one open.
        /// </summary>
        string connectionString;

        /// <summary>
        /// The logger is keyed by the declaring type, so every error caught in this class is logged
        /// under that type's name.
        /// </summary>
        readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public BLLECDict(string connectionString)
            : base("ECDict")
        {
            this.connectionString = connectionString;
        }

        /// <summary>
        /// 查找等于字段为某个值的记录的所有的字段(异步)
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public async Task<ECDict> FindInfoByWord(string word)
        {
            // Runs the blocking Find on a thread-pool thread; the task's result is null when no
            // row has that Word or when the query fails.
            return await Task.Run(() =>
            {
                string field = "Word";
                return Find(field, word);
            });
        }

        /// <summary>
        /// Generic async form of Find for any column; the field string becomes both the SQL column
        /// name and the parameter name, so it must be a real column.
        /// </summary>
        public async Task<ECDict> FindValue<TV>(string field, TV fieldValue)
        {
            return await Task.Run(() =>
            {
                return Find(field, fieldValue);
            });
        }
        /// <summary>
        /// 查找等于字段为某个值的记录的所有的字段
        /// </summary>
        /// <typeparam name="TV"></typeparam>
        /// <param name="field"></param>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        public override ECDict Find<TV>(string field, TV fieldValue)
        {
            // Stays null when no row matches; if several rows match, each pass of the loop
            // replaces it, so the last row read wins.
            ECDict dict = null;
            try
            {
                using (SQLiteConnection cn = RGSQlite.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {

                        // For field "Word" this builds "SELECT * FROM ECDict WHERE Word=@Word";
                        // only the value is bound as a parameter, while the column name is spliced
                        // in as text.
                        cmd.CommandText = string.Format("SELECT * FROM {0} WHERE {1}=@{1}", this.TableName, field);
                        // The name is given without the @ prefix and still binds to @Word in the
                        // command text.
                        cmd.Parameters.AddWithValue(field, fieldValue);
                        using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                        {
                            DataTable dt = new DataTable();
                            sda.Fill(dt);
                            foreach (DataRow row in dt.Rows)
                            {
                                dict = new ECDict();
                                dict.ID = Convert.ToInt32(row["ID"]);
                                dict.Word = row["Word"].ToString();
                                dict.Tag = row["Tag"].ToString();
                                // Phonetic is a JSON array; ShowPhonetic takes its first element,
                                // or "" when the array is empty or the column decodes to nothing.
                                dict.Phonetic = ConvertStringToBean<ObservableCollection<string>>(row["Phonetic"].ToString());
                                dict.ShowPhonetic = dict.Phonetic.Count > 0 ? dict.Phonetic[0] : "";
                                dict.Translation = ConvertStringToBean<List<string>>(row["Translation"].ToString());
                                dict.ShowTranslation = string.Join("\n", dict.Translation);

                                // Each exchange string has the form "key:value". For "p:went",
                                // Main is the label stored under "p" in BeanConstans.Exchange (or
                                // ""), Minor is "went", and Index is the position of "p" in
                                // ExchangeIndex, or -1 if it is absent. Anything after a second
                                // colon is ignored, and empty strings are skipped.
                                List<string> Exchange = ConvertStringToBean<List<string>>(row["Exchange"].ToString());
                                dict.Exchange = new ObservableCollection<GeneralBean>(Exchange.Where(str => !string.IsNullOrEmpty(str)).Select(str =>
                                {
                                    GeneralBean bean = new GeneralBean();
                                    bean.Main = BeanConstans.Exchange.ContainsKey(str.Split(':')[0]) ? BeanConstans.Exchange[str.Split(':')[0]] : "";
                                    bean.Minor = str.Split(':').Length > 1 ? str.Split(':')[1] : "";
                                    bean.Index = BeanConstans.ExchangeIndex.IndexOf(str.Split(':')[0]);
                                    return bean;
                                }));
                                // Rebuilds the list sorted by Index and drops entries whose key is
                                // not in ExchangeIndex (Index -1). OrderBy is stable, so entries
                                // with equal Index keep their stored order.
                                if (dict.Exchange.Count > 0)
                                {
                                    List<GeneralBean> views = dict.Exchange.ToList();
                                    ObservableCollection<GeneralBean> entrys = new ObservableCollection<GeneralBean>();
                                    foreach (GeneralBean view0 in views.OrderBy(p1 => p1.Index).ToList())
                                    {
                                        if (view0.Index >= 0)
                                        {
                                            entrys.Add(view0);
                                        }
                                    }
                                    dict.Exchange = entrys;
                                }

                                string examples = row["Sentence"].ToString();
                                // Text containing both braces is read as a JSON array of Example
                                // objects. Otherwise it is read as a JSON array of plain
                                // sentences, each wrapped in an Example. Either way at most the
                                // first 20 are kept; for 35 stored sentences, GetRange(0, Min(35,
                                // 20)) keeps 20.
                                if (examples.Contains("{") && examples.Contains("}"))
                                {
                                    List<Example> example3 = ConvertStringToBean<List<Example>>(examples);
                                    dict.Sentence = new ObservableCollection<Example>(example3.GetRange(0, Math.Min(example3.Count, 20)));
                                }
                                else
                                {
                                    List<string> exampleList = ConvertStringToBean<List<string>>(examples);
                                    dict.Sentence = new ObservableCollection<Example>(exampleList.GetRange(0, Math.Min(exampleList.Count, 20)).Select(str => new Example { Sentence = str }));
                                }

                                dict.Synonym = ConvertStringToBean<List<string>>(row["Synonym"].ToString());

                                // Phrase is decoded directly with JsonConvert rather than
                                // ConvertStringToBean, so an empty column is skipped here. Each
                                // phrase becomes a child ECDict that holds only the phrase and its
                                // one translation.
                                string phrase = row["Phrase"].ToString();
                                if (!string.IsNullOrEmpty(phrase))
                                {
                                    List<PhraseModel> models = JsonConvert.DeserializeObject<List<PhraseModel>>(phrase);
                                    foreach (PhraseModel model in models)
                                    {
                                        ECDict item = new ECDict();
                                        item.Word = model.Phrase;
                                        item.Translation.Add(model.Translation);
                                        item.ShowTranslation = model.Translation;
                                        dict.Phrase.Add(item);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any database, JSON or conversion failure lands here. The method then returns
                // whatever dict held at that moment, which may be null or a partly filled entry.
                log.Error(ex);
            }
            return dict;

        }

        /// <summary>
        /// Returns suggestion rows (ID and Word only) for words that start with the typed text,
        /// capped at 10 by the SQL itself.
        /// </summary>
        public List<ECDict> FindListLikeWord(string word, int pageNo, int pageSize)
        {
            List<ECDict> list = new List<ECDict>();
            try
            {
                using (SQLiteConnection cn = RGSQlite.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {

                        // Ranking: an exact match comes first, then prefix matches with a
                        // non-empty Tag, then other prefix matches; ties are broken by Tag
                        // descending. For "go", the word "go" ranks 1, a tagged "good" ranks 2 and
                        // an untagged "goad" ranks 3. The WHERE clause already requires the
                        // prefix, so rank 4 never occurs.
                        cmd.CommandText = "SELECT ID, Word FROM "
                            + TableName
                            + " WHERE Word LIKE @prefix ORDER BY(CASE WHEN Word= @word THEN 1 WHEN Word like @prefix AND Tag != '' THEN 2 WHEN Word like @prefix THEN 3 ELSE 4 END),Tag DESC LIMIT 10";
                        // A null word is compared as "" for the exact match, while null + "%"
                        // gives "%", which matches every word, so a null input still returns up to
                        // 10 rows.
                        cmd.Parameters.AddWithValue("word", word ?? "");
                        cmd.Parameters.AddWithValue("prefix", word + "%");
                        using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                        {
                            DataTable dt = new DataTable();
                            sda.Fill(dt);
                            foreach (DataRow row in dt.Rows)
                            {
                                ECDict dict = new ECDict();
                                dict.ID = Convert.ToInt32(row["ID"]);
                                dict.Word = row["Word"].ToString();

                                list.Add(dict);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            return list;
        }

        /// <summary>
        /// 短语（异步）
        /// </summary>
        /// <param name="word"></param>
        /// <returns></returns>
        public async Task<List<ECDict>> FindPhraseLikeWord(string word, int pageNo, int pageSize)
        {
            // Finds multi-word entries that contain the word as a whole space-separated token,
            // shortest first, one page at a time.
            return await Task.Run(() =>
            {
                List<ECDict> list = new List<ECDict>();
                try
                {
                    using (SQLiteConnection cn = RGSQlite.GetSQLiteConnection(connectionString))
                    {
                        using (SQLiteCommand cmd = cn.CreateCommand())
                        {
                            // The three patterns match the word at the end after a space, at the
                            // start before a space, or between two spaces. An entry that is just
                            // the word itself matches none of them, and "go" does not match "a
                            // good deal".
                            cmd.CommandText = "SELECT ID, Word, Translation FROM "
                                + TableName
                                + " WHERE Word LIKE @word1 or Word LIKE @word2 or Word LIKE @word3 ORDER BY Length(Word) LIMIT @pageNo,@pageSize";
                            cmd.Parameters.AddWithValue("word1", "% " + word);
                            cmd.Parameters.AddWithValue("word2", word + " %");
                            cmd.Parameters.AddWithValue("word3", "% " + word + " %");
                            // pageNo is zero-based and converted to a row offset: pageNo 2 with
                            // pageSize 20 gives LIMIT 40,20, which is rows 41 to 60.
                            cmd.Parameters.AddWithValue("pageNo", pageNo * pageSize);
                            cmd.Parameters.AddWithValue("pageSize", pageSize);
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {
                                DataTable dt = new DataTable();
                                sda.Fill(dt);
                                foreach (DataRow row in dt.Rows)
                                {
                                    ECDict dict = new ECDict();
                                    dict.ID = Convert.ToInt32(row["ID"]);
                                    dict.Word = row["Word"].ToString();
                                    // Only the translation is decoded here, so the returned
                                    // entries carry no phonetics, examples or exchange forms.
                                    dict.Translation = ConvertStringToBean<List<string>>(row["Translation"].ToString());
                                    dict.ShowTranslation = string.Join("\n", dict.Translation);

                                    list.Add(dict);
                                }
                            }


                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }

                return list;
            });
        }
        /// <summary>
        /// 用于单词本
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public async Task<ECDict> FindAllByID(int id)
        {
            // Loads only ID, Word, Phonetic and Translation for one row; the task's result is null
            // when the ID is not found or the query fails.
            return await Task.Run(() =>
            {
                ECDict dict = null;
                try
                {
                    using (SQLiteConnection cn = RGSQlite.GetSQLiteConnection(connectionString))
                    {
                        using (SQLiteCommand cmd = cn.CreateCommand())
                        {

                            cmd.CommandText = "SELECT ID, Word, Phonetic, Translation FROM " + TableName
                                + " WHERE ID=@ID";
                            cmd.Parameters.AddWithValue("ID", id);
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {
                                DataTable dt = new DataTable();
                                sda.Fill(dt);
                                foreach (DataRow row in dt.Rows)
                                {
                                    dict = new ECDict();
                                    dict.ID = Convert.ToInt32(row["ID"]);
                                    dict.Word = row["Word"].ToString();
                                    dict.Phonetic = ConvertStringToBean<ObservableCollection<string>>(row["Phonetic"].ToString());
                                    dict.ShowPhonetic = dict.Phonetic.Count > 0 ? dict.Phonetic[0] : "";
                                    dict.Translation = ConvertStringToBean<List<string>>(row["Translation"].ToString());
                                    dict.ShowTranslation = string.Join("\n", dict.Translation);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }
                return dict;
            });
        }

        /// <summary>
        /// 获取今日单词
        /// </summary>
        /// <param name="words"></param>
        /// <returns></returns>
        public async Task<List<ECDict>> FindAllByWords(List<string> words)
        {
            return await Task.Run(() =>
            {
                List<ECDict> list = new List<ECDict>();
                try
                {
                    using (SQLiteConnection cn = RGSQlite.GetSQLiteConnection(connectionString))
                    {
                        using (SQLiteCommand cmd = cn.CreateCommand())
                        {
                            // Adds one parameter per word, named @w0, @w1 and so on, so three
                            // words give "IN (@w0,@w1,@w2)" with every value bound rather than
                            // spliced in. Apostrophes are stripped before binding, so "don't" is
                            // looked up as "dont". A null element throws inside the try and yields
                            // an empty list.
                            List<string> names = new List<string>();
                            for (int i = 0; i < words.Count; i++)
                            {
                                string name = "@w" + i;
                                names.Add(name);
                                cmd.Parameters.AddWithValue(name, words[i].Replace("'", ""));
                            }
                            string str = string.Join(",", names);
                            cmd.CommandText = "SELECT ID, Word, Phonetic, Translation FROM " + TableName
                                + " WHERE Word IN (" + str + ")";
                            using (SQLiteDataAdapter sda = new SQLiteDataAdapter(cmd))
                            {
                                DataTable dt = new DataTable();
                                sda.Fill(dt);
                                // Rows come back in database order, not input order. Input words
                                // missing from the table are simply absent, and a word repeated in
                                // the input still matches its row only once.
                                foreach (DataRow row in dt.Rows)
                                {
                                    ECDict dict = new ECDict();
                                    dict.ID = Convert.ToInt32(row["ID"]);
                                    dict.Word = row["Word"].ToString();
                                    dict.Phonetic = ConvertStringToBean<ObservableCollection<string>>(row["Phonetic"].ToString());
                                    dict.ShowPhonetic = dict.Phonetic.Count > 0 ? dict.Phonetic[0] : "";
                                    dict.Translation = ConvertStringToBean<List<string>>(row["Translation"].ToString());
                                    dict.ShowTranslation = string.Join("\n", dict.Translation);

                                    list.Add(dict);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                }

                return list;
            });
        }

        /// <summary>
        /// 字段内容转换成bean
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="content"></param>
        /// <returns></returns>
        public static T ConvertStringToBean<T>(string content)
        {
            // Newtonsoft returns null for an empty string or the text "null". In that case a new T
            // is created with its parameterless constructor, so callers can read Count or Join
            // without a null check. For example, an empty Phonetic column becomes an empty
            // collection and ShowPhonetic becomes "". Malformed JSON throws and is caught by the
            // caller's try block.
            T tBean = JsonConvert.DeserializeObject<T>(content);
            if (tBean == null)
            {
                // T needs a public parameterless constructor; the list and collection types used
                // by this class all have one.
                tBean = Activator.CreateInstance<T>();
            }
            return tBean;
        }
    }
}
