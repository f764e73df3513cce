namespace Com.Zenvelin.Courseware.Interaction.DataModel
{
    /// <summary>
    /// A book (volume) of an edition (ParentId is the edition's id).
    /// </summary>
    public class BooksMsg
    {
        public long Id { get; set; }

        public long ParentId { get; set; }

        public string Name { get; set; }
    }
}
