namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// An account signed in on this machine before (table UserInfo of the program database).
    /// </summary>
    public class UserInfo : ModelBase
    {
        public string Phone { get; set; }

        /// <summary>
        /// The password of the last password sign-in, for the automatic one; empty after signing
        /// out.
        /// </summary>
        public string Pwd { get; set; }

        public override string ToString()
        {
            return Phone ?? "";
        }
    }
}
