/*
 * Builds and parses frames made of a 0xFE start byte, an XOR checksum, two 2-byte ids, a 2-byte
 * type, a 4-byte big-endian total length, four single-byte fields and the payload. ToBytes fills
 * in the length and checksum, encrypts the payload when Encrypt is 1, and escapes the frame with
 * SendTrans. ReceiveTrans removes the escaping and finds where the next frame starts.
 * CreateReceiveHead then checks the length and checksum before the To…TypeData methods read the
 * payload.
 */
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MateLuncher.Communication
{
    public class TcpHead
    {
        public byte SYNC { get; private set; } = 0xFE;
        public byte Fcs { get; private set; }
        public DevServiceId SRC_ID;
        public DevServiceId DST_ID;
        /// <summary>
        /// Held in the reverse of wire order: ToBytes reverses it on send and CreateReceiveHead on
        /// receipt.
        /// </summary>
        public byte[] MType { get; set; } = new byte[2];
        /// <summary>
        /// Total unescaped frame length, header included; an empty payload gives 16.
        /// </summary>
        public byte[] MLen { get; private set; } = new byte[4];
        public byte Encrypt { get; set; } = 0x0;
        public byte Service_Index { get; set; } = 0;
        public byte Level { get; private set; }
        public byte Rule { get; private set; }
        public byte[] Pdu { get; set; }

        public const byte HeadByteCount = 16;
        /// <summary>
        /// 包头标记
        /// </summary>
        public const byte RJSYNC = 0xFE;

        /// <summary>
        /// Mutates the head: Encrypt 1 replaces Pdu with its encrypted form and MType is reversed
        /// in place, so serialize each head only once. The checksum XORs every byte after Fcs.
        /// </summary>
        public byte[] ToBytes()
        {
            switch (Encrypt)
            {
                case 0:
                    break;
                case 1:
                    Pdu = Common.DesEncrypt(Pdu); //加密
                    break;
                default:
                    break;
            }
            // Counts the payload after encryption. Example: a 20-byte payload gives 36, sent as 00
            // 00 00 24 on a little-endian host.
            MLen = BitConverter.GetBytes(Pdu.Length + HeadByteCount);
            Array.Reverse(MLen);
            Array.Reverse(MType);
            Fcs = 0x00;
            foreach (var item in SRC_ID.ToBytes())
            {
                Fcs ^= item;
            }
            foreach (var item in DST_ID.ToBytes())
            {
                Fcs ^= item;
            }
            foreach (var item in MType)
            {
                Fcs ^= item;
            }
            foreach (var item in MLen)
            {
                Fcs ^= item;
            }
            Fcs ^= Encrypt;
            Fcs ^= Service_Index;
            Fcs ^= Level;
            Fcs ^= Rule;

            foreach (var item in Pdu)
            {
                Fcs ^= item;
            }
            List<byte> bytes = new List<byte>();
            bytes.Add(SYNC);
            bytes.Add(Fcs);
            bytes.AddRange(SRC_ID.ToBytes());
            bytes.AddRange(DST_ID.ToBytes());
            bytes.AddRange(MType);
            bytes.AddRange(MLen);
            bytes.Add(Encrypt);
            bytes.Add(Service_Index);
            bytes.Add(Level);
            bytes.Add(Rule);
            bytes.AddRange(Pdu);
            // Escaping comes after the checksum, so the checksum covers the unescaped bytes.
            return SendTrans(bytes);
        }
        /// <summary>
        /// Escapes every byte after index 0, so 0xFE appears only at frame starts: FE becomes FD 01
        /// and FD becomes FD 02. Example: FE 12 FE FD becomes FE 12 FD 01 FD 02.
        /// </summary>
        public static byte[] SendTrans(List<byte> lst)
        {
            for (int i = 1; i < lst.Count; i++)
            {
                if (lst[i] == RJSYNC)
                {
                    lst[i] = 0xFD;
                    lst.Insert(i + 1, 0x01);
                    i++;
                }
                else if (lst[i] == 0xFD)
                {
                    lst.Insert(i + 1, 0x02);
                    i++;
                }
            }
            return lst.ToArray();
        }
        /// <summary>
        /// Decoding stops at a 0xFE past index 0, which starts the next frame. An FD that is
        /// followed by any byte other than 01 or 02, or that is the last byte, is kept as is.
        /// </summary>
        public static byte[] ReceiveTrans(byte[] receiveBys, out int next)
        {
            next = receiveBys.Length;
            var lst = new List<byte>();
            for (int i = 0; i < receiveBys.Length; i++)
            {
                if (receiveBys[i] == 0xFD)
                {
                    if ((i + 1) < receiveBys.Length)
                    {
                        if (receiveBys[i + 1] == 0x01)
                        {
                            lst.Add(0xFE);
                            i++;
                            continue;
                        }
                        if (receiveBys[i + 1] == 0x02)
                        {
                            lst.Add(0xFD);
                            i++;
                            continue;
                        }
                    }
                }
                else if (receiveBys[i] == RJSYNC)
                {
                    if (i > 0)
                    {
                        next = i;
                        break;
                    }
                }
                lst.Add(receiveBys[i]);
            }
            return lst.ToArray();
        }

        /// <summary>
        /// Heads are made only by CreateSendHead or CreateReceiveHead.
        /// </summary>
        private TcpHead() { }
        public short GetDataType()
        {
            return BitConverter.ToInt16(MType, 0);
        }
        public int GetLen()
        {
            return BitConverter.ToInt32(MLen, 0);
        }
        public static TcpHead CreateSendHead(DevServiceId src_id, DevServiceId dst_id, byte[] mtype, byte[] pdu, byte flag = 0, byte serviceIndex = 0, byte level = 0, byte rule = 0)
        {
            var head = new TcpHead()
            {
                SRC_ID = src_id,
                DST_ID = dst_id,
                MType = mtype,
                Pdu = pdu,
                Encrypt = flag,
                Service_Index = serviceIndex,
                Level = level,
                Rule = rule
            };
            return head;
        }
        /// <summary>
        /// Needs at least HeadByteCount unescaped bytes; dstip appears only in error text. tcpHead
        /// is filled even when an error is returned.
        /// </summary>
        public static DataCheckType CreateReceiveHead(byte[] receiveHead, out TcpHead tcpHead, out string error, string dstip = "")
        {
            error = null;
            tcpHead = new TcpHead();
            tcpHead.Fcs = receiveHead[1];
            tcpHead.SRC_ID = new DevServiceId(receiveHead[2], receiveHead[3]);
            tcpHead.DST_ID = new DevServiceId(receiveHead[4], receiveHead[5]);
            tcpHead.MType = new byte[] { receiveHead[7], receiveHead[6] };
            tcpHead.MLen = new byte[] { receiveHead[11], receiveHead[10], receiveHead[9], receiveHead[8] };
            tcpHead.Encrypt = receiveHead[12];
            tcpHead.Service_Index = receiveHead[13];
            tcpHead.Level = receiveHead[14];
            tcpHead.Rule = receiveHead[15];
            // Example: length bytes 00 00 00 14 give 20, which leaves a 4-byte payload.
            int len = tcpHead.GetLen();
            if (len < HeadByteCount)
            {
                error = $"目标IP：{dstip},报文长度字段无效，长度：{len}";
                error = error + "实际接收内容：" + Common.ToHexString(receiveHead);
                return DataCheckType.LengthError;
            }
            if (receiveHead.Length < len)
            {
                error = $"目标IP：{dstip},接收到的长度不够，接收长度：{receiveHead.Length},实际需要长度：{len}";
                error = error + "实际接收内容：" + Common.ToHexString(receiveHead);
                return DataCheckType.LengthError;
            }
            // Any bytes past len are ignored.
            tcpHead.Pdu = new byte[tcpHead.GetLen() - HeadByteCount];
            Array.Copy(receiveHead, HeadByteCount, tcpHead.Pdu, 0, tcpHead.Pdu.Length);
            //开始检验和
            byte faq = 0x00;
            // Covers offsets 2 to len−1, which is every byte but SYNC and Fcs, as ToBytes computed
            // it.
            for (int i = 2; i < len; i++)
            {
                faq ^= receiveHead[i];
            }
            if (faq != tcpHead.Fcs)
            {
                error = $"目标IP：{dstip},检验和不正确，接收到的检验：{tcpHead.Fcs},实际校验结果：{faq}";
                return DataCheckType.FcsError;
            }
            return DataCheckType.Success;
        }
        /// <summary>
        /// 类型2
        /// </summary>
        /// <returns></returns>
        public JsonTypeData ToJsonTypeData(out string error)
        {
            // When Encrypt is 1, Pdu is replaced by the decrypted bytes; other values are read as
            // plain. Returns null with error set if decryption or parsing fails.
            error = string.Empty;
            string jsonData;
            try
            {
                switch (Encrypt)
                {
                    case 0:
                        break;
                    case 1:
                        Pdu = Common.DesDecrypt(Pdu);//解密
                        break;
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
                return null;
            }
            jsonData = Encoding.UTF8.GetString(Pdu);
            try
            {
                var data = JsonConvert.DeserializeObject<ProtocolJsonData<object>>(jsonData);
                return new JsonTypeData(data, jsonData);
            }
            catch (Exception ex)
            {
                error = "内容：" + jsonData + "，错误：" + ex.Message;
                return null;
            }
        }
        /// <summary>
        /// 类型1
        /// </summary>
        /// <returns></returns>
        public RegisterTypeData ToRegisterTypeData()
        {
            // Datas is the Pdu array itself; nothing is copied or decrypted.
            RegisterTypeData rtd = new RegisterTypeData() { Datas = Pdu };//读取数据区数据域
            return rtd;
        }
        /// <summary>
        /// 类型3
        /// </summary>
        /// <returns></returns>
        public XMLTypeData ToXMLTypeData()
        {
            // Decodes the payload as UTF-8 without decryption.
            XMLTypeData rtd = new XMLTypeData() { XMLData = Encoding.UTF8.GetString(Pdu) };//读取数据区数据域
            return rtd;
        }
        /// <summary>
        /// 类型4
        /// </summary>
        /// <returns></returns>
        public HexadecimalTypeData ToHexadecimalTypeData()
        {
            HexadecimalTypeData rtd = new HexadecimalTypeData() { Datas = Pdu };//读取数据区数据域
            return rtd;
        }
    }
}
