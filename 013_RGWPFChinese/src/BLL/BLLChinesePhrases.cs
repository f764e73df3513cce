/*
 * Reads (Phrase, Pinyin) rows from the SQLite table "Phrases" whose given column matches any of a
 * set of values. Each value is bound as its own parameter, and grouping by Phrase returns each
 * word once. Find looks up a single value through FindAll, and FindAllAsync runs FindAll on the
 * thread pool. Failures are logged, and the caller gets the list as it stands.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.SQLite.Bll;
using log4net;
using RG.WPF.Chinese.Model;

namespace RG.WPF.Chinese.BLL
{
    /// <summary>
    /// The words of the phrase table (Phrase, Pinyin) that give each character its reading in
    /// context.
    /// </summary>
    public class BLLChinesePhrases : BLLBase<Phrases>
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly string connectionString;

        public BLLChinesePhrases(string connectionString) : base("Phrases")
        {
            this.connectionString = connectionString;
        }

        public override Phrases Find<TV>(string field, TV fieldValue)
        {
            // The value becomes a one-item string set, so a miss gives null from FirstOrDefault on
            // the empty list.
            return FindAll(field, new[] { Convert.ToString(fieldValue) }).FirstOrDefault();
        }

        /// <summary>
        /// The rows whose field is one of values, each word once; an empty list when none is there
        /// or the database cannot be read. The field must be a column name.
        /// </summary>
        public List<Phrases> FindAll(string field, string[] values)
        {
            var list = new List<Phrases>();
            // With null or empty values no connection is opened and no query runs.
            if (values == null || values.Length == 0)
            {
                return list;
            }
            try
            {
                using (var conn = RGSQlite.GetSQLiteConnection(connectionString))
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    var names = new List<string>();
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Names and values pair up by index: three values give "IN (@v0,@v1,@v2)"
                        // with v0..v2 bound to values[0..2].
                        names.Add("@v" + i);
                        cmd.Parameters.AddWithValue("v" + i, values[i]);
                    }
                    // Where a word has several rows, SQLite decides which row's Pinyin the GROUP
                    // BY returns.
                    cmd.CommandText = string.Format("SELECT Phrase, Pinyin FROM {0} WHERE {1} IN ({2}) GROUP BY Phrase", TableName, field, string.Join(",", names));
                    using (var sda = new SQLiteDataAdapter(cmd))
                    {
                        var dt = new DataTable();
                        sda.Fill(dt);
                        foreach (DataRow row in dt.Rows)
                        {
                            list.Add(new Phrases { Phrase = row["Phrase"].ToString(), Pinyin = row["Pinyin"].ToString() });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged, not thrown, so a read failure looks the same as finding
                // nothing.
                log.Error(e);
            }
            return list;
        }

        public Task<List<Phrases>> FindAllAsync(string field, string[] values)
        {
            return Task.Run(() => FindAll(field, values));
        }
    }
}
