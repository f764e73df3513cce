/*
 * Holds one recorded frame: the image file's path and how long it is shown, in seconds.
 */
namespace Com.Zenvelin.OpenFile.Video
{
    public class FrameInfo
    {
        public string FileName { get; set; }

        private double delay = 0.05;

        public double Delay
        {
            get { return delay; }
            set { delay = value; }
        }
    }
}
