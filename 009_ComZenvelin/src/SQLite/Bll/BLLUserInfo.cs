using System;
using System.Collections.Generic;
using System.Data.SQLite;
using Com.Zenvelin.Constant;
using Com.Zenvelin.SQLite.Model;

namespace Com.Zenvelin.SQLite.Bll
{
    /// <summary>
    /// The accounts signed in on this machine (table UserInfo of Constants.DatabaseFile).
    /// </summary>
    public class BLLUserInfo
    {
        private const string CreateTable = "CREATE TABLE IF NOT EXISTS UserInfo (Phone TEXT PRIMARY KEY, Pwd TEXT, LoginTime INTEGER);";

        /// <summary>
        /// Every account, the one signed in longest ago first.
        /// </summary>
        public List<UserInfo> All()
        {
            var users = new List<UserInfo>();
            using (SQLiteConnection conn = RGSQlite.OpenOrCreate(Constants.DatabaseFile))
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = CreateTable + "SELECT Phone, Pwd FROM UserInfo ORDER BY LoginTime;";
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        users.Add(new UserInfo { Phone = reader.GetString(0), Pwd = reader.IsDBNull(1) ? "" : reader.GetString(1) });
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Adds the account or updates its password; it becomes the latest one.
        /// </summary>
        public void Save(UserInfo user)
        {
            using (SQLiteConnection conn = RGSQlite.OpenOrCreate(Constants.DatabaseFile))
            using (SQLiteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = CreateTable + "INSERT OR REPLACE INTO UserInfo (Phone, Pwd, LoginTime) VALUES (@phone, @pwd, @time);";
                cmd.Parameters.AddWithValue("@phone", user.Phone);
                cmd.Parameters.AddWithValue("@pwd", user.Pwd ?? "");
                cmd.Parameters.AddWithValue("@time", DateTime.Now.Ticks);
                cmd.ExecuteNonQuery();
            }
        }
    }
}
