// Stands in for Mozilla.UniversalCharacterDetection.UniversalDetector (a port of Mozilla's
// universal charset detector): it hands the bytes on to the served Ude.NetStandard detector,
// the same Mozilla detector under another API, and reports its charset name ("UTF-8",
// "gb18030", "Big5", ...), or null when it found none.
namespace Mozilla.UniversalCharacterDetection
{
    public class UniversalDetector
    {
        private readonly Ude.CharsetDetector detector = new Ude.CharsetDetector();
        private readonly ICharsetListener listener;

        /// <summary>
        /// The listener, when given, hears the charset at DataEnd.
        /// </summary>
        public UniversalDetector(ICharsetListener listener)
        {
            this.listener = listener;
        }

        public void HandleData(byte[] buf, int offset, int length)
        {
            detector.Feed(buf, offset, length);
        }

        /// <summary>
        /// True once the detector is sure and needs no more data.
        /// </summary>
        public bool IsDone()
        {
            return detector.IsDone();
        }

        public void DataEnd()
        {
            detector.DataEnd();
            if (listener != null && detector.Charset != null)
            {
                listener.Report(detector.Charset);
            }
        }

        public string GetDetectedCharset()
        {
            return detector.Charset;
        }

        public void Reset()
        {
            detector.Reset();
        }
    }

    public interface ICharsetListener
    {
        void Report(string charset);
    }
}
