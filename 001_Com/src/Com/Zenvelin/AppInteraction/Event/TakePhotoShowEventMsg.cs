using EventCore;

namespace Com.Zenvelin.AppInteraction.Event
{
    /// <summary>
    /// What the shutter button shows: ShowPic is true while a taken photo is on show (false in
    /// the live view); CanEnable is false when no camera is there.
    /// </summary>
    public class TakePhotoShowEventMsg : EventData
    {
        public bool ShowPic { get; set; }

        public bool CanEnable { get; set; }
    }
}
