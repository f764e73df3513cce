using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.SQLite.Model;

namespace Com.Zenvelin.SQLite.Bll
{
    /// <summary>
    /// The local records of the cloud files (table CloudFile of Constants.DatabaseFile), one row
    /// per server id. Calls come from the list, the download thread and the watchers at once, so
    /// each runs alone on its own connection.
    /// </summary>
    public class BLLCloudFile : BLLBase<CloudFileModel>
    {
        private const string Columns = "LocalId, Id, ParentId, IsDir, ActualPath, Md5, HasSync";
        private readonly object sync = new object();
        private readonly string connectionString;

        /// <summary>
        /// With create the database file and the table are made when missing.
        /// </summary>
        public BLLCloudFile(bool create) : base("CloudFile")
        {
            connectionString = "data source=" + Constants.DatabaseFile + ";version=3;";
            if (create)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Constants.DatabaseFile));
                if (!File.Exists(Constants.DatabaseFile))
                {
                    SQLiteConnection.CreateFile(Constants.DatabaseFile);
                }
                Execute("CREATE TABLE IF NOT EXISTS CloudFile (LocalId INTEGER PRIMARY KEY AUTOINCREMENT, Id INTEGER UNIQUE, ParentId INTEGER, IsDir INTEGER, ActualPath TEXT, Md5 TEXT, HasSync INTEGER)");
            }
        }

        /// <summary>
        /// The id of the signed-in user ("" when nobody is), as the programs hand it on a sign-in
        /// and a sign-out. The records are kept by the service's file ids, which no two users
        /// share, so no query needs it.
        /// </summary>
        public string LoginUser { get; private set; }

        public void UpdateLoginUser(string userId)
        {
            LoginUser = userId;
        }

        /// <summary>
        /// Adds the record; one already kept for the same id stays as it is.
        /// </summary>
        public void Add(CloudFileModel model)
        {
            Execute("INSERT OR IGNORE INTO CloudFile (Id, ParentId, IsDir, ActualPath, Md5, HasSync) VALUES (@Id, @ParentId, @IsDir, @ActualPath, @Md5, @HasSync)", Parameters(model));
        }

        public void Delete(long id)
        {
            Execute("DELETE FROM CloudFile WHERE Id = @v", ("@v", id));
        }

        /// <summary>
        /// Deletes the record of the copy at this path.
        /// </summary>
        public void Delete(string actualPath)
        {
            Execute("DELETE FROM CloudFile WHERE ActualPath = @v", ("@v", actualPath));
        }

        /// <summary>
        /// The first record whose column (Id, ParentId, ActualPath, ...) holds value, or null.
        /// </summary>
        public override CloudFileModel Find<TV>(string field, TV value)
        {
            List<CloudFileModel> found = Query("SELECT " + Columns + " FROM CloudFile WHERE " + field + " = @v LIMIT 1", ("@v", value));
            return found.Count > 0 ? found[0] : null;
        }

        public List<CloudFileModel> FindAll(string field, object value)
        {
            return Query("SELECT " + Columns + " FROM CloudFile WHERE " + field + " = @v", ("@v", value));
        }

        public CloudFileModel FindModel(long id)
        {
            return Find("Id", id);
        }

        public List<CloudFileModel> All()
        {
            return Query("SELECT " + Columns + " FROM CloudFile");
        }

        /// <summary>
        /// Writes everything but LocalId to the record of model.Id.
        /// </summary>
        public void UpdateById(CloudFileModel model)
        {
            Execute("UPDATE CloudFile SET ParentId = @ParentId, IsDir = @IsDir, ActualPath = @ActualPath, Md5 = @Md5, HasSync = @HasSync WHERE Id = @Id", Parameters(model));
        }

        public void UpdateSync(long id, HasSync hasSync)
        {
            Execute("UPDATE CloudFile SET HasSync = @v WHERE Id = @id", ("@v", (int)hasSync), ("@id", id));
        }

        public void UpdateActualPath(long id, string actualPath)
        {
            Execute("UPDATE CloudFile SET ActualPath = @v WHERE Id = @id", ("@v", actualPath), ("@id", id));
        }

        private static (string, object)[] Parameters(CloudFileModel model)
        {
            return new (string, object)[]
            {
                ("@Id", model.Id), ("@ParentId", model.ParentId), ("@IsDir", model.IsDir ? 1 : 0),
                ("@ActualPath", model.ActualPath), ("@Md5", model.Md5), ("@HasSync", (int)model.HasSync)
            };
        }

        private void Execute(string sql, params (string, object)[] parameters)
        {
            lock (sync)
            {
                using (SQLiteConnection conn = RGSQlite.GetSQLiteConnection(connectionString))
                using (SQLiteCommand cmd = Command(conn, sql, parameters))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }

        private List<CloudFileModel> Query(string sql, params (string, object)[] parameters)
        {
            List<CloudFileModel> models = new List<CloudFileModel>();
            lock (sync)
            {
                using (SQLiteConnection conn = RGSQlite.GetSQLiteConnection(connectionString))
                using (SQLiteCommand cmd = Command(conn, sql, parameters))
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        models.Add(new CloudFileModel
                        {
                            LocalId = reader.GetInt64(0),
                            Id = reader.GetInt64(1),
                            ParentId = reader.IsDBNull(2) ? 0 : reader.GetInt64(2),
                            IsDir = !reader.IsDBNull(3) && reader.GetInt64(3) != 0,
                            ActualPath = reader.IsDBNull(4) ? null : reader.GetString(4),
                            Md5 = reader.IsDBNull(5) ? null : reader.GetString(5),
                            HasSync = reader.IsDBNull(6) ? HasSync.None : (HasSync)reader.GetInt64(6),
                        });
                    }
                }
            }
            return models;
        }

        private static SQLiteCommand Command(SQLiteConnection conn, string sql, (string, object)[] parameters)
        {
            SQLiteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            foreach ((string name, object value) in parameters)
            {
                cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            }
            return cmd;
        }
    }
}
