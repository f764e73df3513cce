/*
 * Checks that opening a nonexistent database file throws SQLiteException instead of creating the
 * file, that a BLLChinesePhrases lookup against it returns an empty result instead of throwing,
 * and that the file still does not exist afterwards.
 */
using System;
using System.Data.SQLite;
using System.IO;
using Com.Zenvelin.SQLite;
using RG.WPF.Chinese.BLL;
using Xunit;

namespace Zenvelin.Tests.RGWPF
{
    public class SQLiteTests
    {
        [Fact]
        public void MissingDatabaseIsNotCreatedAndLookUpsFindNothing()
        {
            string file = Path.Combine(Path.GetTempPath(), "zv-missing-" + Guid.NewGuid().ToString("N") + ".db");
            string connection = "data source=" + file + ";version=3;";

            Assert.Throws<SQLiteException>(() => RGSQlite.GetSQLiteConnection(connection));
            Assert.Empty(new BLLChinesePhrases(connection).FindAll("Phrase", new[] { "人口" }));
            Assert.False(File.Exists(file));
        }
    }
}
