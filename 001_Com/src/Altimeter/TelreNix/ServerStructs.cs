/*
 * Declares the enums, structs and delegate types used to pass parameters and callback tables
 * across a native interop boundary, for both a client side and a server side. The parameter
 * structs carry device details as fixed-size inline strings. The two callback structs bundle
 * delegates that the marshaller turns into function pointers, which native code uses to call back
 * into managed code. None of the structs sets StructLayout, so each takes C#'s default sequential
 * layout, and its field order and types define the native memory layout and must match the native
 * declarations exactly.
 */
namespace Altimeter.TelreNix
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// This class is only a container: every interop type is nested here, and the types refer to
    /// each other as ServerStructs.X.
    /// </summary>
    internal class ServerStructs
    {
        public enum RG_CLIENT_TYPE_E
        {
            RG_CLIENT_WINDOWS,
            RG_CLIENT_ANDROID,
            RG_CLIENT_IOS,
            RG_CLIENT_MAC
        }

        /// <summary>
        /// Numbering starts at 1, so the other members run from 2 to 6 (RG_CON_RECONNECT_ERROR is
        /// 6) and no member is 0. The login and window state enums also start at 1, while the
        /// remaining enums start at 0.
        /// </summary>
        public enum RG_CON_STATE_E
        {
            RG_CON_CONNECT = 1,
            RG_CON_DISCONNECT_ERROR,
            RG_CON_DISCONNECT_BYCLIENT,
            RG_CON_DISCONNECT_BYSERVER,
            RG_CON_DISCONNECT_OTHER,
            RG_CON_RECONNECT_ERROR
        }

        public enum RG_LOGIN_STATE_E
        {
            RG_LG_SERVER_OFFLINE = 1,
            RG_LG_PASSWORD_ERROR,
            RG_LG_SERVER_REFUSE,
            RG_LG_OTHER
        }

        public enum RG_LOG_LEVEL_E
        {
            RG_LOG_ERROR,
            RG_LOG_WARN,
            RG_LOG_INFO,
            RG_LOG_DEBUG
        }

        public enum RG_MOUSE_EVENT_TYPE_E
        {
            RG_MOUSEEVENT_MOVE,
            RG_MOUSEEVENT_LEFTDOWN,
            RG_MOUSEEVENT_LEFTUP,
            RG_MOUSEEVENT_RIGHTDOWN,
            RG_MOUSEEVENT_RIGHTUP,
            RG_MOUSEEVENT_MIDDLEDOWN,
            RG_MOUSEEVENT_MIDDLEUP,
            RG_MOUSEEVENT_WHEEL
        }

        /// <summary>
        /// Four 32-bit unsigned fields in sequence, 16 bytes in all, passed by value into the
        /// server audio and display callbacks.
        /// </summary>
        public struct RG_SDK_AudioPara
        {
            public uint codeType;
            public uint sampleRate;
            public uint chanel;
            public uint bitRate;
        }

        /// <summary>
        /// Each field marshals as a function pointer. The delegates held here must stay referenced
        /// from managed code for as long as native code may call them, or the garbage collector can
        /// reclaim them.
        /// </summary>
        public struct RG_SDK_ClientFunctionCbs_t
        {
            public ServerStructs._rg_sdk_client_loginReconnect RG_sdk_client_loginReconnect;
            public ServerStructs._rg_sdk_client_msgTransmission RG_sdk_client_msgTransmission;
            public ServerStructs._rg_sdk_client_mouseTouch RG_sdk_client_mouseTouch;
            public ServerStructs._rg_sdk_client_reduceBitrate RG_sdk_client_reduceBitrate;
            public ServerStructs._rg_sdk_client_serverListChange RG_sdk_client_serverListChange;
            public ServerStructs._rg_client_bluetootOperate RG_client_bluetootOperate;
            public ServerStructs._rg_sdk_client_remoteDisconnect RG_sdk_client_remoteDisconnect;
            public ServerStructs._rg_sdk_client_displayDisconnect RG_sdk_client_displayDisconnect;
            public ServerStructs._rg_sdk_logFun RG_sdk_logFun;
        }

        public struct RG_SDK_ClientPara
        {
            public ServerStructs.RG_CLIENT_TYPE_E devType;

            /// <summary>
            /// ByValTStr embeds a fixed character buffer in the struct. With the default ANSI
            /// character set, 0x80 gives 128 bytes, one of them the terminator, so at most 127
            /// characters survive and longer names are cut off.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x80)]
            public string devName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x20)]
            public string devAddress;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x20)]
            public string sysVersion;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x20)]
            public string sysName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x10)]
            public string passWord;
            public ServerStructs.RG_LOG_LEVEL_E log_level;
        }

        /// <summary>
        /// Field order must match the native server callback table slot for slot; moving a field
        /// would make native code call the wrong delegate.
        /// </summary>
        public struct RG_SDK_ServerFunctionCbs_t
        {
            public ServerStructs._rg_sdk_server_netState RG_sdk_server_netState;
            public ServerStructs._rg_sdk_server_resolutionChange RG_sdk_server_resolutionChange;
            public ServerStructs._rg_sdk_server_pictureCapture RG_sdk_server_pictureCapture;
            public ServerStructs._rg_sdk_server_msgTransmission RG_sdk_server_msgTransmission;
            public ServerStructs._rg_sdk_server_passwordShow RG_sdk_server_passwordShow;
            public ServerStructs._rg_sdk_server_remoteConnect RG_sdk_server_remoteConnect;
            public ServerStructs._rg_sdk_server_remoteDisconnect RG_sdk_server_remoteDisconnect;
            public ServerStructs._rg_sdk_server_displayConnect RG_sdk_server_displayConnect;
            public ServerStructs._rg_sdk_server_displayDisconnect RG_sdk_server_displayDisconnect;
            public ServerStructs._rg_sdk_server_displayVideoData RG_sdk_server_displayVideoData;
            public ServerStructs._rg_sdk_server_displayAudioData RG_sdk_server_displayAudioData;
            public ServerStructs._rg_sdk_server_audioVolumChange RG_sdk_server_audioVolumChange;
            public ServerStructs._rg_sdk_server_windowChange RG_sdk_server_windowChange;
            public ServerStructs._rg_sdk_logFun RG_sdk_logFun;
        }

        /// <summary>
        /// The server parameter block mixes fixed string buffers with numeric fields. Its total
        /// size depends on each SizeConst, so changing one shifts every later field that the native
        /// side reads.
        /// </summary>
        public struct RG_SDK_ServerPara
        {
            public ServerStructs.RG_SERVER_TYPE_E devType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x80)]
            public string className;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x80)]
            public string devName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x20)]
            public string devAddress;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x20)]
            public string sysVersion;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x20)]
            public string sysName;
            public uint mediaPort;
            /// <summary>
            /// By default a bool marshals as a 4-byte Win32 BOOL, not as a single byte.
            /// </summary>
            public bool connectAuto;
            public uint maxCount;
            public uint conCount;
            public uint conState;
            /// <summary>
            /// This is the only single-byte field. The int after it is aligned to 4 bytes, which
            /// leaves 3 bytes of padding that the native struct must also have.
            /// </summary>
            public byte airplayState;
            public int enablePwd;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x10)]
            public string passWord;
            public uint pwdCycle;
            public ServerStructs.RG_LOG_LEVEL_E log_level;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x100)]
            public string user_file_path;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 0x100)]
            public string user_log_path;
        }

        public struct RG_SDK_VideoPara
        {
            public uint scene;
            public uint codeType;
            public uint width;
            public uint height;
            public uint frame;
        }

        public enum RG_SERVER_TYPE_E
        {
            RG_SERVER_TYPE_SIM,
            RG_SERVER_TYPE_BOX,
            RG_SERVER_TYPE_TV,
            RG_SERVER_TYPE_WLSPRO,
            RG_SERVER_TYPE_WHITERBROAD
        }

        public enum RG_WND_STATE_E
        {
            RG_WND_OPEN = 1,
            RG_WND_CLOSE,
            RG_WND_MOVE,
            RG_WND_UPDATE
        }

        /// <summary>
        /// The client-side delegates carry no UnmanagedFunctionPointer attribute, so they use the
        /// platform's default calling convention, while the server-side ones below are declared
        /// Cdecl.
        /// </summary>
        public delegate void _rg_client_bluetootOperate(int mode, IntPtr name, IntPtr mac);

        public delegate int _rg_sdk_client_displayDisconnect(ServerStructs.RG_CON_STATE_E type, IntPtr handle, IntPtr user_data);

        public delegate void _rg_sdk_client_loginReconnect(ServerStructs.RG_CON_STATE_E type, IntPtr handle, IntPtr user_data);

        public delegate void _rg_sdk_client_mouseTouch(ServerStructs.RG_MOUSE_EVENT_TYPE_E type, uint x, uint y);

        public delegate void _rg_sdk_client_msgTransmission(IntPtr handle, IntPtr msg, IntPtr user_data);

        public delegate void _rg_sdk_client_reduceBitrate();

        public delegate int _rg_sdk_client_remoteDisconnect(ServerStructs.RG_CON_STATE_E type, IntPtr handle, IntPtr user_data);

        /// <summary>
        /// The server list arrives as a count plus a ref to a RG_SDK_ServerPara, which the
        /// marshaller copies as a single struct.
        /// </summary>
        public delegate void _rg_sdk_client_serverListChange(uint count, ref ServerStructs.RG_SDK_ServerPara serverList);

        /// <summary>
        /// LPStr makes the marshaller build a managed string from the native ANSI char pointer on
        /// each call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _rg_sdk_logFun(uint level, [In, MarshalAs(UnmanagedType.LPStr)] string format);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _rg_sdk_server_audioVolumChange(int volume, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _rg_sdk_server_displayAudioData(IntPtr handle, ServerStructs.RG_SDK_AudioPara audio_para, IntPtr audio_data, uint audio_len, ulong pts, IntPtr user_data);

        /// <summary>
        /// Video and audio parameters arrive by value as copied structs, and the returned IntPtr is
        /// passed back to native code unchanged.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr _rg_sdk_server_displayConnect(IntPtr handle, ServerStructs.RG_SDK_VideoPara video_para, ServerStructs.RG_SDK_AudioPara audio_para, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _rg_sdk_server_displayDisconnect(ServerStructs.RG_CON_STATE_E type, IntPtr handle, IntPtr user_data);

        /// <summary>
        /// Frame data arrives as a raw pointer plus video_len in bytes, with no managed copy made,
        /// so reading it needs Marshal.Copy or unsafe code.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _rg_sdk_server_displayVideoData(IntPtr handle, IntPtr video_data, uint video_len, ulong pts, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _rg_sdk_server_msgTransmission(IntPtr handle, IntPtr msg, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _rg_sdk_server_netState(IntPtr handle, int lag, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _rg_sdk_server_passwordShow(int mode, IntPtr password);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _rg_sdk_server_pictureCapture(IntPtr handle, int value, IntPtr path, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IntPtr _rg_sdk_server_remoteConnect(IntPtr handle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int _rg_sdk_server_remoteDisconnect(ServerStructs.RG_CON_STATE_E type, IntPtr handle, IntPtr user_data);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _rg_sdk_server_resolutionChange(IntPtr handle, uint width, uint height);

        /// <summary>
        /// The window state is a RG_WND_STATE_E, whose values run from 1 (open) to 4 (update).
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void _rg_sdk_server_windowChange(ServerStructs.RG_WND_STATE_E type, IntPtr userData);
    }
}
