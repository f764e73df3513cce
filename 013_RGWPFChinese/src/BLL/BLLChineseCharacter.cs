/*
 * Loads Chinese character records from a SQLite database into a concurrent in-memory cache and
 * answers lookups by character. The singleton's constructor starts a background task that reads
 * every row of the CharacterInfo table and parses the Pinyin column from JSON, without waiting for
 * it to finish. Lookups check the cache first and fill stroke and median data from the Strokes
 * table on first use. On a cache miss they query the database for that one character, which also
 * loads its strokes, and then store the result in the cache. Every query opens its own connection
 * from the shared static connection string.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Reflection;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.SQLite;
using Com.Zenvelin.SQLite.Bll;
using Newtonsoft.Json;
using log4net;
using RG.WPF.Chinese.Model;

namespace RG.WPF.Chinese.BLL
{
    public class BLLChineseCharacter: BLLBase<CharacterInfo>
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Init, Find and GetStrokes all open their connections with this static value.
        /// </summary>
        static string connectionString = "data source=" + Constants.HanziDbFile + ";version=3;";
        private static BLLChineseCharacter singleton = null;
        private static object objLock = new object();

        /// <summary>
        /// 使用快速查询
        /// </summary>
        private ConcurrentDictionary<string, CharacterInfo> characterInfoDic;
       

        public static BLLChineseCharacter Instance
        {
            get
            {
                // objLock ensures that concurrent first callers get a single instance; the lock is
                // taken on every access, not only the first.
                lock (objLock)
                {
                    if (singleton == null)
                    {
                        singleton = new BLLChineseCharacter(connectionString);
                    }
                }
                return singleton;
            }
        }

        /// <summary>
        /// Passes the table name "CharacterInfo" to the base class before starting the background
        /// load.
        /// </summary>
        public BLLChineseCharacter(string connectionString) : base("CharacterInfo")
        {
            this.Init();
        }

        /// <summary>
        /// 初始化数据库
        /// </summary>
        void Init()
        {
            characterInfoDic = new ConcurrentDictionary<string, CharacterInfo>();
            // The load runs on a thread-pool task and Init returns at once, so lookups made before
            // it finishes see a partly filled cache and fall back to Find; errors are only logged,
            // keeping whatever rows were already added.
            Task.Run(() =>
            {
                try
                {
                    using (var conn = RGSQlite.GetSQLiteConnection(connectionString))
                    {
                        using (SQLiteCommand sqliteCmd = conn.CreateCommand())
                        {
                            sqliteCmd.CommandText = @"Select * from " + TableName;
                            using (var sqlap = new SQLiteDataAdapter(sqliteCmd))
                            {
                                var dt = new DataTable();
                                sqlap.Fill(dt);

                                foreach (DataRow row in dt.Rows)
                                {
                                    var data=new CharacterInfo();
                                    data.Character = row["Character"].ToString();
                                    data.LocalId=Convert.ToInt32(row["ID"]);
                                    data.Radical = row["Radical"].ToString();
                                    // The Pinyin column holds a JSON array of PinyinInfo objects;
                                    // Strokes are not read here and stay empty until a lookup
                                    // calls GetStrokes.
                                    data.Pinyins = JsonConvert.DeserializeObject<List<PinyinInfo>>(row["Pinyin"].ToString());
                                    // When two rows share a character, the first one wins and
                                    // later duplicates are skipped.
                                    if (!characterInfoDic.ContainsKey(data.Character))
                                    {
                                        characterInfoDic.TryAdd(data.Character, data);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    log.Error(e);
                }
            });
        }
        /// <summary>
        /// 通过文字查询拼音
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public async Task<CharacterInfo> FindInfoByCharacterAsync(string character)
        {
            // The background fill and this read can touch the same dictionary at the same time,
            // so it is a ConcurrentDictionary.
            if (characterInfoDic.ContainsKey(character))
            {
                var temp = characterInfoDic[character];
                // Strokes are fetched on the first hit and written into the cached object itself,
                // so later hits skip the query; if the Strokes table has no row for the id, the
                // list stays null and the query repeats on every hit.
                if (temp.Strokes==null|| temp.Strokes.Count==0)
                {
                    GetStrokes(temp.LocalId, temp);
                }
                // Every hit replaces Animations on the shared cached object with a new empty
                // dictionary, so references held by earlier callers see it cleared too.
                characterInfoDic[character].Animations=new Dictionary<int, AnimationInfo>();
                return characterInfoDic[character];
            }
            // On a cache miss the blocking Find runs on the thread pool; Find already loads
            // strokes, so no separate GetStrokes call is needed.
            var t= await Task.Run(() =>
             {
                 return Find("Character", character);
             });
            if (t!=null)
            {
                // Only a found character is cached, so a missing character is queried again next
                // time; the indexer overwrites any entry the background load added in the
                // meantime.
                characterInfoDic[character] = t;
            }
            return t;
        }

        /// <summary>
        /// 通过文字查询拼音
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        public CharacterInfo FindInfoByCharacter(string character)
        {
            if (characterInfoDic.ContainsKey(character))
            {
                var temp = characterInfoDic[character];
                if (temp.Strokes == null || temp.Strokes.Count == 0)
                {
                    GetStrokes(temp.LocalId, temp);
                }
                characterInfoDic[character].Animations = new Dictionary<int, AnimationInfo>();
                return characterInfoDic[character];
            }
           // This is the blocking counterpart of FindInfoByCharacterAsync, with the same cache
           // rules.
           var t= Find("Character", character);
            if (t!=null)
            {
                characterInfoDic[character] = t;
            }
            return t;
        }

        /// <summary>
        /// 查找
        /// </summary>
        /// <typeparam name="TV"></typeparam>
        /// <param name="field"></param>
        /// <param name="fieldValue"></param>
        /// <returns></returns>
        public async Task<CharacterInfo> FindValue<TV>(string field, TV fieldValue)
        {
            // Runs the synchronous Find on a thread-pool task so that callers can await a lookup
            // by any column.
            var t = await Task.Run(() =>
            {
                return Find(field, fieldValue);
            });
            return t;
        }

        public override CharacterInfo Find<TV>(string field, TV fieldValue)
        {
            CharacterInfo data = null;
            try
            {
                using (var conn = RGSQlite.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand sqliteCmd = conn.CreateCommand())
                    {
                        // The field name forms both the column and the parameter name, e.g.
                        // "Character" gives "WHERE Character=@Character", and the value is bound
                        // to that parameter.
                        sqliteCmd.CommandText = string.Format("Select * from {0} WHERE {1}=@{1}", TableName, field);
                        sqliteCmd.Parameters.AddWithValue(field, fieldValue);
                        using (var sqlap = new SQLiteDataAdapter(sqliteCmd))
                        {
                            var dt = new DataTable();
                            sqlap.Fill(dt);
                        
                            // If several rows match, each one is built in turn and the last is
                            // returned; no match or any exception returns null.
                            foreach (DataRow row in dt.Rows)
                            {
                                data=new CharacterInfo();
                                data.Character = row["Character"].ToString();
                                data.LocalId = Convert.ToInt32(row["ID"]);
                                data.Radical = row["Radical"].ToString();
                                data.Pinyins = JsonConvert.DeserializeObject<List<PinyinInfo>>(row["Pinyin"].ToString());

                                GetStrokes(data.LocalId, data);
                            }
                        }
                    }
                    
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            return data;
        }
        /// <summary>
        /// 获取笔画和中线
        /// </summary>
        /// <param name="id"></param>
        /// <param name="info"></param>
        void GetStrokes(int id,CharacterInfo info)
        {
            try
            {
                using (var conn = RGSQlite.GetSQLiteConnection(connectionString))
                {
                    using (SQLiteCommand sqliteCmd = conn.CreateCommand())
                    {
                        // Selects the Strokes row whose id equals the character's LocalId, which
                        // comes from the ID column of CharacterInfo.
                        sqliteCmd.CommandText = string.Format(string.Format("Select * from Strokes WHERE id = {0}", id));
                        using (var sqlap = new SQLiteDataAdapter(sqliteCmd))
                        {
                            var dt = new DataTable();
                            sqlap.Fill(dt);

                            foreach (DataRow row in dt.Rows)
                            {
                                // Strokes is a JSON array of strings and Medians a JSON array of
                                // 2-D double arrays; with several rows the last one wins, and with
                                // none info is left unchanged.
                                info.Strokes = JsonConvert.DeserializeObject<List<string>>(row["Strokes"].ToString());
                                info.Medians = JsonConvert.DeserializeObject<List<double[,]>>(row["Medians"].ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only the stack trace is logged, and on failure info keeps whatever stroke data
                // it already had.
                log.Error(e.StackTrace);
            }
        }
    }
}
