/*
 * Shows either a live camera preview (PhotoShow, with transforms st and rt) or a captured photo
 * (Photo, with stPic and rtPic), and keeps the whiteboard's free line shapes aligned with
 * whichever one is shown. StartCapturePreviewAsync picks a device and starts a MyCapturePreview
 * over a MediaCapture, and StopPreview releases them. CapturePhoto saves a rotated JPEG plus a
 * reduced Temp_ copy and then raises CapturePhotoEnd. Mouse, touch, key and event-bus input pan,
 * zoom and rotate the image through MyMouseMove, ScalAt and RoateAngle, and each of these ends in
 * UpdateCanvasLine. Per-page scale, angle and margin live in photoTransforms, where page 0 is the
 * preview page.
 */
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Windows.Devices.Enumeration;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Core;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Constant;
using Com.Zenvelin.AppInteraction.Helpers;
using MediaCaptureWPF;
using System.Timers;
using System.Windows.Input;
using Com.Zenvelin.AppInteraction.Dictionaries;
using Com.Zenvelin.AppInteraction.Extension;
using Com.Zenvelin.AppInteraction.Models;
using Com.Zenvelin.AppInteraction.Event;
using Com.Zenvelin.Plugin;
using System.Reflection;
using EventCore;
using Com.Zenvelin.Component.TipWindows;
using System.Drawing;
using System.Windows.Threading;
using Com.Zenvelin.AppInteraction.Windows;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.WhiteBoard.Core;
using Altimeter.Helpers;
using Bitmap = System.Drawing.Bitmap;
using RectangleF = System.Drawing.RectangleF;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Com.Zenvelin.AppInteraction.UIControls
{
    /// <summary>
    /// CameraPlayer.xaml 的交互逻辑
    /// </summary>
    public partial class CameraPlayer : UserControl, IUIContent, IDisposable
    {
        /// <summary>
        /// Backing flag for IsPlaying. It is read directly by the four-hourly restart timer so that
        /// the restart only happens while a preview is running.
        /// </summary>
        private bool isplaying = false;
        /// <summary>
        /// Almost every gesture method uses this flag to choose its target: true means PhotoShow
        /// with st, false means Photo with stPic. It must be accurate before any scale, pan or
        /// rotate call.
        /// </summary>
        public bool IsPlaying { 
            get { return isplaying; }
            set {
                isplaying = value;
            }
        }
        /// <summary>
        /// True only while the running preview comes from the device with the hard-coded showcase
        /// name. Physical key handling and the capture rotation step depend on it.
        /// </summary>
        public bool IsShowcasePlaying { set; get; }
        public WhiteBoardCanvas WhiteBoardCanvas { set; get; }


        /// <summary>
        /// Guards Init against running twice. UnInit clears it so that a later Loaded can register
        /// the event handlers again.
        /// </summary>
        private bool isInit = false;
        public bool IsInit { get { return isInit; } }



        /// <summary>
        /// Created fresh in each StartCapturePreviewAsync and disposed and set to null in
        /// StopPreview. CapturePhoto2 writes nothing while it is null.
        /// </summary>
        private MediaCapture mediaCapture;

        private DeviceInformationCollection devices;
        /// <summary>
        /// Index into Devices for the device in use. StartCapturePreviewAsync recomputes it from
        /// CurrentDeviceID after every device choice.
        /// </summary>
        private int currentDevice = 0;
        private MyCapturePreview preview;


        public int CurrentDevice
        {
            get { return currentDevice; }
            set
            {
                currentDevice = value;
            }
        }
        public string CurrentDeviceID { set; get; }

        public DeviceInformationCollection Devices
        {
            get { return devices; }
            set
            {
                devices = value;
            }
        }
        /// <summary>
        /// Assigned inside Init rather than at declaration, so anything that logs before Init has
        /// run has no logger.
        /// </summary>
        log4net.ILog log;
        /// <summary>
        /// //旋转角度 angle为正数时向逆时针方向，为负数时向增时针开始旋转
        /// </summary>
        private double angle = 0;

        //angle为正数时向逆时针方向
        //angle为负数时向增时针开始旋转
        public double Angle
        {
            // Applies the angle to rt when the preview is visible, or else to rtPic when the photo
            // is visible. If both are collapsed, the value is only stored and no transform
            // changes.
            private set {
                angle = value;
                if (PhotoShow.Visibility == Visibility.Visible)
                {
                    rt.Angle = angle;
                } else if (Photo.Visibility == Visibility.Visible)
                {
                    rtPic.Angle = angle;
                }
            }
            get
            {
                return angle;
            }
        }
        
        public bool IsOperating{ set; get; } = false;
        /// <summary>
        /// Pointer position at the first move of a drag. MyMouseMove uses it as the anchor for
        /// offsets, and it is null between drags.
        /// </summary>
        private Point? bgnPoint = null;
        /// <summary>
        /// Margin of the image when the drag or pinch began. New margins are computed as this value
        /// plus an offset, not by accumulating small deltas.
        /// </summary>
        private Thickness downMargin = new Thickness(0);
        /// <summary>
        /// ScaleX of the image when the gesture began. Pinch ratios multiply this value, and ScalAt
        /// divides by it to get the relative factor it hands to TouchMoveUtil.
        /// </summary>
        private double downSlideScal = 1.0;
        private Point? downPoint = null;
        /// <summary>
        /// Finger distance when the pinch started. Together with lastLen it forms the ratio that is
        /// passed to ScalAt.
        /// </summary>
        private double bgnLen;
        private double lastLen;
        private Point lastPoint;
        /// <summary>
        /// Dispatcher timer created in Init. When it fires it hides bdPre and stops itself, so it
        /// fires once per Start.
        /// </summary>
        private DispatcherTimer scaleTimer;
        private MediaPlayer mediaPlayer;
        /// <summary>
        /// Set while a capture is in progress, so a second CapturePhoto call returns at once
        /// instead of overlapping.
        /// </summary>
        private bool isReady2Capture = false;
        /// <summary>
        /// Records that the showcase preview format was already set. It is cleared whenever a
        /// different device starts, so the format is chosen again the next time the showcase device
        /// starts.
        /// </summary>
        private bool HasConfigCamera = false;
        /// <summary>
        /// Total image transform already applied to the line shapes. UpdateCanvasLine applies only
        /// the difference from it and then appends that difference, so afterwards it equals the
        /// current full transform.
        /// </summary>
        private Matrix lastImageMatrix = Matrix.Identity;

        /// <summary>
        /// Times the press-to-release interval. OnMouseUp treats a release under 120 ms as a tap
        /// that triggers focusing.
        /// </summary>
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();

        //当前图片页面的变换信息
        private Dictionary<int, PageTransform> photoTransforms = null;
        //当前图片页面的变换信息
        public Dictionary<int, PageTransform> PhotoTransforms {
            // Created lazily so reads never return null. Init and InitUI replace the dictionary,
            // which drops every saved page transform.
            get {
                if (photoTransforms == null)
                {
                    photoTransforms = new Dictionary<int, PageTransform>();
                }
                return photoTransforms; }
            set { photoTransforms = value; }
        }
        /// <summary>
        /// Sets camera parameters and focus by device name, and reports whether a device supports
        /// focus during preview.
        /// </summary>
        DirectShowHelper directShowHelper = new DirectShowHelper();
        //文件播放路径
        private string wavFilePath { get { return Environment.CurrentDirectory + @"\Resources\shutter.wav"; } }

        private int currentPageIndex = 0;
        public int CurrentPageIndex {
            get { return currentPageIndex; }
            // Saves the outgoing page's line matrix before switching and then loads the incoming
            // one, or identity if that page has no entry. Example: moving from page 0 to page 3
            // stores lastImageMatrix in entry 0 and loads entry 3's CurMatrix.
            set {
                if (photoTransforms.ContainsKey(currentPageIndex))
                {
                    photoTransforms[currentPageIndex].CurMatrix = lastImageMatrix;
                }
                currentPageIndex = value;
                if (photoTransforms.ContainsKey(currentPageIndex))
                {
                    lastImageMatrix = photoTransforms[currentPageIndex].CurMatrix;
                } else
                {
                    lastImageMatrix = Matrix.Identity;
                }
            }
        }
        /// <summary>
        /// Re-entrancy flag for StartCapturePreviewAsync. It is reset on every exit path that
        /// follows the point where it was set.
        /// </summary>
        bool isOnReady = false;
        /// <summary>
        /// Makes the first key "9" received do nothing except set this flag. Only later "9" presses
        /// rotate the image.
        /// </summary>
        bool hasRcv9 = false;
        /// <summary>
        /// Init runs here and again on Loaded. The isInit flag makes the second call a no-op unless
        /// Unloaded has cleared it in between.
        /// </summary>
        public CameraPlayer()
        {
            InitializeComponent();
            Loaded += UiControl_Loaded;
           Unloaded += UiControl_Unloaded;
            Init();
        }

        /// <summary>
        /// With addorset true the angle is added to the current one, for example 270 + 90 gives 360
        /// with no wrapping. With false the angle replaces the current one. The lines are then
        /// rotated with the image, and the angle is stored for the current page.
        /// </summary>
        public void RoateAngle(double angle, bool addorset = true)
        {
            if (addorset)
            {
                Angle += angle;
            }
            else
            {
                Angle = angle;
            }
            var matrix1 = WhiteBoardCanvas.CurPage.PagePara.Matrix;
            var isPlay = IsPlaying;
            var visi = (isPlay ? PhotoShow : Photo).Visibility;
            UpdateCanvasLine();
            // Creates a default page entry so the angle has somewhere to be stored.
            if(!photoTransforms.ContainsKey(CurrentPageIndex))
            {
                photoTransforms.Add(CurrentPageIndex, new PageTransform() { Scale = 1.0, RotateAngle = 0 });
            }
            photoTransforms[CurrentPageIndex].RotateAngle = Angle;
        }
        /// <summary>
        /// 缩放倍数 在这期间scalx最小几收为1 
        /// </summary>
        /// <param name="scalx">x轴缩放倍数</param>
        /// <param name="scaly">y轴缩放倍数</param>
        public bool ScalAt(double scalx, double scaly, Point center,bool add=true)
        {
            // Snaps factors within 0.02 of 1 to exactly 1. For example, a pinch ratio of 1.015 is
            // treated as no zoom, which absorbs finger jitter.
            if (Math.Abs(scalx - 1) < 0.02)
            {
                scalx = 1;
            }
            if (Math.Abs(scaly - 1) < 0.02)
            {
                scaly = 1;
            }
            double fullX = scalx;
            double fullY = scaly;
            // Works on the preview or the photo according to IsPlaying, so both the transform and
            // the margin changes hit the visible image.
            var transform = IsPlaying ? st : stPic;
            var imContrl= IsPlaying ? PhotoShow : Photo;
              //缩放比
            if (add)
            {
                // Add mode is used by buttons and keys. The step is added to the current scale and
                // rounded to one decimal, so 1.0 + 0.1 gives 1.1. This call also serves as the
                // gesture start, so the margin, scale and anchor rectangle are captured here.
                fullX = Math.Round(transform.ScaleX + scalx, 1);
                fullY = Math.Round(transform.ScaleY + scaly, 1);
                downMargin = imContrl.Margin;
                downSlideScal = transform.ScaleX;
                // Gives TouchMoveUtil the image's current bounds in whiteboard coordinates. It
                // needs them to compute how far the image must shift so the zoom stays centred on
                // the given point.
                var leftTop = imContrl.TranslatePoint(new Point(0,0), WhiteBoardCanvas);
                var rightBottom = imContrl.TranslatePoint(new Point(imContrl.ActualWidth, imContrl.ActualHeight), WhiteBoardCanvas);
                TouchMoveUtil.BasicRect = new Rect(leftTop, rightBottom);
                TouchMoveUtil.BgnPoint = center;
                TouchMoveUtil.OperaCenter = center;
            }
            else
            {
                // Pinch mode: scalx is a ratio to the start-of-gesture scale. It is smoothed by
                // Kalman, and the smoothed width ratio is used for both axes. For example, start
                // scale 2 and smoothed ratio 1.5 give 3.
                var op = Kalman(scalx, 0);
                fullX = downSlideScal * op.Size.Width;
                fullY = downSlideScal * op.Size.Height;
            }
            //随着大小的改变，位置有些偏移，需要矫正
            fullX = Math.Min(fullX, 5);
            // Keeps the absolute scale in the range 0.24 to 5. In add mode, 4.9 + 0.1 = 5.0, and
            // the next step of 5.1 is clamped back to 5.
            fullX = Math.Max(fullX, 0.24);
            fullY = Math.Min(fullY, 5);
            fullY = Math.Max(fullY, 0.24);
            // Converts the clamped absolute scale back into a ratio to the start scale, because
            // TouchMoveRect works in relative factors.
            scalx = fullX / downSlideScal;
            scaly = fullY / downSlideScal;
            var touchOp = TouchMoveUtil.TouchMoveRect(center, new Size(scalx, scaly), 0);
            var newLeft = downMargin.Left + touchOp.Vector.X;
            var newTop = downMargin.Top + touchOp.Vector.Y;
            // Shifting left and top while setting the opposite sides to their negatives moves the
            // image without changing its layout size.
            imContrl.Margin = new Thickness(newLeft, newTop, -newLeft, -newTop);
            transform.ScaleX = fullX;
            transform.ScaleY = fullY;
            UpdateCanvasLine();
            if (!photoTransforms.ContainsKey(CurrentPageIndex))
            {
                photoTransforms.Add(CurrentPageIndex, new PageTransform() { Scale = 1.0, RotateAngle = 0 });
            }
            // Only the X scale is stored. DisplayPhoto and ReCoverPage later apply it to both
            // axes.
            photoTransforms[CurrentPageIndex].Scale = fullX;
            return true;
        }
        /// <summary>
        /// 缩放倍数 在这期间scalx最小几收为1 
        /// </summary>
        /// <param name="scalx">x轴缩放倍数</param>
        /// <param name="scaly">y轴缩放倍数</param>
        public void Scal(double scalx, double scaly,bool add=true)
        {
            var contrl = (IsPlaying ? PhotoShow : Photo);
            // Zooms about the image centre, translated into whiteboard coordinates, which is the
            // space ScalAt and TouchMoveUtil work in.
            var center = new Point(contrl.ActualWidth/2, contrl.ActualHeight/2);
             center = contrl.TranslatePoint(center, WhiteBoardCanvas);
            ScalAt(scalx, scaly, center, add);
        }
        public event EventHandler CapturePhotoEnd;

        /// <summary>
        /// Chooses a device (remembered or manually selected), creates a MediaCapture on it and
        /// starts the preview in PhotoShow. It configures the showcase device and persists the
        /// chosen ID. It returns early if the control is not loaded or a start is already underway,
        /// and errors are logged rather than thrown.
        /// </summary>
        public async Task StartCapturePreviewAsync(bool isManul = false,bool canRGCamAutoRotate = true, bool isFirtStart = false)
        {
            log.Debug("StartCapturePreviewAsync");
            if (!IsLoaded)
            {
                log.Debug($"IsLoaded:{IsLoaded}");
                return;
            }
            // Rejects overlapping starts. The flag must be cleared on every later return, or the
            // preview could never be started again.
            if (isOnReady)
            {
                log.Debug($"isOnReady:{isOnReady}");
                return;
            }
            isOnReady = true;
            log.Debug($"判断完是否正在准备播放，将isOnReady设置为true");
            //锁定播放 满足一个文件一个文件播放
            if (IsPlaying)//正在播放中
            {
                log.Debug($"当前有视频再播放，先停止");
                // An old preview must be released first, because only one MediaCapture is held at
                // a time.
                await StopPreview();
            }
            try
            {
                // The preview always uses page 0, so this also swaps that page's line matrix into
                // lastImageMatrix.
                CurrentPageIndex = 0;
                // Automatic starts pick the remembered or fallback device. Manual starts take the
                // device at CurrentDevice and also clear the page-0 shapes.
                if (!isManul)
                {
                    await GetNeedCamID();

                }
                else
                {
                    // Requires Devices to be filled and CurrentDevice to be in range. No refresh
                    // happens on this path.
                    CurrentDeviceID = Devices[CurrentDevice].Id;
                    CleanAtoms();
                }

                // An empty ID means no device is available. The error panel is shown and the start
                // aborts.
                if (string.IsNullOrEmpty(CurrentDeviceID))
                {
                    log.Debug($"未找到任何设备...");
                    ShowCameraError();
                    isOnReady = false;
                    return;
                }
                ShowCameraError(false);
                var settings = new MediaCaptureInitializationSettings
                {
                    VideoDeviceId = CurrentDeviceID
                };
                int i = 0;
                // Maps the chosen ID back to its index. If several entries match, the last match
                // wins.
                for (; i < Devices.Count(); i++)
                {
                    if (Devices[i].Id == CurrentDeviceID)
                        CurrentDevice = i;
                }
                if (Devices[CurrentDevice].Name == "RG-IIB-HS1000E")
                {
                    IsShowcasePlaying = true;
                }
                else
                {
                    IsShowcasePlaying = false;
                    // A different device resets the showcase configuration, so the preview format
                    // is chosen again next time.
                    HasConfigCamera = false;
                }

                // A new capture is built for each start. StopPreview disposes the previous one.
                mediaCapture = new MediaCapture();
                await mediaCapture.InitializeAsync(settings);

                preview = new MyCapturePreview(mediaCapture);
                if (IsShowcasePlaying)
                {
                    //设置高拍仪摄像头的分辨率 高拍仪要求拍照的时候，最大分辨率，但是预览的时候，则采用效果比较合适的分辨率最好，
                    if (!HasConfigCamera)
                    {
                        // Lists the preview formats the device offers, so an exact resolution and
                        // frame rate can be picked.
                        var videoPropertiesAsEnumerable = mediaCapture.VideoDeviceController
                                                                       .GetAvailableMediaStreamProperties(MediaStreamType.VideoPreview)
                                                                       .OfType<VideoEncodingProperties>().ToList();

                        // Prefers exactly 3264×2448 with frame-rate numerator 15. If no format
                        // matches, the result is null.
                        var chosenPreviewProperties = videoPropertiesAsEnumerable.Where(p => p.Width == 3264 && p.Height == 2448 && p.FrameRate.Numerator == 15).FirstOrDefault();
                        // On processors whose name contains "i3", or on machines reporting one or
                        // two cores, the choice is replaced by 1280×960 with numerator 5, even if
                        // the first format was found.
                        if (Constants.PlatformInfo.ProcessorName.ToLower().Contains("i3") || Constants.PlatformInfo.NumberOfCores == "2" || Constants.PlatformInfo.NumberOfCores == "1")
                        {
                            chosenPreviewProperties = videoPropertiesAsEnumerable.Where(p => p.Width == 1280 && p.Height == 960 && p.FrameRate.Numerator == 5).FirstOrDefault();
                        }
                        // If no matching format exists, the device default is kept and
                        // HasConfigCamera stays false, so the lookup repeats on the next start.
                        if (chosenPreviewProperties != null)
                        {
                            await mediaCapture.VideoDeviceController.SetMediaStreamPropertiesAsync(MediaStreamType.VideoPreview, chosenPreviewProperties);
                            log.Debug($"设置取景参数：{chosenPreviewProperties.Width},{chosenPreviewProperties.Height},{chosenPreviewProperties.FrameRate.Numerator}");
                            HasConfigCamera = true;
                        };
                        chosenPreviewProperties = null;
                    }

                    // The showcase device image is turned to an absolute 90 degrees.
                    if (canRGCamAutoRotate)
                    {
                        RoateAngle(90, false);
                        // Folds the same 90-degree turn into lastImageMatrix after RoateAngle has
                        // run, so later UpdateCanvasLine calls count it as already applied and do
                        // not rotate the lines by it again.
                        lastImageMatrix.RotateAt(90, ActualWidth / 2, ActualHeight / 2);
                    }
                }

                // Device parameters are set by name before the preview starts. Focus is set by
                // name only after StartAsync completes.
                directShowHelper.SetDefaultCamPrams(Devices[CurrentDevice].Name);
                PhotoShow.Source = preview;
                log.Debug("preview.StartAsync Ready...");
                // The preview must be running before IsPlaying turns true. Gesture code switches
                // to PhotoShow based on that flag.
                await preview.StartAsync();
                directShowHelper.SetFocus(Devices[CurrentDevice].Name, false, 50);
                IsPlaying = true;
                // Starts the four-hour restart timer created in Init.
                memoryMointor.Start();
                log.Debug("preview.StartAsync finiished...");
                //显示提示控件
                if (Devices.Count > 0 && isFirtStart)
                {
                    ShowFocusTip();
                }

                // The main-window tip is shown only on a first start and only for devices other
                // than the showcase device.
                if (Devices[CurrentDevice].Name!= "RG-IIB-HS1000E" && isFirtStart)
                {
                    var win = Window.GetWindow(this) as MainWindow;
                    if (win != null)
                    {
                        win.ShowTip();
                    }
                }
                // Persists the ID both to config and to the session parameters. GetNeedCamID reads
                // the session value first and the config key second.
                GlobalProperty.Instance.SetConfig("DeviceKey", CurrentDeviceID);
                GlobalProperty.Instance.LastParams.CamDeviceID = CurrentDeviceID;
                EventBus.GetInstance().AsycTriggerAction(new TakePhotoShowEventMsg { ShowPic = Photo.Visibility == Visibility.Visible, CanEnable = true });
                // Cleared only after every step has succeeded. The catch clears it on failure.
                isOnReady = false;
                GernerMethod.SendDotModel(DotOperaType.DotCapTureStart);
            }
            catch (Exception e)
            {
                // Resetting here allows a retry. IsPlaying stays at whatever it was when the
                // exception was thrown.
                isOnReady = false;
                log.Error($"StartCapturePreviewAsync", e);
            }
        }
        /// <summary>
        /// 清除画板元素
        /// </summary>
        private void CleanAtoms()
        {
            // Runs asynchronously on the dispatcher, so the shapes are removed after this method
            // returns, not before.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Iterates from the last index down so that removing a shape does not shift the
                // indices that are still to be visited.
                for (int i = WhiteBoardCanvas.CurFile.SlidePages[0].ShapeCount - 1; i >  -1; i--)
                {
                    var a = WhiteBoardCanvas.CurFile.SlidePages[0][i];
                    WhiteBoardCanvas.RemoveIAtom(a);
                };
                // Resets the preview page's angle, scale and margin once its shapes are gone.
                UpdataCameraPagePara(true);
            }));
        }

        /// <summary>
        /// Sets CurrentDeviceID in this order: the session ID, else the config "DeviceKey". If that
        /// ID is not in a fresh device list, it falls back to the showcase device by name, then the
        /// first device, then "". For example, with no saved ID and only one webcam, that webcam is
        /// chosen.
        /// </summary>
        private async Task GetNeedCamID()
        {
            var id = "";
            if (!String.IsNullOrEmpty(GlobalProperty.Instance.LastParams.CamDeviceID))
            {
                id = GlobalProperty.Instance.LastParams.CamDeviceID;
                log.Debug($"上一次有登录记录下的设备id:{id}");
            }
            else
            {
                GlobalProperty.Instance.InitConfigFiles();
                var deviceID = GlobalProperty.Instance.GetConfig("DeviceKey");
                id = deviceID;
                log.Debug($"上一次没登录记录下的设备id:{id}");

            }
            // The device list is refreshed before matching, because IDs from an older enumeration
            // may no longer be present.
            await UpdateWebCarema();
            DeviceInformation device;
            device = Devices.Where(p => p.Id == id).FirstOrDefault();
            if (device != null)
            {
                CurrentDeviceID = device.Id;
                log.Debug($"记录中的设备存在");
            }
            else
            {
                device = Devices.Where(p => p.Name == "RG-IIB-HS1000E").FirstOrDefault();
                if (device != null)
                {
                    CurrentDeviceID = device.Id;
                    log.Debug($"记录中的设备不存在，默认打开高拍仪");
                }
                else
                {
                    // Leaves an empty ID when there are no devices, which the caller treats as an
                    // error.
                    CurrentDeviceID = Devices.Count() > 0 ? Devices.First().Id : "";
                    log.Debug($"记录中的设备不存在，且高拍仪不存在，默认选取一个摄像头");
                }

            }
        }

        /// <summary>
        /// Ignores calls while a capture is running. It flashes the overlay and plays the shutter
        /// sound before capturing.
        /// </summary>
        public async Task CapturePhoto()
        {
            if (isReady2Capture)
            {
                return;
            }
            isReady2Capture = true;
            StartStory();
            // The sound file is reopened before each Play, so the sound starts from the beginning
            // every time.
            mediaPlayer.Open(new Uri(wavFilePath));
            mediaPlayer.Play();
            await CapturePhoto2();
        }

        /// <summary>
        /// Captures a JPEG from the running MediaCapture and rotates it to match Angle. It saves it
        /// under a new GUID name, plus a reduced "Temp_" copy in the same folder. CapturePhotoEnd
        /// is raised with the Temp_ path only when both files exist, and isReady2Capture is always
        /// cleared at the end.
        /// </summary>
        public async Task CapturePhoto2() 
        {
            //随机生成一个名字
            string photoName = Guid.NewGuid().ToString();
            string photoPath;
            string photoPath2;
            // Both files share one GUID. DisplayPhoto recovers the full-size path by stripping
            // "Temp_" from the name.
            photoPath = Constants.ShowcaseDirPath + "\\" + photoName + ".jpeg";
            photoPath2 = Constants.ShowcaseDirPath + "\\" + "Temp_" + photoName + ".jpeg";
            try
            {
                using (var memoryStream = new InMemoryRandomAccessStream())
                {
                    if (mediaCapture != null)
                    {
                        var imgformat = ImageEncodingProperties.CreateJpeg();
                        log.Debug($"Prepare Capture:");
                        // Captures into an in-memory stream, which is then converted into a .NET
                        // stream for System.Drawing.
                        await mediaCapture.CapturePhotoToStreamAsync(imgformat, memoryStream);

                        // Rewinds to the start, because the capture leaves the position at the end
                        // of the data.
                        memoryStream.Seek(0);
                        using (Stream stream = memoryStream.AsStream())
                        {
                            byte[] array = new byte[stream.Length];
                            stream.Read(array, 0, array.Length);
                            stream.Position = 0;
                            var bitmap = new Bitmap(stream);
                            //步骤1：根据TakePhotoEditWindow中的旋转角度，确认最终保存图片需要的旋转角度
                            RotateFlipType rotateType;
                            // The angle is truncated to an int and reduced modulo 360, keeping its
                            // sign. For example, 450 becomes 90 and -450 becomes -90.
                            var angle = (int)(Angle % 360);
                            if (IsShowcasePlaying)
                            {
                                angle %= 360;
                            }
                            // Only multiples of 90 rotate the file. Positive and negative
                            // equivalents map to the same turn: 90 and -270 both give Rotate90,
                            // and -90 gives Rotate270. An angle such as 45 saves the image
                            // unrotated.
                            switch (angle)
                            {
                                case 90:
                                case -270:
                                    rotateType = RotateFlipType.Rotate90FlipNone;
                                    break;
                                case 180:
                                case -180:
                                    rotateType = RotateFlipType.Rotate180FlipNone;
                                    break;
                                case 270:
                                case -90:
                                    rotateType = RotateFlipType.Rotate270FlipNone;

                                    break;
                                default:
                                    rotateType = RotateFlipType.RotateNoneFlipNone;
                                    break;
                            }
                            //步骤2：旋转图片然后保存
                            bitmap.RotateFlip(rotateType);
                            bitmap.Save(photoPath, ImageFormat.Jpeg);
                            // The Temp_ copy comes from GetReducedImage(0.1) on the rotated
                            // bitmap, so it has the same orientation as the full-size file.
                            bitmap.GetReducedImage(0.1).Save(photoPath2, ImageFormat.Jpeg);
                            bitmap.Dispose();
                            bitmap = null;
                        }
                    }
                }
                GernerMethod.SendDotModel(DotOperaType.DotCapTured);
            }
            catch (Exception e)
            {
                // Nulling both paths ensures no completion event is raised for a failed capture.
                log.Error($"CapturePhoto", e);
                photoPath = null;
                photoPath2 = null;
            }
            // Checks both files on disk, so a capture that left a file missing raises no event.
            // This also covers the case where mediaCapture was null and nothing was written.
            if (photoPath != null && File.Exists(photoPath) && photoPath2 != null && File.Exists(photoPath2))
            {
                OnCapturePhotoEnd(photoPath2);
            }

            log.Debug($"End Capture:");
            // Cleared after every attempt, whether or not it succeeded, so the next CapturePhoto
            // is accepted.
            isReady2Capture = false;     
        }

        /// <summary>
        /// When set, OnCapturePhotoEnd waits on it for up to one second before raising the event.
        /// </summary>
        AutoResetEvent inStory = null;
        /// <summary>
        /// Raises CapturePhotoEnd synchronously on the application dispatcher. The file path is
        /// passed as the sender and the event args are empty.
        /// </summary>
        private void OnCapturePhotoEnd(string filePath)
        {
            if (inStory != null)
            {
                inStory.WaitOne(1000);
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (CapturePhotoEnd != null)
                {
                    CapturePhotoEnd(filePath, EventArgs.Empty);
                }
              
            });           
        }

        /// <summary>
        /// 高拍仪按键事件处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventData"></param>
        private void ShowcaseKeyHandler(object sender, IEventData eventData)
        {
            // Ignores event data that is not a KeyEventMsg.
            KeyEventMsg keyEvent = eventData as KeyEventMsg;
            if (keyEvent != null)
            {
                DoSomethingByKey(keyEvent.KeyValue);
            }
        }

        /// <summary>
        /// 根据按键值进行缩放或旋转
        /// </summary>
        /// <param name="value"></param>
        private void DoSomethingByKey(object value)
        {
            // Physical keys act only while the showcase device is previewing. "2" zooms in by 0.1,
            // "3" zooms out by 0.1, and "9" rotates by 90 degrees.
            if (!IsShowcasePlaying)
            {
                return;
            }
            if (value.ToString() == "2")
            {
                Scal(0.1, 0.1);
                return;
            }
            if (value.ToString() == "3")
            {
                Scal(-0.1, -0.1);
                return;
            }
            // The first "9" received after construction only sets hasRcv9. Every later "9" adds 90
            // degrees.
            if (value.ToString() == "9")
            {
                if (hasRcv9)
                {
                    RoateAngle(90);
                }
                hasRcv9 = true;
            }
        }

        /// <summary>
        /// 拍照闪屏效果
        /// </summary>
        private void StartStory()
        {
            // Shows the flash overlay and hides it about 50 ms later. The hide is marshalled
            // through the overlay's Dispatcher because the timer callback does not run on the UI
            // thread.
            photoStory.Visibility = Visibility.Visible;
            BasicUtil.SetTimers(() =>
            {
                photoStory.Dispatcher.Invoke(() =>
                {
                    photoStory.Visibility = Visibility.Collapsed;
                });
            }, 50, false);
        }

        /// <summary>
        /// Stops the preview only if the current device is still in a fresh device list. If it was
        /// unplugged, StopAsync is skipped, but the capture is still disposed and dropped, and
        /// IsPlaying is cleared. On an exception IsPlaying stays unchanged.
        /// </summary>
        public async Task StopPreview(bool isShowcaseOut = false)
        {
            log.Debug($"StopPreview: currentDeviceID" + CurrentDeviceID);
            try
            {
                if (mediaCapture != null)
                {
                    var devices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
                    Devices = devices;
                    if (Devices.Where(p => p.Id == CurrentDeviceID).FirstOrDefault() != null)
                    {
                        log.Debug($"当前播放的设备存在于设备列表中，开始停止取景");
                        await preview.StopAsync();
                        // The ID and the restart timer are cleared only when the device was still
                        // present. An unplugged device keeps its ID.
                        CurrentDeviceID = "";
                        memoryMointor.Stop();
                    };
                    preview = null;
                    mediaCapture.Dispose();
                    mediaCapture = null;
                    PhotoShow.Source = null;
                }
                IsPlaying = false;
                IsShowcasePlaying = false;
                log.Debug($"StopPreview End...");
                GernerMethod.SendDotModel(DotOperaType.DotCapTureEnd);
            }
            catch (Exception e)
            {
                log.Error("StopPreview:" + e);
                preview = null;
                mediaCapture?.Dispose();
                mediaCapture = null;
                PhotoShow.Source = null;
            }
        }
        /// <summary>
        /// Clears the photo and resets Angle. Which rotation transform this reaches depends on
        /// which image is visible at that moment.
        /// </summary>
        public void StopDisplayPic()
        {
            Photo.Source = null;
            Angle = 0;
        }
        /// <summary>
        /// IsVisibleChanged="WebcamControl_OnIsVisibleChanged" 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void WebcamControl_OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
             
            // Any change to not-visible stops the preview, which releases the camera.
            if (!Equals(e.NewValue, true))
            {
                await StopPreview();
            }
        }
        /// <summary>
        /// 卡错误提示
        /// </summary>
        /// <param name="flag"></param>
        /// <param name="srKey"></param>
        public void ShowCameraError(bool flag = true, string srKey = "OpenDevice")
        {
             // The text is set even when the panel is being hidden, so it always holds the message
             // for srKey.
             panelReminder.Visibility = flag ? Visibility.Visible : Visibility.Collapsed;
             txtReminder.Text = $"{SR.GetValue(srKey)}";

        }
        
        /// <summary>
        /// 显示照片
        /// </summary>
        /// <param name="photoPath"></param>
        /// <param name="pageIndex">照片所在页</param>
        public async Task DisplayPhoto(string photoPath,int pageIndex)
        {
            log.Debug($"DisplayPhoto:photoPath: {photoPath}");
            // The live preview is stopped first, so the photo replaces it and the camera is
            // released.
            if (IsPlaying)
            {
                GernerMethod.SendDotModel(DotOperaType.DotCapTureEnd);
                await StopPreview();
            }
            ShowCameraError(false);

            // Restores this page's saved scale, angle and margin, or creates a default entry for
            // it. Angle goes through its setter, so it reaches whichever image is visible at this
            // moment.
            if (photoTransforms.ContainsKey(pageIndex))
            {
                stPic.ScaleX = photoTransforms[pageIndex].Scale;
                stPic.ScaleY = photoTransforms[pageIndex].Scale;
                Angle = photoTransforms[pageIndex].RotateAngle;
                Photo.Margin = photoTransforms[pageIndex].Margin;
            }
            else
            {
                Angle = 0;
                stPic.ScaleX = 1;
                stPic.ScaleY = 1;
                photoTransforms.Add(pageIndex, new PageTransform() { Scale = 1.0, RotateAngle = 0 });
                Photo.Margin = new Thickness(0);
            };
            // Assigned after the entry exists, so the setter stores the old page's line matrix and
            // loads this page's matrix.
            CurrentPageIndex = pageIndex;
            EventBus.GetInstance().AsycTriggerAction(new TakePhotoShowEventMsg { ShowPic = true, CanEnable = true });
            ChangePicShowVisibilty(true);
            // Loads the full-size file even when given the Temp_ path. For example,
            // ".../Temp_abc.jpeg" becomes "abc.jpeg" under ShowcaseDirPath.
            string originPhoto = Path.GetFileName(photoPath).Replace("Temp_", "");
            var thumSource = ImageUtil.GetSource(System.IO.Path.Combine(Constants.ShowcaseDirPath, originPhoto));
            Photo.Source = thumSource;
            log.Debug("DisplayPhoto end...");
        }

        /// <summary>
        /// 切换照片与取景画面的显示
        /// </summary>
        /// <param name="flag">true显示照片，false显示取景</param>
        public void ChangePicShowVisibilty(bool flag = true)
        {
            // true shows the photo and hides the preview, and false does the reverse. Each
            // property is written only when its value actually changes.
            if (flag)
            {
                if (PhotoShow.Visibility != Visibility.Collapsed)
                {
                    PhotoShow.Visibility = Visibility.Collapsed;
                }
                if (Photo.Visibility != Visibility.Visible)
                {
                    Photo.Visibility = Visibility.Visible;
                }
            }
            else
            {
                if (PhotoShow.Visibility != Visibility.Visible)
                {
                    PhotoShow.Visibility = Visibility.Visible;
                }
                if (Photo.Visibility != Visibility.Collapsed)
                {
                    Photo.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// 重置界面的缩放和旋转
        /// </summary>
        public void InitUI()
        {
            // Resets both images' scale and rotation, discards every saved page transform and
            // clears the preview margin.
            log.Debug("InitUI");
            st.ScaleX = 1;
            st.ScaleY = 1;
            stPic.ScaleY = 1;
            stPic.ScaleX = 1;
            rt.Angle = 0;
            rtPic.Angle = 0;
            photoTransforms = new Dictionary<int, PageTransform>();
            PhotoShow.Margin = new Thickness();
        }

        /// <summary>
        /// 更新取景页面的变换参数
        /// </summary>
        /// <param name="forceReset">是否强制重置</param>
        public void UpdataCameraPagePara(bool forceReset = false)
        {
            // With forceReset, the preview page is set to angle 0, scale 1 and zero margin, both
            // on screen and in entry 0. Otherwise the saved values are restored from entry 0.
            if (forceReset)
            {
                Angle = 0;
                st.ScaleX = 1;
                st.ScaleY = 1;
                PhotoShow.Margin = new Thickness();
                if (!photoTransforms.ContainsKey(0))
                {
                    photoTransforms.Add(0, new PageTransform());
                }
                photoTransforms[0].RotateAngle = 0;
                photoTransforms[0].Scale = 1;
                photoTransforms[0].Margin = new Thickness();
                return;
            }
            ReCoverPage();
        }

        /// <summary>
        /// 恢复取景页面的变换参数
        /// </summary>
        public void ReCoverPage()
        {
            // Applies entry 0 to the preview transforms. If there is no entry, a default one is
            // added and the screen is left unchanged.
            if (photoTransforms.ContainsKey(0))
            {
                Angle = photoTransforms[0].RotateAngle;
                st.ScaleX = photoTransforms[0].Scale;
                st.ScaleY = photoTransforms[0].Scale;
                PhotoShow.Margin = photoTransforms[0].Margin;
                return;
            }
            photoTransforms.Add(0, new PageTransform() { Scale = 1.0, RotateAngle = 0 });
        }
       
        /// <summary>
        /// Restart timer created in Init with a four-hour interval. StartCapturePreviewAsync starts
        /// it, and StopPreview stops it only when the device was still present.
        /// </summary>
        System.Timers.Timer memoryMointor = null;
        /// <summary>
        /// 初始化定时器
        /// </summary>
        public void Init()
        {
            
            try
            {
                // Makes repeat calls do nothing until UnInit has run, so the handlers and timers
                // are not duplicated.
                if (isInit)
                    return;
                isInit = true;
                // Physical-key and picture-command events from the event bus feed into
                // DoSomethingByKey and PicProcessHandler.
                EventBus.GetInstance().Register<KeyEventMsg>(ShowcaseKeyHandler);

                EventBus.GetInstance().Register<PicControlEventMsg>(PicProcessHandler);

                log = log4net.LogManager.GetLogger(
             MethodInfo.GetCurrentMethod().DeclaringType);
                // Device enumeration is async void and not awaited, so Devices may still be null
                // or empty when Init returns.
                InitializeWebCam();
                GlobalProperty.Instance.CameraWin = this;

                photoTransforms = new Dictionary<int, PageTransform>();
                // The callback hides bdPre and stops its own timer, so each Start hides it once,
                // one second later.
                scaleTimer = BasicUtil.SetDispatcherTimer(() =>
                {
                    bdPre.Visibility = Visibility.Collapsed;
                    scaleTimer.Stop();
                }, 1000);
                // The shutter sound is opened once here. CapturePhoto reopens it before each Play.
                mediaPlayer = new MediaPlayer();
                mediaPlayer.MediaOpened += MediaPlayer_MediaOpened;

                mediaPlayer.Open(new Uri(wavFilePath));
                log.Debug($"初始化定时器.....");
                // Every four hours, if a preview is running, it is stopped and started again on
                // the UI thread with automatic device choice and auto-rotate on.
                memoryMointor = BasicUtil.SetTimers(()=> {
                    this.Dispatcher.Invoke(new Func<Task>(async () =>     //让UI线程处理
                    {
                        if (isplaying)
                        {

                            log.Debug($"经历了4个小时，重启摄像头");
                            //进行一次摄像头的重新排队
                            await StopPreview();
                            await StartCapturePreviewAsync(false, true);
                        }



                    }));
                },4*60*60*1000, false);
            }
            catch (Exception e)
            {
                log.Error($"CameraPlayer Exception", e);
            }


        }    

        


        private void MediaPlayer_MediaOpened(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// 注册图片控制事件处理
        /// </summary>
        /// <param name="eventData"></param>
        private void PicProcessHandler(object sender, IEventData eventData)
        {
            // Commands apply only while a photo is shown: "1" zooms in by 0.1, "-1" zooms out by
            // 0.1, and "0" rotates by 90. Text that is not a number, and any other number, is
            // ignored.
            PicControlEventMsg picEvent = eventData as PicControlEventMsg;
            //只有有图片显示时，这个控件先显示 图片调整
            if (picEvent != null&& Photo.Visibility == Visibility.Visible)
            {
                int command;
                if (int.TryParse(picEvent.Command,out command))
                {
                    switch (command)
                    {
                        case 1: //放大
                            Scal(0.1, 0.1);
                            break;
                        case -1://缩小
                            Scal(-0.1, -0.1);
                            break;
                        case 0://90度
                            RoateAngle(90);
                            break;

                    }
                }              
            }
            
        }

        public void UnInit()
        {
            // Unregisters both event-bus handlers and clears isInit, so Init can run again on the
            // next Loaded. Timers and the media player are left as they are.
            if (isInit)
            {
                EventBus.GetInstance().UnRegister<KeyEventMsg>(ShowcaseKeyHandler);
                EventBus.GetInstance().UnRegister<PicControlEventMsg>(PicProcessHandler);
                isInit = false;
            }


        }

        public void UiControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // A failure during Init on Loaded is logged rather than thrown.
                Init();
            }
            catch(Exception ex)
            {
                log.Error($"CameraPlayer UiControl_Loaded", ex);
            }
        }
        public void UiControl_Unloaded(object sender, RoutedEventArgs e)
        {

            // Unloading only unregisters the handlers. It does not stop a running preview.
            Dispose();
        }

        public void Dispose()
        {
            UnInit();
        }
        /// <summary>
        /// 此方法用来修正新加载更新时，id刷新不及时的情况，引起摄像头打开失败的情况
        /// </summary>
        /// <returns></returns>
        public async Task UpdateWebCarema()
        {
            // Refreshes the device list and publishes whether capture can be enabled, which
            // requires at least one device.
            var devices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            Devices = devices;
            EventBus.GetInstance().AsycTriggerAction(new TakePhotoShowEventMsg { ShowPic = Photo.Visibility == Visibility.Visible, CanEnable = Devices.Count >= 1 });
        }
        private async void InitializeWebCam()
        {
            try
            {
                // Enumerates only when no device list exists yet. Errors are logged because this
                // method is async void and nothing awaits it.
                if (Devices == null || Devices.Count < 1)
                {
                    var devices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
                    Devices = devices;
                    EventBus.GetInstance().AsycTriggerAction(new TakePhotoShowEventMsg { ShowPic = Photo.Visibility == Visibility.Visible, CanEnable = Devices.Count >= 1 });
                }
            }
            catch (Exception e)
            {
                log.Error("InitializeWebCam:" + e);
            }

        }
        public static Point GetCenter(List<Point> positions)
        {
            // Returns the origin for an empty list, so callers get (0,0) rather than an exception.
            if (positions.Count < 1)
                return new Point();
            double cx = 0, cy = 0;
            for (int i = 0; i < positions.Count; i++)
            {
                cx += positions[i].X;
                cy += positions[i].Y;
            }
            // Arithmetic mean of the points. For example, (0,0) and (100,50) give (50,25).
            return new Point(cx / positions.Count, cy / positions.Count);
        }

        public static double GetLength(List<Point> points)
        {
            // Returns -1 when there are fewer than two points. Otherwise it returns the distance
            // between the first two points, and any further points are ignored.
            if (points.Count < 2)
            {
                return -1;
            }
            return PointUtil.Distance(points[0], points[1]);
        }
        #region 鼠标操作

        /// <summary>
        /// 手指按下的相关操作 用于平滑和校正手势
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Restarts the tap timer on every press. OnMouseUp reads it to decide whether to
            // focus.
            IsOperating = true;
            stopwatch.Restart();
            // The press position is recorded only for stylus input. OnMouseUp uses it to measure
            // how far a tap moved.
            if (this.IsStylusOver)
            {
                log.Debug("OnMouseDown:IsStylusOver");
                downPoint = e.GetPosition(this);
                return;
            }
        }
        /// <summary>
        /// 鼠标移动时的相关操作
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            if (this.IsStylusOver)
            {
                return;
            }
            base.OnMouseMove(e);
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // The position is taken relative to the parent, which stays still while this
                // control's image moves, so the offsets from bgnPoint do not feed back on
                // themselves.
                System.Windows.Point point = e.GetPosition(this.Parent as UIElement);
                MyMouseMove(point);
            }
            else
            {
                // Moving without the button pressed clears the drag anchor, so the next pressed
                // move starts a new drag.
                bgnPoint = null;
                downMargin = new Thickness(0);
            }
        }
        /// <summary>
        /// 鼠标松开时的相关操作
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            //如果是手指事件触发的鼠标事件 则不进行处理
            IsOperating = false;
            // Stays 0 when no press position was recorded, which counts as not having moved.
            var len = 0.0;
            if (downPoint!= null )
            {
                var upPoint = e.GetPosition(this);
                len =  GetLength(new List<Point>() { downPoint.Value, upPoint});
            }
            log.Debug($"OnMouseUp:{stopwatch.ElapsedMilliseconds},Len:{len},TouchesOver.Count :{TouchesOver.Count()}");
            // Touches are only known on the UI thread, so they are counted before the task starts.
            var touchCount = TouchesOver.Count();
            Task.Run(async () => {
                // A tap focuses the camera: it must be under 120 ms, move under 10 px, use at most
                // one touch, and happen on a device that supports focus during preview. Auto-focus
                // is turned back off 3 s later. This runs on a worker thread.
                if (stopwatch.ElapsedMilliseconds <120 && len<10 && touchCount<2 && Devices.Count > 0 && CurrentDevice > -1 && Devices[CurrentDevice] != null && directShowHelper.IsFocusSupport(Devices[CurrentDevice].Name)&& IsPlaying)
                {
                    directShowHelper.SetFocus(Devices[CurrentDevice].Name, true, 50);
                    await Task.Delay(3000);
                                      directShowHelper.SetFocus(Devices[CurrentDevice].Name, false, 50);
                }
            });
            stopwatch.Stop();
            // For stylus-promoted input, the gesture state is reset only once every touch has
            // lifted, so a multi-finger gesture is not cut short.
            if (this.IsStylusOver)
            {
                if (TouchesOver.Count() == 0)
                {
                    MyMouseUp();
                }
                return;
            }
            base.OnMouseUp(e);
            MyMouseUp();
        }

        /// <summary>
        /// 拖动图片
        /// </summary>
        /// <param name="point"></param>
        private void MyMouseMove(Point point)
        {
            // The first move only records the anchor, the starting margin and the scale. Movement
            // is measured from the next call on.
            if (bgnPoint == null)
            {
                bgnPoint = point;
                var downContrl = IsPlaying ? PhotoShow : Photo;
                var downTransform = IsPlaying ? st : stPic;
                downMargin = downContrl.Margin;
                downSlideScal = downTransform.ScaleX;
                return;
            }
            // No pan happens until the current page has a transform entry, because the pan bounds
            // need its scale.
            if (!photoTransforms.ContainsKey(currentPageIndex))
            {
                return;
            }
            // The pan bound is half of (control size + scaled size) minus 10 px, so at least 10 px
            // of the image stays on screen. For example, a width of 1000 at scale 2 gives maxLeft
            // = (1000+2000)/2-10 = 1490.
            var width = ActualWidth * photoTransforms[currentPageIndex].Scale;
            var height = ActualHeight * photoTransforms[currentPageIndex].Scale;
            var maxLeft = (ActualWidth + width) / 2 - 10;
            var maxTop = (ActualHeight + height) / 2 - 10;
            var imContrl = IsPlaying ? PhotoShow : Photo;
            var offset = point - bgnPoint.Value;
            // Once the path length passes 10 px, the gesture counts as a single-pointer drag. The
            // device is locked to the current stylus device, or -1, so a later second finger does
            // not start a pinch.
            distance += offset.Length;
            if (distance > 10)
            {
                muilType = 1;
                deviceId = Stylus.CurrentStylusDevice == null ? -1 : Stylus.CurrentStylusDevice.Id;
            }
            // Offsets are applied to the start margin and clamped on each axis. For example,
            // maxLeft 1490 and a start of 1400 plus 200 gives 1490.
            var newLeft = downMargin.Left + offset.X;
            newLeft = Math.Min(maxLeft, newLeft);
            newLeft = Math.Max(-maxLeft, newLeft);
            var newTop = downMargin.Top + offset.Y;
            newTop = Math.Min(maxTop, newTop);
            newTop = Math.Max(-maxTop, newTop);
            // Setting the opposite margins to the negated values keeps the layout size the same
            // while the image moves.
            imContrl.Margin = new Thickness(newLeft, newTop, -newLeft, -newTop);
            UpdateCanvasLine();
        }

        /// <summary>
        /// 操作结束，记录位置并重置状态
        /// </summary>
        private void MyMouseUp()
        {
            try
            {
                // The lines are updated one final time so they match the end position before that
                // position is stored.
                UpdateCanvasLine();
                var imContrl = IsPlaying ? PhotoShow : Photo;
                if (!photoTransforms.ContainsKey(CurrentPageIndex))
                {
                    photoTransforms.Add(CurrentPageIndex, new PageTransform() { Scale = 1.0, RotateAngle = 0, Margin = new Thickness(0) });
                }
                // The final margin is stored in the page entry, so DisplayPhoto or ReCoverPage can
                // restore it later.
                photoTransforms[CurrentPageIndex].Margin = imContrl.Margin;
            }
            catch (Exception e)
            {
                log.Error("MyMouseUp", e);
            }
            finally
            {
                // The finally block always resets the gesture state, including the smoothing
                // filter, so the next gesture starts with fresh anchors even if storing failed.
                bgnPoint = null;
                TouchMoveUtil.BgnPoint = null;
                downMargin = new Thickness(0);
                lastLen = 0;
                bgnLen = 0;
                downSlideScal = 1.0;
                WhiteBoardCanvas.SlideScal = 1.0;
                muilType = 0;
                deviceId = -1;
                distance = 0;
                kalman = null;
                this.ReleaseMouseCapture();
            }
        }
        #endregion
        #region 触摸操作
        /// <summary>
        /// 触摸按下事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchDown(System.Windows.Input.TouchEventArgs e)
        {
            log.Debug("OnTouchDown");
            // A second finger starts a pinch only when the gesture has not already become a
            // single-pointer drag.
            if(muilType!=1)
            {
                if (TouchesOver.Count() > 1)
                {
                    this.CanvasRoaming(true);
                }
            }
            // The first touch becomes the tracked device. Only that device pans the image in
            // OnTouchMove.
            if (deviceId < 0)
            {
                deviceId = e.TouchDevice.Id;
            }
            IsOperating = true;
            
            base.OnTouchDown(e);
        }

        /// <summary>
        /// 触摸抬起事件
        /// </summary>
        /// <param name="e"></param>
        protected override void OnTouchUp(System.Windows.Input.TouchEventArgs e)
        {
            base.OnTouchUp(e);
            // Handles the lift when the gesture is not a single drag, or when the lifted touch is
            // the tracked drag device. A lift by another finger during a drag is ignored.
            if (muilType == 1 && e.TouchDevice.Id == deviceId || muilType != 1)
            {
                // With more than one recorded move path in pen or pointer mode, the paths are
                // cleared and the end is reported: 2 for pen, otherwise 1.
                if (WhiteBoardCanvas.MovePointsLists.Keys.Count > 1)
                {//如果是绘制状态///如果是移动状态
                    if (WhiteBoardCanvas.IsPen || WhiteBoardCanvas.IsPointer)
                    {//如果是绘制完成状态,则清除上电子笔效果
                        WhiteBoardCanvas.MovePointsLists.Clear();
                        var panTypeUpload = WhiteBoardCanvas.IsPen ? 2 : 1;  //1鼠标；2电子笔
                        GernerMethod.SendDotModel(DotOperaType.DotControlEnd, panTypeUpload);
                    }
                }
                else if (WhiteBoardCanvas.MovePointsLists.Keys.Count == 0)
                {
                    //模拟发送鼠标抬起
                    if (WhiteBoardCanvas.IsPointer && IsOperating)
                        GernerMethod.SendDotModel(DotOperaType.DotControlEnd, 1);
                }
                // The operating flag is cleared after the pointer-mode end check, because that
                // check reads it.
                IsOperating = false;
   
                MyMouseUp();
            }
        }
        /// <summary>
        /// Accumulated drag path length in pixels. MyMouseUp resets it to 0.
        /// </summary>
        private double distance;
        /// <summary>
        /// 1 once a drag has passed 10 px, 0 otherwise. While it is 1, extra touches do not start
        /// or continue a pinch.
        /// </summary>
        private int muilType = 0;
        /// <summary>
        /// Touch or stylus device that owns the current drag, or -1 when none is set.
        /// </summary>
        private int deviceId = -1;
        protected override void OnTouchMove(System.Windows.Input.TouchEventArgs e)
        {
            base.OnTouchMove(e);
            WhiteBoardCanvas.SetInkControlCursorNull();
            // With several touches and no single drag, each move updates the pinch instead of
            // panning.
            if (muilType != 1 && TouchesOver.Count() > 1)
            {
                this.CanvasRoaming(false);
                return;
            }
            if (deviceId < 0)
            {
                deviceId = e.TouchDevice.Id;
            }
            // In single-pen drawing mode the touch is left to the whiteboard and the image does
            // not move.
            if (WhiteBoardCanvas.IsPen && !WhiteBoardCanvas.IsMultiPen)
            {
                return;
            }
            // Only the tracked device pans, so other fingers cannot cause jumps.
            if (deviceId == e.TouchDevice.Id)
            {

                System.Windows.Point point = e.GetTouchPoint(this.Parent as UIElement).Position;
                // In pen mode, panning waits until the whiteboard reports it is ready for a
                // gesture.
                if (WhiteBoardCanvas.IsPen && !WhiteBoardCanvas.ReadyToGesture)
                {
                    return;
                }
                MyMouseMove(point);
                // In pen mode, when the whiteboard itself sees several touches, the pinch is
                // updated from its touch points.
                if (WhiteBoardCanvas.TouchesOver.Count() > 1 && WhiteBoardCanvas.ReadyToGesture)
                { //如果触笔的手指大于一个则为画板的漫游
                    this.CanvasRoaming(false);
                }
            }
        }
        protected override void OnPreviewTouchDown(System.Windows.Input.TouchEventArgs e)
        {
            Console.WriteLine("OnPreviewTouchDown:"+ TouchesOver.Count());
            base.OnPreviewTouchDown(e);
            // The contact size is measured in window coordinates to tell a broad contact from a
            // fingertip.
            System.Windows.Size rec_In_Pen = e.GetTouchPoint(System.Windows.Window.GetWindow(this)).Bounds.Size;

            log.Debug($"rec_In_Pen.Bounds.Width={rec_In_Pen.Width},rec.Bounds.Height={rec_In_Pen.Height}");
            // Contacts larger than 35×35 are captured by the whiteboard. A Transparent background
            // makes it hit-testable for erasing. If CheckSetEraserSize rejects the contact, the
            // capture is released and the background set to null so it is not hit-tested.
            if (rec_In_Pen.Width > 35 && rec_In_Pen.Height > 35)
            {
                e.TouchDevice.Capture(WhiteBoardCanvas);
                {
                    if (this.WhiteBoardCanvas.CheckSetEraserSize(e))
                    {
                        WhiteBoardCanvas.Background = System.Windows.Media.Brushes.Transparent;
                    }
                    else
                    {
                        e.TouchDevice.Capture(null);
                        WhiteBoardCanvas.Background = null;
                    }
                }
            }
        }

        /// <summary>
        /// 多指缩放
        /// </summary>
        /// <param name="begin">是否为手势开始</param>
        private void CanvasRoaming(bool begin = false)
        {
            // Touch points come from the whiteboard in pen mode and from this control otherwise.
            // They are always expressed in whiteboard coordinates, as ScalAt expects.
            var points = new List<Point>();
            if (WhiteBoardCanvas.IsPen)
            {
                foreach (TouchDevice touch in WhiteBoardCanvas.TouchesOver)
                {
                    points.Add(touch.GetTouchPoint(WhiteBoardCanvas).Position);
                }
            }
            else
            {
                foreach (TouchDevice touch in TouchesOver)
                {
                    points.Add(touch.GetTouchPoint(WhiteBoardCanvas).Position);
                }
            }
            var center = GetCenter(points);
            var len = GetLength(points);
            var imContrl = IsPlaying ? PhotoShow : Photo;
            var transform = IsPlaying ? st : stPic;
            // On the first call of a pinch, or when no anchor exists, only the baselines are
            // recorded and nothing is scaled.
            if (begin || TouchMoveUtil.BgnPoint == null)
            {
                downMargin = imContrl.Margin;
                lastLen = len;
                bgnLen = len;
                downSlideScal = transform.ScaleX;
                lastPoint = center;
                var leftTop = imContrl.TranslatePoint(new Point(0, 0), WhiteBoardCanvas);
                var rightBottom = imContrl.TranslatePoint(new Point(imContrl.ActualWidth, imContrl.ActualHeight), WhiteBoardCanvas);
                TouchMoveUtil.BasicRect = new Rect(leftTop, rightBottom);
                TouchMoveUtil.BgnPoint = center;
                TouchMoveUtil.OperaCenter = center;
                return;
            }
            // Distances under 10 px, including the -1 returned for fewer than two points, fall
            // back to the previous usable length so that the ratio does not collapse.
            if (bgnLen < 10 || len < 10)
            {
                len = lastLen;
            }
            else
            {
                lastLen = len;
            }
            // Scales by the ratio to the starting finger distance. For example, 200 px growing to
            // 300 px gives 1.5, which is smoothed and then multiplied by the start scale.
            ScalAt(len / bgnLen, len / bgnLen, center, false);
        }
        #endregion

        #region 平滑功能实现
        /// <summary>
        /// Shows the focus hint for about two seconds. The DPI scale is only logged.
        /// </summary>
        private void ShowFocusTip()
        {
            var sizeF = DpiUtil.ScalSize;
            log.Debug($"ShowFoucsTip: ScalSize X：{sizeF.Width},ScalSize X:{sizeF.Height}");
           TipWindow.Show("点击屏幕可以对焦", this, 2);
        }

        /// <summary>
        /// 旋转 缩放 平滑功能
        /// </summary>
        /// <param name="scalx">x轴的缩放</param>
        /// <param name="angle">旋转角度</param>
        /// <returns></returns>
        private TouchOpera Kalman(double scalx, double angle)
        {
            // The filter is created lazily from the first sample. MyMouseUp sets it to null, so
            // each gesture starts a new one.
            if (kalman==null)
            {
                kalman = KalmanReset(new double[] { scalx,angle});
            }
            double[] inputs = new double[2];
            double[] outputs = new double[2];
            inputs[0] = scalx;
            inputs[1] = angle;
            kalman.GetValue(inputs, ref outputs);
            double rawScalx = scalx;
            double smallScal;
            //处理1以下的情况
            //1. 跨过1 
            //2. 相差值超出一定范围则需要重置滤波

            double k1 = (scalx - 1)* (outputs[0] - 1);
            // A negative product means the raw and filtered values lie on opposite sides of 1. If
            // they also differ by more than 0.1, the filter is pulled to the raw value and read
            // again. For example, raw 1.2 and filtered 0.9 trigger this.
            if (k1 < 0&& Math.Abs(scalx - outputs[0])>0.1)
            {
                    ResetKalmanValue(kalman, new double[] { scalx, angle });
                    kalman.GetValue(inputs, ref outputs);
            }else
            {
                // Below 1, both values are inverted so shrinking is compared on the same footing
                // as enlarging. For example, raw 0.5 becomes 2 and filtered 0.4 becomes 2.5, a gap
                // of 0.5.
                if (rawScalx < 1)
                {
                    rawScalx = 1 / rawScalx;
                    smallScal = 1 / outputs[0];
                }else
                {
                    smallScal = outputs[0];
                }
                // A gap larger than 1 in that space also resets the filter. For example, raw 3.5
                // with filtered 2.2 has a gap of 1.3.
                if (Math.Abs(smallScal- rawScalx) >  1)
                {
                        ResetKalmanValue(kalman, new double[] { scalx, angle });
                        kalman.GetValue(inputs, ref outputs);
                }
            }
   
            // Both axes use the smoothed scale, and the second output becomes the rotation. ScalAt
            // always passes 0 for the angle.
            return new TouchOpera() { Size = new Size(outputs[0], outputs[0]), Roate = outputs[1] };
        }

        /// <summary>
        /// Builds a filter sized to the number of values and primes it with a single reading of
        /// them.
        /// </summary>
        private SimTransfer.KalmanFacade KalmanReset(double[] values)
        {
            var kalman = new SimTransfer.KalmanFacade(values.Length, null, null);
            var inputs = (double[])values.Clone();
            double[] outputs = new double[values.Length];
            kalman.GetValue(inputs, ref outputs);
            return kalman;
        }
        /// <summary>
        /// Feeds the same values five times and discards the outputs. The caller then reads the
        /// output for the current input.
        /// </summary>
        private void ResetKalmanValue(SimTransfer.KalmanFacade kalman, double[] values)
        {
            var inputs = (double[])values.Clone();

            double[] outputs = new double[values.Length];
            for (int i = 0; i < 5; i++)
            {
                kalman.GetValue(inputs, ref outputs);
            }
        }

   
        /// <summary>
        /// Smoothing filter for the scale and angle of the current gesture. It is null between
        /// gestures.
        /// </summary>
        private SimTransfer.KalmanFacade kalman;
        #endregion
        /// <summary>
        /// Moves the whiteboard's free line shapes by the change in the visible image's transform
        /// since the last call. Must run after each scale, rotate or pan. Without it the lines stay
        /// where they were while the image moves.
        /// </summary>
        private void UpdateCanvasLine()
        {
            var imageControl = IsPlaying ? PhotoShow : Photo;
            var left = imageControl.Margin.Left;
            var top = imageControl.Margin.Top;
            var center = imageControl.TranslatePoint(new Point(imageControl.ActualWidth / 2, imageControl.ActualHeight / 2), WhiteBoardCanvas);
            // Makes the image's scale and rotation act about its centre in whiteboard space, then
            // adds the margin offset.
            var matrix = imageControl.RenderTransform.Value;
            matrix.TranslatePrepend(-center.X, -center.Y);
            matrix.Translate(center.X, center.Y);
            matrix.TranslatePrepend(left, top);
            // Prepending the inverse of what was already applied leaves only the change since the
            // last call. For example, a scale of 2 after a scale of 1.5 gives a relative scale of
            // 4/3.
            matrix.Prepend(MatrixUtil.Invert(lastImageMatrix));
            var a = WhiteBoardCanvas.CurPage.Atoms.ToList();
            foreach (var atom in a)
            {
                if (atom.Shape is LineShape)
                {
                    var s = atom.Shape as LineShape;
                    //如果不是几何图形的子图形
                    if (string.IsNullOrEmpty(s.ParentId) && !(atom.Shape is GeometryShape))
                    {
                        // The change is applied only to top-level line shapes that are not
                        // geometry shapes. Child shapes are left alone.
                        s.AddMatrix(matrix);
                        ((IBaseAtom)atom).Dirty = true;
                        // Marked dirty with the cached geometry cleared, so the shape is rebuilt
                        // from its new matrix on the next redraw.
                        atom.Shape.Geometry = null;
                    }
                }
            }
            WhiteBoardCanvas.UpdateCanvas();
            // After this append, lastImageMatrix equals the full current transform, ready for the
            // next difference.
            lastImageMatrix.Append(matrix);
        }
    }
}
