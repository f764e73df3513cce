/*
 * Drives RJTCPClient against a loopback TcpListener on a port the system picks, and queues its
 * state changes and received JSON data in blocking collections so each step can wait for up to
 * five seconds. The first test decodes the client's sent frame on the peer side with TcpHead. It
 * then sends back a reply with junk in front, split over two writes and followed by a second
 * frame, and expects both to arrive in order. Closing the peer must then give DisConnected and
 * make sending fail. The second test checks the two states that Close raises, and that Run against
 * a stopped listener reports Error.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MateLuncher.Communication;
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using Xunit;

namespace Zenvelin.Tests.MateLuncher
{
    public class RJTCPClientTests
    {
        /// <summary>
        /// Upper bound for every blocking take, so a missing event fails the test instead of
        /// hanging it.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(5);

        /// <summary>
        /// Builds a whole frame as the peer sends it. The two service ids come in the reverse order
        /// of the client's constructor arguments, and ToBytes gives the exact bytes written to the
        /// socket.
        /// </summary>
        private static byte[] JsonFrame(string json)
        {
            return TcpHead.CreateSendHead(DevServiceId.AcceleratedWriting, DevServiceId.WhiteBoard, new byte[] { 0x02, 0 },
                Encoding.UTF8.GetBytes(json)).ToBytes();
        }

        /// <summary>
        /// Takes states in the order they were raised, so callers must list the exact sequence; an
        /// extra or reordered state fails the equality check.
        /// </summary>
        private static void WaitFor(BlockingCollection<ClientState> states, ClientState expected)
        {
            Assert.True(states.TryTake(out ClientState state, Wait));
            Assert.Equal(expected, state);
        }

        [Fact]
        public async Task JsonFramesGoBothWaysAndStateFollowsTheLink()
        {
            // Port 0 lets the system choose a free port, which is read back from LocalEndpoint and
            // handed to the client.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new RJTCPClient(IPAddress.Loopback, port, DevServiceId.WhiteBoard, DevServiceId.AcceleratedWriting);
            var states = new BlockingCollection<ClientState>();
            var received = new BlockingCollection<JsonTypeData>();
            // Each state change is queued in the order it is raised, which WaitFor relies on.
            client.ClientStateChangedEvent += states.Add;
            client.JsonTypeDataEvent += (sender, data) => received.Add(data);

            Assert.True(client.RunAsync());
            using (TcpClient peer = await listener.AcceptTcpClientAsync())
            {
                // The client reports Working before Connected.
                WaitFor(states, ClientState.Working);
                WaitFor(states, ClientState.Connected);
                Assert.True(client.Connected);

                // A successful send returns null; compare the non-null result after disconnect at
                // the end.
                Assert.Null(await client.SendJson(0, DevServiceId.AcceleratedWriting, "{\"id\":1,\"cmd\":\"writing_tablet_query\"}", 0, 1));
                NetworkStream stream = peer.GetStream();
                byte[] buffer = new byte[1024];
                // One Read is taken as the whole small frame. ReceiveTrans turns the raw bytes
                // into the plain frame that CreateReceiveHead then parses and checks.
                int count = stream.Read(buffer, 0, buffer.Length);
                byte[] plain = TcpHead.ReceiveTrans(buffer.Take(count).ToArray(), out _);
                Assert.Equal(DataCheckType.Success, TcpHead.CreateReceiveHead(plain, out TcpHead head, out _));
                Assert.Equal((byte)DevIdType.AcceleratedWriting, head.DST_ID.DEV_ID);
                Assert.Equal(CmdDataType.writing_tablet_query, head.ToJsonTypeData(out _).JsonData.Cmd);

                // Noise, then the reply split across two writes, then a turn-off in the same write.
                byte[] reply = JsonFrame("{\"id\":1,\"cmd\":\"writing_tablet_query\",\"params\":{\"opsh\":\"2160\"}}");
                // Two junk bytes come ahead of the first ten bytes of the reply, so the client has
                // to skip bytes that do not start a frame and hold the partial frame until the
                // rest comes.
                stream.Write(new byte[] { 0x00, 0x33 }.Concat(reply.Take(10)).ToArray());
                stream.Flush();
                // The pause keeps the two halves from merging into one read on the client side.
                Thread.Sleep(100);
                // The rest of the reply and a whole second frame share one write, so one read must
                // yield two frames, in order.
                stream.Write(reply.Skip(10).Concat(JsonFrame("{\"id\":2,\"cmd\":\"writing_tablet_turn_off\"}")).ToArray());

                Assert.True(received.TryTake(out JsonTypeData first, Wait));
                Assert.Equal(CmdDataType.writing_tablet_query, first.JsonData.Cmd);
                Assert.Contains("2160", first.JsonData.Params.ToString());
                Assert.True(received.TryTake(out JsonTypeData second, Wait));
                Assert.Equal(CmdDataType.writing_tablet_turn_off, second.JsonData.Cmd);
            }

            // Leaving the using block disposed the peer; the client notices the closed link on its
            // own.
            WaitFor(states, ClientState.DisConnected);
            Assert.False(client.Connected);
            Assert.NotNull(await client.SendJson(0, DevServiceId.AcceleratedWriting, "{}", 0, 1));
            listener.Stop();
        }

        [Fact]
        public void CloseReportsDisconnectingThenDisconnected()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            var client = new RJTCPClient(IPAddress.Loopback, port, DevServiceId.WhiteBoard, DevServiceId.AcceleratedWriting);
            var states = new BlockingCollection<ClientState>();
            client.ClientStateChangedEvent += states.Add;

            // The listener never calls Accept, but its backlog completes the TCP handshake, so Run
            // still connects and returns true.
            Assert.True(client.Run());
            WaitFor(states, ClientState.Connected);
            client.Close();
            WaitFor(states, ClientState.DisConnecting);
            WaitFor(states, ClientState.DisConnected);
            Assert.False(client.Connected);
            listener.Stop();

            // With the listener stopped the connection is refused: Run returns false and raises
            // Error.
            Assert.False(client.Run());
            WaitFor(states, ClientState.Error);
        }
    }
}
