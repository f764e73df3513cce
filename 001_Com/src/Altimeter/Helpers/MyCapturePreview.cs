using MediaCaptureWPF;
using Windows.Media.Capture;

namespace Altimeter.Helpers
{
    /// <summary>
    /// The live picture of a camera, shown as an ImageSource: MediaCaptureWPF's preview of the
    /// initialised capture, started and stopped by the camera control.
    /// </summary>
    public class MyCapturePreview : CapturePreview
    {
        public MyCapturePreview(MediaCapture capture) : base(capture)
        {
        }
    }
}
