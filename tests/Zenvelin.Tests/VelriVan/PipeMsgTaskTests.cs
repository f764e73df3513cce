using System;
using System.Collections.Concurrent;
using System.IO;
using Com.Zenvelin.Constant;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.VelriVan.DataCenter;
using Com.Zenvelin.VelriVan.MessageCenter;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Zenvelin.Tests.VelriVan
{
    [Collection("BaseFolder")]
    public class PipeMsgTaskTests : IDisposable
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);
        private readonly string oldBase = Constants.BaseFolder;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zv-velrivan-" + Guid.NewGuid().ToString("N"));
        private readonly LoginMain server = new LoginMain();

        private class LoginMain : PipeInterfaces
        {
            public readonly BlockingCollection<JObject> Received = new BlockingCollection<JObject>();

            public LoginMain()
            {
                Register((sender, type, msg) => { Received.Add(JObject.Parse(msg)); return ""; });
            }

            public void Close() => Stop();
        }

        public PipeMsgTaskTests()
        {
            Directory.CreateDirectory(folder);
            Constants.BaseFolder = folder;
            GlobalConfig.InitConfig();
            PipeInterfaces.UnInstances();
        }

        public void Dispose()
        {
            PipeInterfaces.UnInstances();
            server.Close();
            Constants.BaseFolder = oldBase;
            GlobalConfig.InitConfig();
            Directory.Delete(folder, true);
        }

        [Fact]
        public void NoSignInAtABootStartAsksLoginMainToSignInAndANewVersionIsNoted()
        {
            GlobalConfig.IsScreen = false;
            GlobalConfig.SetParams("Args", StartType.boot);
            string name = "ZenvelinTest" + Guid.NewGuid().ToString("N");
            new PipeMsgTask().Init();
            server.Start(name, true);
            PipeInterfaces.Instances().Start(name, false);

            // LoginMain's answer to the token request: nobody signed in (sent flagged as an answer)
            server.SendMsg("{\"type\":" + (0x1000 | (int)PipeMsgType.SendToken) + ",\"Token\":\"\",\"service\":\"127.0.0.1:8080\",\"port\":\"1883\"}");
            Assert.True(server.Received.TryTake(out JObject login, Wait));
            Assert.Equal((int)PipeMsgType.LOGIN, (int)login["type"]);
            Assert.Equal("127.0.0.1:8080", Constants.BaseService);
            Assert.Equal(1883, Constants.MqHostPort);

            server.SendMsg("{\"type\":" + (int)PipeMsgType.CHECKVERSION + ",\"version\":\"2.0.1\"}");
            DateTime end = DateTime.Now + Wait;
            while (!GlobalProperty.Instance.HasNewVersion && DateTime.Now < end)
            {
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(GlobalProperty.Instance.HasNewVersion);
        }
    }
}
