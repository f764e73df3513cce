/*
 * Carries a classroom type as free text, with no fixed set of values.
 */
namespace MateLuncher.Data.Plugin
{
    public class ClassroomTypeModel
    {
        public string ClassroomType { get; set; }
    }
}
