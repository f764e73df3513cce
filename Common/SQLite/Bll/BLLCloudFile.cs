using System.Data.SQLite;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.SQLite.Bll
{
    /// <summary>
    /// The local records of the cloud files in the program database (Constants.DatabaseFile),
    /// which belong to the signed-in user.
    /// </summary>
    public class BLLCloudFile
    {
        private readonly bool create;

        /// <summary>
        /// With create the database file is made when it is missing.
        /// </summary>
        public BLLCloudFile(bool create)
        {
            this.create = create;
        }

        /// <summary>
        /// The id of the user whose records are read and written.
        /// </summary>
        public string LoginUser { get; private set; }

        /// <summary>
        /// Switches to the user who signed in, and keeps the id in the database (table Config,
        /// key LoginUser) for the other programs.
        /// </summary>
        public void UpdateLoginUser(string userId)
        {
            LoginUser = userId;
            using (SQLiteConnection conn = create ? RGSQlite.OpenOrCreate(Constants.DatabaseFile)
                : RGSQlite.GetSQLiteConnection("data source=" + Constants.DatabaseFile + ";version=3;"))
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE IF NOT EXISTS Config (Key TEXT PRIMARY KEY, Value TEXT);"
                    + "INSERT OR REPLACE INTO Config (Key, Value) VALUES ('LoginUser', @user);";
                cmd.Parameters.AddWithValue("@user", userId);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
