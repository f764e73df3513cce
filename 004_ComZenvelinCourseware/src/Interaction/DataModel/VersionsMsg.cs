namespace Com.Zenvelin.Courseware.Interaction.DataModel
{
    /// <summary>
    /// A textbook edition of a subject (ParentId is the subject's id).
    /// </summary>
    public class VersionsMsg
    {
        public long Id { get; set; }

        public long ParentId { get; set; }

        public string Name { get; set; }
    }
}
