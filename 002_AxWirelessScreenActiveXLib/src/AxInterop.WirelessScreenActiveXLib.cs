/*
 * Receives calls from the COM control through its event interface and turns each into a .NET event
 * on the owning wrapper: every handler wraps its one argument in an event-args object and passes
 * it to the parent's matching Raise method, with the parent as sender.
 */
using System.Runtime.InteropServices;

namespace AxWirelessScreenActiveXLib
{
    /// <summary>
    /// With ClassInterfaceType.None, COM sees no generated class interface, so callers reach this
    /// object only through the implemented event interface.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class AxWirelessScreenActiveXEventMulticaster :
        WirelessScreenActiveXLib._DWirelessScreenActiveXEvents
    {
        /// <summary>
        /// Set once by the constructor and dereferenced by every handler, so it must not be null.
        /// </summary>
        private AxWirelessScreenActiveX parent;

        public AxWirelessScreenActiveXEventMulticaster(AxWirelessScreenActiveX parent)
        {
            this.parent = parent;
        }
    
        public virtual void ShowPlayWindowEvent(byte showType)
        {
            _DWirelessScreenActiveXEvents_ShowPlayWindowEventEvent e = new _DWirelessScreenActiveXEvents_ShowPlayWindowEventEvent(showType);
            parent.RaiseOnShowPlayWindowEvent(parent, e);
        }
        
        public virtual void RegisterCallBackEvent(byte isSuccess)
        {
            _DWirelessScreenActiveXEvents_RegisterCallBackEventEvent e = new _DWirelessScreenActiveXEvents_RegisterCallBackEventEvent(isSuccess);
            parent.RaiseOnRegisterCallBackEvent(parent, e);
        }
        
        /// <summary>
        /// The argument is forwarded unchanged; no value is checked here.
        /// </summary>
        public virtual void OnIconStatus(short statue)
        {
            _DWirelessScreenActiveXEvents_OnIconStatusEvent e = new _DWirelessScreenActiveXEvents_OnIconStatusEvent(statue);
            parent.RaiseOnOnIconStatus(parent, e);
        }
        
        public virtual void SendShareWifiResult(byte result)
        {
            _DWirelessScreenActiveXEvents_SendShareWifiResultEvent e = new _DWirelessScreenActiveXEvents_SendShareWifiResultEvent(result);
            parent.RaiseOnSendShareWifiResult(parent, e);
        }
    }
}
