/*
 * Downloads one file over HTTP on a background thread and saves it under a given directory.
 * StartDown hands ThreadDownLoad to BasicUtil.SetThreads and keeps the returned thread in a field.
 * The worker reads the response in 32 KB blocks into a ".tmp" file and reports progress after each
 * read. It renames the file only if that field is still set when the loop ends. Stop clears the
 * subscribers and the field and closes the shared response, so the worker's loop condition or its
 * next read ends the transfer. DownloadFileCompleted is raised on success and on failure.
 */
using Com.Zenvelin.Utils;
using log4net;
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;

namespace Com.Zenvelin.Login.WebInteraction
{
    /// <summary>
    /// 文件下载接口,只负责下载文件
    /// </summary>
    public class DownLoadInterface
    {
        /// <summary>
        /// Holds the bare name until ThreadDownLoad runs, which then overwrites it with the full
        /// save path, so FileName reads back as a path after a download.
        /// </summary>
        private string fileName;


        /// <summary>
        /// 可以自定义下载的文件保存的名字
        /// </summary>
        public String FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        private readonly string url = "";

        private readonly string downPath;

        private readonly ILog log;
        /// <summary>
        /// Response shared between the worker and Stop, so Stop can close it while a read is in
        /// progress.
        /// </summary>
        private HttpWebResponse res;

        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="url"></param>
        /// <param name="filePath">文件保存路径</param>
        public DownLoadInterface(string url, string filePath)
        {
            this.url = url;
            downPath = filePath;
            log = LogManager.GetLogger(this.GetType().Name);
        }

        /// <summary>
        /// Non-null while a download is active; Stop and the worker clear it, and the read loop and
        /// the final copy check it.
        /// </summary>
        private Thread thread;
        /// <summary>
        /// 指定每次读取的字节数：32K
        /// </summary>
        private const long downPips = 32 * 1024;

        /// <summary>
        /// 开始下载文件
        /// </summary>
        public void StartDown()
        {
            // A second call while a download is active does nothing, because the field is only
            // cleared by Stop or when the worker ends.
            if (null == thread)
            {
                thread = BasicUtil.SetThreads(ThreadDownLoad, "DownLoadInterface");
            }
        }


        /// <summary>
        /// 停止下载
        /// </summary>
        public void Stop()
        {
            // Subscribers are dropped first, so nothing reaches callers once Stop has run, not
            // even the completion of a transfer that is still finishing.
            DownloadFileCompleted = null;
            DownloadProgressChanged = null;
            if (thread != null)
            {
                thread = null;
                if (res != null)
                {
                    res.Close();
                }
            }
            log.Info("停止更新");
        }

        /// <summary>
        /// 继续下载
        /// </summary>
        public void Continue()
        {

        }

        /// <summary>
        /// Makes its own GET request just to learn a name: from the Content-Disposition header if
        /// present, else the URL text after the last "/" (a URL ending "/files/app.zip" gives
        /// "app.zip"); returns null on any error.
        /// </summary>
        private string GetNamefromUrl(string url)
        {
            string result = null;
            HttpWebRequest req = null;
            HttpWebResponse rsp = null;
            try
            {

                GC.Collect();
                req = (HttpWebRequest)HttpWebRequest.Create(url);
                req.Method = "GET";
                req.UserAgent = "Mozilla/5.0 (Windows NT 5.1; rv:19.0) Gecko/20100101 Firefox/19.0";
                req.KeepAlive = false;
                //默认为2个。。较多线程并发访问时，会导致部分程序中的线程在创建与目标服务器的http连接时出错
                //修改连接数
                ServicePointManager.DefaultConnectionLimit = 200;
                rsp = (HttpWebResponse)req.GetResponse();
                result = GetNameFromRes(rsp);
                if (string.IsNullOrEmpty(result))
                {
                    // The finally block below still runs on this early return, closing the
                    // response and aborting the request.
                    return url.Substring(url.LastIndexOf("/") + 1);
                }
            }
            catch (Exception e)
            {
                log.Error("GetNamefromUrl", e);
            }
            finally
            {
                if (rsp != null)
                {
                    rsp.Close();
                    rsp = null;
                }
                if (req != null)
                {
                    req.Abort();
                    req = null;
                }

            }
            return result;
        }

        /// <summary>
        /// 从http请求返回来的头部获取文件名
        /// </summary>
        /// <param name="resp"></param>
        /// <returns></returns>
        private string GetNameFromRes(HttpWebResponse resp)
        {
            string contentDescription = resp.Headers["Content-Disposition"];
            string ext = "filename*=utf-8''";
            // The match is case-sensitive, so a header written with "UTF-8" instead of "utf-8"
            // gives null and the caller falls back to the URL.
            if (string.IsNullOrEmpty(contentDescription) || contentDescription.LastIndexOf(ext) == -1)
            {
                return null;
            }

            // For "attachment; filename*=utf-8''report.pdf" this takes the text from the marker
            // onward and strips the marker, giving "report.pdf"; any text after the name is kept.
            return contentDescription.Substring(contentDescription.LastIndexOf(ext)).Replace(ext, "");
        }


        /// <summary>
        /// 下载线程
        /// </summary>
        private void ThreadDownLoad()
        {
            HttpWebRequest req = null;
            try
            {
                req = HttpWebRequest.Create(url) as HttpWebRequest;
                req.AllowAutoRedirect = true;
                req.Referer = url;
                req.UserAgent = "Mozilla/5.0 (Windows NT 6.1; WOW64; rv:6.0) Gecko/20100101 Firefox/6.0";
                res = req.GetResponse() as HttpWebResponse;
                // HttpWebResponse reports -1 here when the server sends no Content-Length, and
                // that value is passed on unchanged to the progress events.
                long totalDownBytes = res.ContentLength;

                Stream ss = res.GetResponseStream();
                byte[] bt = new byte[downPips];
                int readSize = 0;

                FileStream fs = null;
                // The directory must exist before File.Create below.
                FileUtil.CreateDirectory(downPath);
                if (string.IsNullOrEmpty(fileName))
                {
                    fileName = GetNameFromRes(res); //使用默认的文件名
                    if (string.IsNullOrEmpty(fileName))
                    {
                        // no name in the header: the url's last path segment
                        fileName = Path.GetFileName(new Uri(url).LocalPath);
                    }
                }
                // Path.GetFileName drops any directory part of a header- or caller-supplied name,
                // so the file always lands directly in downPath.
                fileName = string.Format("{0}/{1}", downPath, Path.GetFileName(fileName));

                log.Info(string.Format("下载的文件：{0}", fileName));

                try
                {
                    //先下载到临时缓存中，下载完成后再拷贝出去
                    fs = File.Create(fileName + ".tmp");
                }
                catch (Exception e)
                {
                    // The response is closed and the error goes on to the outer catch, which
                    // raises the failed completion and clears the thread field.
                    log.Error("System.IO.File.Create Exception", e);
                    res.Close();
                    res = null;
                    throw;
                }

                int size = 0;
                try
                {
                    do
                    {
                        //分批读入流中
                        size = ss.Read(bt, 0, bt.Length);

                        //写入文件
                        fs.Write(bt, 0, size);

                        //更新进度
                        readSize += size;
                        // The file path is the event sender. Example: with a 100000-byte body and
                        // a 32768-byte buffer, readSize grows to 100000 over at least four reads,
                        // and one more event with the same total fires for the zero-byte read that
                        // ends the loop.
                        OnDownloadProgressed(fileName, new MyProgressChangedEventArgs(readSize, totalDownBytes));
                    } while (size > 0 && thread != null);//断网线程为null。
                }
                catch (Exception e)
                {
                    log.Error("Read Exception", e);
                    // Clearing the field here stops the rename below; the method returns without a
                    // completion event, and the finally block still closes the file and the
                    // response, leaving the ".tmp" file in place.
                    thread = null;
                    return;
                }
                finally
                {
                    if (fs != null)
                    {
                        fs.Flush();
                        fs.Close();
                        fs = null;
                    }

                    if (res != null)
                    {
                        res.Close();
                        res = null;
                    }

                }

                // A null field here means Stop ran or the read loop was cut short, so the partial
                // ".tmp" file is left as is and no success event fires.
                if (thread != null)
                {
                    // Overwrite is allowed, so an earlier file with the same name is replaced
                    // before the temporary copy is deleted.
                    File.Copy(string.Format(fileName + ".tmp"), fileName, true);
                    File.Delete(string.Format(fileName + ".tmp"));
                    //完成进度
                    OnDownLoadCompleted(fileName, new AsyncCompletedEventArgs(null, false, CompleteStatus.DownLoadComplete));
                }
            }
            catch (Exception e)
            {
                // Failures report this object as sender, the exception as Error and Cancelled set
                // to true, unlike the success event, which sends the file path.
                OnDownLoadCompleted(this, new AsyncCompletedEventArgs(e, true, null));
            }
            thread = null;
        }

        /// <summary>
        /// 下载完成进度
        /// </summary>
        public event AsyncCompletedEventHandler DownloadFileCompleted;

        /// <summary>
        /// 正在下载中的进度
        /// </summary>
        public event EventHandler<MyProgressChangedEventArgs> DownloadProgressChanged;


        void OnDownloadProgressed(Object sender, MyProgressChangedEventArgs args)
        {
            if (DownloadProgressChanged != null)
            {
                DownloadProgressChanged(sender, args);
            }
        }

        void OnDownLoadCompleted(Object sender, AsyncCompletedEventArgs args)
        {
            if (DownloadFileCompleted != null)
            {
                DownloadFileCompleted(sender, args);
            }
        }
    }
}
