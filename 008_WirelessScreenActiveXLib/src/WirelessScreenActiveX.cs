/*
 * Managed COM interop glue for the wireless screen ActiveX control's events. The event interface
 * declares four events, and the coclass interface joins them with the control's dispatch
 * interface, so one object gives both its methods and its events. The provider implements each
 * event explicitly and forwards every subscribe or unsubscribe to its add_ or remove_ method.
 * Release, run by Dispose or the finalizer, undoes every subscription still held and lets go of
 * the connection point.
 */
namespace WirelessScreenActiveXLib
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The managed event side of the control's source interface: each += advises one sink on the
    /// control's connection point through _DWirelessScreenActiveXEvents_EventProvider.
    /// </summary>
    [ComEventInterface(typeof(_DWirelessScreenActiveXEvents), typeof(_DWirelessScreenActiveXEvents_EventProvider))]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ComVisible(false)]
    public interface _DWirelessScreenActiveXEvents_Event
    {
        /// <summary>
        /// Each event here has a same-named event on WirelessScreenActiveXClass and an explicit
        /// implementation on the provider, so a rename or signature change must be made in all
        /// three places.
        /// </summary>
        event _DWirelessScreenActiveXEvents_ShowPlayWindowEventEventHandler ShowPlayWindowEvent;

        event _DWirelessScreenActiveXEvents_RegisterCallBackEventEventHandler RegisterCallBackEvent;

        event _DWirelessScreenActiveXEvents_OnIconStatusEventHandler OnIconStatus;

        event _DWirelessScreenActiveXEvents_SendShareWifiResultEventHandler SendShareWifiResult;
    }

    /// <summary>
    /// The coclass interface: new WirelessScreenActiveX() creates WirelessScreenActiveXClass.
    /// </summary>
    [ComImport()]
    [Guid("61F4F4CF-C1D9-4695-95FC-F7B366A029D8")]
    [CoClass(typeof(WirelessScreenActiveXClass))]
    public interface WirelessScreenActiveX : _DWirelessScreenActiveX, _DWirelessScreenActiveXEvents_Event
    {
    }

    public partial class WirelessScreenActiveXClass
    {
        /// <summary>
        /// Declared extern, so C# gives no body; the handler type must stay identical to the event
        /// of the same name in _DWirelessScreenActiveXEvents_Event.
        /// </summary>
        public virtual extern event _DWirelessScreenActiveXEvents_ShowPlayWindowEventEventHandler ShowPlayWindowEvent;

        public virtual extern event _DWirelessScreenActiveXEvents_RegisterCallBackEventEventHandler RegisterCallBackEvent;

        public virtual extern event _DWirelessScreenActiveXEvents_OnIconStatusEventHandler OnIconStatus;

        public virtual extern event _DWirelessScreenActiveXEvents_SendShareWifiResultEventHandler SendShareWifiResult;
    }

    internal sealed partial class _DWirelessScreenActiveXEvents_EventProvider
    {
        /// <summary>
        /// Implemented explicitly, so the event can only be reached through the
        /// _DWirelessScreenActiveXEvents_Event interface, which is the interface named in the
        /// ComEventInterface attribute.
        /// </summary>
        event _DWirelessScreenActiveXEvents_ShowPlayWindowEventEventHandler _DWirelessScreenActiveXEvents_Event.ShowPlayWindowEvent
        {
            add { add_ShowPlayWindowEvent(value); }
            remove { remove_ShowPlayWindowEvent(value); }
        }

        event _DWirelessScreenActiveXEvents_RegisterCallBackEventEventHandler _DWirelessScreenActiveXEvents_Event.RegisterCallBackEvent
        {
            add { add_RegisterCallBackEvent(value); }
            remove { remove_RegisterCallBackEvent(value); }
        }

        event _DWirelessScreenActiveXEvents_OnIconStatusEventHandler _DWirelessScreenActiveXEvents_Event.OnIconStatus
        {
            add { add_OnIconStatus(value); }
            remove { remove_OnIconStatus(value); }
        }

        event _DWirelessScreenActiveXEvents_SendShareWifiResultEventHandler _DWirelessScreenActiveXEvents_Event.SendShareWifiResult
        {
            add { add_SendShareWifiResult(value); }
            remove { remove_SendShareWifiResult(value); }
        }

        /// <summary>
        /// Unadvises every sink still listed and releases the connection point; Dispose runs it
        /// at once, the finalizer when the provider is collected undisposed. A control already
        /// gone makes Unadvise throw, which is ignored.
        /// </summary>
        void Release()
        {
            // Held for the whole teardown, so when Dispose and then the finalizer both call
            // Release, the second call sees either the full sink list or the nulls set at the end.
            lock (this)
            {
                try
                {
                    // Null after an earlier Release, because the field is cleared below, so a
                    // repeated call skips straight to clearing the fields.
                    if (m_ConnectionPoint != null)
                    {
                        foreach (_DWirelessScreenActiveXEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
                        {
                            // The cookie is the one Advise returned for this sink, so unadvising
                            // by it removes only that sink.
                            m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        }
                        // Released only after every cookie is unadvised, because each Unadvise
                        // call goes through this connection point.
                        Marshal.ReleaseComObject(m_ConnectionPoint);
                    }
                }
                catch (Exception)
                {
                }
                // Cleared even when the try block failed part way, so a second Release has nothing
                // left to unadvise or release.
                m_ConnectionPoint = null;
                m_aEventSinkHelpers = null;
            }
        }

        ~_DWirelessScreenActiveXEvents_EventProvider()
        {
            Release();
        }
    }
}
