/*
 * Connects .NET event handlers to the events of a COM object through its connection point. The
 * first add_ call looks up the connection point and creates the sink list. Each add_ call then
 * advises a new sink helper, stores the returned cookie and the delegate on it, and keeps it in
 * the list. A remove_ call unadvises the first helper holding an equal delegate. When the last
 * helper goes, the connection point is released and both fields are cleared, so the next add_
 * starts over.
 */
#pragma warning disable 1591

namespace WirelessScreenActiveXLib
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    internal sealed partial class _DWirelessScreenActiveXEvents_EventProvider :

_DWirelessScreenActiveXEvents_Event, IDisposable
    {
        /// <summary>
        /// Holds one sink helper per subscription, each advised separately. It is null before the
        /// first add_ call and again after the last remove_ call.
        /// </summary>
        System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means no subscription is active. Every add_ method checks this field to decide
        /// whether to call Init.
        /// </summary>
        IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Set once by the constructor and used by Init each time the connection point has to be
        /// looked up again.
        /// </summary>
        IConnectionPointContainer m_ConnectionPointContainer;

  /// <summary>
  /// Must run before any Advise call. It replaces the sink list, which only happens when
  /// m_ConnectionPoint is null and so no live subscriptions exist.
  /// </summary>
  void Init() 
  {
    IConnectionPoint cp = null;
    // Interface ID of the event interface that the connection point is requested for.
    Guid IID_IDWirelessScreenActiveXEvents = new Guid(
      new byte[] {125, 194, 233, 48, 156, 
      52, 118, 78, 143, 173, 48, 207, 119, 
      234, 219, 250});
    m_ConnectionPointContainer.


FindConnectionPoint( ref IID_IDWirelessScreenActiveXEvents, out cp ) ;
    m_ConnectionPoint = (IConnectionPoint)cp;
    m_aEventSinkHelpers = new System.Collections.ArrayList();
  }

  /// <summary>
  /// Re-adding the same delegate creates a second helper with its own cookie, so it takes two
  /// remove_ calls to detach it fully.
  /// </summary>
  public void add_ShowPlayWindowEvent(_DWirelessScreenActiveXEvents_ShowPlayWindowEventEventHandler Delegate)
  {
    lock (this)
    {
    _DWirelessScreenActiveXEvents_SinkHelper sinkHelper = null;
    int cookie;

    // Lazy setup: the connection point is looked up on the first subscription, or again after the
    // previous one was released.
    if (m_ConnectionPoint == null) 
    {
      Init();
    }

    sinkHelper = new _DWirelessScreenActiveXEvents_SinkHelper();
    cookie = 0;
    // The cookie from Advise is the only handle Unadvise accepts later, so it is stored on the
    // helper.
    m_ConnectionPoint.Advise(sinkHelper, out cookie);
    sinkHelper.m_dwCookie = cookie;
    sinkHelper.m_ShowPlayWindowEventDelegate = Delegate;
    m_aEventSinkHelpers.Add(sinkHelper);
    }
  }

  /// <summary>
  /// Matches by delegate equality on this event's own field, so helpers made for other events are
  /// skipped. An unknown delegate or a null list leaves everything unchanged.
  /// </summary>
  public void remove_ShowPlayWindowEvent(_DWirelessScreenActiveXEvents_ShowPlayWindowEventEventHandler Delegate)
  {
    lock (this)
    {
    int i, count;
    
    if (m_aEventSinkHelpers != null)
    {
      count = m_aEventSinkHelpers.Count;
      for (i = 0; i < count; i++)
      {
        _DWirelessScreenActiveXEvents_SinkHelper sinkHelper = 
(_DWirelessScreenActiveXEvents_SinkHelper)m_aEventSinkHelpers[i];
        if (sinkHelper.m_ShowPlayWindowEventDelegate != null && 
sinkHelper.m_ShowPlayWindowEventDelegate.Equals(Delegate))
        {
          m_aEventSinkHelpers.RemoveAt(i);
          m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
          // count was read before RemoveAt. With two helpers, count is 2 and the connection point
          // stays open. When the only remaining helper is removed, count is 1 and the COM
          // reference is released.
          if (count == 1)
          {
            Marshal.ReleaseComObject(m_ConnectionPoint);
            m_ConnectionPoint = null;
            m_aEventSinkHelpers = null;
          }
          // Stops after the first match. Continuing would also index past the shortened list,
          // whose length no longer equals count.
          break;
        }
      }
    }
    }
  }

  /// <summary>
  /// Same scheme as add_ShowPlayWindowEvent, storing the delegate in the RegisterCallBackEvent
  /// field.
  /// </summary>
  public void add_RegisterCallBackEvent(_DWirelessScreenActiveXEvents_RegisterCallBackEventEventHandler Delegate)
  {
    lock (this)
    {
    _DWirelessScreenActiveXEvents_SinkHelper sinkHelper = null;
    int cookie;

    if (m_ConnectionPoint == null) 
    {
      Init();
    }

    sinkHelper = new _DWirelessScreenActiveXEvents_SinkHelper();
    cookie = 0;
    m_ConnectionPoint.Advise(sinkHelper, out cookie);
    sinkHelper.m_dwCookie = cookie;
    sinkHelper.m_RegisterCallBackEventDelegate = Delegate;
    m_aEventSinkHelpers.Add(sinkHelper);
    }
  }

  /// <summary>
  /// Same removal and release rules as remove_ShowPlayWindowEvent, matched on the
  /// RegisterCallBackEvent field.
  /// </summary>
  public void remove_RegisterCallBackEvent(_DWirelessScreenActiveXEvents_RegisterCallBackEventEventHandler Delegate)
  {
    lock (this)
    {
    int i, count;
    
    if (m_aEventSinkHelpers != null)
    {
      count = m_aEventSinkHelpers.Count;
      for (i = 0; i < count; i++)
      {
        _DWirelessScreenActiveXEvents_SinkHelper sinkHelper = 
(_DWirelessScreenActiveXEvents_SinkHelper)m_aEventSinkHelpers[i];
        if (sinkHelper.m_RegisterCallBackEventDelegate != null && 
sinkHelper.m_RegisterCallBackEventDelegate.Equals(Delegate))
        {
          m_aEventSinkHelpers.RemoveAt(i);
          m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
          if (count == 1)
          {
            Marshal.ReleaseComObject(m_ConnectionPoint);
            m_ConnectionPoint = null;
            m_aEventSinkHelpers = null;
          }
          break;
        }
      }
    }
    }
  }

  /// <summary>
  /// Same scheme as the other add_ methods, using the OnIconStatus field.
  /// </summary>
  public void add_OnIconStatus(_DWirelessScreenActiveXEvents_OnIconStatusEventHandler Delegate)
  {
    lock (this)
    {
    _DWirelessScreenActiveXEvents_SinkHelper sinkHelper = null;
    int cookie;

    if (m_ConnectionPoint == null) 
    {
      Init();
    }

    sinkHelper = new _DWirelessScreenActiveXEvents_SinkHelper();
    cookie = 0;
    m_ConnectionPoint.Advise(sinkHelper, out cookie);
    sinkHelper.m_dwCookie = cookie;
    sinkHelper.m_OnIconStatusDelegate = Delegate;
    m_aEventSinkHelpers.Add(sinkHelper);
    }
  }

  public void remove_OnIconStatus(_DWirelessScreenActiveXEvents_OnIconStatusEventHandler Delegate)
  {
    lock (this)
    {
    int i, count;
    
    if (m_aEventSinkHelpers != null)
    {
      count = m_aEventSinkHelpers.Count;
      for (i = 0; i < count; i++)
      {
        _DWirelessScreenActiveXEvents_SinkHelper sinkHelper = 
(_DWirelessScreenActiveXEvents_SinkHelper)m_aEventSinkHelpers[i];
        if (sinkHelper.m_OnIconStatusDelegate != null && 
sinkHelper.m_OnIconStatusDelegate.Equals(Delegate))
        {
          m_aEventSinkHelpers.RemoveAt(i);
          m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
          if (count == 1)
          {
            Marshal.ReleaseComObject(m_ConnectionPoint);
            m_ConnectionPoint = null;
            m_aEventSinkHelpers = null;
          }
          break;
        }
      }
    }
    }
  }

  /// <summary>
  /// Same scheme, using the SendShareWifiResult field.
  /// </summary>
  public void add_SendShareWifiResult(_DWirelessScreenActiveXEvents_SendShareWifiResultEventHandler Delegate)
  {
    lock (this)
    {
    _DWirelessScreenActiveXEvents_SinkHelper sinkHelper = null;
    int cookie;

    if (m_ConnectionPoint == null) 
    {
      Init();
    }

    sinkHelper = new _DWirelessScreenActiveXEvents_SinkHelper();
    cookie = 0;
    m_ConnectionPoint.Advise(sinkHelper, out cookie);
    sinkHelper.m_dwCookie = cookie;
    sinkHelper.m_SendShareWifiResultDelegate = Delegate;
    m_aEventSinkHelpers.Add(sinkHelper);
    }
  }

  public void remove_SendShareWifiResult(_DWirelessScreenActiveXEvents_SendShareWifiResultEventHandler Delegate)
  {
    lock (this)
    {
    int i, count;
    
    if (m_aEventSinkHelpers != null)
    {
      count = m_aEventSinkHelpers.Count;
      for (i = 0; i < count; i++)
      {
        _DWirelessScreenActiveXEvents_SinkHelper sinkHelper = 
(_DWirelessScreenActiveXEvents_SinkHelper)m_aEventSinkHelpers[i];
        if (sinkHelper.m_SendShareWifiResultDelegate != null && 
sinkHelper.m_SendShareWifiResultDelegate.Equals(Delegate))
        {
          m_aEventSinkHelpers.RemoveAt(i);
          m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
          if (count == 1)
          {
            Marshal.ReleaseComObject(m_ConnectionPoint);
            m_ConnectionPoint = null;
            m_aEventSinkHelpers = null;
          }
          break;
        }
      }
    }
    }
  }

    /// <summary>
    /// Only casts the container. A container object without IConnectionPointContainer fails here,
    /// before any subscription exists.
    /// </summary>
    public _DWirelessScreenActiveXEvents_EventProvider(object container) 
    {
      m_ConnectionPointContainer = (IConnectionPointContainer) container;
    }

    /// <summary>
    /// Calls Release and then suppresses finalization, so the cleanup is not repeated by a
    /// finalizer.
    /// </summary>
    public void Dispose()
    {
      Release();
      GC.SuppressFinalize(this);
    }
 }
}
