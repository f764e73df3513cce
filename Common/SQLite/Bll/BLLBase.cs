namespace Com.Zenvelin.SQLite.Bll
{
    /// <summary>
    /// Base of the classes that read one table of a SQLite database into models of type T.
    /// </summary>
    public abstract class BLLBase<T>
    {
        protected BLLBase(string tableName)
        {
            TableName = tableName;
        }

        /// <summary>
        /// The table the queries read.
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// The row whose field equals value, or null when none does.
        /// </summary>
        public abstract T Find<TV>(string field, TV value);
    }
}
