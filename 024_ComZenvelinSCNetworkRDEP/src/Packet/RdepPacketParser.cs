/*
 * Maps a received 4-byte header to a new packet instance. On first use it scans this assembly for
 * public, concrete IPacket classes not marked PacketParserIgnore. It creates one of each,
 * serializes its header, and keys the class by flag byte and major type. TryParse looks the key
 * up, creates a fresh packet, and copies in the received encryption count and minor byte. Unknown
 * headers give null, which Communicator uses to resync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
namespace Com.Zenvelin.SC.Network.RDEP.Packet {
    public static class RdepPacketParser {

        private static readonly Dictionary<int, Type> allPacketTypes = new Dictionary<int, Type>();

        private static volatile bool packetTypesInitialized;

        /// <summary>
        /// The flag goes in the high byte and the major type in the low byte: 0xFF with major 1
        /// gives 65280 + 1 = 65281.
        /// </summary>
        private static int CalculatePacketTypeCode(byte[] headerBytes) {
            return (headerBytes[0] << 8) + headerBytes[2];
        }

        private static void InitPacketTypes() {
            // Double-checked locking on the volatile flag, so the reflection scan runs once even
            // with concurrent first callers.
            if (!packetTypesInitialized) {
                lock (allPacketTypes) {
                    if (!packetTypesInitialized) {
                        byte[] buffer = new byte[Header.PacketHeader.ByteCount];
                        using (MemoryStream ms = new MemoryStream(buffer)) {

                            Type packetType = typeof(IPacket);
                            Type[] types = Assembly.GetExecutingAssembly().GetTypes();
                            foreach (Type type in types) {
                                if (type.IsClass && type.IsPublic && !type.IsAbstract &&
                                    packetType.IsAssignableFrom(type)) {
                                    if (type.IsDefined(typeof(PacketParserIgnoreAttribute), true)) {
                                        continue;
                                    }

                                    // Each registered class needs a public parameterless
                                    // constructor; otherwise Activator throws and the scan fails.
                                    IPacket packet = (IPacket)Activator.CreateInstance(type);
                                    packet.Header.WriteTo(ms);
                                    // Classes sharing flag and major type overwrite each other, so
                                    // whichever is met last is kept.
                                    allPacketTypes[CalculatePacketTypeCode(buffer)] = type;

                                    // Rewinds so the next header overwrites the same 4-byte
                                    // buffer.
                                    ms.Position = 0;
                                }
                            }
                        }
                        packetTypesInitialized = true;
                    }
                }
            }
        }

        public static IPacket TryParse(byte[] headerBytes) {
            if (headerBytes == null) {
                throw new ArgumentNullException();
            }
            if (headerBytes.Length != Header.PacketHeader.ByteCount) {
                throw new ArgumentException();
            }

            InitPacketTypes();

            if (allPacketTypes.Count > 0) {
                int typeCode = CalculatePacketTypeCode(headerBytes);
                if (allPacketTypes.ContainsKey(typeCode)) {
                    IPacket packet = (IPacket)Activator.CreateInstance(allPacketTypes[typeCode]);
                    // A second header byte above 127 makes this setter throw
                    // ArgumentOutOfRangeException instead of returning null.
                    packet.Header.EncryptByteCount = headerBytes[1];
                    packet.Header.MinorType = headerBytes[3];
                    return packet;
                }
            }

            return null;
        }
    }

}
