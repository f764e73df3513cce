/*
 * Round-trips MateLuncher frames through TcpHead. CreateSendHead plus ToBytes builds an escaped
 * wire frame, ReceiveTrans unescapes one frame and reports where the next one starts, and
 * CreateReceiveHead checks the checksum and length before the payload is read as raw data or JSON.
 * One test feeds a byte buffer holding junk, a corrupt frame and two good frames to
 * SerialPortClient's private DoHandle method and checks which JSON events are raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using MateLuncher.Communication;
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using Xunit;

namespace Zenvelin.Tests.MateLuncher
{
    public class FrameTests
    {
        /// <summary>
        /// Builds a frame from SCH to Screen whose type bytes start with 2, the type the JSON tests
        /// read back with ToJsonTypeData. encrypt is passed through: 0 by default and 1 in the
        /// encrypted test.
        /// </summary>
        private static byte[] JsonFrame(string json, byte encrypt = 0)
        {
            return TcpHead.CreateSendHead(DevServiceId.SCH, DevServiceId.Screen, new byte[] { 0x02, 0 },
                Encoding.UTF8.GetBytes(json), encrypt).ToBytes();
        }

        [Fact]
        public void FrameIsEscapedAndDecodedBack()
        {
            byte[] pdu = { 0xFE, 0x10, 0xFD, 0xFE };
            TcpHead head = TcpHead.CreateSendHead(DevServiceId.SCH, DevServiceId.Screen, new byte[] { 0x04, 0 }, pdu);
            byte[] frame = head.ToBytes();
            Assert.Equal(0xFE, frame[0]);
            // The payload holds 0xFE twice, yet after escaping that byte appears only at the start
            // of the frame.
            Assert.DoesNotContain((byte)0xFE, frame.Skip(1));

            byte[] plain = TcpHead.ReceiveTrans(frame, out int next);
            // A next value equal to the frame length means the whole frame was consumed.
            Assert.Equal(frame.Length, next);
            Assert.Equal(DataCheckType.Success, TcpHead.CreateReceiveHead(plain, out TcpHead received, out string error));
            Assert.Null(error);
            Assert.Equal(4, received.GetDataType());
            Assert.Equal(pdu, received.ToHexadecimalTypeData().Datas);
            Assert.Equal((byte)DevIdType.SCH, received.SRC_ID.DEV_ID);
            Assert.Equal((byte)DevIdType.Screen, received.DST_ID.DEV_ID);
        }

        [Fact]
        public void EncryptedJsonFrameIsDecrypted()
        {
            byte[] frame = JsonFrame("{\"id\":3,\"cmd\":\"toast\"}", 1);
            byte[] plain = TcpHead.ReceiveTrans(frame, out _);
            Assert.Equal(DataCheckType.Success, TcpHead.CreateReceiveHead(plain, out TcpHead received, out _));
            JsonTypeData data = received.ToJsonTypeData(out string error);
            // On success ToJsonTypeData reports an empty string, whereas CreateReceiveHead
            // reported null.
            Assert.Equal(string.Empty, error);
            Assert.Equal(CmdDataType.toast, data.JsonData.Cmd);
            Assert.Equal(3, data.JsonData.Id);
        }

        [Fact]
        public void BadChecksumAndBadLengthAreRefused()
        {
            byte[] plain = TcpHead.ReceiveTrans(JsonFrame("{}"), out _);
            byte[] badFcs = (byte[])plain.Clone();
            // Flipping bits in byte 1 of the unescaped frame breaks its checksum.
            badFcs[1] ^= 0x55;
            Assert.Equal(DataCheckType.FcsError, TcpHead.CreateReceiveHead(badFcs, out _, out string error));
            Assert.NotNull(error);

            byte[] shortLen = (byte[])plain.Clone();
            // Writing 3 into the length field at bytes 10 and 11 makes the declared length
            // disagree with the real one; dropping the last byte below does the same.
            shortLen[11] = 3;
            shortLen[10] = 0;
            Assert.Equal(DataCheckType.LengthError, TcpHead.CreateReceiveHead(shortLen, out _, out _));
            Assert.Equal(DataCheckType.LengthError, TcpHead.CreateReceiveHead(plain.Take(plain.Length - 1).ToArray(), out _, out _));
        }

        [Fact]
        public void SerialClientRaisesJsonEventsAndSkipsABadFrame()
        {
            var client = new SerialPortClient("COM1", DevServiceId.Screen, DevServiceId.SCH);
            var events = new List<JsonTypeData>();
            client.JsonTypeDataEvent += (sender, data) => events.Add(data);
            // DoHandle is private, so it is reached by reflection and handed the receive buffer
            // directly.
            MethodInfo doHandle = typeof(SerialPortClient).GetMethod("DoHandle", BindingFlags.NonPublic | BindingFlags.Instance);

            byte[] bad = JsonFrame("{\"cmd\":\"keeplive\"}");
            bad[bad.Length - 1] ^= 0x01;
            // Two junk bytes come before the first frame, whose last byte is flipped so that it
            // fails its check.
            var receive = new List<byte> { 0x00, 0x13 };
            receive.AddRange(bad);
            receive.AddRange(JsonFrame("{\"id\":1,\"cmd\":\"sch_info\"}"));
            receive.AddRange(JsonFrame("{\"id\":2,\"cmd\":\"no_such_cmd\"}"));
            doHandle.Invoke(client, new object[] { receive, false });

            // The corrupt frame raises no event, an unknown cmd still raises one with Cmd None,
            // and every handled byte is removed from the buffer.
            Assert.Equal(new[] { CmdDataType.sch_info, CmdDataType.None }, events.Select(e => e.JsonData.Cmd));
            Assert.Empty(receive);
            Assert.Equal((byte)DevIdType.SCH, client.DST_ID.DEV_ID);
        }

        [Fact]
        public void EnvelopeWritesAndReadsItsCmd()
        {
            var envelope = new ProtocolJsonData<Dictionary<string, int>>
            {
                Id = 9,
                Cmd = CmdDataType.Streaming_cmd,
                Params = new Dictionary<string, int> { { "x", 1 } },
            };
            string json = envelope.ToString();
            // Keys come out in lowercase, and Cmd is written as its enum name.
            Assert.Equal("{\"id\":9,\"cmd\":\"Streaming_cmd\",\"params\":{\"x\":1}}", json);
            var back = Newtonsoft.Json.JsonConvert.DeserializeObject<ProtocolJsonData<Dictionary<string, int>>>(json);
            Assert.Equal(CmdDataType.Streaming_cmd, back.Cmd);
            Assert.Equal(1, back.Params["x"]);
        }
    }
}
