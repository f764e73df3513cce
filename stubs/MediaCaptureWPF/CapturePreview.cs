// Stands in for MediaCaptureWPF's CapturePreview (not served). The library's preview is a
// D3DImage that its native Media Foundation sink fills with the camera's frames, and that native
// part is what no registry here serves. This one runs the capture's preview stream through a
// frame reader and copies each frame (Bgra8) into a WriteableBitmap, the picture a caller shows
// (an Image's Source takes the preview itself). Only what 001's MyCapturePreview calls.
namespace MediaCaptureWPF
{
    using System;
    using System.Linq;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using Windows.Graphics.Imaging;
    using Windows.Media.Capture;
    using Windows.Media.Capture.Frames;
    using Windows.Media.MediaProperties;

    public class CapturePreview
    {
        private readonly MediaCapture capture;
        private MediaFrameSource source;
        private WriteableBitmap picture;
        private MediaFrameReader reader;
        private int copying;

        public CapturePreview(MediaCapture capture)
        {
            this.capture = capture;
        }

        /// <summary>
        /// The picture the frames are copied into, made on the first use (on the caller's thread)
        /// in the stream's current size.
        /// </summary>
        public static implicit operator ImageSource(CapturePreview preview)
        {
            return preview?.Picture;
        }

        /// <summary>
        /// The preview stream, or the colour stream of a camera that has no separate one.
        /// </summary>
        private MediaFrameSource Source
        {
            get
            {
                if (source == null)
                {
                    source = capture.FrameSources.Values.FirstOrDefault(s => s.Info.MediaStreamType == MediaStreamType.VideoPreview)
                        ?? capture.FrameSources.Values.FirstOrDefault(s => s.Info.SourceKind == MediaFrameSourceKind.Color);
                    if (source == null)
                    {
                        throw new InvalidOperationException("The camera has no preview stream.");
                    }
                }
                return source;
            }
        }

        private WriteableBitmap Picture
        {
            get
            {
                if (picture == null)
                {
                    VideoMediaFrameFormat format = Source.CurrentFormat.VideoFormat;
                    picture = new WriteableBitmap((int)format.Width, (int)format.Height, 96, 96, PixelFormats.Bgr32, null);
                }
                return picture;
            }
        }

        /// <summary>
        /// Starts the stream; its frames come in Bgra8 and in the picture's size.
        /// </summary>
        public async Task StartAsync()
        {
            WriteableBitmap target = Picture;
            reader = await capture.CreateFrameReaderAsync(Source, MediaEncodingSubtypes.Bgra8,
                new BitmapSize { Width = (uint)target.PixelWidth, Height = (uint)target.PixelHeight });
            reader.FrameArrived += Reader_FrameArrived;
            await reader.StartAsync();
        }

        public async Task StopAsync()
        {
            if (reader != null)
            {
                reader.FrameArrived -= Reader_FrameArrived;
                await reader.StopAsync();
                reader.Dispose();
                reader = null;
            }
        }

        private async void Reader_FrameArrived(MediaFrameReader sender, MediaFrameArrivedEventArgs args)
        {
            // a frame that comes while the last one is still being copied is dropped
            if (Interlocked.Exchange(ref copying, 1) == 1)
            {
                return;
            }
            try
            {
                using (MediaFrameReference frame = sender.TryAcquireLatestFrame())
                {
                    VideoMediaFrame video = frame?.VideoMediaFrame;
                    if (video == null)
                    {
                        return;
                    }
                    // a frame kept in video memory comes as a surface, not as a bitmap
                    SoftwareBitmap bitmap = video.SoftwareBitmap ?? await SoftwareBitmap.CreateCopyFromSurfaceAsync(video.Direct3DSurface);
                    if (bitmap.BitmapPixelFormat != BitmapPixelFormat.Bgra8)
                    {
                        bitmap = SoftwareBitmap.Convert(bitmap, BitmapPixelFormat.Bgra8);
                    }
                    int width = bitmap.PixelWidth;
                    int height = bitmap.PixelHeight;
                    byte[] pixels = new byte[width * height * 4];
                    bitmap.CopyToBuffer(pixels.AsBuffer());
                    await picture.Dispatcher.InvokeAsync(() =>
                    {
                        picture.WritePixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);
                    });
                }
            }
            finally
            {
                copying = 0;
            }
        }
    }
}
