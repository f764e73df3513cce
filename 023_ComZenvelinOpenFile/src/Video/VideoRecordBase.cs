/*
 * Records frames into an MP4 through ffmpeg. Start runs the subclass's Run on a background thread,
 * which fills frames with saved PNGs and their durations and calls Begion when the list grows
 * large; Begion encodes each batch on the thread pool into a segment that VideoMerge appends to
 * OutVideoFile. Stop ends the loop, waits for queued batches while reporting progress, then
 * encodes the remaining frames the same way. The autoReset gate lets one encode-and-merge run at a
 * time, since they share concat.txt, filelist.txt and the output file.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Globalization;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.OpenFile.Video
{
    public abstract class VideoRecordBase
    {
        public const int MaxFrameCount = 200;
        /// <summary>
        /// Number of batches queued by Begion whose encoding has not finished; Stop polls it to
        /// report progress.
        /// </summary>
        protected long interlocked = 0;
        protected Bitmap image;
        protected bool isStop = false;
        Thread thread;
        protected long index;
        public Screen Screen { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }

        public event Action<Bitmap> RecordImageEvent;

        public event Action<double> VideoProgressEvent;
        protected virtual void OnRecordImage(Bitmap bitmap) {
            if (RecordImageEvent != null) {
                RecordImageEvent(bitmap);
            }
        }
        protected virtual void OnVideoProgress(double progress)
        {
            if (VideoProgressEvent != null) {
                VideoProgressEvent(progress);
            }
        }
        public void Start()
        {
            thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Start();
        }
        public async Task Stop() {
            isStop = true;
            thread.Join();

            // The extra 1 stands for the final encode after the wait; e.g. 3 pending batches give
            // allCount 4, and once one finishes the progress is (4-2)*100/4 = 50.
            var allCount = interlocked + 1;
            while (true) {
                if (Interlocked.Read(ref   interlocked) == 0) {
                    break;
                }
                var process = ((allCount - interlocked) * 100) / allCount;
                OnVideoProgress(process);                
                await Task.Delay(300);
            }
            // Waits for any running batch encode to release the gate before encoding the frames
            // still in memory.
            autoReset.WaitOne();
            EncodeFFMpeg(frames.ToArray());
            autoReset.Set();
            OnVideoProgress(100);
            //内存的帧数据也输出。
            frames.Clear();
            index = 0;
        }
        /// <summary>
        /// 输出视频的文件名
        /// </summary>
        public string OutVideoFile { get; set; }
        public bool Play { get; set; }
        public string FfmpegLocation { get; set; }
        public string TempPath { get; set; }
        /// <summary>
        /// 输出文件的临时目录
        /// </summary>
        public string VideoTempPath { get; set; }
        //帧信息
        protected List<FrameInfo> frames = new List<FrameInfo>();
        /// <summary>
        /// 帧转视频
        /// </summary>
        /// <param name="infos"></param>
        protected void EncodeFFMpeg(FrameInfo[] infos) {
            StringBuilder sb = new StringBuilder();
            foreach (var fame in infos) {
                // Writes one entry per frame in ffmpeg concat demuxer format, with the frame's
                // Delay in seconds as its duration.
                sb.AppendLine(String.Format("file '{0}'", fame.FileName));
                // The invariant culture keeps the decimal point a dot, e.g. 0.045 rather than
                // 0,045 under cultures that use a comma.
                sb.AppendLine(String.Format(CultureInfo.InvariantCulture, "duration {0}", fame.Delay));
            }
            var manifest = Path.Combine(TempPath,"concat.txt");
            File.WriteAllText(manifest, sb.ToString());
            var filePath = Path.Combine(TempPath, Guid.NewGuid().ToString("N") + ".mp4");
            // -safe 0 lets the manifest hold absolute paths, -vsync 2 keeps the listed durations
            // instead of a fixed rate, and pad places each frame at the top left of a Width by
            // Height black canvas.
            var arguments = string.Format("-vsync 2 -safe 0 -f concat -i \"{0}\" -c:v libx264 -pix_fmt yuv420p -vf \"pad=width={1}:height={2}:x=0:y=0:color=black\" -y \"{3}\"", manifest, Width, Height, filePath);
            ExeFFmpeg(arguments);
            // The frame PNGs are deleted once the segment is written, before it is merged into the
            // output.
            foreach (var item in infos) {
                File.Delete(item.FileName);
            }
            VideoMerge(filePath);
        }
        /// <summary>
        /// 文件合并
        /// </summary>
        protected void VideoMerge(string videoFile) {
            // The first segment simply becomes the output; each later one is joined after it with
            // a stream-copy concat into a new file, which then replaces the output.
            if (!File.Exists(OutVideoFile)) {
                var fi = new FileInfo(videoFile);
                fi.MoveTo(OutVideoFile);
            }
            else {
                var sb = new StringBuilder();
                sb.AppendLine(String.Format("file '{0}'", OutVideoFile));
                sb.AppendLine(String.Format("file '{0}'", videoFile));

                var tempPath = Path.Combine(TempPath, "filelist.txt");
                File.WriteAllText(tempPath, sb.ToString());

                var filePath = Path.Combine(TempPath, Guid.NewGuid().ToString("N") + ".mp4");
                var arguments = string.Format("-f concat -safe 0 -i \"{0}\" -c copy \"{1}\"", tempPath, filePath);
                ExeFFmpeg(arguments);
                ////删除临时文件
                try {
                    File.Delete(videoFile);
                    // The old output is deleted only when the merged file exists to take its name;
                    // if ffmpeg wrote nothing, the existing output is kept.
                    var fi = new FileInfo(filePath);
                    if (fi.Exists) {
                        File.Delete(OutVideoFile);
                        fi.MoveTo(OutVideoFile);
                    }
                }
                catch (Exception e) {
                    throw e;
                }
            }

        }

        private void ExeFFmpeg(string arguments) {
            var psi = new ProcessStartInfo(FfmpegLocation) {
                Arguments = arguments,
                CreateNoWindow = true,
                ErrorDialog = false,
                UseShellExecute = false,
                RedirectStandardError = true
            };
            var p = Process.Start(psi);
            // Reading standard error to the end waits until ffmpeg closes it, so the call returns
            // once ffmpeg is done, and it keeps the redirected pipe from filling.
            var su = p.StandardError.ReadToEnd();
            p.Close();
        }
        /// <summary>
        /// Starts signaled, so the first encode passes the gate at once.
        /// </summary>
        protected AutoResetEvent autoReset = new AutoResetEvent(true);
        public VideoRecordBase() {
            var str = AppDomain.CurrentDomain.BaseDirectory;
            VideoTempPath = Path.Combine(str, "Videos");
            if (!Directory.Exists(VideoTempPath))
                Directory.CreateDirectory(VideoTempPath);
            OutVideoFile = Path.Combine(VideoTempPath, "test" + DateTime.Now.Ticks.ToString() + ".mp4");
            if (File.Exists(OutVideoFile))
                File.Delete(OutVideoFile);

            FfmpegLocation = Path.Combine(str, "ffmpeg", "ffmpeg.exe");
            TempPath = Path.Combine(str, "test");
            // TempPath is emptied on construction, so frames left there from an earlier run are
            // removed.
            if (Directory.Exists(TempPath)) {
                //清空目录
                Directory.Delete(TempPath, true);
            }
            //这1毫秒为了保证目录删除，以防目录被占用。
            Thread.Sleep(1);
            Directory.CreateDirectory(TempPath);
        }
        protected void Begion() {
            // Copies the batch and empties the list, so capture can go on filling frames while the
            // copy is encoded.
            var infos = frames.ToArray();
            frames.Clear();
            // Counting happens before queueing, so Stop also waits for batches that are queued
            // but not yet started.
            Interlocked.Increment(ref interlocked);
            System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((obj) => {
                autoReset.WaitOne();
                autoReset.Reset();
                EncodeFFMpeg(infos);
                autoReset.Set();
                Interlocked.Decrement(ref interlocked);
            }));
        }
        /// <summary>
        /// Implemented by subclasses as the capture loop; it must return once isStop is set, since
        /// Stop joins this thread.
        /// </summary>
        protected abstract void Run();

    }
}
