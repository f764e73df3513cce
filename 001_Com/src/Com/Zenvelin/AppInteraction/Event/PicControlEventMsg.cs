using EventCore;

namespace Com.Zenvelin.AppInteraction.Event
{
    /// <summary>
    /// A command for the photo on show: "1" zooms in, "-1" zooms out, "0" turns it by 90 degrees.
    /// </summary>
    public class PicControlEventMsg : EventData
    {
        public string Command { get; set; }
    }
}
