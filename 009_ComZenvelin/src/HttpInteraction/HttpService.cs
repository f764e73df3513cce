/*
 * Runs a thread-pool timer that, from Start onward, posts each finished day's operation-record log
 * as one JSON array and deletes the file once the service accepts it. Start and Stop share the
 * timer field. When a file is rejected, SendDots stops sending, so that file and any not yet sent
 * wait for the next tick.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.HttpInteraction
{
    /// <summary>
    /// Sends the operation records (GernerMethod's files in DotFolder) of the days before today to
    /// the file service ({BaseUrl}/service-file/dot/add, a JSON array of the day's records) every
    /// ten minutes while started; a day sent is deleted.
    /// </summary>
    public class HttpService : HttpInterfaces
    {
        private const int Period = 10 * 60 * 1000;
        private Timer timer;

        public HttpService() : base(Constants.BaseUrl, 10)
        {
        }

        public void Start()
        {
            if (timer == null)
            {
                // A due time of 0 makes the first send run right after Start, then every Period
                // (600000 ms). Calling Start again while the timer is running changes nothing.
                timer = new Timer(_ => SendDots(), null, 0, Period);
            }
        }

        public void Stop()
        {
            timer?.Dispose();
            // Setting the field to null lets a later Start create a new timer.
            timer = null;
        }

        private void SendDots()
        {
            try
            {
                if (!Directory.Exists(GernerMethod.DotFolder))
                {
                    return;
                }
                // Only today's file name is excluded, so every earlier day's file is sent, however
                // old it is.
                string today = DateTime.Now.ToString("yyyyMMdd") + ".log";
                foreach (string file in Directory.GetFiles(GernerMethod.DotFolder, "*.log").Where(f => Path.GetFileName(f) != today))
                {
                    // Each non-blank line is treated as one JSON record, so lines {a} and {b}
                    // become [{a},{b}]; a file of blank lines sends [].
                    string records = "[" + string.Join(",", File.ReadAllLines(file).Where(l => l.Trim().Length > 0)) + "]";
                    ResultBase result = PostUrlMetod<ResultBase>("/service-file/dot/add", records, "application/json").Result;
                    if (!result.Success)
                    {
                        Log.Info("SendDots " + file + ": " + result.Message);
                        // Returning here keeps this file, and every file not yet sent, on disk for
                        // the next tick.
                        return;
                    }
                    FileUtil.DeleteFile(file);
                }
            }
            catch (Exception ex)
            {
                Log.Error("SendDots", ex);
            }
        }
    }
}
