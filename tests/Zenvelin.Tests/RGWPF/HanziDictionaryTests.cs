using System;
using System.Collections;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using RG.WPF.Chinese.BLL;
using RG.WPF.Chinese.Model;
using Xunit;

namespace Zenvelin.Tests.RGWPF
{
    /// <summary>
    /// The Hanzi card's look-ups against the shipped character database (ChineseCharactersLite.db).
    /// </summary>
    public class HanziDictionaryTests
    {
        [Fact]
        public void CharacterComesWithItsReadingsAndStrokes()
        {
            // Asked right after the first Instance, while the cache is still filling.
            CharacterInfo info = BLLChineseCharacter.Instance.FindInfoByCharacter("中");

            Assert.Equal(new[] { "zhōng", "zhòng" }, info.Pinyins.Select(p => p.Pinyin));
            Assert.Equal(4, info.Strokes.Count);
            Assert.Equal(4, info.Medians.Count);
            Assert.Equal("zhong 1", PinyinInfo.ToPhoneme(info.Pinyins[0].Pinyin));
            Assert.Null(BLLChineseCharacter.Instance.FindInfoByCharacter("我"));
        }

        [Fact]
        public void PhrasesGiveEachWordItsReading()
        {
            var bll = new BLLChinesePhrases("data source=" + Constants.HanziDbFile + ";version=3;");

            var phrases = bll.FindAll("Phrase", new[] { "一口", "人", "一口" });

            Assert.Equal("yì kǒu", Assert.Single(phrases, p => p.Phrase == "一口").Pinyin);
            Assert.Single(phrases);
        }

        [Fact]
        public void LookUpsWhileTheCacheFillsLoseNoCharacter()
        {
            string file = Path.Combine(Path.GetTempPath(), "zv-hanzi-" + Guid.NewGuid().ToString("N") + ".db");
            using (var conn = new SQLiteConnection("data source=" + file + ";version=3;"))
            {
                conn.Open();
                using (var tx = conn.BeginTransaction())
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "CREATE TABLE CharacterInfo (ID INTEGER PRIMARY KEY, Character TEXT, Radical TEXT, Pinyin TEXT); CREATE INDEX Characters ON CharacterInfo (Character); CREATE TABLE Strokes (id INTEGER, Strokes TEXT, Medians TEXT);";
                    cmd.ExecuteNonQuery();
                    cmd.CommandText = "INSERT INTO CharacterInfo VALUES (@id, @c, '', '[]')";
                    for (int i = 0; i < 30000; i++)
                    {
                        cmd.Parameters.Clear();
                        cmd.Parameters.AddWithValue("@id", i);
                        cmd.Parameters.AddWithValue("@c", "c" + i);
                        cmd.ExecuteNonQuery();
                    }
                    tx.Commit();
                }
            }
            FieldInfo connection = typeof(BLLChineseCharacter).GetField("connectionString", BindingFlags.NonPublic | BindingFlags.Static);
            object shipped = connection.GetValue(null);
            connection.SetValue(null, "data source=" + file + ";version=3;");
            try
            {
                for (int round = 0; round < 10; round++)
                {
                    var bll = new BLLChineseCharacter(null);
                    var cache = (ICollection)typeof(BLLChineseCharacter).GetField("characterInfoDic", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bll);
                    // The card looks characters up, from the end of the table, while the fill runs.
                    for (int i = 29999; i >= 29000 && cache.Count < 30000; i--)
                    {
                        bll.FindInfoByCharacter("c" + i);
                    }
                    var watch = Stopwatch.StartNew();
                    while (cache.Count < 30000 && watch.ElapsedMilliseconds < 5000)
                    {
                        Thread.Sleep(20);
                    }
                    Assert.Equal(30000, cache.Count);
                }
            }
            finally
            {
                connection.SetValue(null, shipped);
                SQLiteConnection.ClearAllPools();
                File.Delete(file);
            }
        }
    }
}
