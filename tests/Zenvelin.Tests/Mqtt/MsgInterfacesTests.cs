using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Com.Zenvelin.Login.Msgs;
using Com.Zenvelin.MQTT.Msgs;
using Com.Zenvelin.MQTTInteraction.Communicator;
using Com.Zenvelin.MQTTInteraction.Model;
using MQTTnet.Server;
using Xunit;

namespace Zenvelin.Tests.Mqtt
{
    public class MsgInterfacesTests
    {
        /// <summary>A program's MQTT client the way the parts write theirs.</summary>
        private class TestMsgInterfaces : MsgInterfaces<MqttMsg>
        {
            public readonly TaskCompletionSource<string> Received = new TaskCompletionSource<string>();

            public TestMsgInterfaces()
            {
                PushTopic = "client/broadcast/7";
            }

            protected override void OnMsgReceived(string topic, string payload)
            {
                Received.TrySetResult(topic + " " + payload);
            }
        }

        [Fact]
        public async Task PushedMessageComesBackThroughTheBroker()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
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
            MsgInterfaces.ClientId = "test_" + Guid.NewGuid().ToString("N");
            MsgInterfaces.Pwd = "tok-1";
            try
            {
                TestMsgInterfaces mq = MsgInterfaces.Instances<TestMsgInterfaces>();
                mq.PushMsg("shape-9Add", new MqttMsg { CommandType = MqttType.Cast2Screen });
                Assert.True(MsgInterfaces.Instances().CheckIsPushing("shape-9"));

                Task done = await Task.WhenAny(mq.Received.Task, Task.Delay(10000));

                Assert.Same(mq.Received.Task, done);
                Assert.Equal("client/broadcast/7 {\"commandType\":2003}", mq.Received.Task.Result);
                // the broker's acknowledgement may follow the delivery
                for (int i = 0; i < 50 && mq.CheckIsPushing("shape-9"); i++)
                {
                    await Task.Delay(100);
                }
                Assert.False(mq.CheckIsPushing("shape-9"));
            }
            finally
            {
                MsgInterfaces.UnInstances();
                await broker.StopAsync();
            }
        }
    }
}
