/*
 * Hosts a COM ActiveX control inside a Windows Forms AxHost so .NET code can place it on a form,
 * call its methods and receive its events. AxHost creates the control from the class id given to
 * the base constructor. It then calls AttachInterfaces, which stores the control's interface in
 * ocx, and CreateSink, which links an event multicaster to the control's event interface. Each
 * public method forwards to ocx and throws InvalidActiveXStateException while ocx is null. The
 * internal Raise methods pass event arguments on to the public .NET events. Each event-argument
 * class carries one value from the control.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WirelessScreenActiveXLib;

namespace AxWirelessScreenActiveXLib 
{
    /// <summary>
    /// The class id in this attribute and the string passed to the base constructor name the same
    /// control, so both must change together.
    /// </summary>
    [ClsidAttribute("{d7593517-996c-4af8-a39f-c366d25230c1}")]
    [DesignTimeVisible(true) ] 
    [DefaultEvent("ShowPlayWindowEvent")]
    public class AxWirelessScreenActiveX : System.Windows.Forms.AxHost
    {
        /// <summary>
        /// Stays null until AttachInterfaces succeeds, and every wrapper method checks it before
        /// forwarding the call.
        /// </summary>
        private WirelessScreenActiveXLib._DWirelessScreenActiveX ocx = null;
        private AxWirelessScreenActiveXEventMulticaster eventMulticaster;
        /// <summary>
        /// Set by CreateSink so that DetachSink can later break the same connection-point link.
        /// </summary>
        private System.Windows.Forms.AxHost.ConnectionPointCookie cookie;

        public AxWirelessScreenActiveX() : base("d7593517-996c-4af8-a39f-c366d25230c1")
        {
            // Registers AboutBox with AxHost so that the host's about-box request is forwarded to
            // the control.
            SetAboutBoxDelegate(new AboutBoxDelegate(AboutBox));
        }

        public event _DWirelessScreenActiveXEvents_ShowPlayWindowEventEventHandler ShowPlayWindowEvent;
        public event _DWirelessScreenActiveXEvents_RegisterCallBackEventEventHandler RegisterCallBackEvent;
        public event _DWirelessScreenActiveXEvents_OnIconStatusEventHandler OnIconStatus;
        public event _DWirelessScreenActiveXEvents_SendShareWifiResultEventHandler SendShareWifiResult;

        public virtual void AboutBox()
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("AboutBox", ActiveXInvokeKind.MethodInvoke); 
            ocx.AboutBox();
        }

        public virtual bool ShareWifi(bool enableShare, String wifiName, String wifiPassWord)
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("ShareWifi", ActiveXInvokeKind.MethodInvoke); 
             // The result comes straight from the control, and the wrapper adds no checks on the
             // name or password.
             bool shareWifi = ocx.ShareWifi(enableShare, wifiName, wifiPassWord);
             return shareWifi;
        }

        public virtual bool SetAirPlayName(String airPlayName, bool forceSet)
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("SetAirPlayName", ActiveXInvokeKind.MethodInvoke); 
             bool setAirPlayName = ocx.SetAirPlayName(airPlayName, forceSet);
             return setAirPlayName;
        }

        /// <summary>
        /// The string is passed by reference so the control can write the URL back into the
        /// caller's variable. The caller reads the result from that variable after the call.
        /// </summary>
        public virtual void GetQRCodeUrl(ref string qRCodeUrl)
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("GetQRCodeUrl", ActiveXInvokeKind.MethodInvoke); 
            ocx.GetQRCodeUrl(ref qRCodeUrl);
        }

        public virtual void CloseWirelessScreen()
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("CloseWirelessScreen", ActiveXInvokeKind.MethodInvoke); 
            ocx.CloseWirelessScreen();
        }

        public virtual void QuitWirelessScreenActivex()
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("QuitWirelessScreenActivex", ActiveXInvokeKind.MethodInvoke); 
            ocx.QuitWirelessScreenActivex();
        }

        public virtual void MiniWirelessScreen()
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("MiniWirelessScreen", ActiveXInvokeKind.MethodInvoke); 
            ocx.MiniWirelessScreen();
        }

        public virtual bool SetAirPlayRegCode(String regCode)
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("SetAirPlayRegCode", ActiveXInvokeKind.MethodInvoke); 
             bool setAirPlayRegCode = ocx.SetAirPlayRegCode(regCode);
             return setAirPlayRegCode;
        }

        public virtual bool IsRegisterSuccess()
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("IsRegisterSuccess", ActiveXInvokeKind.MethodInvoke); 
             bool isRegisterSuccess = ocx.IsRegisterSuccess();
             return isRegisterSuccess;
        }

        public virtual void RotateVideo(short angle)
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("RotateVideo", ActiveXInvokeKind.MethodInvoke); 
            ocx.RotateVideo(angle);
        }

        public virtual void SetFilterIP(string iPStr)
        {
            if (ocx == null)
                throw new InvalidActiveXStateException("SetFilterIP", ActiveXInvokeKind.MethodInvoke); 
            ocx.SetFilterIP(iPStr);
        }

        /// <summary>
        /// Exceptions are swallowed here. If the link cannot be made, method calls still work, but
        /// none of the four events fire and cookie stays null.
        /// </summary>
        protected override void CreateSink() 
        {
            try {
                eventMulticaster = new AxWirelessScreenActiveXEventMulticaster(this);
                // The multicaster is registered against the control's
                // _DWirelessScreenActiveXEvents interface. The cookie keeps that registration so
                // it can be undone.
                cookie = new System.Windows.Forms.AxHost.ConnectionPointCookie(ocx, eventMulticaster, typeof(WirelessScreenActiveXLib._DWirelessScreenActiveXEvents));
            } catch (System.Exception) {
            }
        }

        /// <summary>
        /// If CreateSink failed, cookie is null and the Disconnect call throws. The empty catch
        /// absorbs that, so detaching never fails.
        /// </summary>
        protected override void DetachSink()
        {
            try {
                cookie.Disconnect();
            } catch(System.Exception) {
            }
        }

        /// <summary>
        /// AxHost calls this once the control exists. If the cast fails, ocx is left null, so later
        /// wrapper calls throw InvalidActiveXStateException rather than a cast error.
        /// </summary>
        protected override void AttachInterfaces() 
        {
            try {
                ocx = (WirelessScreenActiveXLib._DWirelessScreenActiveX) GetOcx();
            } catch(System.Exception) {
            }
        }
        
        /// <summary>
        /// Forwards the event only when at least one handler is subscribed. With no handlers the
        /// event is dropped, and the same holds for the three methods below.
        /// </summary>
        internal void RaiseOnShowPlayWindowEvent(object sender, _DWirelessScreenActiveXEvents_ShowPlayWindowEventEvent e)
        {
            if (ShowPlayWindowEvent != null) 
                ShowPlayWindowEvent(sender, e);
        }
        internal void RaiseOnRegisterCallBackEvent(object sender, _DWirelessScreenActiveXEvents_RegisterCallBackEventEvent e)
        {
            if (RegisterCallBackEvent != null) 
                RegisterCallBackEvent(sender, e);
        }
        internal void RaiseOnOnIconStatus(object sender, _DWirelessScreenActiveXEvents_OnIconStatusEvent e)
        {
            if (OnIconStatus != null) 
                OnIconStatus(sender, e);
        }
        internal void RaiseOnSendShareWifiResult(object sender, _DWirelessScreenActiveXEvents_SendShareWifiResultEvent e)
        {
            if (SendShareWifiResult != null) 
                SendShareWifiResult(sender, e);
        }
    }
    /// <summary>
    /// Carries the single byte the control sends with this event, stored exactly as received.
    /// </summary>
    public class _DWirelessScreenActiveXEvents_ShowPlayWindowEventEvent
    {
        public byte  showType;
        public _DWirelessScreenActiveXEvents_ShowPlayWindowEventEvent(byte showType)
        {
            this.showType = showType;
        }
    }

    /// <summary>
    /// Holds the control's byte flag as received. Zero and non-zero are not turned into a bool
    /// here.
    /// </summary>
    public class _DWirelessScreenActiveXEvents_RegisterCallBackEventEvent
    {
        public byte  isSuccess;
        public _DWirelessScreenActiveXEvents_RegisterCallBackEventEvent(byte isSuccess)
        {
            this.isSuccess = isSuccess;
        }
    }

    /// <summary>
    /// Holds the control's short status value unchanged.
    /// </summary>
    public class _DWirelessScreenActiveXEvents_OnIconStatusEvent
    {
        public short  statue;
        public _DWirelessScreenActiveXEvents_OnIconStatusEvent(short statue)
        {
            this.statue = statue;
        }
    }

    /// <summary>
    /// Holds the control's byte result unchanged.
    /// </summary>
    public class _DWirelessScreenActiveXEvents_SendShareWifiResultEvent
    {
        public byte  result;
        public _DWirelessScreenActiveXEvents_SendShareWifiResultEvent(byte result)
        {
            this.result = result;
        }
    }

    /// <summary>
    /// Each handler type takes the sender and one of the event-argument classes above, matching the
    /// four public events on the host.
    /// </summary>
    public delegate void _DWirelessScreenActiveXEvents_OnIconStatusEventHandler(object sender, _DWirelessScreenActiveXEvents_OnIconStatusEvent e);
    public delegate void _DWirelessScreenActiveXEvents_RegisterCallBackEventEventHandler(object sender, _DWirelessScreenActiveXEvents_RegisterCallBackEventEvent e);
    public delegate void _DWirelessScreenActiveXEvents_SendShareWifiResultEventHandler(object sender, _DWirelessScreenActiveXEvents_SendShareWifiResultEvent e);
    public delegate void _DWirelessScreenActiveXEvents_ShowPlayWindowEventEventHandler(object sender, _DWirelessScreenActiveXEvents_ShowPlayWindowEventEvent e);
}
