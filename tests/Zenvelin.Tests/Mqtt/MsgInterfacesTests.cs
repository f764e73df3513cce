/*
 * Runs an in-process MQTTnet broker on a free loopback port and connects two MsgInterfaces
 * subclasses to it through shared static settings: the MqttApp host and port, the MsgInterfaces
 * client id and password, and the signed-in user. Each subclass completes a TaskCompletionSource
 * when it connects and when its first message arrives, and the test waits on them with a 15-second
 * limit. Each client publishes to the other's topic. The host's push is checked as pending right
 * after sending and as cleared once the broker acknowledges it. The finally block resets the
 * statics and stops the broker so that nothing carries over into later tests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.Msgs;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MQTTInteraction.Communicator;
using Com.Zenvelin.MQTTInteraction.Model;
using MQTTnet.Server;
using Xunit;

namespace Zenvelin.Tests.Mqtt
{
    public class MsgInterfacesTests
    {
        /// <summary>A program's own MQTT client the way the parts write theirs (VelriVan's).</summary>
        private class HostMsgInterfaces : MsgInterfaces<MqttMsg>
        {
            /// <summary>
            /// TrySetResult keeps only the first message, and later calls return false instead of
            /// throwing.
            /// </summary>
            public readonly TaskCompletionSource<string> Received = new TaskCompletionSource<string>();
            public readonly TaskCompletionSource<bool> Connected = new TaskCompletionSource<bool>();

            public HostMsgInterfaces()
            {
                // The board publishes to this topic, and the host's received topic is expected to
                // equal it.
                PushTopic = "client/broadcast/7";
            }

            protected override void OnMsgReceived(string topic, string payload)
            {
                Received.TrySetResult(topic + " " + payload);
            }

            protected override void OnConnectioned(string topic)
            {
                Connected.TrySetResult(true);
            }
        }

        /// <summary>The whiteboard's client in the same process, its messages kept here.</summary>
        private class BoardMsgInterfaces : MqttInterfaces
        {
            /// <summary>
            /// No PushTopic is set for this client; the test expects it to receive what the host
            /// publishes to client/broadcast/8.
            /// </summary>
            public readonly TaskCompletionSource<string> Received = new TaskCompletionSource<string>();
            public readonly TaskCompletionSource<bool> Connected = new TaskCompletionSource<bool>();

            protected override void OnConnectioned(string topic)
            {
                Connected.TrySetResult(true);
            }

            protected override void OnMsgReceived(string topic, string payload)
            {
                Received.TrySetResult(topic + " " + payload);
            }
        }

        [Fact]
        public async Task TwoKindsInOneProcessAreConnectedAtOnceEachOnItsOwnTopic()
        {
            // The listener is started and stopped only to learn a free port, which the broker then
            // binds.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // IPAddress.None for IPv6 leaves the broker listening on loopback IPv4 only.
            MqttServerOptions options = new MqttServerOptionsBuilder()
                .WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback)
                .WithDefaultEndpointBoundIPV6Address(IPAddress.None)
                .WithDefaultEndpointPort(port)
                .Build();
            using MqttServer broker = new MqttServerFactory().CreateMqttServer(options);
            await broker.StartAsync();
            MqttApp.HostName = "127.0.0.1";
            MqttApp.HostPort = port;
            // A fresh client id for each run keeps runs from sharing a session name on the broker.
            MsgInterfaces.ClientId = "test_" + Guid.NewGuid().ToString("N");
            MsgInterfaces.Pwd = "tok-1";
            MateGlobal.Instance.UserInfo = new UserModel { Id = 8, UserName = "u8" };
            try
            {
                // The host and the board each connect on their own. Both must be connected before
                // anything is published, as the comment below requires.
                HostMsgInterfaces host = MsgInterfaces.Instances<HostMsgInterfaces>();
                BoardMsgInterfaces board = MsgInterfaces.Instances<BoardMsgInterfaces>();
                // each has subscribed its topic before the other publishes to it
                Task connected = Task.WhenAll(host.Connected.Task, board.Connected.Task);
                // WhenAny returns whichever task finished first, so Assert.Same fails if the
                // 15-second delay wins.
                Assert.Same(connected, await Task.WhenAny(connected, Task.Delay(15000)));
                // The push goes under the key "shape-9Add", and right after it "shape-9" is
                // expected to be reported as pending by the non-generic Instances().
                host.PushMsg("shape-9Add", new MqttMsg { CommandType = MqttType.Shape, PushTopic = "client/broadcast/8" });
                board.PushMsg("page-3Add", new MqttMsg { CommandType = MqttType.Page, PushTopic = "client/broadcast/7" });
                Assert.True(MsgInterfaces.Instances().CheckIsPushing("shape-9"));

                Task both = Task.WhenAll(host.Received.Task, board.Received.Task);
                Task done = await Task.WhenAny(both, Task.Delay(15000));

                Assert.Same(both, done);
                // The payload carries only commandType as a number: Shape gives 0 and Page gives
                // 1. The PushTopic set on the message does not appear in it.
                Assert.Equal("client/broadcast/7 {\"commandType\":0}", host.Received.Task.Result);
                Assert.Equal("client/broadcast/8 {\"commandType\":1}", board.Received.Task.Result);
                // the broker's acknowledgement may follow the delivery
                for (int i = 0; i < 50 && host.CheckIsPushing("shape-9"); i++)
                {
                    await Task.Delay(100);
                }
                Assert.False(host.CheckIsPushing("shape-9"));
            }
            finally
            {
                MsgInterfaces.UnInstances();
                MateGlobal.Instance.UserInfo = null;
                await broker.StopAsync();
            }
        }
    }
}
