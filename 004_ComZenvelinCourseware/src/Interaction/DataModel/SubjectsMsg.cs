namespace Com.Zenvelin.Courseware.Interaction.DataModel
{
    /// <summary>
    /// A subject of a stage.
    /// </summary>
    public class SubjectsMsg
    {
        public long StageId { get; set; }

        public long SubjectId { get; set; }

        public string SubjectName { get; set; }
    }
}
