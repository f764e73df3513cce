/*
 * Runs the shared CoursewareWebInterfaces.Main client against an HttpListener on a free loopback
 * port. The constructor points the client at the port and sets its token but leaves the server
 * stopped, so each test starts it when needed; the chapters test makes its first call while
 * nothing is listening. Async calls get their request taken and answered inline. The synchronous
 * DownloadPart is answered from a continuation, or from a serving loop on another thread. The
 * ranged download test then polls the part files on disk until together they hold the whole file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.Interaction.DataModel;
using Com.Zenvelin.Courseware.WebInteraction;
using Com.Zenvelin.Web.Model;
using Xunit;

namespace Zenvelin.Tests.Courseware
{
    /// <summary>
    /// The library client against a local server. One class, so the shared client is used by one
    /// test at a time.
    /// </summary>
    public class CoursewareWebInterfacesTests : IDisposable
    {
        /// <summary>
        /// The port is chosen, and released again, before the listener is created, so the prefix
        /// can name it.
        /// </summary>
        private readonly int port = FreePort();
        private readonly HttpListener server = new HttpListener();

        public CoursewareWebInterfacesTests()
        {
            // Only the prefix is registered here; each test calls Start itself.
            server.Prefixes.Add(BaseUrl + "/");
            CoursewareWebInterfaces.Main.SetSevice(BaseUrl);
            CoursewareWebInterfaces.Main.SetToken("tok-9");
        }

        private string BaseUrl
        {
            get { return "http://127.0.0.1:" + port; }
        }

        public void Dispose()
        {
            server.Close();
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static void Answer(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            // The length is set before the write, so the body is sent with a known length.
            context.Response.ContentLength64 = body.Length;
            try
            {
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client only wanted the headers
            }
        }

        /// <summary>
        /// The file as far as it is written, while the download still holds it open.
        /// </summary>
        private static byte[] ReadShared(string path)
        {
            // If a part cannot be read yet, empty is returned, so the comparison in the poll fails
            // and it tries again later.
            try
            {
                return File.ReadAllBytes(path);
            }
            catch (IOException)
            {
                return new byte[0];
            }
        }

        private static void AnswerJson(HttpListenerContext context, string json)
        {
            Answer(context, 200, "application/json;charset=UTF-8", Encoding.UTF8.GetBytes(json));
        }

        [Fact]
        public async Task BaseDataIsAskedWithTheTokenAndRead()
        {
            server.Start();

            Task<ResultBase<BaseDataMsg>> call = CoursewareWebInterfaces.Main.GetBaseData();
            HttpListenerContext context = await server.GetContextAsync();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            AnswerJson(context, "{\"success\":true,\"code\":200,\"content\":{" +
                "\"stages\":[{\"stageId\":2,\"stageName\":\"初中\"}]," +
                "\"subjects\":[{\"stageId\":2,\"subjectId\":21,\"subjectName\":\"数学\"}]," +
                "\"versions\":[{\"id\":31,\"parentId\":21,\"name\":\"人教版\"}]," +
                "\"books\":[{\"id\":41,\"parentId\":31,\"name\":\"七年级上册\"}]}}");
            ResultBase<BaseDataMsg> result = await call;

            Assert.Equal("POST", context.Request.HttpMethod);
            Assert.Equal("/service-file/lib/baseData", context.Request.Url.AbsolutePath);
            Assert.Equal("tok-9", context.Request.Headers["X-Authorization"]);
            // An empty JSON object is sent even though the call has no parameters.
            Assert.Equal("{}", body);
            Assert.True(result.Success);
            Assert.Equal("初中", result.Content.Stages.Single().StageName);
            Assert.Equal(21, result.Content.Subjects.Single().SubjectId);
            Assert.Equal(21, result.Content.Versions.Single().ParentId);
            Assert.Equal("七年级上册", result.Content.Books.Single().Name);
        }

        /// <summary>
        /// While the server cannot be reached the chapters come back failed (the page then offers
        /// to load again); asked again once it answers, they load with their sections.
        /// </summary>
        [Fact]
        public async Task ChaptersFailWhileTheServerIsDownAndLoadOnRetry()
        {
            // Called before server.Start, so nothing is listening on the port. The call returns a
            // failure with a fixed message instead of throwing.
            ResultBase<List<ChaptersMsg>> failed = await CoursewareWebInterfaces.Main.GetChapters(41);
            server.Start();
            Task<ResultBase<List<ChaptersMsg>>> retry = CoursewareWebInterfaces.Main.GetChapters(41);
            HttpListenerContext context = await server.GetContextAsync();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            AnswerJson(context, "{\"success\":true,\"code\":200,\"content\":[{\"id\":5,\"name\":\"第一章\"," +
                "\"childs\":[{\"id\":51,\"name\":\"1.1 正数和负数\",\"childs\":[]}]}]}");
            ResultBase<List<ChaptersMsg>> result = await retry;

            Assert.False(failed.Success);
            Assert.Equal("系统异常，请稍后重试", failed.Message);
            Assert.Equal("/service-file/lib/chapters", context.Request.Url.AbsolutePath);
            Assert.StartsWith("multipart/form-data", context.Request.ContentType);
            Assert.Contains("name=bookId", body);
            // bookId travels as a multipart field: its value 41 sits between the blank line after
            // the part headers and the next CRLF.
            Assert.Contains("\r\n\r\n41\r\n", body);
            Assert.True(result.Success);
            Assert.Equal("1.1 正数和负数", result.Content.Single().Childs.Single().Name);
        }

        [Fact]
        public async Task SaveToCloudForksTheFileIntoTheRoot()
        {
            server.Start();

            Task<ResultBase<string>> call = CoursewareWebInterfaces.Main.SaveToCloud(1234);
            HttpListenerContext context = await server.GetContextAsync();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            AnswerJson(context, "{\"success\":true,\"code\":200,\"content\":\"ok\"}");
            ResultBase<string> result = await call;

            Assert.Equal("/service-file/lib/fork", context.Request.Url.AbsolutePath);
            // The file is forked with parentId 0, the root.
            Assert.Equal("{\"fileId\":1234,\"parentId\":0}", body);
            Assert.True(result.Success);
        }

        /// <summary>
        /// A download the server answers with an error in JSON comes back as that error.
        /// </summary>
        [Fact]
        public void DownloadAnsweredWithAJsonErrorReturnsIt()
        {
            server.Start();
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            // DownloadPart blocks until it has an answer, so the answer is arranged in a
            // continuation before the call is made.
            Task serve = server.GetContextAsync().ContinueWith(t =>
                Answer(t.Result, 200, "application/json", Encoding.UTF8.GetBytes("{\"success\":false,\"code\":1504,\"message\":\"文件不存在\"}")));

            // A 200 with a JSON content type is read as the error it carries.
            ResultBase<string> result = CoursewareWebInterfaces.Main.DownloadPart(BaseUrl + "/files/gone.pdf", target, null);

            Assert.False(result.Success);
            Assert.Equal(1504, result.Code);
            Assert.Equal("文件不存在", result.Message);
            File.Delete(target);
        }

        /// <summary>
        /// A server that does not say it serves byte ranges is refused (code 5757), not asked for
        /// ranges that would each bring the whole file.
        /// </summary>
        [Fact]
        public void DownloadFromAServerWithoutRangesIsRefused()
        {
            server.Start();
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            // No Accept-Ranges header is sent, unlike the ranged test below.
            Task serve = server.GetContextAsync().ContinueWith(t =>
                Answer(t.Result, 200, "application/octet-stream", new byte[1000]));

            ResultBase<string> result = CoursewareWebInterfaces.Main.DownloadPart(BaseUrl + "/files/plain.pdf", target, null);

            Assert.False(result.Success);
            Assert.Equal(5757, result.Code);
            File.Delete(target);
        }

        /// <summary>
        /// A 250000-byte file comes in three ranges, six at most at once, each written to its
        /// numbered part; the second range fails once (the connection drops, or the server answers
        /// it with an error) and is asked again.
        /// The merge that follows names parts by Windows paths, so the parts are read here.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task FileComesInRangesAndAFailedRangeIsAskedAgain(bool answeredWithAnError)
        {
            // The range split these requests produce is 0-102399, 102400-204799 and 204800-249999.
            byte[] file = new byte[250000];
            new Random(4).NextBytes(file);
            int failures = 0;
            List<string> tokens = new List<string>();
            server.Start();
            Task serving = Task.Run(async () =>
            {
                // Stop makes GetContextAsync throw, which ends this loop.
                while (server.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await server.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    lock (tokens)
                    {
                        tokens.Add(context.Request.Headers["X-Authorization"]);
                    }
                    // Every answer says byte ranges are served, so the client goes on to ask for
                    // ranges.
                    context.Response.AddHeader("Accept-Ranges", "bytes");
                    string range = context.Request.Headers["Range"];
                    // A request with no Range header is answered with the whole file and a 200.
                    if (range == null)
                    {
                        Answer(context, 200, "application/octet-stream", file);
                        continue;
                    }
                    // "bytes=102400-204799" parses to {102400, 204799}.
                    long[] ends = range.Substring("bytes=".Length).Split('-').Select(long.Parse).ToArray();
                    // The Interlocked count makes only the first request for the second range
                    // fail. Its retry brings failures to 2, as asserted below.
                    if (ends[0] == 102400 && Interlocked.Increment(ref failures) == 1)
                    {
                        if (answeredWithAnError)
                        {
                            Answer(context, 500, "application/json", Encoding.UTF8.GetBytes("{\"success\":false}"));
                            continue;
                        }
                        // the connection drops halfway through the range
                        context.Response.StatusCode = 206;
                        // The full range length is announced, but only 1000 bytes are written
                        // before the abort, so the client receives a short body.
                        context.Response.ContentLength64 = 102400;
                        context.Response.OutputStream.Write(file, 102400, 1000);
                        context.Response.OutputStream.Flush();
                        context.Response.Abort();
                        continue;
                    }
                    // Content-Range names the total length, 250000.
                    context.Response.AddHeader("Content-Range", "bytes " + ends[0] + "-" + ends[1] + "/" + file.Length);
                    // Range ends are inclusive, so ends[1] - ends[0] + 1 bytes are sent.
                    Answer(context, 206, "application/octet-stream", file.Skip((int)ends[0]).Take((int)(ends[1] - ends[0] + 1)).ToArray());
                }
            });
            // CoursewareGlobal's constructor registers on the event bus, which needs the WPF
            // dispatcher that the test host lacks: one made without it takes the progress.
            typeof(CoursewareGlobal).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, RuntimeHelpers.GetUninitializedObject(typeof(CoursewareGlobal)));
            GlobalConfig.SetParams("UserId", 7L);
            string target = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");

            // Returns once the download has started; the parts are written after this, hence the
            // polling that follows.
            ResultBase<string> started = CoursewareWebInterfaces.Main.DownloadPart(
                BaseUrl + "/files/book.pdf?X-Authorization=${X-Authorization}", target, CoursewareModelTests.NewModel());
            // Each part folder is named after the target's file name plus a suffix, and is found
            // with a wildcard below.
            string parts = Path.Combine(Path.GetTempPath(), "Zenvelin");
            // the parts' folder is made once the download has started
            Func<byte[]> written = () => !Directory.Exists(parts) ? new byte[0] : Directory.GetDirectories(parts, Path.GetFileName(target) + "*")
                .SelectMany(d => Enumerable.Range(1, 3).Select(i => Path.Combine(d, i.ToString())))
                .SelectMany(part => File.Exists(part) ? ReadShared(part) : new byte[0]).ToArray();
            // Polls every 100 ms, for up to 30 seconds, until parts 1 to 3 joined together equal
            // the file.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < until && !file.SequenceEqual(written()))
            {
                await Task.Delay(100);
            }

            Assert.True(started.Success);
            Assert.Equal(file, written());
            Assert.Equal(2, failures);
            // TotalPartCount is read from the uninitialized instance placed in CoursewareGlobal
            // above.
            Assert.Equal(3, CoursewareGlobal.Instance.TotalPartCount);
            // Every request, retries included, carried the token in the header.
            Assert.All(tokens, t => Assert.Equal("tok-9", t));
            // Stopping the server ends the serving loop before the files are cleaned up.
            server.Stop();
            File.Delete(target);
            foreach (string dir in Directory.GetDirectories(parts, Path.GetFileName(target) + "*"))
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
