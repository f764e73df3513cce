/*
 * Exercises the app's TCP message link end to end. The constructor points Constants.BaseFolder at
 * a temp folder and reloads config. It then wires an AsyncTcpServer's events to
 * NetMsgProcesser.InstanceControl as the app does, starts the server on a free loopback port and
 * connects one TcpClient. Tests write frames built by Frame, a NetMainMsg serialized with
 * GetMsgStructBytes, and read each answer with Reply before sending the next, keeping requests and
 * replies in step. The parser tests call NetMsgProcesser.InstanceFile directly with split byte
 * arrays. Dispose restores the base folder and config, and the shared xUnit collection keeps these
 * tests from running alongside other classes in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using Com.Zenvelin.AppInteraction.Extentions;
using Com.Zenvelin.AppInteraction.Interaction.Net;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Login.Dictionaries;
using Com.Zenvelin.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Zenvelin.Tests.Login
{
    /// <summary>
    /// The mobile app's TCP link: frames through a real AsyncTcpServer on loopback, parsed and
    /// handed to the executers by MsgID, the replies back on the same connection.
    /// </summary>
    [Collection("BaseFolder")]
    public class AppInteractionTests : IDisposable
    {
        /// <summary>
        /// The base folder is captured when the instance is built so that Dispose can put it back.
        /// </summary>
        private readonly string oldBase = Constants.BaseFolder;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zv-app-" + Guid.NewGuid().ToString("N"));
        private readonly AsyncTcpServer server = new AsyncTcpServer(5, 64 * 1024);
        private readonly TcpClient client = new TcpClient();

        public AppInteractionTests()
        {
            Directory.CreateDirectory(folder);
            Constants.BaseFolder = folder;
            GlobalConfig.InitConfig();
            // the server the app is wired to, as AppInteract.IniTcpServers does
            server.ReceiveClientData += token => NetMsgProcesser.InstanceControl.AddMsg(token.Clone());
            // When the count change is -1, the control processor's buffered data is cleared.
            server.ClientNumberChange += (num, token) => { if (num == -1) NetMsgProcesser.InstanceControl.ClearAllData(); };
            server.Init();
            string ip = "127.0.0.1";
            int port = FreePort();
            // Start takes ip and port by ref, and the test fails at once if the server cannot
            // start.
            Assert.True(server.Start(ref ip, ref port, 10));
            GlobalProperty.Instance.ControlServer = server;
            // A 10-second receive timeout makes a missing reply fail the test instead of hanging
            // it.
            client.ReceiveTimeout = 10000;
            client.Connect(IPAddress.Loopback, port);
        }

        public void Dispose()
        {
            client.Dispose();
            server.Stop();
            Constants.BaseFolder = oldBase;
            GlobalConfig.InitConfig();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Binding to port 0 lets the OS pick a free port, which is read back and released for the
        /// server to use.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// SliceCount and SliceIndex default to 0 for messages that are not sliced.
        /// </summary>
        private static byte[] Frame(int msgId, long requestId, byte[] body, int sliceCount = 0, int sliceIndex = 0)
        {
            return new NetMainMsg { MsgID = msgId, RequestID = requestId, Body = body, SliceCount = sliceCount, SliceIndex = sliceIndex }.GetMsgStructBytes();
        }

        private static byte[] Json(object value)
        {
            return Encoding.UTF8.GetBytes(JObject.FromObject(value).ToString());
        }

        private NetMainMsg Reply()
        {
            NetworkStream stream = client.GetStream();
            // Every frame begins with a 45-byte header.
            byte[] header = ReadExactly(stream, 45);
            // The Int32 at offset 2 is the whole frame length, header included, so a header-only
            // frame has 45 there and the next read takes 0 bytes.
            int length = BitConverter.ToInt32(header, 2);
            return header.Concat(ReadExactly(stream, length - 45)).ToArray().ParseData();
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] data = new byte[count];
            // This blocks until count bytes have arrived and throws if the stream ends first.
            stream.ReadExactly(data, 0, count);
            return data;
        }

        [Fact]
        public void HeartBeatIsAnsweredOnTheSameConnection()
        {
            // A 1001 frame with an empty body is answered by a 1001 reply that is also empty.
            client.GetStream().Write(Frame(1001, 0, new byte[0]));

            NetMainMsg reply = Reply();

            Assert.Equal(1001, reply.MsgID);
            Assert.Empty(reply.Body);
        }

        [Fact]
        public void FileSentInThreeSlicesIsMergedByteIdentical()
        {
            // Seeding Random with 7 makes the bytes the same on every run. With a chunk size of
            // 30000, the slices are 30000, 30000 and 10000 bytes.
            byte[] file = new byte[70000];
            new Random(7).NextBytes(file);
            NetworkStream stream = client.GetStream();
            // A 3001 message announces the transfer under requestId 42, and a resultCode of 0
            // means it was accepted.
            stream.Write(Frame(3001, 0, Json(new { fileName = "photo.jpg", fileSize = file.Length, chunkSize = 30000, requestId = 42, md5 = "" })));
            Assert.Equal(0, (int)JObject.Parse(Encoding.UTF8.GetString(Reply().Body))["resultCode"]);
            for (int i = 0; i < 3; i++)
            {
                // Each 3002 frame carries RequestID 42, SliceCount 3 and its own SliceIndex, which
                // the reply echoes back.
                stream.Write(Frame(3002, 42, file.Skip(i * 30000).Take(30000).ToArray(), 3, i));
                JObject slice = JObject.Parse(Encoding.UTF8.GetString(Reply().Body));
                Assert.Equal(i, (int)slice["sliceIndex"]);
            }
            // A 3003 message merges the slices into fileName under TcpTempFileDirPath and removes
            // the per-request folder named 42.
            stream.Write(Frame(3003, 42, Json(new { requestId = 42 })));
            JObject merged = JObject.Parse(Encoding.UTF8.GetString(Reply().Body));

            Assert.Equal(0, (int)merged["resultCode"]);
            Assert.Equal(file, File.ReadAllBytes(Path.Combine(Constants.TcpTempFileDirPath, "photo.jpg")));
            Assert.False(Directory.Exists(Path.Combine(Constants.TcpTempFileDirPath, "42")));
        }

        [Fact]
        public void CancelledTransferLosesItsSlices()
        {
            NetworkStream stream = client.GetStream();
            stream.Write(Frame(3001, 0, Json(new { fileName = "a.png", fileSize = 10, chunkSize = 10, requestId = 43, md5 = "" })));
            // The reply is read and dropped only to keep the stream in step for the next read.
            Reply();
            stream.Write(Frame(3002, 43, new byte[10], 2, 0));
            Reply();
            // A 3004 message cancels request 43 after only one of its two slices has arrived.
            stream.Write(Frame(3004, 43, Json(new { requestId = 43 })));

            Assert.Equal(0, (int)JObject.Parse(Encoding.UTF8.GetString(Reply().Body))["resultCode"]);
            Assert.False(Directory.Exists(Path.Combine(Constants.TcpTempFileDirPath, "43")));
        }

        [Fact]
        public void UnknownMsgIdIsDroppedAndTheLinkGoesOn()
        {
            NetworkStream stream = client.GetStream();
            // Request 1 uses an unknown MsgID and is followed at once by a heartbeat, request 2.
            stream.Write(Frame(9999, 1, Json(new { a = 1 })));
            stream.Write(Frame(1001, 2, new byte[0]));

            NetMainMsg reply = Reply();

            Assert.Equal(1001, reply.MsgID);
            // Only the heartbeat's reply arrives, so 9999 produced no answer.
            Assert.False(client.GetStream().DataAvailable);
        }

        [Fact]
        public void FailingDataHandlerClosesTheConnection()
        {
            // This handler is added after the one wired in the constructor. Its exception closes
            // the client's connection, so a read returns 0 for end of stream.
            server.ReceiveClientData += token => throw new InvalidOperationException();
            client.GetStream().Write(new byte[] { 1 });

            Assert.Equal(0, client.GetStream().Read(new byte[1], 0, 1));
        }

        [Fact]
        public void FailingClientSetupClosesTheConnection()
        {
            // A count change of 1 marks a new client. Throwing there closes the second connection
            // while the first stays open.
            server.ClientNumberChange += (num, token) => { if (num == 1) throw new InvalidOperationException(); };
            using TcpClient second = new TcpClient { ReceiveTimeout = 10000 };
            // The client's remote endpoint is the server's listening address.
            second.Connect((IPEndPoint)client.Client.RemoteEndPoint);

            Assert.Equal(0, second.GetStream().Read(new byte[1], 0, 1));
        }

        /// <summary>
        /// A 45-byte frame (header only), one of 150 and one of 100 arrive in two reads, split at
        /// every byte: mid-header, right after a frame, a few bytes into the next.
        /// </summary>
        [Fact]
        public void ParserCutsFramesSplitAnywhere()
        {
            // The three frames are 45, 150 (45 + 105) and 100 (45 + 55) bytes, 295 in all. Every
            // split point from 1 to 294 is tried.
            byte[][] frames = { Frame(1001, 1, new byte[0]), Frame(3002, 2, Enumerable.Range(0, 105).Select(b => (byte)b).ToArray()), Frame(3003, 3, new byte[55]) };
            byte[] stream = frames.SelectMany(f => f).ToArray();
            NetMsgProcesser parser = NetMsgProcesser.InstanceFile;
            for (int split = 1; split < stream.Length; split++)
            {
                // InstanceFile is shared, so leftover bytes from the previous split are dropped
                // before each iteration.
                parser.ClearAllData();
                List<byte[]> cut = new List<byte[]>();
                // A null result from GetUseData is treated as no complete frames.
                cut.AddRange(parser.GetUseData(stream.Take(split).ToArray()) ?? new List<byte[]>());
                cut.AddRange(parser.GetUseData(stream.Skip(split).ToArray()) ?? new List<byte[]>());
                Assert.True(frames.Length == cut.Count, "split at " + split);
                for (int i = 0; i < frames.Length; i++)
                {
                    Assert.Equal(frames[i], cut[i]);
                }
            }
        }

        /// <summary>
        /// One read ends on a frame's end; the next frame follows as a 20-byte piece and the rest.
        /// </summary>
        [Fact]
        public void ShortPieceAfterAWholeFrameIsCutByItsOwnLength()
        {
            byte[] first = Frame(1001, 1, new byte[0]);
            byte[] second = Frame(3003, 2, new byte[105]);
            NetMsgProcesser parser = NetMsgProcesser.InstanceFile;
            parser.ClearAllData();

            Assert.Equal(new[] { first }, parser.GetUseData(first));
            // Twenty bytes are fewer than the 45-byte header, so nothing can be cut yet.
            Assert.Empty(parser.GetUseData(second.Take(20).ToArray()));
            // The remaining 130 bytes complete the 150-byte frame.
            Assert.Equal(new[] { second }, parser.GetUseData(second.Skip(20).ToArray()));
        }

        [Fact]
        public void FromAndToKeepAll64Bits()
        {
            // The Form value needs more than 32 bits, and To is negative, so the round trip checks
            // both the high bits and the sign.
            NetMainMsg msg = new NetMainMsg { Form = 0x100000002, To = -5, Body = new byte[0] };

            NetMainMsg parsed = msg.GetMsgStructBytes().ParseData();

            Assert.Equal(0x100000002, parsed.Form);
            Assert.Equal(-5, parsed.To);
        }
    }
}
