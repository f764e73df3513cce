/*
 * Checks HttpInterfaces through a small subclass that posts a two-field dictionary to one path.
 * The first test answers from an HttpListener on a free loopback port and checks the method, the
 * path, the X-Authorization header set by SetToken, the exact JSON body and the parsed ResultBase.
 * The second test points at a port with nothing listening and expects a failed result, with code 0
 * and a fixed message, instead of an exception.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Com.Zenvelin.Web;
using Com.Zenvelin.Web.Model;
using Xunit;

namespace Zenvelin.Tests.Web
{
    public class HttpInterfacesTests
    {
        /// <summary>A web client the way the parts write theirs.</summary>
        private class TestWebInterfaces : HttpInterfaces
        {
            public TestWebInterfaces(string baseUrl) : base(baseUrl, 5)
            {
            }

            public Task<ResultBase<Dictionary<string, object>>> SetUserConfig(string name, object value)
            {
                // The path starts with a slash, and the base URLs in these tests have no trailing
                // slash.
                return PostUrlMetod<ResultBase<Dictionary<string, object>>>("/service-file/userConf/set",
                    new Dictionary<string, object> { { "propertyName", name }, { "propertyValue", value } });
            }
        }

        /// <summary>
        /// The listener is stopped at once, so nothing is listening on the returned port unless a
        /// test binds it.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public async Task PostSendsJsonWithTheTokenAndReadsTheResult()
        {
            int port = FreePort();
            using HttpListener server = new HttpListener();
            // HttpListener prefixes must end with a slash.
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            TestWebInterfaces web = new TestWebInterfaces("http://127.0.0.1:" + port);
            web.SetToken("tok-1");

            // The call starts before GetContextAsync and is awaited only after the response is
            // written; awaiting it here would leave the request waiting for an answer that is
            // never sent.
            Task<ResultBase<Dictionary<string, object>>> call = web.SetUserConfig("oneStroke", true);
            HttpListenerContext context = await server.GetContextAsync();
            string body = new StreamReader(context.Request.InputStream).ReadToEnd();
            byte[] answer = Encoding.UTF8.GetBytes("{\"success\":true,\"code\":200,\"message\":\"ok\",\"content\":{\"oneStroke\":true}}");
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            // Closing the response sends it, which lets the pending call complete.
            context.Response.Close();
            ResultBase<Dictionary<string, object>> result = await call;

            Assert.Equal("POST", context.Request.HttpMethod);
            Assert.Equal("/service-file/userConf/set", context.Request.Url.AbsolutePath);
            Assert.Equal("tok-1", context.Request.Headers["X-Authorization"]);
            // The body keeps the dictionary's insertion order and writes the bool as a JSON true.
            Assert.Equal("{\"propertyName\":\"oneStroke\",\"propertyValue\":true}", body);
            Assert.True(result.Success);
            // Content values are objects, so this compares against a boxed true.
            Assert.Equal(true, result.Content["oneStroke"]);
            web.Dispose();
        }

        [Fact]
        public async Task RefusedConnectionComesBackAsAFailedResult()
        {
            TestWebInterfaces web = new TestWebInterfaces("http://127.0.0.1:" + FreePort());

            // The refused connection comes back as a result object; no exception reaches the
            // caller.
            ResultBase<Dictionary<string, object>> result = await web.SetUserConfig("gesture", false);

            Assert.False(result.Success);
            Assert.Equal(0, result.Code);
            Assert.Equal("服务器异常", result.Message);
            web.Dispose();
        }
    }
}
