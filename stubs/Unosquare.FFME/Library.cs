// Stands in for Unosquare.FFME.Library (FFME.Windows, the FFmpeg media element for WPF): where the
// FFmpeg libraries are and their loading, done here with FFmpeg.AutoGen's bindings.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FFmpeg.AutoGen;

namespace Unosquare.FFME
{
    public static class Library
    {
        private static readonly object SyncLock = new object();

        /// <summary>
        /// The version function of each library, by its flag in FFmpegLoadMode.
        /// </summary>
        private static readonly Dictionary<int, Func<uint>> Versions = new Dictionary<int, Func<uint>>
        {
            { FFmpegLoadMode.LibAVUtil, () => ffmpeg.avutil_version() },
            { FFmpegLoadMode.LibAVCodec, () => ffmpeg.avcodec_version() },
            { FFmpegLoadMode.LibAVFormat, () => ffmpeg.avformat_version() },
            { FFmpegLoadMode.LibAVFilter, () => ffmpeg.avfilter_version() },
            { FFmpegLoadMode.LibAVDevice, () => ffmpeg.avdevice_version() },
            { FFmpegLoadMode.LibSWResample, () => ffmpeg.swresample_version() },
            { FFmpegLoadMode.LibSWScale, () => ffmpeg.swscale_version() },
        };

        /// <summary>
        /// The folder of the FFmpeg shared libraries; read when the libraries are loaded.
        /// </summary>
        public static string FFmpegDirectory { get; set; } = string.Empty;

        /// <summary>
        /// Which libraries LoadFFmpegAsync loads (FFmpegLoadMode flags).
        /// </summary>
        public static int FFmpegLoadModeFlags { get; set; } = FFmpegLoadMode.FullFeatures;

        public static bool EnableWpfMultiThreadedVideo { get; set; }

        public static bool IsInitialized { get; private set; }

        /// <summary>
        /// Loads the libraries FFmpegLoadModeFlags names from FFmpegDirectory. True when this call
        /// loaded them, false when they were loaded before; throws when one cannot be loaded.
        /// </summary>
        public static Task<bool> LoadFFmpegAsync()
        {
            return Task.Run(() =>
            {
                lock (SyncLock)
                {
                    if (IsInitialized)
                    {
                        return false;
                    }
                    ffmpeg.RootPath = FFmpegDirectory;
                    foreach (KeyValuePair<int, Func<uint>> library in Versions)
                    {
                        if ((FFmpegLoadModeFlags & library.Key) != 0)
                        {
                            // The first call binds the library; a missing one throws here.
                            library.Value();
                        }
                    }
                    IsInitialized = true;
                    return true;
                }
            });
        }
    }
}
