/*
 * Describes a toast as an integer action, display type and duration, plus tip text.
 */
namespace MateLuncher.Data.SIM
{
    public class ToastModel
    {
        public int action { get; set; }
        public int show_type { get; set; }
        public string tip { get; set; }
        public int show_time { get; set; }
    }
}
