/*
 * Captures the desktop in a loop until isStop is set, saving each frame as a numbered PNG in
 * TempPath and recording a FrameInfo for it. Each frame's delay is the time since the previous
 * frame was saved. When Play is set, a copy of each frame is also passed to OnRecordImage. The
 * duplicator is static, so all instances share one capture source.
 */
using DesktopDuplication;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Utils;
using System;
using System.Diagnostics;
using System.IO;

namespace Com.Zenvelin.OpenFile.Video
{
    public class SharpVideo : VideoRecordBase
    {

        static DesktopDuplicator desktopDuplicator;
        /// <summary>
        /// Sharp实现视频录制
        /// </summary>
        public SharpVideo()
        {
            // Only the first instance creates the duplicator; later instances reuse it.
            if (desktopDuplicator == null)
                desktopDuplicator = new DesktopDuplicator(0);
        }

        protected override void Run()
        {
            Stopwatch watch = new Stopwatch();
            watch.Start();
            Stopwatch watch2 = new Stopwatch();
            int count = 0;
            while (!isStop)
            {
                // Begion runs whenever more than 200 frames are held, checked before each capture.
                if (frames.Count > 200)
                {
                    Begion();
                }
                // watch2 adds up only the time spent getting frames, across 25 frames, before it
                // is printed and reset.
                watch2.Start();
                var frame = desktopDuplicator.GetLatestFrame();
                // A null frame skips to the next pass without saving anything or adding a
                // FrameInfo.
                if (frame == null)
                {
                    continue;
                }
                // 保存屏幕图片，并且将名称保存在

                image = frame.DesktopImage;
                watch2.Stop();

                if (Play)
                {
                    // A copy of the image is handed on, so the listener does not hold the image
                    // that is saved just below.
                    var bitMap = image.CopyBitmap();
                    OnRecordImage(bitMap);
                }
                count++;
                if (count >= 25)
                {
                    count = 0;
                    ("Run:" + watch2.Elapsed.TotalMilliseconds.ToString()).WriteToConsoleLine();
                    watch2.Reset();
                }

                // The post-increment gives consecutive file names, for example 0.png, 1.png and so
                // on.
                var name = Path.Combine(TempPath, $"{index++}.png");
                image.Save(name);
                // This interval runs from the previous save to this one, so it includes capture,
                // the preview and the PNG write.
                long time = watch.ElapsedMilliseconds;
                watch.Restart();
                Console.WriteLine(time);
                // Milliseconds become seconds; for example, 40 ms gives a Delay of 0.04.
                var fi = new FrameInfo() {  Delay = time / 1000.0, FileName = name };
                frames.Add(fi);
            }
        }
    }
}
