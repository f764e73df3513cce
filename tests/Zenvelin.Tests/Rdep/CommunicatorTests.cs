/*
 * Tests the RDEP Communicator over two kinds of wire. Connect joins two Communicators across a
 * loopback TCP pair and returns an action that closes them. The stream-only tests write packets
 * into a MemoryStream, rewind it and read them back with a second Communicator. The tests cover a
 * plain packet exchange, the default and AES handshakes stepped by hand through alternating
 * Receive and Handle calls, handshake failures on a password or version mismatch, skipping junk
 * bytes before a packet, temp-file ownership of file packets, and rejection of a negative length.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Com.Zenvelin.SC.Network.RDEP;
using Com.Zenvelin.SC.Network.RDEP.Crypto;
using Com.Zenvelin.SC.Network.RDEP.Handshake;
using Com.Zenvelin.SC.Network.RDEP.Packet;
using Com.Zenvelin.SC.Network.RDEP.Packet.Body;
using Com.Zenvelin.SC.Network.RDEP.Packet.Header;
using Xunit;

namespace Zenvelin.Tests.Rdep
{
    public class CommunicatorTests
    {
        /// <summary>Two Communicators joined by a loopback TCP connection.</summary>
        private static (Communicator, Communicator, Action) Connect()
        {
            // Port 0 picks a free port, and the listener is stopped once its single connection has
            // been accepted.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            TcpClient client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            TcpClient server = listener.AcceptTcpClient();
            listener.Stop();
            var a = new Communicator(client.GetStream(), true);
            var b = new Communicator(server.GetStream(), true);
            // The close action shuts both Communicators before their TcpClients.
            return (a, b, () => { a.Close(); b.Close(); client.Close(); server.Close(); });
        }

        private static TextPacket Json(string text)
        {
            return new TextPacket(TextType.Json) { Body = new TextBody(text) };
        }

        [Fact]
        public void PacketSentByOneCommunicatorIsReceivedByTheOther()
        {
            var (a, b, close) = Connect();
            try
            {
                a.Send(Json("{\"type\":7,\"Token\":\"abc\"}"));
                TextPacket received = Assert.IsType<TextPacket>(b.Receive());
                Assert.Equal(TextType.Json, received.Header.TextType);
                Assert.Equal("{\"type\":7,\"Token\":\"abc\"}", received.Body.Text);
            }
            finally { close(); }
        }

        [Fact]
        public void VersionHandshakeCompletesOnBothSides()
        {
            var (a, b, close) = Connect();
            try
            {
                var initiator = new DefaultHandshakeProcessor(a, HandshakeRole.Initiator);
                var receiver = new DefaultHandshakeProcessor(b, HandshakeRole.Receiver);
                // The receiver gets a packet without the initiator sending one explicitly, so
                // building the initiator sends its opening request.
                receiver.Handle(b.Receive());
                initiator.Handle(a.Receive());
                Assert.True(receiver.Completed);
                Assert.True(initiator.Completed);
            }
            finally { close(); }
        }

        [Fact]
        public void PasswordHandshakeThenPacketsTravelEncrypted()
        {
            var (a, b, close) = Connect();
            try
            {
                byte[] password = Encoding.UTF8.GetBytes("secret");
                var initiator = new AESHandshakeProcessor(a, HandshakeRole.Initiator, password);
                var receiver = new AESHandshakeProcessor(b, HandshakeRole.Receiver, password);
                receiver.Handle(b.Receive());   // version request
                initiator.Handle(a.Receive());  // random data
                receiver.Handle(b.Receive());   // authority request
                initiator.Handle(a.Receive());  // authority response
                Assert.True(initiator.Completed && receiver.Completed);

                // The trailing CJK character checks that multi-byte UTF-8 text survives encryption
                // and padding.
                string text = new string('x', 100) + "尾";
                a.Send(Json(text));
                TextPacket received = (TextPacket)b.Receive();
                // A non-zero EncryptByteCount in the header shows that the body travelled
                // encrypted.
                Assert.True(received.Header.EncryptByteCount > 0);
                Assert.Equal(text, received.Body.Text);
            }
            finally { close(); }
        }

        [Fact]
        public void HandshakeErrorsAreRaised()
        {
            var (a, b, close) = Connect();
            try
            {
                var initiator = new AESHandshakeProcessor(a, HandshakeRole.Initiator, Encoding.UTF8.GetBytes("right"));
                var receiver = new AESHandshakeProcessor(b, HandshakeRole.Receiver, Encoding.UTF8.GetBytes("wrong"));
                receiver.Handle(b.Receive());
                initiator.Handle(a.Receive());
                // With different passwords, the authority step throws on each side and neither
                // side completes.
                Assert.Throws<RdepException>(() => receiver.Handle(b.Receive()));
                Assert.Throws<RdepException>(() => initiator.Handle(a.Receive()));
                Assert.False(initiator.Completed || receiver.Completed);
            }
            finally { close(); }

            var (c, d, close2) = Connect();
            try
            {
                // an AES initiator (version 1.0.1.0) against a plain receiver (1.0.0.0)
                var initiator = new AESHandshakeProcessor(c, HandshakeRole.Initiator, null);
                var receiver = new DefaultHandshakeProcessor(d, HandshakeRole.Receiver);
                Assert.Throws<RdepException>(() => receiver.Handle(d.Receive()));
                var error = Assert.Throws<RdepException>(() => initiator.Handle(c.Receive()));
                Assert.Contains("01-00-00-00", error.Message);
            }
            finally { close2(); }
        }

        [Theory]
        [InlineData(5)]
        [InlineData(3)]
        public void ReceiveSkipsGarbageBeforeAPacket(int garbageCount)
        {
            MemoryStream wire = new MemoryStream();
            // This writes the last garbageCount of the five bytes, so 3 writes FF 00 33. The
            // packet follows them on the same stream.
            wire.Write(new byte[] { 0x01, 0x02, 0xFF, 0x00, 0x33 }, 5 - garbageCount, garbageCount);
            new Communicator(wire, false).Send(Json("[1,2]"));
            // The stream is rewound so that a fresh Communicator reads from the first junk byte.
            wire.Position = 0;
            TextPacket received = Assert.IsType<TextPacket>(new Communicator(wire, false).Receive());
            Assert.Equal("[1,2]", received.Body.Text);
        }

        [Fact]
        public void FileDisposeDeletesOnlyTheReceivedTempFile()
        {
            string source = Path.GetTempFileName();
            string received = null;
            try
            {
                File.WriteAllBytes(source, new byte[] { 1, 2, 3, 4, 5 });
                MemoryStream wire = new MemoryStream();
                // The sent packet's body points at the caller's own file.
                var sent = new FilePacket(FilePacketType.FragmentFirst) { Body = new FileBody { TempFilePath = source } };
                new Communicator(wire, false).Send(sent);
                sent.Dispose();
                // Disposing the sent packet must leave the caller's source file in place.
                Assert.True(File.Exists(source));

                wire.Position = 0;
                // With MinimizTempFileSize at 0, the received body is expected in a new temp file
                // with a path different from the source.
                var packet = Assert.IsType<FilePacket>(new Communicator(wire, false) { MinimizTempFileSize = 0 }.Receive());
                received = packet.Body.TempFilePath;
                Assert.NotEqual(source, received);
                Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(received));
                // Disposing the received packet deletes the temp file that Receive created.
                packet.Dispose();
                Assert.False(File.Exists(received));
            }
            finally
            {
                // Both files are removed here as well, so a failed assertion leaves nothing
                // behind.
                File.Delete(source);
                if (received != null) File.Delete(received);
            }
        }

        [Fact]
        public void NegativeLengthIsRejected()
        {
            MemoryStream wire = new MemoryStream(new byte[] { 0xFF, 0x00, 0x7F, 0x01, 0xFF, 0xFF, 0xFF, 0xFE });
            // Receive must throw an RdepException for this input instead of returning a packet.
            Assert.Throws<RdepException>(() => new Communicator(wire, false).Receive());
        }
    }
}
