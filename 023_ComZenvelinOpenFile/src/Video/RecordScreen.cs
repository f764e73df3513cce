/*
 * Captures the chosen screen repeatedly on the recording thread, saving each capture as a numbered
 * PNG in TempPath along with how long that frame lasted, so the base class can turn the frames
 * into video segments.
 */
using System.Diagnostics;
using System.IO;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Extensions;

namespace Com.Zenvelin.OpenFile.Video
{
    /// <summary>
    /// 屏幕录制
    /// </summary>
    public class RecordScreen : VideoRecordBase
    {
        public RecordScreen():base()
        {
        }
        protected override void Run() {
            var watcher = new Stopwatch();
            watcher.Start();
            var debug = new Stopwatch();
            var count = 0;
            while (!isStop) {
                // Once more than 200 frames have built up, Begion hands them off for background
                // encoding and empties the list.
                if (frames.Count > VideoRecordBase.MaxFrameCount) {
                    Begion();
                }
                debug.Start();
                image = WindowUtil.CaptureScreen(Screen, image, true);
                debug.Stop();
                if (Play) {
                    var map = image.CopyBitmap();
                    OnRecordImage(map);
                }
                count++;
                if (count >= 20) {
                    count = 0;
                    ("Run:" + debug.Elapsed.TotalMilliseconds.ToString()).WriteToConsoleLine();
                    debug.Reset();
                }

                var fileName = Path.Combine(TempPath, (index++).ToString() + ".png");
                image.Save(fileName);
                var ts = watcher.ElapsedMilliseconds;
                // Delay is the time in seconds since the previous frame was stored, e.g. 45 ms
                // gives 0.045, later written as the frame's concat duration.
                var frame = new FrameInfo() { Delay = ts / 1000d, FileName = fileName };
                frames.Add(frame);
                watcher.Restart();
            }
        }

    }


}
