namespace Com.Zenvelin.SQLite.Model
{
    /// <summary>
    /// Base of the models read from the SQLite databases.
    /// </summary>
    public abstract class ModelBase
    {
    }
}
