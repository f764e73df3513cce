using EventCore;

namespace Com.Zenvelin.AppInteraction.Event
{
    /// <summary>
    /// The photo on show changed; Index is its page.
    /// </summary>
    public class ChangePhotoEventMsg : EventData
    {
        public int Index { get; set; }
    }
}
