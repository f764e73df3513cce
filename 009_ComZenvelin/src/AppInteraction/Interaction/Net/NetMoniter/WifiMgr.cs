/*
 * Collects the SSIDs of Wi-Fi networks visible to the machine through P/Invoke calls into the
 * native WLAN API. EnumerateAvailarleNetwork opens a client handle and enumerates the wireless
 * interfaces. For each interface it fetches the available-network list, copies the native buffers
 * into managed arrays through the two list structs' pointer-reading constructors, and appends
 * qualifying SSIDs to a comma-separated string. SSID bytes are decoded with the default system
 * encoding unless IsTextUTF8 accepts them as non-ASCII UTF-8. The interface list and the handle
 * are released in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using log4net;
using System.Reflection;

namespace Com.Zenvelin.AppInteraction.Interaction.Net.NetMoniter
{
    class WifiMgr
    {
        #region dot11
        /// <summary>
        /// Managed mirrors of native enums; their values cross the interop boundary as ints, so
        /// member order and explicit values must keep the native numbering, which here starts at 0
        /// for not_ready.
        /// </summary>
        public enum WLAN_INTERFACE_STATE
        {
            wlan_interface_state_not_ready,
            wlan_interface_state_connected,
            wlan_interface_state_ad_hoc_network_formed,
            wlan_interface_state_disconnecting,
            wlan_interface_state_disconnected,
            wlan_interface_state_associating,
            wlan_interface_state_discovering,
            wlan_interface_state_authenticating
        }
        public enum DOT11_BSS_TYPE
        {
            dot11_BSS_type_infrastructure = 1,
            dot11_BSS_type_independent,
            dot11_BSS_type_any
        }
        public enum DOT11_PHY_TYPE
        {
            dot11_phy_type_unknown = 1,
            dot11_phy_type_any,
            dot11_phy_type_fhss,
            dot11_phy_type_dsss,
            dot11_phy_type_iraserand,
            dot11_phy_type_ofdm,
            dot11_phy_type_hrdsss,
            dot11_phy_type_erp,
            dot11_phy_type_ht,
            dot11_phy_type_IHV_start,
            dot11_phy_type_IHV_end
        }

        public enum DOT11_AUTH_ALGORITHM
        {
            DOT11_AUTH_ALGO_80211_OPEN = 1,
            DOT11_AUTH_ALGO_80211_SHARED_KEY = 2,
            DOT11_AUTH_ALGO_WPA = 3,
            DOT11_AUTH_ALGO_WPA_PSK = 4,
            DOT11_AUTH_ALGO_WPA_NONE = 5,
            DOT11_AUTH_ALGO_RSNA = 6,
            DOT11_AUTH_ALGO_RSNA_PSK = 7,
            /// <summary>
            /// unchecked reinterprets 0x80000000 as int.MinValue, and -1 is 0xFFFFFFFF as an int,
            /// so IHV_START and IHV_END bound the values that have the high bit set.
            /// </summary>
            DOT11_AUTH_ALGO_IHV_START = unchecked((int)0x80000000),
            DOT11_AUTH_ALGO_IHV_END = -1
        }

        public enum DOT11_CIPHER_ALGORITHM
        {
            DOT11_CIPHER_ALGO_NONE = 0x00,
            DOT11_CIPHER_ALGO_WEP40 = 0x01,
            DOT11_CIPHER_ALGO_TKIP = 0x02,
            DOT11_CIPHER_ALGO_CCMP = 0x04,
            DOT11_CIPHER_ALGO_WEP104 = 0x05,
            DOT11_CIPHER_ALGO_WPA_USE_GROUP = 0x100,
            DOT11_CIPHER_ALGO_RSN_USE_GROUP = 0x100,
            DOT11_CIPHER_ALGO_WEP = 0x101,
            DOT11_CIPHER_ALGO_IHV_START = unchecked((int)0x80000000),
            DOT11_CIPHER_ALGO_IHV_END = -1
        }

        /// <summary>
        /// Native SSID layout: a 4-byte length followed by a fixed 32-byte buffer, of which only
        /// the first USSIDLength bytes are meaningful.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DOT11_SSID
        {
            public uint USSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] UcSSID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_INTERFACE_INFO
        {
            public Guid InterfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string StrInterfaceDescription;
            private WLAN_INTERFACE_STATE _wLAN_INTERFACE_STATE;
            public WLAN_INTERFACE_STATE IsState;
        }

        /// <summary>
        /// Field order and marshalled sizes must match the native entry, because the list
        /// constructor strides through native memory by Marshal.SizeOf of this struct; bool fields
        /// marshal as 4-byte Win32 BOOLs by default.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WLAN_AVAILABLE_NETWORK
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string StrProfileName;
            public DOT11_SSID Dot11Ssid;
            public DOT11_BSS_TYPE Dot11BssType;
            public uint UNumrerOfBssids;
            public bool NetworkConnectarle;
            public uint WlanNotConnectarleReason;
            public uint UNumrerOfPhyTypes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public DOT11_PHY_TYPE[] Dot11PhyTypes;
            public bool MorePhyTypes;
            public uint WlanSignalQuality;
            public bool SecurityEnarled;
            public DOT11_AUTH_ALGORITHM Dot11DefaultAuthAlgorithm;
            public DOT11_CIPHER_ALGORITHM Dot11DefaultCipherAlgorithm;
            public uint DwFlags;
            public uint DwReserved;
        }
        #endregion

        /// <summary>
        /// Each uint return is a Win32 error code with 0 meaning success; the code checks it only
        /// for WlanEnumInterfaces.
        /// </summary>
        [DllImport("Wlanapi")]
        public static extern uint WlanOpenHandle([In] UInt32 dwClientVersion, IntPtr pReserved, [Out] out UInt32 pdwNegotiatedVrsion, ref IntPtr clientHandle);

        [DllImport("Wlanapi")]
        public static extern uint WlanCloseHandle([In] IntPtr hClientHandle, IntPtr pReserved);

        [DllImport("Wlanapi")]
        public static extern uint WlanEnumInterfaces([In] IntPtr hClientHandle, IntPtr pReserved, ref IntPtr ppInterfaceList);

        [DllImport("Wlanapi")]
        public static extern void WlanFreeMemory([In] IntPtr pMemory);

        [DllImport("Wlanapi")]
        public static extern uint WlanGetAvailableNetworkList(IntPtr hClientHandle, ref Guid pInterfaceGuid, UInt32 dwFlags, IntPtr pReserved, ref IntPtr ppAvailarleNetworkList);

        private readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public WifiMgr()
        { }

        /// <summary>
        /// Returns 1 after every interface is processed and 0 as soon as an interface yields no
        /// network list. Returns -1 when the handle cannot be opened, no interface exists,
        /// enumeration fails or an exception is thrown. SSIDs are appended to the ssid text passed
        /// in, not to a fresh string.
        /// </summary>
        public int EnumerateAvailarleNetwork(ref string ssid, int type)
        {
            
            UInt32 dwMaxClient = 1;
            UInt32 dwCurVersion = 0;
            IntPtr phWlanHandle = IntPtr.Zero;
            UInt32 dwResult = 0;
            

            // The return code is ignored; a handle left at zero signals failure, and returning
            // before the try means nothing needs freeing.
            WlanOpenHandle(dwMaxClient, IntPtr.Zero, out dwCurVersion, ref phWlanHandle);

            if (phWlanHandle == IntPtr.Zero)
            {
                return -1;
            }

            IntPtr ppInterfaceList = IntPtr.Zero;

            try
            {
                dwResult = WlanEnumInterfaces(phWlanHandle, IntPtr.Zero, ref ppInterfaceList);

                if (dwResult == 0)
                {
                    WLAN_INTERFACE_INFO_LIST interfaceList = new WLAN_INTERFACE_INFO_LIST(ppInterfaceList);

                    if (interfaceList.DwNumrerOfItems < 1)
                    {
                        return -1;
                    }

                    for (int index = 0; index < interfaceList.DwNumrerOfItems; index++)
                    {

                        IntPtr availarleNetworkPtr = new IntPtr();
                        Guid pInterfaceGuid = interfaceList.InterfaceInfo[index].InterfaceGuid;
                        dwResult = WlanGetAvailableNetworkList(phWlanHandle, ref pInterfaceGuid, 2, IntPtr.Zero, ref availarleNetworkPtr);

                        // A null list ends the whole call with 0, skipping later interfaces but
                        // keeping any SSIDs already appended.
                        if (availarleNetworkPtr == IntPtr.Zero)
                        {
                            WlanFreeMemory(availarleNetworkPtr);
                            return 0;
                        }

                        WLAN_AVAILABLE_NETWORK_LIST availarleNetworkList = new WLAN_AVAILABLE_NETWORK_LIST(availarleNetworkPtr);
                        // Marshal.PtrToStructure has already copied each entry into managed
                        // memory, so the native buffer can be freed before the entries are read.
                        WlanFreeMemory(availarleNetworkPtr);

                        for (int itemIndex = 0; itemIndex < availarleNetworkList.DwNumrerOfItems; itemIndex++)
                        {
                            WLAN_AVAILABLE_NETWORK availarleNetwork = availarleNetworkList.WlanAvailarleNetwork[itemIndex];

                            // Keeps entries whose flags equal exactly 1 or 3: the WLAN API's
                            // connected bit, alone or together with its has-profile bit (2). Any
                            // other combination is skipped.
                            if (availarleNetwork.DwFlags == 3 || availarleNetwork.DwFlags == 1)
                            {
                                // Adds a separator before each name unless ssid is empty, so names
                                // A then B give A,B. A non-empty ssid passed in gets a comma
                                // before the first new name.
                                if (!string.IsNullOrEmpty(ssid))
                                {
                                    ssid += ",";
                                }
                                 
                                // Copies only the valid prefix of the 32-byte buffer; a length of
                                // 4 copies bytes 0 to 3.
                                byte[] byssid = new byte[availarleNetwork.Dot11Ssid.USSIDLength];
                                Array.Copy(availarleNetwork.Dot11Ssid.UcSSID, 0, byssid, 0, availarleNetwork.Dot11Ssid.USSIDLength);

                                string strssid = System.Text.Encoding.Default.GetString(byssid);

                                // Pure ASCII makes IsTextUTF8 return false, so such names keep the
                                // default-encoding result.
                                if (IsTextUTF8(ref byssid)==true)
                                {
                                    strssid = System.Text.Encoding.GetEncoding("UTF-8").GetString(byssid);
                                }

                                ssid += strssid;
                            }
                        }

                    }
                    return 1;
                }
            }
            catch (Exception ex)
            {
                log.Error("EnumerateAvailarleNetwork Exception", ex);
            }
            finally
            {
                // Runs on every path after the handle opened, including the early returns inside
                // the try.
                WlanFreeMemory(ppInterfaceList);
                WlanCloseHandle(phWlanHandle, IntPtr.Zero);
            }

            return -1;

        }

        /// <summary>
        /// Walks the bytes while encodingBytesCount holds how many continuation bytes are still
        /// owed. A byte with the high bit set and nothing owed must start with 11; the count
        /// becomes 1 plus the number of further leading 1 bits. Returns true only when every
        /// sequence is complete and at least one byte is non-ASCII.
        /// </summary>
        public static bool IsTextUTF8(ref byte[] inputStream)
        {
            int encodingBytesCount = 0;
            bool allTextAreASCIIChars = true;
            for (int i = 0; i < inputStream.Length; i++)
            {
                byte current = inputStream[i];
                // Check if the byte is an ASCII character
                if ((current & (0x80)) == (0x80)) allTextAreASCIIChars = false;
                // First byte
                if (encodingBytesCount == 0)
                {
                    if ((current & (0x80)) != 0)
                    {
                        // If first byte starts with 11
                        if ((current & 0xC0) == 0xC0)
                        {
                            encodingBytesCount = 1;
                            // current is a byte, so shifting drops the top bits. 0xE4 (1110 0100)
                            // becomes 1001 0000, the loop adds one more, and the count ends at 2
                            // for a three-byte sequence; 0xC3 becomes 0000 1100 and its count
                            // stays at 1.
                            current <<= 2;
                            // Figure out how many bytes should follow
                            while ((current & 0x80) == 0x80)
                            {
                                current <<= 1; encodingBytesCount++;
                            }
                        }
                        else return false;
                    }
                }
                else // Following bytes
                {
                    // Bytes that follow should start with 10
                    if ((current & (0xC0)) == 0x80) encodingBytesCount--;
                    else return false;
                }
            }
            // A sequence cut off by the end of the buffer, such as a lone 0xC3, fails here.
            if (encodingBytesCount != 0) return false; 
            // All-ASCII input returns false even though ASCII is valid UTF-8.
            return !allTextAreASCIIChars;
        }

        #region struct
       

        /// <summary>
        /// Reads the native available-network list: a 4-byte item count and a 4-byte index, then
        /// the entries packed one after another from offset 8.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        struct WLAN_AVAILABLE_NETWORK_LIST
        {
            internal uint DwNumrerOfItems;
            internal uint DwIndex;
            internal WLAN_AVAILABLE_NETWORK[] WlanAvailarleNetwork;

            internal WLAN_AVAILABLE_NETWORK_LIST(IntPtr ppAvailarleNetworkList)
            {
                DwNumrerOfItems = (uint)Marshal.ReadInt32(ppAvailarleNetworkList);
                DwIndex = (uint)Marshal.ReadInt32(ppAvailarleNetworkList, 4);

                WlanAvailarleNetwork = new WLAN_AVAILABLE_NETWORK[DwNumrerOfItems];

                for (int i = 0; i < DwNumrerOfItems; i++)
                {
                    int availarleNetworkSzie = Marshal.SizeOf(typeof(WLAN_AVAILABLE_NETWORK));
                    // Entry i starts at base + 8 + i * entry size; entry 2, for example, starts
                    // two entry sizes past offset 8.
                    IntPtr availarleNetworkPtr = new IntPtr(ppAvailarleNetworkList.ToInt64() + i * availarleNetworkSzie + 8);

                    WlanAvailarleNetwork[i] = (WLAN_AVAILABLE_NETWORK)Marshal.PtrToStructure(availarleNetworkPtr, typeof(WLAN_AVAILABLE_NETWORK));
                }
            }
        }

        public struct WLAN_INTERFACE_INFO_LIST
        {
            public int DwNumrerOfItems;
            public int DwIndex;

            public WLAN_INTERFACE_INFO[] InterfaceInfo;

            public WLAN_INTERFACE_INFO_LIST(IntPtr pList)
            {
                DwNumrerOfItems = Marshal.ReadInt32(pList, 0);
                DwIndex = Marshal.ReadInt32(pList, 4);
                InterfaceInfo = new WLAN_INTERFACE_INFO[DwNumrerOfItems];
                for (int index = 0; index < DwNumrerOfItems; ++index)
                {
                    // Each interface entry takes 532 bytes: a 16-byte GUID, 512 bytes for the
                    // 256-char description, and a 4-byte state.
                    IntPtr p = new IntPtr(pList.ToInt64() + (index * 532) + 8);
                    WLAN_INTERFACE_INFO wii = new WLAN_INTERFACE_INFO();
                    wii = (WLAN_INTERFACE_INFO)Marshal.PtrToStructure(p, typeof(WLAN_INTERFACE_INFO));
                    InterfaceInfo[index] = wii;
                }
            }
        }

        #endregion
    }


}
