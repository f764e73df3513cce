/*
 * Drives the update path against a local HttpListener. The constructor switches
 * Constants.BaseFolder to a temp folder, StartServer picks a free loopback port and starts
 * listening, and each test runs a background loop that answers exactly two requests. The first
 * test points WebInterfaces.Main at the listener. It answers the latest-version path with JSON
 * naming 999.0.0 and a package URL, and answers any other path with the package bytes, so
 * BaseVersionTask must check first and then download. The second test uses DownLoadInterface
 * directly to show that a failed first download is reported and that a later StartDown still
 * succeeds. Dispose closes the listener and restores the base folder.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Tasks.VersionTask;
using Com.Zenvelin.Login.WebInteraction;
using Xunit;

namespace Zenvelin.Tests.Login
{
    /// <summary>
    /// The update as the tray's "更新" runs it: the latest version asked from the file service,
    /// its package downloaded from the version's URL, here one that sends no file-name header.
    /// </summary>
    [Collection("BaseFolder")]
    public class UpdateDownloadTests : IDisposable
    {
        private readonly string oldBase = Constants.BaseFolder;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zv-update-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener server = new HttpListener();

        public UpdateDownloadTests()
        {
            Directory.CreateDirectory(folder);
            Constants.BaseFolder = folder;
        }

        public void Dispose()
        {
            server.Close();
            Constants.BaseFolder = oldBase;
            Directory.Delete(folder, true);
        }

        private string StartServer()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            // The probe listener bound to port 0 yields a free port, and it is stopped before
            // HttpListener takes the same port.
            string root = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end in a slash.
            server.Prefixes.Add(root + "/");
            server.Start();
            return root;
        }

        [Fact]
        public async Task PackageFromAPlainUrlIsSavedUnderTheUrlsName()
        {
            string root = StartServer();
            WebInterfaces.Main.SetSevice(root);
            // Each byte is i * 7 truncated to a byte, giving 100000 predictable bytes.
            byte[] package = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
            Task serving = Task.Run(async () =>
            {
                // The first request is the version query and the second is the package download.
                // Awaiting serving later confirms that both were answered.
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = await server.GetContextAsync();
                    // The package URL carries a query string and the response sends no file-name
                    // header, so the saved name must come from the URL path without the query.
                    byte[] answer = context.Request.Url.AbsolutePath == "/service-file/appFile/getLatestVersion"
                        ? Encoding.UTF8.GetBytes("{\"success\":true,\"code\":200,\"content\":{\"appVersion\":\"999.0.0\",\"fileUrl\":\"" + root + "/files/Zenvelin_Setup_999.0.0.exe?sign=1\"}}")
                        : package;
                    context.Response.OutputStream.Write(answer, 0, answer.Length);
                    context.Response.Close();
                }
            });
            BaseVersionTask task = new BaseVersionTask();
            TaskCompletionSource<bool> checkedVersion = new TaskCompletionSource<bool>();
            TaskCompletionSource<AsyncCompletedEventArgs> downloaded = new TaskCompletionSource<AsyncCompletedEventArgs>();
            // The version check passes only if 999.0.0 counts as newer than the running version.
            task.GetVersionEvent += (s, e) => checkedVersion.TrySetResult(task.HasNewVersion);
            task.DownCompletedEvent += (s, e) => downloaded.TrySetResult(e);

            task.CheckVersion();
            Assert.True(await checkedVersion.Task.WaitAsync(TimeSpan.FromSeconds(20)));
            task.StartDownLoad();
            AsyncCompletedEventArgs done = await downloaded.Task.WaitAsync(TimeSpan.FromSeconds(20));
            await serving;

            Assert.Null(done.Error);
            Assert.True(task.HasDownloaded);
            Assert.Equal("Zenvelin_Setup_999.0.0.exe", Path.GetFileName(task.UpdateVersion.FullName));
            // The package is saved in TempFolder under update and then a folder named after the
            // version.
            Assert.Equal(Path.Combine(Constants.TempFolder, "update", "999.0.0"), Path.GetDirectoryName(task.UpdateVersion.FullName));
            Assert.Equal(package, File.ReadAllBytes(task.UpdateVersion.FullName));
        }

        [Fact]
        public async Task AFailedTemporaryFileIsReportedAndTheNextStartDownloads()
        {
            string root = StartServer();
            Task serving = Task.Run(async () =>
            {
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = await server.GetContextAsync();
                    // Both requests get the same three bytes, which end up as the content of the
                    // finished file.
                    context.Response.OutputStream.Write(new byte[] { 1, 2, 3 }, 0, 3);
                    context.Response.Close();
                }
            });
            // a folder in the way of the temporary file makes its creation fail
            Directory.CreateDirectory(Path.Combine(folder, "a.bin.tmp"));
            DownLoadInterface download = new DownLoadInterface(root + "/a.bin", folder);
            TaskCompletionSource<AsyncCompletedEventArgs> failed = new TaskCompletionSource<AsyncCompletedEventArgs>();
            System.Threading.Thread worker = null;
            // The thread that raises the event is recorded so that the test can wait for it to
            // finish.
            download.DownloadFileCompleted += (s, e) => { worker = System.Threading.Thread.CurrentThread; failed.TrySetResult(e); };

            download.StartDown();
            Assert.NotNull((await failed.Task.WaitAsync(TimeSpan.FromSeconds(20))).Error);
            // the download thread clears its field as it ends, after the event
            worker.Join();
            // With the blocking folder gone, the second attempt can create its temporary file.
            Directory.Delete(Path.Combine(folder, "a.bin.tmp"));
            TaskCompletionSource<object> done = new TaskCompletionSource<object>();
            // The first handler is still attached, but its TrySetResult does nothing on a
            // completion source that has already finished.
            download.DownloadFileCompleted += (s, e) => done.TrySetResult(s);
            download.StartDown();
            await done.Task.WaitAsync(TimeSpan.FromSeconds(20));
            await serving;

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(folder, "a.bin")));
        }
    }
}
