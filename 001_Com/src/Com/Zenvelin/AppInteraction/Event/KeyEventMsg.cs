using EventCore;

namespace Com.Zenvelin.AppInteraction.Event
{
    /// <summary>
    /// A key pressed on the document camera: "2" zooms in, "3" zooms out, "9" turns the picture by
    /// 90 degrees.
    /// </summary>
    public class KeyEventMsg : EventData
    {
        public object KeyValue { get; set; }
    }
}
