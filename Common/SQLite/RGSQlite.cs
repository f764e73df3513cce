using System.Data.SQLite;

namespace Com.Zenvelin.SQLite
{
    /// <summary>
    /// Opens the SQLite databases the parts read (System.Data.SQLite connection strings:
    /// "data source=FILE;version=3;").
    /// </summary>
    public static class RGSQlite
    {
        /// <summary>
        /// Returns an open connection; the caller disposes it. A database file that does not exist
        /// throws instead of being created empty, so a missing dictionary stays missing.
        /// </summary>
        public static SQLiteConnection GetSQLiteConnection(string connectionString)
        {
            var builder = new SQLiteConnectionStringBuilder(connectionString) { FailIfMissing = true };
            var conn = new SQLiteConnection(builder.ConnectionString);
            try
            {
                conn.Open();
            }
            catch
            {
                conn.Dispose();
                throw;
            }
            return conn;
        }

        /// <summary>
        /// Opens the program's database file once, so that a missing or unreadable file shows in
        /// the log when the program starts using it; with create a missing file is made (empty).
        /// </summary>
        public static void SetConnectionString(string file, bool create)
        {
            try
            {
                using (create ? OpenOrCreate(file) : GetSQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file, Version = 3 }.ConnectionString))
                {
                }
            }
            catch (System.Exception ex)
            {
                Com.Zenvelin.Utils.LogUtil.Log.Error("RGSQlite " + file, ex);
            }
        }

        /// <summary>
        /// An open connection to a database file of this program, made (empty) when missing.
        /// </summary>
        public static SQLiteConnection OpenOrCreate(string file)
        {
            string folder = System.IO.Path.GetDirectoryName(file);
            if (!string.IsNullOrEmpty(folder))
            {
                System.IO.Directory.CreateDirectory(folder);
            }
            var conn = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file, Version = 3 }.ConnectionString);
            conn.Open();
            return conn;
        }
    }
}
