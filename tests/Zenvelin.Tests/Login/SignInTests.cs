/*
 * Drives the sign-in client against an HttpListener on a free loopback port. Each test starts
 * Answer, which waits for one request, records its path and form body, and replies with fixed
 * JSON. The test then makes the call and checks both what was sent and what came back. The
 * constructor points Constants.BaseFolder at a fresh temp folder and the auth service at the
 * listener. Dispose restores the folder and config and deletes the temp folder. The BaseFolder
 * collection keeps these tests from running in parallel with others that change the same static
 * folder.
 */
extern alias LoginMain;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Login.WebInteraction;
using Com.Zenvelin.Web.Model;
using Xunit;
using LoginTask = LoginMain::Com.Zenvelin.Login.LoginTask;

namespace Zenvelin.Tests.Login
{
    /// <summary>
    /// Sign-in and token refresh against a local stand-in of the authorization service.
    /// </summary>
    [Collection("BaseFolder")]
    public class SignInTests : IDisposable
    {
        /// <summary>
        /// Captured per test instance, because xUnit builds a new instance for each test, so
        /// Dispose can put the shared static back.
        /// </summary>
        private readonly string oldBase = Constants.BaseFolder;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zv-login-" + Guid.NewGuid().ToString("N"));
        private readonly HttpListener server = new HttpListener();
        private readonly BlockingCollection<(string Path, string Body)> requests = new BlockingCollection<(string, string)>();

        public SignInTests()
        {
            Directory.CreateDirectory(folder);
            Constants.BaseFolder = folder;
            // Runs only after BaseFolder points at the temp folder; Dispose runs it again after
            // restoring the old folder.
            GlobalConfig.InitConfig();
            // Binding port 0 lets the OS pick a free port, and the probe is stopped at once so the
            // HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            AuthInterfaces.Main.SetSevice("http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            server.Close();
            Constants.BaseFolder = oldBase;
            GlobalConfig.InitConfig();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Answers the next request with json and records its path and body.
        /// </summary>
        private async Task Answer(string json)
        {
            HttpListenerContext context = await server.GetContextAsync();
            // The request is recorded before the reply is written, so by the time the client's
            // call returns, the entry is already queued for Take.
            requests.Add((context.Request.Url.AbsolutePath, new StreamReader(context.Request.InputStream).ReadToEnd()));
            byte[] answer = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        [Fact]
        public async Task PasswordSignInSendsThePasswordGrantAndReadsTheTokens()
        {
            // Answer is started before the call so that the listener is already waiting; awaiting
            // served afterwards surfaces any failure inside Answer.
            Task served = Answer("{\"success\":true,\"code\":200,\"content\":{\"access_token\":\"tok-1\",\"refresh_token\":\"ref-1\"}}");

            ResultBase<AccessToken> result = await AuthInterfaces.Main.Login("13800000001", "pass word");
            await served;

            (string path, string body) = requests.Take();
            // The body is a URL-encoded form, so ParseQueryString decodes it and the space in the
            // password is compared after decoding.
            var form = HttpUtility.ParseQueryString(body);
            Assert.Equal("/auth/v1/token", path);
            Assert.Equal("password", form["grant_type"]);
            Assert.Equal("13800000001", form["username"]);
            Assert.Equal("pass word", form["password"]);
            Assert.True(result.Success);
            Assert.Equal("tok-1", result.Content.Token);
            Assert.Equal("ref-1", result.Content.RefreshToken);
        }

        [Fact]
        public async Task WrongPasswordGivesTheServiceMessageAndSignsNobodyIn()
        {
            Task served = Answer("{\"success\":false,\"code\":1002,\"message\":\"密码错误\"}");

            ResultBase<AccessToken> result = await LoginTask.Instance().Login("13800000002", "wrong");
            await served;

            Assert.False(result.Success);
            Assert.Equal("密码错误", result.Message);
            Assert.False(GlobalProperty.Instance.IsLogin);
        }

        [Fact]
        public async Task ExpiredRefreshTokenGivesNoToken()
        {
            Task served = Answer("{\"success\":false,\"code\":2401,\"message\":\"refresh token expired\"}");

            // The test expects a failed refresh to yield a null token rather than an exception,
            // and no signed-in state afterwards.
            AccessToken token = await LoginTask.Instance().AsyncRefleshToken("ref-old", (int)Com.Zenvelin.Login.LoginShowWindow.START_WINDOW);
            await served;

            var form = HttpUtility.ParseQueryString(requests.Take().Body);
            Assert.Equal("refresh_token", form["grant_type"]);
            Assert.Equal("ref-old", form["refresh_token"]);
            Assert.Null(token);
            Assert.False(GlobalProperty.Instance.IsLogin);
        }
    }
}
