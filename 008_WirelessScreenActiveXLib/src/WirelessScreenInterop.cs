/*
 * Declares the managed view of a COM control reached through IDispatch: a method interface, an
 * event interface, one delegate type per event, a sink class and a creatable class. Calls made on
 * WirelessScreenActiveXClass have no managed body and are dispatched to the COM object by the
 * DispId on each method. Events go the other way: the COM object calls the sink's methods, and
 * each one forwards to the delegate stored in the matching public field. A delegate must be stored
 * in the sink before its event fires, because an event whose field is still null is dropped.
 */
namespace WirelessScreenActiveXLib {
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    // Dispatch interface for WirelessScreenActiveX Control
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    [Guid("61F4F4CF-C1D9-4695-95FC-F7B366A029D8")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _DWirelessScreenActiveX
    {
        /// <summary>
        /// -552 is the standard OLE dispatch id for a control's about box, so hosts that look for
        /// that id find this method.
        /// </summary>
        [DispId(-552)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void AboutBox();
        
        /// <summary>
        /// Both strings cross as BSTRs and the bool result comes back through IDispatch. The C#
        /// declaration puts no limits on the name or password values.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        bool ShareWifi(
            bool enableShare, 
            [MarshalAs(UnmanagedType.BStr)] string wifiName, 
            [MarshalAs(UnmanagedType.BStr)] string wifiPassWord);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        bool SetAirPlayName(
            [MarshalAs(UnmanagedType.BStr)] string airPlayName, 
            bool forceSet);

        /// <summary>
        /// The string is passed by reference, so the control can write its value back into the
        /// caller's variable. The caller reads the QR code URL from that variable, because the
        /// method itself returns nothing.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void GetQRCodeUrl([MarshalAs(UnmanagedType.BStr)] ref string QRCodeUrl);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void CloseWirelessScreen();

        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void QuitWirelessScreenActivex();

        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void MiniWirelessScreen();

        [DispId(7)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        bool SetAirPlayRegCode([MarshalAs(UnmanagedType.BStr)] string regCode);

        [DispId(8)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        bool IsRegisterSuccess();

        /// <summary>
        /// The angle crosses as a 16-bit signed value. Nothing here limits its range or sets its
        /// units.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void RotateVideo(short angle);

        [DispId(10)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void SetFilterIP([MarshalAs(UnmanagedType.BStr)] string IPStr);
    }
    
    // Event interface for WirelessScreenActiveX Control
    [ComImport()]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("30E9C27D-349C-4E76-8FAD-30CF77EADBFA")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable)]
    public interface _DWirelessScreenActiveXEvents
    {
        /// <summary>
        /// Event dispids are numbered apart from the method dispids, so event 1 and method 1 do not
        /// clash.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void ShowPlayWindowEvent(byte showType);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void RegisterCallBackEvent(byte isSuccess);

        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void OnIconStatus(short statue);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        void SendShareWifiResult(byte result);
    }

    /// <summary>
    /// Each delegate has the same parameter list as one event method, so the sink can pass the
    /// argument through unchanged. ComVisible(false) keeps these types out of what COM clients see.
    /// </summary>
    [ComVisible(false)]
    public delegate void _DWirelessScreenActiveXEvents_ShowPlayWindowEventEventHandler(
        byte showType);

    [ComVisible(false)]
    public delegate void _DWirelessScreenActiveXEvents_RegisterCallBackEventEventHandler(
        byte isSuccess);

    [ComVisible(false)]
    public delegate void _DWirelessScreenActiveXEvents_OnIconStatusEventHandler(
        short statue);

    [ComVisible(false)]
    public delegate void _DWirelessScreenActiveXEvents_SendShareWifiResultEventHandler(
        byte result);

    /// <summary>
    /// The sink implements the event interface so the COM object can call it. FHidden marks it as a
    /// type for plumbing rather than for direct use, and ClassInterface None means COM sees only
    /// the listed interface.
    /// </summary>
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _DWirelessScreenActiveXEvents_SinkHelper : _DWirelessScreenActiveXEvents
    {
        /// <summary>
        /// These four fields are public so that code registering for events can store or combine
        /// handlers directly; a null field means nobody is listening.
        /// </summary>
        public _DWirelessScreenActiveXEvents_ShowPlayWindowEventEventHandler m_ShowPlayWindowEventDelegate;

        public _DWirelessScreenActiveXEvents_RegisterCallBackEventEventHandler m_RegisterCallBackEventDelegate;

        public _DWirelessScreenActiveXEvents_OnIconStatusEventHandler m_OnIconStatusDelegate;

        public _DWirelessScreenActiveXEvents_SendShareWifiResultEventHandler m_SendShareWifiResultDelegate;

        /// <summary>
        /// Starts at 0 and is public, so whoever connects this sink can record a value in it next
        /// to the handlers.
        /// </summary>
        public int m_dwCookie;

        public void ShowPlayWindowEvent(byte showType)
        {
            // Without this null check, an event arriving before a handler is set would throw
            // NullReferenceException inside the COM callback; with it the event is silently
            // ignored.
            if ((this.m_ShowPlayWindowEventDelegate != null))
            {
                this.m_ShowPlayWindowEventDelegate(showType);
            }
        }

        public void RegisterCallBackEvent(byte isSuccess)
        {
            if ((this.m_RegisterCallBackEventDelegate != null))
            {
                this.m_RegisterCallBackEventDelegate(isSuccess);
            }
        }

        public void OnIconStatus(short statue)
        {
            if ((this.m_OnIconStatusDelegate != null))
            {
                this.m_OnIconStatusDelegate(statue);
            }
        }

        /// <summary>
        /// Like the other three forwarders, this one passes the byte result through untouched. What
        /// each value means is up to the control.
        /// </summary>
        public void SendShareWifiResult(byte result)
        {
            if ((this.m_SendShareWifiResultDelegate != null))
            {
                this.m_SendShareWifiResultDelegate(result);
            }
        }

        /// <summary>
        /// Internal, so only code in this assembly can create a sink. It starts with the cookie at
        /// zero and with no handlers, so every event is ignored until a delegate is assigned.
        /// </summary>
        internal _DWirelessScreenActiveXEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_ShowPlayWindowEventDelegate = null;
            this.m_RegisterCallBackEventDelegate = null;
            this.m_OnIconStatusDelegate = null;
            this.m_SendShareWifiResultDelegate = null;
        }
    }

    // WirelessScreenActiveX Control
    [ComSourceInterfaces("WirelessScreenActiveXLib._DWirelessScreenActiveXEvents\0\0")]
    [Guid("D7593517-996C-4AF8-A39F-C366D25230C1")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport()]
    public partial class WirelessScreenActiveXClass : _DWirelessScreenActiveX,
        WirelessScreenActiveX, _DWirelessScreenActiveXEvents_Event
    {
        // Methods
        [DispId(-552)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void AboutBox();
        
        /// <summary>
        /// The class is ComImport and every method is extern, so none has a managed body. Each call
        /// is sent to the COM object created from the class GUID, using the same DispId as in the
        /// dispatch interface.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern bool ShareWifi(
            bool enableShare, 
            [MarshalAs(UnmanagedType.BStr)] string wifiName, 
            [MarshalAs(UnmanagedType.BStr)] string wifiPassWord);

        [DispId(2)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern bool SetAirPlayName(
            [MarshalAs(UnmanagedType.BStr)] string airPlayName, 
            bool forceSet);

        /// <summary>
        /// As in the interface, the ref string is the output channel: pass a variable and read the
        /// URL from it afterwards.
        /// </summary>
        [DispId(3)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void GetQRCodeUrl([MarshalAs(UnmanagedType.BStr)] ref string QRCodeUrl);

        [DispId(4)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void CloseWirelessScreen();

        [DispId(5)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void QuitWirelessScreenActivex();

        [DispId(6)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void MiniWirelessScreen();

        [DispId(7)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern bool SetAirPlayRegCode([MarshalAs(UnmanagedType.BStr)] string regCode);

        [DispId(8)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern bool IsRegisterSuccess();

        [DispId(9)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void RotateVideo(short angle);

        /// <summary>
        /// This is the last dispatched method. The IP text is passed as a BSTR without any managed
        /// check of its format.
        /// </summary>
        [DispId(10)]
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        public virtual extern void SetFilterIP([MarshalAs(UnmanagedType.BStr)] string IPStr);
    }
}
