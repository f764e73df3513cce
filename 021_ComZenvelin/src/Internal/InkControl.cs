/*
 * Draws and collects ink on a WPF content control that hosts an InkPresenter and a DynamicRenderer
 * stylus plug-in. Mouse and stylus input passes through class-level down/up handlers and the move
 * overrides into a per-device point map (inputObject). On release those points become a CsStroke
 * that is added to the presenter and raised through StrokeCollected. While the pen writes, a timer
 * restarted by pen movement fires OnStylusStop once the pen has been nearly still for
 * SmartPenRegionTime milliseconds; a handler that marks that event handled switches the control
 * into shape recognition, where moves are reported as ShapeRecognizedMoveEvent deltas until the
 * pen lifts. Separately, a TCP client on the loopback address exchanges JSON commands with a
 * writing-acceleration service: a query reply turns IsSupportTurbo on, pen down sends a start
 * command with screen-scaled coordinates, pen up sends an end command, and a background thread
 * sends keep-alives while a stroke is active.
 */
using log4net;
using MateLuncher.Communication;
using MateLuncher.Communication.Models;
using MateLuncher.Data;
using MateLuncher.Data.Common;
using MateLuncher.Data.Screen;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.Internal.Event;
using Com.Zenvelin.Internal.Ink;
using Com.Zenvelin.Internal.Utils;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using TalteNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Com.Zenvelin.Constant;

namespace Com.Zenvelin.Internal
{
    /// <summary>
    /// Per-stroke state (inputObject, driveID, timer, isInShapeRecognition) is shared between the
    /// input handlers and Timer_Tick. Timer_Tick reads inputObject under a lock and routes its
    /// handler and turbo calls through Dispatcher.Invoke.
    /// </summary>
    public class InkControl : ContentControl
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Of these values, only PPTAddIn changes behaviour in this class: on stylus up it keeps
        /// the two-touch gesture state and raises PPTModeDeviceUpEvent.
        /// </summary>
        public enum AppTypeEnum
        {
            MateLuncher,
            Altimeter,
            PPTAddIn,
            UClass,
            Demo,
            Other,
            /// <summary>
            /// The whiteboard behind a slide show (010 and 006 write PPT for the add-in).
            /// </summary>
            InkBackground,
            /// <summary>
            /// An alias with the same underlying value, so every comparison against PPTAddIn also
            /// matches PPT.
            /// </summary>
            PPT = PPTAddIn
        }

        /// <summary>
        /// Inputs to TimerStatusChange. It treats MouseDown and StylusDown alike (restart the
        /// smart-pen timer) and MouseUp and StylusUp alike (end the smart-pen run).
        /// </summary>
        private enum DeviceStatusChangeEnum
        {
            MouseDown,
            MouseUp,
            MouseMove,
            StylusDown,
            StylusUp,
            StylusMove
        }


        #region DependencyProperty

        /// <summary>
        /// Defaults to true. When false, a stylus down skips every two-touch and tap check in
        /// _OnDeviceDown and always starts ink.
        /// </summary>
        public static readonly DependencyProperty EnableGestureProperty
                    = DependencyProperty.Register("EnableGesture", typeof(bool), typeof(InkControl), new PropertyMetadata(true, OnEnableGestureChanged));
        /// <summary>
        /// Defaults to false. Its change callback opens a fresh TCP client when it turns on and
        /// closes the client when it turns off.
        /// </summary>
        public static readonly DependencyProperty EnableTurboProperty
                    = DependencyProperty.Register("EnableTurbo", typeof(bool), typeof(InkControl), new PropertyMetadata(false, OnEnableTurboChanged));
        /// <summary>
        /// Set to true when the service answers a query. It is forwarded to the DynamicRenderer and
        /// also switches the offsetX and offsetY point shift on.
        /// </summary>
        public static readonly DependencyProperty IsSupportTurboProperty
                    = DependencyProperty.Register("IsSupportTurbo", typeof(bool), typeof(InkControl), new PropertyMetadata(false, OnIsSupportTurboChanged));
        /// <summary>
        /// Registered under the name OnSmartPenMode, matching the CLR wrapper below. In the
        /// constructor it is bound to the global one-stroke switch.
        /// </summary>
        public static readonly DependencyProperty StartSmartPenModeProperty
                    = DependencyProperty.Register("OnSmartPenMode", typeof(bool), typeof(InkControl), new PropertyMetadata(false, OnSmartPenModeChanged));
        /// <summary>
        /// Delay in milliseconds before a still pen fires Timer_Tick. TimerStatusChange raises any
        /// value below 300 back to 300, so the default is also the minimum.
        /// </summary>
        public static readonly DependencyProperty SmartPenRegionTimeProperty
                    = DependencyProperty.Register("SmartPenRegionTime", typeof(double), typeof(InkControl), new PropertyMetadata(300.0));
        /// <summary>
        /// Length threshold compared with the summed length of the last five segments of the
        /// tracked stroke. Above it, the smart-pen timer restarts.
        /// </summary>
        public static readonly DependencyProperty InkAnalyzerThresholdProperty
                    = DependencyProperty.Register("InkAnalyzerThreshold", typeof(double), typeof(InkControl), new PropertyMetadata(0.5));
        public static readonly DependencyProperty TurboPortNameProperty
                    = DependencyProperty.Register("TurboPortName", typeof(string), typeof(InkControl), new PropertyMetadata("COM1"));
        /// <summary>
        /// Defaults to 1. It is copied into DefaultDrawingAttributes.PenCount, which caps how many
        /// devices InkStylusDown lets write at once.
        /// </summary>
        public static readonly DependencyProperty PenMaxCountProperty
                    = DependencyProperty.Register("PenMaxCount", typeof(int), typeof(InkControl), new PropertyMetadata(1, OnPenMaxCountChanged));

        /// <summary>
        /// Class handlers run for every instance. The up handlers pass handledEventsToo = true, so
        /// a stroke is still finished when some element has already marked the up event handled.
        /// The down handlers do not pass it, so a handled down never starts a stroke.
        /// </summary>
        static InkControl()
        {
            Type type = typeof(InkControl);
            EventManager.RegisterClassHandler(type, Stylus.StylusDownEvent, new StylusDownEventHandler(_OnDeviceDown<StylusDownEventArgs>));
            EventManager.RegisterClassHandler(type, Mouse.MouseDownEvent, new MouseButtonEventHandler(_OnDeviceDown<MouseButtonEventArgs>));
            EventManager.RegisterClassHandler(type, Stylus.StylusUpEvent, new StylusEventHandler(_OnDeviceUp<StylusEventArgs>), true);
            EventManager.RegisterClassHandler(type, Mouse.MouseUpEvent, new MouseButtonEventHandler(_OnDeviceUp<MouseButtonEventArgs>), true);
            // Clipping defaults to on, so ink and the renderer's live visuals stay inside the
            // control's bounds.
            ClipToBoundsProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(true));
        }

        /// <summary>
        /// The DynamicRenderer is created in the constructor, so it exists by the time any value is
        /// set on this property.
        /// </summary>
        private static void OnIsSupportTurboChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl control)
            {
                control.DynamicRenderer.IsSupportTurbo = (bool)e.NewValue;
            }
        }

        /// <summary>
        /// A plain CLR property rather than a dependency property, so it cannot be bound. It is
        /// read only in _OnDeviceUp.
        /// </summary>
        public AppTypeEnum AppType { get; set; }


        public bool EnableGesture
        {
            get
            {
                return (bool)GetValue(EnableGestureProperty);
            }
            set
            {
                SetValue(EnableGestureProperty, value);
            }
        }
        public bool EnableTurbo
        {
            get
            {
                return (bool)GetValue(EnableTurboProperty);
            }
            set
            {
                SetValue(EnableTurboProperty, value);
            }
        }
        public bool IsSupportTurbo
        {
            get
            {
                return (bool)GetValue(IsSupportTurboProperty);
            }
            set
            {
                SetValue(IsSupportTurboProperty, value);
            }
        }
        public bool OnSmartPenMode
        {
            get
            { return (bool)GetValue(StartSmartPenModeProperty); }
            set
            { SetValue(StartSmartPenModeProperty, value); }
        }
        public double SmartPenRegionTime
        {
            get
            {
                return (double)GetValue(SmartPenRegionTimeProperty);
            }

            set
            {
                SetValue(SmartPenRegionTimeProperty, value);
            }
        }

        public double InkAnalyzerThreshold
        {
            get
            {
                return (double)GetValue(InkAnalyzerThresholdProperty);
            }

            set
            {
                SetValue(InkAnalyzerThresholdProperty, value);
            }
        }

        public string TurboPortName
        {
            get { return (string)GetValue(TurboPortNameProperty); }
            set { SetValue(TurboPortNameProperty, value); }
        }

        public int PenMaxCount { get => (int)GetValue(PenMaxCountProperty); set => SetValue(PenMaxCountProperty, value); }

        /// <summary>
        /// DefaultDrawingAttributes is assigned in the constructor, so it is non-null here.
        /// Assigning a new DefaultDrawingAttributes later does not reapply PenMaxCount.
        /// </summary>
        private static void OnPenMaxCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl control)
            {
                control.DefaultDrawingAttributes.PenCount = (int)e.NewValue;
            }

        }

        /// <summary>
        /// Only logs the change. The smart-pen logic reads OnSmartPenMode directly in
        /// TimerStatusChange, RecognizedShapeMove and ClearSmartPenMode.
        /// </summary>
        private static void OnSmartPenModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl control)
            {
                if ((bool)e.NewValue)
                {
                    control.log.Info("开启智能笔模式");
                }
                else
                {
                    control.log.Info("停止智能笔模式");
                }
            }
        }

        /// <summary>
        /// Only logs the change. _OnDeviceDown reads EnableGesture on each stylus down.
        /// </summary>
        private static void OnEnableGestureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl control)
            {
                if ((bool)e.NewValue)
                {
                    control.log.Info("开启手势识别...");
                }
                else
                {
                    control.log.Info("关闭手势识别...");
                }
            }
        }

        /// <summary>
        /// Both branches return at once. SetPenTurboEnable connects on the thread pool, so the
        /// client is not connected yet when the log line runs.
        /// </summary>
        private static void OnEnableTurboChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is InkControl control)
            {
                if ((bool)e.NewValue)
                {
                    control.SetPenTurboEnable();
                    control.log.Info("PenTurbo_开启书写加速");
                }
                else
                {
                    control.SetPenTurboDisable();
                    control.log.Info("PenTurbo_关闭书写加速");
                }
            }
        }
        #endregion

        #region
        /// <summary>
        /// Assigning a new renderer only stores it. The StylusPlugIns registration and
        /// AttachVisuals done in the constructor stay bound to the first instance.
        /// </summary>
        private DynamicRenderer _dynamicRenderer = null;
        public DynamicRenderer DynamicRenderer { get => _dynamicRenderer;
            set
            {
                if (_dynamicRenderer != value)
                {
                    _dynamicRenderer = value;
                }
            }
        }


        private PenDrawingAttributes _defaultDrawingAttributes = null;
        /// <summary>
        /// The setter pushes the attributes into the renderer so live (wet) ink uses the same
        /// object. Finished strokes take a Clone, so later attribute changes do not alter strokes
        /// already collected.
        /// </summary>
        public PenDrawingAttributes DefaultDrawingAttributes { get => _defaultDrawingAttributes;
            set
            {
                if (_defaultDrawingAttributes != value)
                {
                    _defaultDrawingAttributes = value;
                    if (_dynamicRenderer != null)
                    {
                        _dynamicRenderer.DrawingAttributes = value;
                    }
                }
            }
        }

        /// <summary>
        /// Set to true after a down that starts or continues ink, and to false on any up or
        /// right-button press.
        /// </summary>
        public bool BRendering { get; set; }

        /// <summary>
        /// ip is created in the constructor, so this returns null only if the presenter is missing.
        /// </summary>
        public StrokeCollection Strokes
        {
            get
            {
                if (ip != null)
                {
                    return ip.Strokes;
                }
                return null;
            }
        }

        /// <summary>
        /// The shift applies only while IsSupportTurbo is true and is read each time a point is
        /// stored. CreateStroke stores the first mouse point without it, while AddStrokes,
        /// OnStylusMove and InkStylusDown add it.
        /// </summary>
        private double offsetX => IsSupportTurbo ? InkConstants.AndroidOffset.Width : 0;
        private double offsetY => IsSupportTurbo ? InkConstants.AndroidOffset.Height : 0;

        /// <summary>
        /// Timestamp in milliseconds of the last down that started the two-touch timing window. It
        /// is compared against maxTimestamp in _OnDeviceDown.
        /// </summary>
        public int FirstTimestamp = 0;
        /// <summary>
        /// True when the current contact is treated as a gesture rather than ink. It is cleared
        /// when a single touch remains on up, except in PPTAddIn mode.
        /// </summary>
        public bool ReadyToGetsure = false;
        #endregion


        private InkPresenter ip;
        /// <summary>
        /// Maps each active device to the points of its stroke in progress. An entry is created on
        /// down, appended on move, and removed when the stroke is committed or discarded.
        /// </summary>
        private Dictionary<InputDevice, StylusPointCollection> inputObject = new Dictionary<InputDevice, StylusPointCollection>();

        /// <summary>
        /// The smart-pen timer from BasicUtil.SetTimers. It is stopped and nulled before any
        /// replacement, so at most one runs.
        /// </summary>
        private System.Timers.Timer timer = null;
        /// <summary>
        /// The device the smart-pen logic follows. The first device to reach TimerStatusChange
        /// claims it. An event from another device takes it over and is otherwise ignored for that
        /// call.
        /// </summary>
        private InputDevice driveID = null;
        /// <summary>
        /// (0,0) means no previous point. RecognizedShapeMove then records the first move instead
        /// of raising a delta.
        /// </summary>
        private Point lastShapeRecognitionPoint = new Point();
        /// <summary>
        /// Distance in the control's coordinate units used by the tap and gesture checks. A stroke
        /// stays a tap while its points stay within 15 units of the start.
        /// </summary>
        private double maxDistance = 15;
        /// <summary>
        /// Window in milliseconds (InputEventArgs.Timestamp units). A second down within it of
        /// FirstTimestamp is treated as a gesture.
        /// </summary>
        private double maxTimestamp = 120;
        /// <summary>
        /// The attributes are built before the renderer so both share one object. AttachVisuals
        /// links the renderer's root visual into the presenter, so live ink drawn on the stylus
        /// thread appears in the tree. Adding the renderer to StylusPlugIns is what feeds it stylus
        /// input.
        /// </summary>
        public InkControl()
        {
            DefaultDrawingAttributes = new PenDrawingAttributes()
            {
                Color = Colors.Red,
                Height = 10,
                Width = 10
            };
            var size = DpiUtil.ScreenSize;
            DynamicRenderer = new DynamicRenderer()
            {
                DrawingAttributes = DefaultDrawingAttributes
            };
            ip = new InkPresenter();
            Content = ip;
            ip.AttachVisuals(DynamicRenderer.RootVisual, DynamicRenderer.DrawingAttributes);
            StylusPlugIns.Add(DynamicRenderer);
            // Shape recognition follows the whiteboard's one-stroke (一笔成型) switch.
            SetBinding(StartSmartPenModeProperty, new System.Windows.Data.Binding { Path = new PropertyPath(typeof(GlobalNotifyProperty).GetProperty(nameof(GlobalNotifyProperty.IsEnableOneStroke))) });
            // Showing or hiding the control drops every in-progress stroke and capture through
            // ResetInk.
            IsVisibleChanged += WhiteBoardInk_IsVisibleChanged;
            Unloaded += InkControl_Unloaded;
            Loaded += InkControl_Loaded;
        }

        private Window parentWindow;


        /// <summary>
        /// Subscribes to the window's Deactivated only once. parentWindow stays set, so a repeated
        /// Loaded does not add a second handler.
        /// </summary>
        private void InkControl_Loaded(object sender,RoutedEventArgs e)
        {
            if(this.parentWindow == null)
            {
                this.parentWindow = TreeHelper.TryFindParent<Window>(this);
                if(this.parentWindow!=null)
                {
                    this.parentWindow.Deactivated += ParentWindow_Deactivated;
                }
            }
        }

        /// <summary>
        /// When the window loses activation, the matching up events may never arrive. This handler
        /// forces a turbo end, releases both captures and commits the tracked device's points as a
        /// stroke. OnStrokeCollected returns early during shape recognition, so the explicit Remove
        /// afterwards also discards that case.
        /// </summary>
        private void ParentWindow_Deactivated(object sender, EventArgs e)
        {
            if (EnableTurbo)
            {
                log.Debug("ParentWindow_Deactivated：关闭书写加速");
            }
            else
            {
                log.Debug("ParentWindow_Deactivated.");
            }
            this.StopTurbo(true);
            Mouse.Capture(null);
            Stylus.Capture(null);

            if (this.driveID!=null)
            {              
                this.OnStrokeCollected(driveID);
                this.inputObject.Remove(driveID);
            }

            // Rendering may have been switched off by OnStylusStopInvoke. It is turned back on so
            // the next stroke shows live ink.
            DynamicRenderer.CanRender = true;
        }

        private void InkControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // The client is closed when the control leaves the tree, which ends the keep-alive
            // loop, and support is marked off.
            if (turboKeepAliveThread != null)
            {
                // Clearing the reference does not stop the thread. Its loop ends on its own when
                // the closed client reports it is not connected.
                turboKeepAliveThread = null;
            }
            if (tcpClient != null)
            {
                tcpClient.Close();
                tcpClient = null;
                IsSupportTurbo = false;
            }
            log.Info("PenTurbo_Unloaded关闭书写加速");
        }

        private void WhiteBoardInk_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            ResetInk();
        }

        /// <summary>
        /// Discards the tracked device's in-progress points without making a stroke, and clears the
        /// gesture state. When no device is tracked, it returns without touching anything.
        /// </summary>
        public void ReleaseAll()
        {
            if (driveID == null)
                return;
            inputObject.Remove(driveID);
            DynamicRenderer.Reset();
            ReadyToGetsure = false;
            FirstTimestamp = 0;
        }

        /// <summary>
        /// Sent whenever the client is connected, with no EnableTurbo check. As async void, callers
        /// cannot await it or see a send failure. Each command takes the next value of the shared
        /// RGCommon.Id counter.
        /// </summary>
        public async void SendTurboClear()
        {
            if (TcpClient != null && TcpClient.Connected)
            {
                ProtocolJsonData<object> pjdbb = new ProtocolJsonData<object>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.lightpen_penclear,
                    Params = null
                };
                string jsonString = pjdbb.ToString();
                await TcpClient.SendJson(0, _dstDevServiceId, jsonString, 0, 1);
                log.Debug("PenTurbo_clear:" + jsonString);
            }
        }

        /// <summary>
        /// Sends only when EnableTurbo is on and the client is connected. The new pen type goes in
        /// a stylusType parameter.
        /// </summary>
        public async void ChangeTurboStylusType(int stylusType)
        {
            if (EnableTurbo && TcpClient != null &&TcpClient.Connected)
            {
                Dictionary<string,object > pair = new Dictionary<string, object>()
                {
                    {"stylusType",stylusType }
                };
                ProtocolJsonData<object> pjdbb = new ProtocolJsonData<object>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.lightpen_changepen,
                    Params = pair
                };
                string jsonString = pjdbb.ToString();
                await TcpClient.SendJson(0, _dstDevServiceId, jsonString, 0, 1);
                log.Debug("PenTurbo_change turbo stylus type:" + jsonString);
            }
        }

        /// <summary>
        /// Shared down handler for mouse and stylus. The mouse path ignores right-button presses
        /// and mouse events promoted from a stylus, so one contact is not inked twice. The stylus
        /// path decides between ink and a multi-touch gesture using TouchesOver, FirstTimestamp and
        /// the shape of the tracked stroke.
        /// </summary>
        private static void _OnDeviceDown<TEventArgs>(object sender, TEventArgs e) where TEventArgs : InputEventArgs
        {
            InkControl ink = (InkControl)sender;

            // 控制鼠标右键不触发画板
            if (e is MouseButtonEventArgs mouseEvent)
            {
                if (mouseEvent.RightButton == MouseButtonState.Pressed)
                {
                    ink.BRendering = false;
                    return;
                }

                // Process mouse event
                if (mouseEvent.StylusDevice != null || Stylus.CurrentStylusDevice != null)
                {
                    return;
                }
                // Capturing keeps move and up events coming to this control when the pointer
                // leaves it mid-stroke.
                ink.CaptureMouse();

                // Save away the captured point
                Point pt = mouseEvent.GetPosition(ink);
                ink.CreateStroke(mouseEvent.MouseDevice, new StylusPoint(pt.X, pt.Y));
            }
            else
            {
                StylusEventArgs stylusEvent = e as StylusEventArgs;
                if (!ink.EnableGesture)
                {
                    ink.InkStylusDown(stylusEvent);
                    ink.BRendering = true;
                    return;
                }
                // With touches over the control, the gesture check runs. Otherwise this down
                // resets the timing window in the else branch below.
                if (ink.TouchesOver.Count() >= 1)
                {
                    // Example: FirstTimestamp 5000 and a down at 5080 gives 80 < 120, so it is a
                    // gesture and the window moves to 5080. A down at 5200 gives 200, so the
                    // tracked stroke's shape decides instead.
                    if (e.Timestamp - ink.FirstTimestamp < ink.maxTimestamp)
                    {
                        ink.FirstTimestamp = e.Timestamp;
                        ink.ReadyToGetsure = true;
                    }
                    else
                    {
                        if (ink.driveID != null)
                        {
                            // Applies the tap rule to the stroke already in progress. At most one
                            // point is a gesture. A start-to-end distance of 15 or more is ink.
                            // Otherwise more than three points are a gesture only if no interior
                            // point strays beyond 15 from the start.
                            if (ink.inputObject.ContainsKey(ink.driveID)&& ink.inputObject[ink.driveID] != null)
                            {
                                StylusPointCollection sp = ink.inputObject[ink.driveID];
                                if (sp.Count <= 1)
                                {
                                    ink.ReadyToGetsure = true;
                                }
                                else
                                {
                                    double distance = GetDistance(sp[0].ToPoint(), sp[sp.Count - 1].ToPoint());
                                    if (distance < ink.maxDistance)
                                    {
                                        if (sp.Count > 3)
                                        {
                                            Point point = sp[0].ToPoint();
                                            bool  shape = false;
                                            // The loop covers indices 1 to Count-3. With 5 points
                                            // it checks indices 1 and 2, leaving out the last two
                                            // points.
                                            for (int i = 1; i < sp.Count - 2; i++)
                                            {
                                                Point point1 = sp[i].ToPoint();
                                                double lastdis = GetDistance(point, point1);
                                                if (lastdis > ink.maxDistance)
                                                {
                                                    shape = true;
                                                    break;
                                                }
                                            }
                                            ink.ReadyToGetsure = !shape;
                                        }
                                        else
                                        {
                                            ink.ReadyToGetsure = true;
                                        }
                                    }
                                    else
                                    {
                                        ink.ReadyToGetsure = false;
                                    }
                                }
                            }
                            
                        }
                    }
                    // Treated as a gesture: drop the tracked points, clear live ink, end shape
                    // recognition, stop the smart-pen timer and force a turbo end. The new contact
                    // is then released without starting ink.
                    if (ink.ReadyToGetsure)
                    {
                        if (ink.driveID != null)
                        {
                            ink.inputObject.Remove(ink.driveID);
                        }
                        ink.DynamicRenderer.Reset();
                        if (ink.driveID != null)
                        {
                            ink.ClearSmartPenMode(ink.driveID);
                        }
                        // TimerStatusChange clears the timer and driveID only when this stylus is
                        // the tracked device or none is tracked. For another device it only
                        // retargets driveID.
                        ink.TimerStatusChange(stylusEvent.StylusDevice, DeviceStatusChangeEnum.StylusUp, e);
                        ink.StopTurbo(true);
                        ink.ReleaseMouseCapture();
                        Stylus.Capture(null);
                        Console.WriteLine("#####################_OnDeviceDown,ink.ReleaseMouseCapture : " + ink.TouchesOver.Count().ToString());
                        return;
                    }
                }
                else
                {
                    ink.FirstTimestamp = stylusEvent.Timestamp;
                    ink.ReadyToGetsure = false;
                }

                ink.InkStylusDown(stylusEvent);
            }
            ink.BRendering = true;
        }

        /// <summary>
        /// Shared up handler. BRendering is cleared first for every device. Mouse ups promoted from
        /// a stylus are ignored, and other mouse ups add the final point, release capture and
        /// commit the stroke.
        /// </summary>
        private static void _OnDeviceUp<TEventArgs>(object sender, TEventArgs e)
                where TEventArgs : InputEventArgs
        {
            InkControl ink = (InkControl)sender;
            ink.BRendering = false;

            // Process mouse event
            MouseButtonEventArgs mouseEvent = e as MouseButtonEventArgs;
            if (mouseEvent != null)
            {
                if (mouseEvent.StylusDevice != null)
                {
                    return;
                }
                Point pt = mouseEvent.GetPosition(ink);
                ink.AddStrokes(mouseEvent.MouseDevice, new StylusPoint(pt.X, pt.Y));
                ink.ReleaseMouseCapture();
                ink.OnStrokeCollected(mouseEvent.MouseDevice);
                // OnStrokeCollected has already removed the entry unless shape recognition made it
                // return early. This Remove covers that case.
                ink.inputObject.Remove(e.Device);
                return;
            }

            // Process stylus event
            StylusEventArgs stylusEvent = e as StylusEventArgs;
            ink.InkStylusUp(stylusEvent);
            
            // When a single touch remains, the gesture window closes so the next down starts
            // fresh. PPTAddIn mode keeps the state and leaves the reset to the event's handlers.
            if (ink.TouchesOver.Count() == 1)
            {
                if (!(ink.AppType == AppTypeEnum.PPTAddIn))
                {
                    ink.ReadyToGetsure = false;
                    ink.FirstTimestamp = 0;
                }
                ink.log.Debug("InkStylusUp ID:"+ stylusEvent.StylusDevice.Id.ToString()+ " and ink.TouchesOver.Count() == 1  and clear FirstTimestamp");
            }
            if (ink.AppType == AppTypeEnum.PPTAddIn)
            {
                Point point = stylusEvent.GetPosition(ink);     
                // The event carries the lifted stylus id, the touch count still over the control
                // and the lift position.
                ink.PPTModeDeviceUpEventInvoke(new PPTModeDeviceUpEventArgs(stylusEvent.StylusDevice.Id, ink.TouchesOver.Count(), point));
            }
            // Entries kept by the early return in InkStylusUp or OnStrokeCollected are dropped
            // here, so the next down from this device starts a new collection.
            ink.inputObject.Remove(e.Device);
        }


        /// <summary>
        /// Default source and destination ids for every turbo command. InitTurboClient replaces
        /// both only when both are non-null.
        /// </summary>
        private DevServiceId _srcDevServiceId = DevServiceId.WhiteBoard;
        private DevServiceId _dstDevServiceId = DevServiceId.AcceleratedWriting;

        /// <summary>
        /// Replaced on a thread-pool thread by InitTurboClient and SetPenTurboEnable, and read from
        /// the UI thread and the keep-alive thread.
        /// </summary>
        private RJTCPClient tcpClient = null;

        public RJTCPClient TcpClient { get=>tcpClient; }

        public void InitTurboClient(DevServiceId src_id, DevServiceId dst_id)
        {
            if(src_id!=null&&dst_id!=null)
            {
                _srcDevServiceId = src_id;
                _dstDevServiceId = dst_id;
            }
            bool isOk = false;
            log.Info($"Penturbo_初始化书写加速参数:_srcDevId={src_id.DEV_ID},_srcServiceId={src_id.ServiceID}," +
                       $"_dstDevId={dst_id.DEV_ID},_dstServiceId={dst_id.ServiceID}");
            Task.Run(() =>
            {
                try
                {
                    if (tcpClient != null)
                    {
                        tcpClient.JsonTypeDataEvent -= TcpClient_JsonTypeDataEvent;
                        tcpClient?.Close();
                    }                   
                    var ip = IPAddress.Parse("127.0.0.1");

                    tcpClient = new RJTCPClient(ip, 3012,_srcDevServiceId,_dstDevServiceId);


                    isOk = tcpClient.Run();
                    if(isOk)
                    {
                        tcpClient.JsonTypeDataEvent += TcpClient_JsonTypeDataEvent;
                        log.Info("PenTurbo_tcpClient is run");

                        //连通之后立即发送一次查询
                        TurboQuery();
                        
                        StartTurboKeepAliveThread();
                    }
                    else
                    {
                        isOk = tcpClient.Run();
                        if(isOk)
                        {
                            tcpClient.JsonTypeDataEvent += TcpClient_JsonTypeDataEvent;
                            log.Info("PenTurbo_tcpClient is run by second try");

                            //连通之后立即发送一次查询
                            TurboQuery();

                            StartTurboKeepAliveThread();
                        }
                    }
                    // After two failed attempts the client stays assigned but unconnected, so
                    // every send method below skips it.
                    if(!tcpClient.Connected)
                    {
                        log.Info("Penturbo_tcpClient connected is false");
                    }
                }
                catch (Exception ex)
                {

                    log.Error("Penturbo_"+ex);
                }

            });
        }

        /// <summary>
        /// Non-null once the keep-alive loop has started, which stops StartTurboKeepAliveThread
        /// from creating a second one.
        /// </summary>
        Thread turboKeepAliveThread = null;
        /// <summary>
        /// Set by StartTurbo after its pen-type check passes and cleared by StopTurbo. The
        /// keep-alive loop sends only while it is true.
        /// </summary>
        private bool isTurboStarted;
        /// <summary>
        /// Unlike InitTurboClient, this starts the connection with RunAsync and relies on
        /// ClientStateChangedEvent to subscribe and query once connected. The keep-alive thread
        /// starts later, when the query reply arrives.
        /// </summary>
        private void SetPenTurboEnable()
        {
            Task.Run(() =>
            {
                try
                {
                    if (tcpClient != null)
                    {
                        tcpClient.JsonTypeDataEvent -= TcpClient_JsonTypeDataEvent;
                        tcpClient.ClientStateChangedEvent -= TcpClient_ClientStateChangedEvent;
                        tcpClient?.Close();
                    }
                    var ip = IPAddress.Parse("127.0.0.1");
                    tcpClient = new RJTCPClient(ip, 3012, _srcDevServiceId, _dstDevServiceId);
                    tcpClient.ClientStateChangedEvent += TcpClient_ClientStateChangedEvent;
                    bool r1= tcpClient.RunAsync();
                }
                catch (Exception ex)
                {
                    log.Error("Penturbo_" + ex);
                }

            });
        }

        /// <summary>
        /// On Connected it subscribes to JSON replies and sends a query. On DisConnected it
        /// unsubscribes. Other states are ignored.
        /// </summary>
        private void TcpClient_ClientStateChangedEvent(ClientState state)
        {
            switch (state)
            {
                case ClientState.Working:
                    break;
                case ClientState.Connected:
                    if (tcpClient != null)
                    {
                        tcpClient.JsonTypeDataEvent += TcpClient_JsonTypeDataEvent;
                        log.Info("Penturbo_tcpClient is Connected");

                        //连通之后立即发送一次查询
                        TurboQuery();
                    }
                    break;
                case ClientState.DisConnected:
                    if (tcpClient != null)
                    {
                        tcpClient.JsonTypeDataEvent -= TcpClient_JsonTypeDataEvent;
                        log.Info("Penturbo_tcpClient is DisConnected");
                    }
                    break;
                case ClientState.DisConnecting:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Closes the client but leaves the tcpClient reference and IsSupportTurbo unchanged,
        /// unlike InkControl_Unloaded.
        /// </summary>
        private void SetPenTurboDisable()
        {
            if (turboKeepAliveThread != null)
            {
                turboKeepAliveThread = null;
            }
            if (tcpClient != null)
            {
                tcpClient.Close();
            }
        }

        /// <summary>
        /// Sends writing_tablet_start only when turbo is enabled, supported and connected, and the
        /// pen type is Normal, DoubleHeadLine, Translucent or StrokePlusLine. The other types
        /// return before isTurboStarted is set, so no keep-alives follow.
        /// </summary>
        private async void StartTurbo(Point startPoint)
        {
            if(EnableTurbo)
            {
                if (TcpClient == null)
                {
                    log.Debug("PenTurbo_TcpClient is null");
                }
                else if (!TcpClient.Connected)
                {
                    log.Debug("PenTurbo_TcpClient is disconnect");
                }
            }
            
            if (EnableTurbo && TcpClient != null && TcpClient.Connected && IsSupportTurbo)
            {
                if (DefaultDrawingAttributes.PenType != PenType.Normal && DefaultDrawingAttributes.PenType != PenType.DoubleHeadLine&& DefaultDrawingAttributes.PenType !=PenType.Translucent 
                    && DefaultDrawingAttributes.PenType != PenType.StrokePlusLine)
                    return;

                isTurboStarted = true;

                // size holds the screen position of the control's bottom-right corner, and that
                // scaled point is sent as WindowW and WindowH.
                Point size = PointToScreen(new Point(this.ActualWidth, this.ActualHeight));
                System.Drawing.SizeF scalSize = DpiUtil.ScaleSizeBy1080p;
                System.Drawing.SizeF screenSize = DpiUtil.ScreenSize;

                //笔宽度
                var widthScale = Math.Round(1920 / (float)DpiUtil.BaseSize.Width, 5);
                // Example: a BaseSize width of 3840 gives widthScale 0.5, so a pen width of 10 is
                // sent as 5.
                var width = Math.Round(DefaultDrawingAttributes.Width * widthScale, 5);

                //屏幕大小，需要考虑分辨率，Windows本身缩放，屏幕DPI...
                var dpi = DpiUtil.DPI;
                // Screen pixels are divided by the 1080p scale times dpi/96. Example: a scale
                // width of 2 at 144 DPI gives scalx 3, so screen X 900 is sent as 300.
                var scalDpi = (double)dpi / 96;
                var scalx = scalSize.Width * scalDpi;
                var scaly = scalSize.Height * scalDpi;

                // startPoint is the raw first stylus point from InkStylusDown, taken before the
                // offsetX/offsetY shift.
                Point point = PointToScreen(startPoint);
                point = new Point(Math.Round(point.X / scalx, 5), Math.Round(point.Y / scaly, 5));

                Point leftTop = PointToScreen(new Point(0, 0));
                leftTop = new Point(Math.Round(leftTop.X / scalx, 5), Math.Round(leftTop.Y / scaly, 5));
                size = new Point(Math.Round(size.X / scalx, 5), Math.Round(size.Y / scaly, 5));

                TurboStartModel model = new TurboStartModel()
                {
                    Color = DefaultDrawingAttributes.Color.ToString(),
                    Size = width,
                    StartX = point.X,
                    StartY = point.Y,
                    StylusType = (int)DefaultDrawingAttributes.PenType,


                    WindowX = leftTop.X,
                    WindowY = leftTop.Y,
                    WindowW = size.X,
                    WindowH = size.Y,

                    ScreenW = screenSize.Width,
                    ScreenH = screenSize.Height
                };
                ProtocolJsonData<object> pjdbb = new ProtocolJsonData<object>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.writing_tablet_start,
                    Params = model
                };
                string jsonString = pjdbb.ToString();

                await TcpClient.SendJson(0, _dstDevServiceId, jsonString, 0, 1);
                log.Debug("PenTurbo_start turbo :" + jsonString);
            }
            
        }

        /// <summary>
        /// Always clears isTurboStarted, which stops keep-alives, even when no command can be sent.
        /// isForced is true from gesture, window-deactivation and shape-recognition paths, and
        /// false on a normal stylus up.
        /// </summary>
        public async void StopTurbo(bool isForced = false)
        {
            isTurboStarted = false;

            if (EnableTurbo && TcpClient != null && TcpClient.Connected && IsSupportTurbo)
            {
                Dictionary<string, object> pairs = new Dictionary<string, object>()
                {
                    {"force_clear",isForced }
                };
                ProtocolJsonData<object> pjdbb = new ProtocolJsonData<object>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.writing_tablet_end,
                    Params = pairs
                };
                string jsonString = pjdbb.ToString();
                await TcpClient.SendJson(0, _dstDevServiceId, jsonString, 0, 1);
                log.Debug("PenTurbo_stop turbo:" + jsonString);
            }
        }

        /// <summary>
        /// Polls every 3 seconds and sends a keep-alive only while a stroke has turbo started. The
        /// loop exits once TcpClient is null or disconnected. As a background thread, it does not
        /// keep the process alive.
        /// </summary>
        private void StartTurboKeepAliveThread()
        {
            if (turboKeepAliveThread != null)
                return;


            turboKeepAliveThread = new Thread(() =>
            {
                while (TcpClient != null && TcpClient.Connected)
                {
                    if (isTurboStarted)
                        SendTurboKeepAlive();
                    Thread.Sleep(3000);
                }
            });
            turboKeepAliveThread.IsBackground = true;
            turboKeepAliveThread.Start();
        }

        /// <summary>
        /// Called from the keep-alive thread without awaiting. The time field comes from
        /// BasicUtil.GetTickTimes.
        /// </summary>
        private async void SendTurboKeepAlive()
        {
            if (TcpClient != null && TcpClient.Connected)
            {
                log.Debug("PenTurbo_send keepalive");
                ProtocolJsonData<KeepliveModel> pjdbb = new ProtocolJsonData<KeepliveModel>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.writing_tablet_keepalive,
                    Params = new KeepliveModel()
                    {
                        time = BasicUtil.GetTickTimes()
                    }
                };
                string jsonString = pjdbb.ToString();
                await TcpClient.SendJson(0, _dstDevServiceId, jsonString, 0, 1);
                log.Debug("PenTurbo_keepalive:" + jsonString);
            }
            else
            {
                log.Debug("PenTurbo_keepalive error.");
            }
        }
        /// <summary>
        /// Carries no Params. The service's reply to this command is what sets IsSupportTurbo in
        /// TcpClient_JsonTypeDataEvent.
        /// </summary>
        private async void TurboQuery()
        {
            if (TcpClient != null && TcpClient.Connected)
            {
        
                ProtocolJsonData<KeepliveModel> pjdbb = new ProtocolJsonData<KeepliveModel>
                {
                    Id = RGCommon.Id++,
                    Cmd = CmdDataType.writing_tablet_query
                };
                string jsonString = pjdbb.ToString();
                await TcpClient.SendJson(0, _dstDevServiceId, jsonString, 0, 1);
                log.Debug("PenTurbo_query:" + jsonString);
            }
            else
            {
                log.Error("PenTurbo_query error.");
            }
        }

        /// <summary>
        /// Work that touches dependency properties or the renderer is marshalled to the UI thread
        /// with Dispatcher.Invoke. A query reply marks turbo as supported and starts keep-alives. A
        /// turn_off command drops all in-progress ink.
        /// </summary>
        private void TcpClient_JsonTypeDataEvent(RJTCPClient tcpClient, JsonTypeData json)
        {
            if (json.JsonData.Cmd == CmdDataType.writing_tablet_query)
            {
                log.Info("PenTurbo_当前支持书写加速");
               
                Application.Current.Dispatcher.Invoke(()=> 
                {
                    IsSupportTurbo = true;
                    StartTurboKeepAliveThread();
                    Dictionary<string, object> pairs = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(json.JsonData.Params?.ToString() ?? "");
                    string opsh = pairs.GetValue("opsh",null)?.ToString()??"";
                    int h = 0;
                    // The offset is reset before parsing, so a reply without a usable integer opsh
                    // leaves no shift. Example: screen height 1080 and opsh "2160" set the offset
                    // to the non-zero size. opsh "720" leaves it at zero.
                    InkConstants.AndroidOffset = new Size(0, 0);
                    if(int.TryParse(opsh, out h))
                    {
                        if (h > DpiUtil.ScreenSize.Height)
                        {
                            InkConstants.AndroidOffset = new Size(0.3, 0.1);
                        }
                    }
                    
                });

            }
            else if(json.JsonData.Cmd == CmdDataType.writing_tablet_turn_off)
            {
                log.Debug("PenTurbo_JsonData:turbo_stop_line");
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ResetInk();
                });
            }
            log.Debug("PenTurbo_JsonData:" + json.Json);
        }

        #region Ink Events

        /// <summary>
        /// Only devices that InkStylusDown registered collect points, so moves from a refused or
        /// gesture contact are dropped. Points are shifted by the offset and rounded to two
        /// decimals. Then the position feeds shape tracking and the smart-pen timer.
        /// </summary>
        protected override void OnStylusMove(StylusEventArgs e)
        {
            StylusPointCollection stylusPoints = null;
            inputObject.TryGetValue(e.StylusDevice, out stylusPoints);
            if (stylusPoints == null)
                return;
            StylusPointCollection tmp = e.GetStylusPoints(this, stylusPoints.Description);
            StylusPointCollection stylusPoints1 = new StylusPointCollection();
            foreach (var stylusPoint in tmp)
            {
                StylusPoint stylusPoint1 = new StylusPoint(Math.Round(stylusPoint.X + offsetX, 2), Math.Round(stylusPoint.Y + offsetY, 2));
                stylusPoints1.Add(stylusPoint1);
            }
            stylusPoints.Add(stylusPoints1);
            Point pt = e.GetPosition(this);
            //记录该点
            RecognizedShapeMove(e.StylusDevice, pt);
            TimerStatusChange(e.StylusDevice, DeviceStatusChangeEnum.StylusMove, e);
        }

        /// <summary>
        /// Moves promoted from a stylus and moves without the left button are ignored. Shape
        /// tracking runs before the point is added.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.StylusDevice != null)
                return;
            // ignoring the event if mouse buttons aren't down or if stylus is over the control
            if (e.LeftButton == MouseButtonState.Released)
            {
                return;
            }
            Point pt = e.GetPosition(this);
            RecognizedShapeMove(e.MouseDevice, pt);
            AddStrokes(e.MouseDevice, new StylusPoint(pt.X, pt.Y));
            TimerStatusChange(e.MouseDevice, DeviceStatusChangeEnum.MouseMove, e);
        }

        /// <summary>
        /// The base call runs first. Stylus-promoted downs and downs during shape recognition do
        /// not restart the smart-pen timer.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            //非鼠标模式
            if (e.StylusDevice != null||isInShapeRecognition)
                return;
            TimerStatusChange(e.Device, DeviceStatusChangeEnum.MouseDown, e);
        }

        /// <summary>
        /// Ends shape recognition for a real mouse. Committing the stroke happens in _OnDeviceUp.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.StylusDevice != null)
                return;
            ClearSmartPenMode(e.Device);
        }

        /// <summary>
        /// Filling the whole area with Background makes the control hit-testable wherever
        /// Background is non-null, including a transparent brush.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            drawingContext.DrawRectangle(Background, null, new Rect(0, 0, ActualWidth, ActualHeight));
        }
        #endregion

        #region Mouse&Stylus Event   
        /// <summary>
        /// Starts a mouse stroke. A leftover collection for the same device is replaced rather than
        /// extended, so points from an unfinished earlier stroke are discarded.
        /// </summary>
        private void CreateStroke(InputDevice inputDevice, StylusPoint newStylusPoint)
        {
            bool isTouched = false; //判断是否有鼠标接触
            lock (inputObject)
            {
                StylusPointCollection stylusPoints = null;
                inputObject.TryGetValue(inputDevice, out stylusPoints);
                if (stylusPoints == null)
                {
                    // Create a StylusPointCollection to hold all the acquired StylusPoints
                    stylusPoints = new StylusPointCollection();
                    inputObject.Add(inputDevice, stylusPoints);
                }
                else
                {
                    log.Error("CreateStroke stylusPoints is Not NUll");
                    stylusPoints = new StylusPointCollection();
                    inputObject[inputDevice] = stylusPoints;
                }
                stylusPoints.Add(newStylusPoint);
            }
        }
        /// <summary>
        /// Appends a mouse point only when CreateStroke has registered the device, so moves without
        /// a captured down add nothing.
        /// </summary>
        private void AddStrokes(InputDevice inputDevice, StylusPoint newStylusPoint)
        {
            bool isTouched = false; //判断是否有鼠标接触
            lock (inputObject)
            {
                StylusPointCollection stylusPoints = null;
                inputObject.TryGetValue(inputDevice, out stylusPoints);
                if (stylusPoints == null)
                {
                    return;
                }
                StylusPoint newStylusPoint1 = new StylusPoint(Math.Round(newStylusPoint.X + offsetX, 2), Math.Round(newStylusPoint.Y + offsetY, 2));            
                stylusPoints.Add(newStylusPoint1);
            }
        }

        /// <summary>
        /// Adds the lift points without the offset shift, commits the stroke, ends shape
        /// recognition for this device and sends a non-forced turbo end. With no entry, as for a
        /// refused or gesture contact, it only logs.
        /// </summary>
        private void InkStylusUp(StylusEventArgs e)
        {
            StylusPointCollection stylusPoints = null;
            inputObject.TryGetValue(e.StylusDevice, out stylusPoints);
            log.Debug("InkStylusUp ID:" + e.StylusDevice.Id.ToString());
            if (stylusPoints == null)
            {
                log.Debug("stylusPoints is Null");
                return;
            }
            StylusPointCollection tmp = e.GetStylusPoints(this, stylusPoints.Description);
            stylusPoints.Add(tmp);
            OnStrokeCollected(e.StylusDevice);
            ClearSmartPenMode(e.StylusDevice);
            StopTurbo();
        }

        /// <summary>
        /// Captures the stylus, then registers the device if it is new. At the PenCount limit, a
        /// stylus already in the map makes this down return unregistered. Example: with PenCount 1
        /// and pen A writing, pen B's down is ignored. A mouse entry is cleared to make room
        /// instead.
        /// </summary>
        private void InkStylusDown(StylusEventArgs e)
        {
            Stylus.Capture(this);

            lock (inputObject)
            {
                StylusPointCollection stylusPoints = null;
                log.Debug("InkStylusDown ID:"+ e.StylusDevice.Id.ToString());

                inputObject.TryGetValue(e.StylusDevice, out stylusPoints);
                if (stylusPoints == null)
                {
                    if (inputObject.Count >= DefaultDrawingAttributes.PenCount)
                    {
                        log.Debug($"InkStylusDown inputObject.Count({inputObject.Count}) >= DefaultDrawingAttributes.PenCount ({DefaultDrawingAttributes.PenCount})");
                        if (inputObject.Keys.First() is StylusDevice)
                        {
                            log.DebugFormat($"Already has StylusID :{(inputObject.Keys.First() as StylusDevice).Id}");
                            return;
                        }
                        else
                        {
                            log.DebugFormat($"Already has StylusType :{inputObject.Keys.First()}");
                        }
                        inputObject.Clear(); ;
                    }
                    // Create a StylusPointCollection to hold all the acquired StylusPoints
                    stylusPoints = new StylusPointCollection();
                    inputObject.Add(e.StylusDevice, stylusPoints);
                    TimerStatusChange(e.StylusDevice, DeviceStatusChangeEnum.StylusDown, e);
                }
                StylusPointCollection tmp = e.GetStylusPoints(this, stylusPoints.Description);
                StylusPointCollection stylusPoints1 = new StylusPointCollection();
                foreach (StylusPoint point in tmp)
                {
                    StylusPoint stylusPoint1 = new StylusPoint(Math.Round(point.X + offsetX, 2), Math.Round(point.Y + offsetY, 2));
                    stylusPoints1.Add(stylusPoint1);
                }
                stylusPoints.Add(stylusPoints1);
                // Turbo starts on the first point of each down unless shape recognition is active.
                if (tmp.Count > 0)
                {
                    if (!isInShapeRecognition)
                    {
                        StartTurbo(tmp[0].ToPoint());
                    }
                }
            }
        }

        #endregion

        #region Ink Event

        /// <summary>
        /// Drops every in-progress stroke without committing it and releases both captures.
        /// isInShapeRecognition and driveID are left as they are. Errors are logged rather than
        /// thrown.
        /// </summary>
        private void ResetInk()
        {
            try
            {
                inputObject.Clear();
                DynamicRenderer.Reset();
                timer?.Stop(); //手势触发时终止笔尖
                timer = null;

                ReleaseMouseCapture();
                ReleaseStylusCapture();
            }
            catch (Exception ex)
            {
                log.Error("WhiteBoardInk_IsVisibleChanged", ex);
            }
        }

        //事件关联
        public event EventHandler<InkCanvasStrokeCollectedEventArgs> OnStylusStop;

        /// <summary>
        /// Raised instead of a stroke when OnStrokeCollected decides the contact was a tap.
        /// </summary>
        private void OnStylusPluginObjectClicked(StylusPluginObjectEventArgs e)
        {
            StylusPluginObjectEvent?.Invoke(this, e);
        }

        public event EventHandler<InkCanvasStrokeCollectedEventArgs> StrokeCollected;
        private void OnStrokeCollected(InkCanvasStrokeCollectedEventArgs e)
        {
            StrokeCollected?.Invoke(this, e);
        }

        /// <summary>
        /// Does nothing during shape recognition, leaving the entry for the caller to remove.
        /// Otherwise it takes and removes the device's points under the lock. If
        /// Constants.StylusPlugInObject is set, it applies the tap rule before building a stroke.
        /// </summary>
        private void OnStrokeCollected(InputDevice inputDevice)
        {
            try
            {
                if (isInShapeRecognition)
                    return;
                StylusPointCollection stylusPoints = null;
                lock (inputObject)
                {
                    inputObject.TryGetValue(inputDevice, out stylusPoints);
                    inputObject.Remove(inputDevice);
                }
                if (stylusPoints != null)
                {
                    #region 判断手指点击事件

                    if (Constants.StylusPlugInObject != null)
                    {
                        bool _isInPlugInObject = false;
                        // Tap rule: start and end within 15 units and, for more than three points,
                        // no interior point beyond 15 from the start. Example: 3 points from (0,0)
                        // to (5,5) span about 7.07, which is a tap, so no stroke is added.
                        double distance = GetDistance(stylusPoints[0].ToPoint(), stylusPoints[stylusPoints.Count - 1].ToPoint());
                        if (distance < maxDistance)
                        {
                            if (stylusPoints.Count > 3)
                            {
                                Point point = stylusPoints[0].ToPoint();
                                for (int i = 1; i < stylusPoints.Count-2; i++)
                                {
                                    Point point1 = stylusPoints[i].ToPoint();
                                    double lastdis = GetDistance(point, point1);
                                    if (lastdis > maxDistance)
                                    {
                                        _isInPlugInObject = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                _isInPlugInObject = false;
                            }
                        }
                        else
                        {
                            _isInPlugInObject = true;
                        }
                        if (!_isInPlugInObject)
                        {
                            OnStylusPluginObjectClicked(new StylusPluginObjectEventArgs());
                            stylusPoints = null;
                            return;
                        }
                    }
                    #endregion

                    // The stroke gets a Clone of the attributes, so later colour or width changes
                    // do not alter ink already on the presenter.
                    CsStroke stroke = new CsStroke(stylusPoints)
                    {
                        DrawingAttributes = DefaultDrawingAttributes.Clone()
                    };
                    ip.Strokes.Add(stroke);
                    stylusPoints = null;

                    InkCanvasStrokeCollectedEventArgs e = new InkCanvasStrokeCollectedEventArgs(stroke);
                    OnStrokeCollected(e);
                }

                // Stylus capture is released when no stylus is current or no stroke remains in
                // progress, so other devices keep capture while still writing.
                if (Stylus.CurrentStylusDevice == null || inputObject.Count() < 1)
                {
                    log.Debug("OnStrokeCollected ReleaseCapture:" + (Stylus.Captured?.ToString()));

                    Stylus.Capture(null);
                }

            }
            finally
            {
            }
        }
        /// <summary>
        /// ShapeRecognizedMoveEvent carries the delta and the position for each move in shape
        /// recognition. ShapeRecognizedEndEvent is raised with null args when the pen lifts.
        /// </summary>
        public event EventHandler<ShapeRecognizedEventArgs> ShapeRecognizedMoveEvent;
        public event EventHandler<EventArgs> ShapeRecognizedEndEvent = null;

        public event EventHandler<PPTModeDeviceUpEventArgs> PPTModeDeviceUpEvent;

        private void ShapeRecognizedMoveEventInvoke(ShapeRecognizedEventArgs e)
        {
            ShapeRecognizedMoveEvent?.Invoke(this, e);
        }
        private void ShapeRecognizedEndEventInvoke(EventArgs e)
        {
            ShapeRecognizedEndEvent?.Invoke(this, e);
        }
        #endregion


        #region InteShapeRecognize



        private void PPTModeDeviceUpEventInvoke(PPTModeDeviceUpEventArgs e)
        {
            PPTModeDeviceUpEvent?.Invoke(this, e);
        }

        #endregion

        #region Timer
        public event EventHandler<StylusPluginObjectEventArgs> StylusPluginObjectEvent;



        /// <summary>
        /// Set from OnStylusStop's Handled flag. While true, strokes are not committed, mouse downs
        /// do not restart the timer, turbo does not start and moves raise shape deltas.
        /// </summary>
        private bool isInShapeRecognition = false;

        #region Event 

        /// <summary>
        /// Dispatcher.Invoke is synchronous, so e.Handled is final when Timer_Tick reads it
        /// afterwards. Turning CanRender off hides live ink while a shape is being recognised.
        /// </summary>
        private void OnStylusStopInvoke(InkCanvasStrokeCollectedEventArgs e)
        {
            if (OnStylusStop != null)
            {
                Dispatcher.Invoke(
                    new Action(() =>
                    {
                        OnStylusStop?.Invoke(this, e);
                        isInShapeRecognition = e.Handled;
                        DynamicRenderer.CanRender = !isInShapeRecognition;
                    }));
            }
        }

        #endregion

        /// <summary>
        /// Called when the pen has been still for SmartPenRegionTime. It offers a candidate stroke
        /// built from the tracked device's points, which is not added to the presenter. If a
        /// handler marks it handled, it forces a turbo end, clears live ink and stops the timer.
        /// </summary>
        private void Timer_Tick()
        {
            StylusPointCollection stylusPoints = null;
            lock (inputObject)
            {
                inputObject.TryGetValue(driveID, out stylusPoints);
            }
            if (stylusPoints != null && OnStylusStop != null)
            {
                CsStroke stroke = new CsStroke(stylusPoints)
                {
                    DrawingAttributes = DefaultDrawingAttributes.Clone()
                };
                stylusPoints = null;
                InkCanvasStrokeCollectedEventArgs e = new InkCanvasStrokeCollectedEventArgs(stroke);
                OnStylusStopInvoke(e);
                if (e.Handled)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        StopTurbo(true);
                    }));
                    DynamicRenderer.Reset();
                    timer?.Stop();
                    timer = null;
                }
            }
        }

        /// <summary>
        /// Drives the smart-pen timer. The timer runs only in smart-pen mode, outside shape
        /// recognition, for the tracked device and for the pen types StartTurbo accepts. Down
        /// events restart it and up events end the run.
        /// </summary>
        private void TimerStatusChange(InputDevice id, DeviceStatusChangeEnum deviceStatus, EventArgs e)
        {
            
            if (SmartPenRegionTime < 300)
                SmartPenRegionTime = 300;
            if (driveID == null)
            {
                driveID = id;
            }
            if (id != driveID) //如果采用其他触摸笔，则不判
            {
                driveID = id;
                return;
            }

            if (!OnSmartPenMode || isInShapeRecognition)
            {
                return;
            }
            if (DefaultDrawingAttributes.PenType != PenType.Normal && DefaultDrawingAttributes.PenType != PenType.DoubleHeadLine && DefaultDrawingAttributes.PenType != PenType.Translucent
                && DefaultDrawingAttributes.PenType != PenType.StrokePlusLine
                )
            {
                return;
            }
            switch (deviceStatus)
            {
                case DeviceStatusChangeEnum.MouseDown:
                case DeviceStatusChangeEnum.StylusDown:
                    timer?.Stop();
                    timer = null;
                    timer = BasicUtil.SetTimers(Timer_Tick, (long)SmartPenRegionTime, false);
                    break;
                case DeviceStatusChangeEnum.StylusMove:
                    StylusPointCollection sp = null;
                    inputObject.TryGetValue(driveID, out sp);
                    if (sp == null)
                    {
                        break;
                    }
                    // Needs at least 7 points and sums the last five segments. Example: with 10
                    // points, i runs 9 down to 5. If that sum exceeds InkAnalyzerThreshold, the
                    // pen is still moving and the timer restarts, so Timer_Tick fires only after
                    // the pen slows down.
                    if (sp.Count > 6)
                    {
                        double distance = 0;
                        for (int i = sp.Count - 1; i > sp.Count - 6; i--)
                        {
                            distance += GetDistance(sp[i].ToPoint(), sp[i - 1].ToPoint());
                        }

                        if (distance > InkAnalyzerThreshold)
                        {
                            TimerStatusChange(id, DeviceStatusChangeEnum.MouseDown, e);
                        }
                    }
                    break;
                case DeviceStatusChangeEnum.MouseMove:
                    // Any mouse move with the button down restarts the timer, with no distance
                    // check.
                    TimerStatusChange(id, DeviceStatusChangeEnum.MouseDown, e);
                    break;
                case DeviceStatusChangeEnum.MouseUp:
                case DeviceStatusChangeEnum.StylusUp:
                    ClearSmartPenMode(id);
                    timer?.Stop(); //手势触发时终止笔尖
                    timer = null;
                    driveID = null;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Runs only for the tracked device, in shape recognition with smart-pen mode on. The first
        /// move records a point, and later moves raise the delta from the previous one. Example:
        /// (100,100) then (104,97) gives a delta of (4,-3).
        /// </summary>
        private void RecognizedShapeMove(InputDevice id,Point pt)
        {
            if (id!=driveID)
            {
                return;
            }
            if (isInShapeRecognition && OnSmartPenMode)
            {
                Point tmp = new Point();
                if (lastShapeRecognitionPoint == tmp)
                {
                    lastShapeRecognitionPoint = pt;
                    return;
                }
                Point tmp1 = pt;
                Vector tmp2 = tmp1 - lastShapeRecognitionPoint;
                ShapeRecognizedEventArgs e = new ShapeRecognizedEventArgs(tmp2, tmp1);
                ShapeRecognizedMoveEventInvoke(e);
                lastShapeRecognitionPoint = tmp1;
            }
        }

        /// <summary>
        /// Euclidean distance between the two points. Example: (0,0) to (3,4) gives 5.
        /// </summary>
        public static double GetDistance(Point p1, Point p2)
        {
            //(y2-y1)²=(y1-y2)²
            return Math.Abs(Point.Subtract(p1, p2).Length);
        }

        /// <summary>
        /// Acts only for the tracked device during shape recognition in smart-pen mode. It raises
        /// the end event, releases mouse capture, stops the timer, re-enables and clears live
        /// rendering, and drops the device's points. Then it resets the recognition state and
        /// driveID.
        /// </summary>
        private void ClearSmartPenMode(InputDevice id)
        {
            if (!OnSmartPenMode || !isInShapeRecognition)
            {
                return;
            }
            if (id != driveID)
            {
                return;
            }
            if (isInShapeRecognition && OnSmartPenMode)
            {
                ShapeRecognizedEndEventInvoke(null);
                Mouse.Capture(null);
            }
            timer?.Stop();//手势触发时终止笔尖
            timer = null;
            DynamicRenderer.CanRender = true;
            inputObject.Remove(driveID);
            DynamicRenderer.Reset();
            isInShapeRecognition = false;
            this.lastShapeRecognitionPoint = new Point();
            driveID = null;
        }
        #endregion
    }
}
