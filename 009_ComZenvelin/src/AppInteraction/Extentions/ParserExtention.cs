/*
 * Converts between raw byte frames and NetMainMsg objects using a fixed 45-byte header followed by
 * the body. ParseData reads the header at fixed offsets and returns null if the frame is too
 * short, has the wrong first byte or has an out-of-range type, protocol or security byte.
 * GetMsgStructBytes writes the same fields in the same order, so both methods must keep identical
 * offsets. Multi-byte fields use BitConverter, which follows the machine's byte order.
 */
using NetMsgModel = Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Com.Zenvelin.AppInteraction.Extentions
{
    public static class ParserExtention
    {
        /// <summary>
        /// Records why a frame was rejected for an out-of-range enum byte; the other null returns
        /// are not logged.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Header offsets: 0 marker, 1 version, 2–5 total length, 6 type, 7 body protocol, 8–11
        /// MsgID, 12–19 RequestID, 20 security, 21–28 from, 29–36 to, 37–40 slice count, 41–44
        /// slice index, 45 onward body.
        /// </summary>
        public static NetMsgModel.NetMainMsg ParseData(this byte[] data)
        {
            var screenMsgStruct = new NetMsgModel.NetMainMsg();
            // The first byte must equal the Placeholder value that a new NetMainMsg holds; the
            // empty check runs first so data[0] is never read on an empty array.
            if (data.Length == 0 || data[0] != screenMsgStruct.Placeholder)
            {
                return null;
            }
            if (data.Length < 45)
            {
                return null;
            }
            screenMsgStruct.Version = data[1];
            screenMsgStruct.MsgLength = System.BitConverter.ToInt32(data.Skip(2).Take(4).ToArray(), 0);
            screenMsgStruct.MessageType = (NetMsgModel.MsgType)data[6];

            // The enum cast above accepts any byte, so the range is enforced here by the raw
            // value.
            if (data[6] > 3)
            {
                log.Info("MessageType 不符和协议，值：" + data[6]);
                return null;
            }

            screenMsgStruct.MsgBodyProtocol = (NetMsgModel.BodyProtocol)data[7];
            if(data[7] > 2)
            {
                log.Info("MsgBodyProtocol 不符合协议，值：" + data[7]);
                return null;
            }

            screenMsgStruct.MsgID = System.BitConverter.ToInt32(data.Skip(8).Take(4).ToArray(), 0);
            screenMsgStruct.RequestID = System.BitConverter.ToInt64(data.Skip(12).Take(8).ToArray(), 0);
            screenMsgStruct.NetSecurityType = (NetMsgModel.SecurityType)data[20];
            if(data[20] > 2)
            {
                log.Info("NetSecurityType 不符合协议,值：" + data[20]);
                return null;
            }

            screenMsgStruct.Form = System.BitConverter.ToInt64(data.Skip(21).Take(8).ToArray(), 0);
            screenMsgStruct.To = System.BitConverter.ToInt64(data.Skip(29).Take(8).ToArray(), 0);
            screenMsgStruct.SliceCount = System.BitConverter.ToInt32(data.Skip(37).Take(4).ToArray(), 0);
            screenMsgStruct.SliceIndex = System.BitConverter.ToInt32(data.Skip(41).Take(4).ToArray(), 0);
            // MsgLength counts the header, so MsgLength 50 gives 5 body bytes from offset 45; Take
            // stops early if the array is shorter, and returns no bytes if bodyLength is negative.
            int bodyLength = screenMsgStruct.MsgLength - 45;
            screenMsgStruct.Body = data.Skip(45).Take(bodyLength).ToArray();
            return screenMsgStruct;
        }

        public static byte[] GetMsgStructBytes(this NetMsgModel.NetMainMsg screenMsgStruct)
        {
            // The length field is recomputed from Body.Length rather than copied from MsgLength,
            // so the output frame is always Body.Length + 45 bytes long.
            var list = new List<byte>();

            //1. placeholde 
            list.AddRange(new byte[] { screenMsgStruct.Placeholder });
            //2.version
            list.AddRange(new byte[] { screenMsgStruct.Version });
            //3.MessageLength
            list.AddRange(System.BitConverter.GetBytes(screenMsgStruct.Body.Length + 45));
            //4.MessageType
            list.AddRange(new byte[] { (byte)screenMsgStruct.MessageType });
            //5.bodyProtocol
            list.AddRange(new byte[] { (byte)screenMsgStruct.MsgBodyProtocol });
            //6.MessageID
            list.AddRange(System.BitConverter.GetBytes(screenMsgStruct.MsgID));
            //7.RequestID
            list.AddRange(System.BitConverter.GetBytes(screenMsgStruct.RequestID));
            //8.securyType
            list.AddRange(new byte[] { (byte)screenMsgStruct.NetSecurityType });
            //9.from
            list.AddRange(System.BitConverter.GetBytes(screenMsgStruct.Form));
            //10.to
            list.AddRange(System.BitConverter.GetBytes(screenMsgStruct.To));
            //11,slicecount
            list.AddRange(System.BitConverter.GetBytes(screenMsgStruct.SliceCount));
            //12.slicenumber
            list.AddRange(System.BitConverter.GetBytes(screenMsgStruct.SliceIndex));
            //13.body
            list.AddRange(screenMsgStruct.Body);

            return list.ToArray();
        }
    }
}
