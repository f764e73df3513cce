using System.Collections.Generic;

namespace Com.Zenvelin.Courseware.Interaction.DataModel
{
    /// <summary>
    /// The library's base data (lib/baseData): every stage, subject, version and book; the menu
    /// shows those under the one chosen above.
    /// </summary>
    public class BaseDataMsg
    {
        public List<StagesMsg> Stages { get; set; } = new List<StagesMsg>();

        public List<SubjectsMsg> Subjects { get; set; } = new List<SubjectsMsg>();

        public List<VersionsMsg> Versions { get; set; } = new List<VersionsMsg>();

        public List<BooksMsg> Books { get; set; } = new List<BooksMsg>();
    }
}
