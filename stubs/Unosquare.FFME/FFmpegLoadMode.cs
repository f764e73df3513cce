// Stands in for FFME's FFmpegLoadMode: the flags of the FFmpeg libraries Library loads.
namespace Unosquare.FFME
{
    public static class FFmpegLoadMode
    {
        internal const int LibAVUtil = 1;
        internal const int LibAVCodec = 2;
        internal const int LibAVFormat = 4;
        internal const int LibAVFilter = 8;
        internal const int LibAVDevice = 16;
        internal const int LibSWResample = 32;
        internal const int LibSWScale = 64;

        /// <summary>
        /// Every library.
        /// </summary>
        public static int FullFeatures
        {
            get { return LibAVUtil | LibAVCodec | LibAVFormat | LibAVFilter | LibAVDevice | LibSWResample | LibSWScale; }
        }
    }
}
