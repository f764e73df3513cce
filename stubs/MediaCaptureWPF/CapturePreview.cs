// Stands in for MediaCaptureWPF's CapturePreview (not served). The library's preview is a
// D3DImage that its native Media Foundation sink fills with the camera's frames, and that native
// part is what no registry here serves. This one runs the capture's preview stream through a
// frame reader, so the camera starts and stops as the caller asks, but it paints no frame: the
// image stays empty. Only what 001's MyCapturePreview calls.
namespace MediaCaptureWPF
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Interop;
    using Windows.Media.Capture;
    using Windows.Media.Capture.Frames;

    public class CapturePreview : D3DImage
    {
        private readonly MediaCapture capture;
        private MediaFrameReader reader;

        public CapturePreview(MediaCapture capture)
        {
            this.capture = capture;
        }

        /// <summary>
        /// Starts the preview stream, or the colour stream of a camera that has no separate one.
        /// </summary>
        public async Task StartAsync()
        {
            MediaFrameSource source = capture.FrameSources.Values.FirstOrDefault(s => s.Info.MediaStreamType == MediaStreamType.VideoPreview)
                ?? capture.FrameSources.Values.FirstOrDefault(s => s.Info.SourceKind == MediaFrameSourceKind.Color);
            if (source == null)
            {
                throw new InvalidOperationException("The camera has no preview stream.");
            }
            reader = await capture.CreateFrameReaderAsync(source);
            await reader.StartAsync();
        }

        public async Task StopAsync()
        {
            if (reader != null)
            {
                await reader.StopAsync();
                reader.Dispose();
                reader = null;
            }
        }
    }
}
