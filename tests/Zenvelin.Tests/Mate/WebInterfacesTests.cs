/*
 * Exercises WebInterfaces.Main against an HttpListener on a free loopback port, with the service
 * address and the token tok-mate set in the constructor. Every test starts the client call without
 * awaiting it, accepts the request on the listener, reads its body and replies, and only then
 * awaits the call. Awaiting first would hang, since the reply only comes after the test accepts
 * the request. The MateWeb collection keeps these tests from running in parallel with others in
 * that collection that share the singleton.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Com.Zenvelin.Mate.Interaction.WebInteraction.Model;
using Com.Zenvelin.Mate.WebInteraction;
using Com.Zenvelin.Web.Model;
using Xunit;

namespace Zenvelin.Tests.Mate
{
    [Collection("MateWeb")]
    public class WebInterfacesTests : IDisposable
    {
        private readonly HttpListener server = new HttpListener();
        /// <summary>
        /// WebInterfaces.Main is a shared instance, so the service and token set here stay in place
        /// after the test ends.
        /// </summary>
        private readonly WebInterfaces web = WebInterfaces.Main;

        public WebInterfacesTests()
        {
            // Port 0 makes the OS pick a free port, which is released at once so HttpListener can
            // bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            web.SetSevice("http://127.0.0.1:" + port);
            web.SetToken("tok-mate");
        }

        public void Dispose()
        {
            server.Close();
        }

        /// <summary>
        /// Reads the request body as UTF-8; the tests call it before Answer closes the response.
        /// </summary>
        private static string ReadBody(HttpListenerContext context)
        {
            using StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Writes the text with the given status and a JSON content type, even for a non-JSON body,
        /// then closes the response, which completes the client's pending request.
        /// </summary>
        private static void Answer(HttpListenerContext context, string text, int status = 200)
        {
            byte[] answer = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        [Fact]
        public async Task ACloudPictureIsAskedForByIdAndItsSizeRead()
        {
            Task<ResultBase<CloudImgModel>> call = web.GetImageToWhriteBoard(42);
            HttpListenerContext context = await server.GetContextAsync();
            string body = ReadBody(context);
            Answer(context, "{\"success\":true,\"code\":200,\"content\":{\"width\":800,\"height\":600,\"fileId\":\"w9\"}}");
            ResultBase<CloudImgModel> result = await call;

            Assert.Equal("POST", context.Request.HttpMethod);
            Assert.Equal("/service-file/whiteboard/cloudImage", context.Request.Url.AbsolutePath);
            Assert.Equal("tok-mate", context.Request.Headers["X-Authorization"]);
            // The id is sent as a JSON number in the POST body, not in the URL.
            Assert.Equal("{\"fileId\":42}", body);
            Assert.True(result.Success);
            Assert.Equal(800, result.Content.Width);
            Assert.Equal("w9", result.Content.FileId);
        }

        [Fact]
        public async Task AMissingCloudPictureComesBackAs404()
        {
            Task<ResultBase<CloudImgModel>> call = web.GetImageToWhriteBoard(43);
            HttpListenerContext context = await server.GetContextAsync();
            // The reply body is not JSON, yet the client still turns it into a failed result that
            // carries the HTTP status 404 as its Code.
            Answer(context, "gone", 404);
            ResultBase<CloudImgModel> result = await call;

            Assert.False(result.Success);
            Assert.Equal(404, result.Code);
        }

        [Fact]
        public async Task AFileIsDownloadedByIdAsItsBody()
        {
            Task<Stream> call = web.GetUrlImage("page 1");
            HttpListenerContext context = await server.GetContextAsync();
            // Raw bytes are written without Answer; the call's result is the response body stream,
            // which is read here to the end.
            context.Response.OutputStream.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, 0, 4);
            context.Response.Close();
            using Stream body = await call;
            using MemoryStream copy = new MemoryStream();
            body.CopyTo(copy);

            // The space in the id arrives percent-encoded as %20 in the query.
            Assert.Equal("/service-file/whiteboard/download?id=page%201", context.Request.Url.PathAndQuery);
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, copy.ToArray());
        }

        [Fact]
        public async Task AFileIsUploadedUnderItsIdAsMultipartFormData()
        {
            string file = Path.Combine(Path.GetTempPath(), "zv-upload-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(file, Encoding.ASCII.GetBytes("PNGDATA"));
            try
            {
                Task<ResultBase<object>> call = web.UploadFile("page-7", file);
                HttpListenerContext context = await server.GetContextAsync();
                string body = ReadBody(context);
                Answer(context, "{\"success\":true}");
                ResultBase<object> result = await call;

                Assert.Equal("/service-file/whiteboard/upload", context.Request.Url.AbsolutePath);
                Assert.Equal("tok-mate", context.Request.Headers["X-Authorization"]);
                Assert.StartsWith("multipart/form-data", context.Request.ContentType);
                // The regexes accept a part name with or without quotes and an optional
                // Content-Type line, so only the id value page-7 and the file bytes PNGDATA are
                // pinned down.
                Assert.Matches("name=\"?id\"?\\r\\n(Content-Type[^\\n]*\\r\\n)?\\r\\npage-7\\r\\n", body);
                Assert.Matches("name=\"?file\"?; filename=\"?" + Regex.Escape(Path.GetFileName(file)) + "[^\\n]*\\r\\n(Content-Type[^\\n]*\\r\\n)?\\r\\nPNGDATA\\r\\n", body);
                Assert.True(result.Success);
            }
            finally
            {
                // The temporary upload file is removed even when an assertion fails.
                File.Delete(file);
            }
        }

        [Fact]
        public async Task TheUserSettingIsSetByNameAndValue()
        {
            Task<ResultBase<object>> call = web.SetUserConfig("gesture", true);
            HttpListenerContext context = await server.GetContextAsync();
            string body = ReadBody(context);
            Answer(context, "{\"success\":true}");
            ResultBase<object> result = await call;

            Assert.Equal("/service-file/userConf/set", context.Request.Url.AbsolutePath);
            // The value true goes out as a JSON boolean next to the property name.
            Assert.Equal("{\"propertyName\":\"gesture\",\"propertyValue\":true}", body);
            Assert.True(result.Success);
        }
    }
}
