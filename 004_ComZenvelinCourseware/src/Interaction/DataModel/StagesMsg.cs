namespace Com.Zenvelin.Courseware.Interaction.DataModel
{
    /// <summary>
    /// A school stage (primary, junior, ...).
    /// </summary>
    public class StagesMsg
    {
        public long StageId { get; set; }

        public string StageName { get; set; }
    }
}
