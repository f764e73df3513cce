/*
 * Encodes and decodes short type-length-value messages: one type byte, a two-byte length with the
 * high byte first, then the value. Strings are encoded with Settings.DefaultEncoding.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Com.Zenvelin.SC.Network.RDEP.Packet {

    /// <summary>
    /// 类型-长度-值格式的短消息转换
    /// </summary>
    public static class TLVConvertor {

        public static byte[] ToShortBytes(bool type, string message) {
            return ToShortBytes((byte)(type ? 1 : 0), message);
        }

        public static byte[] ToShortBytes(byte type, string message) {
            return ToShortBytes(type, message == null ? null : Settings.DefaultEncoding.GetBytes(message));
        }

        public static byte[] ToShortBytes(byte type, byte[] data) {
            // Null or empty data gives 3 bytes with zero length. 300 bytes of data give 303 bytes,
            // with length bytes 0x01 0x2C.
            byte[] result = new byte[3 + (data == null ? 0 : data.Length)];
            result[0] = type;
            if (data != null && data.Length != 0) {
                result[1] = (byte)(data.Length >> 8);
                result[2] = (byte)data.Length;
                Array.Copy(data, 0, result, 3, data.Length);
            }
            return result;
        }

        public static KeyValuePair<byte, byte[]> ParseShortMessage(byte[] data) {
            if (data == null || data.Length == 0)
                throw new ArgumentNullException();

            // Fewer than 3 bytes yields the type with a null value; an empty or null array throws
            // ArgumentNullException.
            if (data.Length < 3)
                return new KeyValuePair<byte, byte[]>(data[0], null);

            int length = (data[1] << 8) + data[2];
            // A declared length beyond the array throws; bytes past the value are ignored. A zero
            // length yields an empty array, not null.
            if (3 + length > data.Length)
                throw new ArgumentException();

            byte[] value = new byte[length];
            Array.Copy(data, 3, value, 0, length);
            return new KeyValuePair<byte, byte[]>(data[0], value);
        }
    }

}
