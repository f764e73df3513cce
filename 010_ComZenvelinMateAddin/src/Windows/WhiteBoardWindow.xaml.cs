/*
 * Keeps a transparent ink whiteboard window in step with a presentation. It passes page changes,
 * scrolling and arrow or page keys to PPTMsgDeal, and adds images that arrive on the EventBus. A
 * local image path goes straight onto the canvas. A path tagged ",IsCloud" first becomes a
 * placeholder atom: SetAtomHref fetches its size and retries on failure, UpdateSource downloads
 * the bytes, and WriteImage saves them to a temp file and repaints. Bus subscriptions are made in
 * Loaded and removed in Unloaded. Closing only clears the board and hides the window.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Collections.Generic;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.Constant;
using static Com.Zenvelin.Internal.InkControl;
using Com.Zenvelin.NamedPipe;
using Com.Zenvelin.MateAddin.Dictionaries;
using Com.Zenvelin.MateAddin.Events;
using Com.Zenvelin.MateAddin.Models;
using Com.Zenvelin.WhiteBoard.PPTAddInEvent;
using Com.Zenvelin.MateAddin.UIControls;
using Com.Zenvelin.DataModel.PPTMateAddinMsgModels;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MsgCore;
using Com.Zenvelin.MateAddin.Interaction.WebInteraction;
using Com.Zenvelin.MateAddin.Interaction.WebInteraction.Model;
using Newtonsoft.Json;
using EventCore;
using Com.Zenvelin.WhiteBoard;
using log4net;
using RG.WPF.Toolkit.Controls.CommonTool;

namespace Com.Zenvelin.MateAddin.Windows
{
    /// <summary>
    /// WhiteBoardWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardWindow : Window
    {
        /// <summary>
        /// 窗体正在关闭程序结束之前，该值为True
        /// </summary>
        public bool IsClosing = false;
        /// <summary>
        /// 滚动页码PPT中存储
        /// </summary>
        private int scrollIndex;
        /// <summary>
        /// Created lazily by the CirclePointWin getter. ShowGestureHandler sets it back to null so
        /// that the next read of the getter builds a new window.
        /// </summary>
        private RG.WPF.Toolkit.Controls.CommonTool.CirclePointWindow circlePointWin = null;
        public RG.WPF.Toolkit.Controls.CommonTool.CirclePointWindow CirclePointWin
        {
            get
            {
                // Only the getter hooks KnownClickEvent and sets the owner, and it does so once
                // per new instance.
                if (circlePointWin == null)
                {
                    circlePointWin = new RG.WPF.Toolkit.Controls.CommonTool.CirclePointWindow();
                    circlePointWin.KnownClickEvent += CirclePointWin_KnownClickEvent;
                    circlePointWin.Owner = GetWindow(this);
                }
                return circlePointWin;
            }
            // The setter stores the value as given: a window assigned here gets no KnownClickEvent
            // handler and no owner from this class.
            set { circlePointWin = value; }
        }

        /// <summary>
        /// Native handle of the owner window. SetOwner applies it at once if the window is loaded;
        /// otherwise IsVisibleChanged applies it when the window becomes visible.
        /// </summary>
        public IntPtr OwnerWindow = IntPtr.Zero;
        /// <summary>
        /// Counts cloud image fetch attempts for SetAtomHref. A single field serves every download
        /// in progress, and it goes back to 1 when a download is given up.
        /// </summary>
        int downLoadCloudImgCount = 1;
        public WhiteBoardWindow()
        {
            // The canvas is set to no roaming, no thumbnail updates and a transparent background
            // before any handlers run. DPI sizing is applied last.
            InitializeComponent();
            this.IsVisibleChanged += WhiteBoardWindow_IsVisibleChanged;
            boardCanvas.CanRoaming = false;
            boardCanvas.NeedUpdateThums = false;
            boardCanvas.BgColor = Colors.Transparent;
            boardControl.SetCanShowDesktop(true);
            this.Loaded += WhiteBoardWindow_Loaded;
            this.Unloaded += WhiteBoardWindow_Unloaded;
            Deactivated += WhiteBoardWindow_Deactivated;
            Activated += WhiteBoardWindow_Activated;
            DpiUtil.UpdateWindowSize(this);
        }

        /// <summary>
        /// pptshare传过来的图片资源名称
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventData"></param>
        private void AddImg(object sender, IEventData eventData)
        {
            // Every loaded window registers this handler on the bus, so this check keeps an image
            // from going into each window that is merely visible.
            if (!this.IsActive)
            {
                //如果窗体只是显示没有激活去掉获取图片事件
                return;
            }
            ImageEventData data = eventData as ImageEventData;
            if (data != null)
            {
                // Example: "12345,IsCloud" becomes "12345". A placeholder atom is added, and the
                // fetch result comes back to SetAtomHref with state {atom, "12345"}. long.Parse
                // throws if the remainder is not a number.
                if (data.ImgPath.Contains(",IsCloud"))
                {
                    //这是服务器图片
                    string ImgPath = data.ImgPath.Replace(",IsCloud", "");
                    IAtom atom = boardCanvas.AddCloudImages(ImgPath);
                    MateWebInterfaces.Main.GetImageToWhriteBoard(long.Parse(ImgPath)).ContinueWith(SetAtomHref, new object[] { atom, ImgPath });
                    // Brings the window back to the foreground after the image is added.
                    NativeMethods.SetForegroundWindow(WindowUtil.GetWindowHandle(Window.GetWindow(this)));
                }
                else
                {
                    boardCanvas.AddImages(false, true, data.ImgPath);
                    NativeMethods.SetForegroundWindow(WindowUtil.GetWindowHandle(Window.GetWindow(this)));
                }
            }
        }

        /// <summary>
        /// Continuation for the cloud image request. On success it stores the id in Href, scales
        /// the image down to fit AddOneImgSize and starts the byte download. On failure it either
        /// retries or shows an error image, then removes it. UI work goes through the Dispatcher.
        /// </summary>
        private void SetAtomHref(Task<ResultBase<CloudImgModel>> obj, object status)
        {
            // The atom is cast to the concrete Atom type. Any other IAtom gives null here and
            // leads to the failure branch.
            Atom atom = ((object[])status)[0] as Atom;
            // Reading Result on a faulted task throws, so this continuation then ends without
            // entering either branch.
            if (obj.Result.Success && atom != null)
            {
                (atom.Shape as Image).Href = ((object[])status)[1].ToString();
                // Scaling applies only when width or height is over the limit. Smaller images keep
                // their size.
                if (obj.Result.Content.Width > (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Width ||
                    obj.Result.Content.Height > (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Height)
                {
                    double dividend = (double)obj.Result.Content.Width / (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Width;//取较大值，一定会有一个维度到达；
                    // Worked example with a limit of 800×600: a 1600×900 image gives ratios 2 and
                    // 1.5. The divisor is 2, so the result is 800×450.
                    double divisor = Math.Max((double)obj.Result.Content.Height / (int)Com.Zenvelin.MateFiles.Shapes.Image.AddOneImgSize.Height, dividend);
                    (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).Height = (int)Math.Round(obj.Result.Content.Height / divisor);//修改为添加图片的最大不应超过添加大小的尺寸
                    (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).Width = (int)Math.Round(obj.Result.Content.Width / divisor);
                    // Both the shape and the atom get the scaled size, and the shape is marked
                    // dirty so it is redrawn.
                    atom.Shape.Dirty = true;
                    atom.Height = (int)Math.Round(obj.Result.Content.Height / divisor);
                    atom.Width = (int)Math.Round(obj.Result.Content.Width / divisor);
                }
                // Starts the byte download only when the image has no ImageSource yet.
                UpdateSource(atom);
                // Setting SelectAtom to null and then to the atom makes the new image the
                // selection, whatever was selected before. The selector is then rebuilt.
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image)?.UpdateGeometry();
                    boardCanvas.SelectAtom = null;
                    boardCanvas.SelectAtom = atom;
                    boardCanvas.RefleshSeletion();//刷新选择器
                    // Pumps pending dispatcher work so the refreshed selection is drawn at once.
                    DispatcherHelper.DoEvents();
                }));
            }
            else
            {
                LogUtil.Log.Debug("打开资源添加云图片到白板失败， 重新添加：" + obj.Result.Message);
                // Trace: the count starts at 1 and rises on each failure. The fifth failure takes
                // it to 6, so one image gets at most five requests if no other download shares the
                // count.
                downLoadCloudImgCount++;
                // A network error or a 404 ends the retries at once.
                if (MateWebInterfaces.Main.IsNetError || obj.Result.Code == 404 || downLoadCloudImgCount > 5)
                {
                    downLoadCloudImgCount = 1;
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The atom is null when the cast above failed; then nothing is shown or
                        // removed.
                        if (atom != null)
                        {
                            (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).IsErrorImage = true;
                            (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).IsDownLoading = false;
                            (atom.Shape as Com.Zenvelin.MateFiles.Shapes.Image).ImageSource = null;
                            // Marks the shape as an error image with no source and flags it dirty,
                            // so the redraw shows the error icon.
                            atom.Dirty = true;
                            //刷新一下，使图标显示出来
                            boardCanvas.UpdateCanvas();
                            DispatcherHelper.DoEvents();
                            //3秒后，如果图片还没显示成功，则删除该atom
                            Task.Delay(3000).ContinueWith(t =>
                            {
                                // Runs on the UI thread after 3 seconds. The atom is deleted only
                                // if it is still on the current page, so an atom already removed,
                                // or one whose page was left, is untouched.
                                this.Dispatcher.Invoke(new Action(() =>
                                {
                                    if (boardCanvas.CurPage.Atoms.Contains(atom))
                                    {
                                        boardCanvas.Delete(atom.Id, false);
                                    }
                                    boardCanvas.UpdateCanvas();
                                    boardCanvas.RefleshSeletion();
                                }));
                            });
                        }
                    }));
                }
                else
                {
                    // Retries with the same atom and id, sending the result back into this method.
                    MateWebInterfaces.Main.GetImageToWhriteBoard(long.Parse(((object[])status)[1].ToString())).ContinueWith(SetAtomHref, new object[] { ((object[])status)[0], ((object[])status)[1] });
                }
            }
        }

        /// <summary>
        /// 更新资源
        /// </summary>
        /// <param name="atom"></param>
        public void UpdateSource(IAtom atom)
        {
            // Only Image shapes are downloaded; other shapes are ignored.
            Image image = atom.Shape as Image;
            if (image == null)
                return;
            if (image.ImageSource == null)
            {
                // IsDownLoading is set before the request; WriteImage or the null branch below
                // clears it.
                image.IsDownLoading = true;
                Task<Stream> ss = Com.Zenvelin.MateAddin.Interaction.WebInteraction.MateWebInterfaces.Main.GetUrlImage(image.Href);
                if (ss != null)
                {
                    // The atom rides along as state, so WriteImage can name the file after its id.
                    ss.ContinueWith(WriteImage, atom);
                }
                else
                {
                    //没有获取图片数据
                    image.IsDownLoading = false;
                }
            }
        }

        /// <summary>
        /// 把传过来的图片资源放到文件里面
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="state"></param>
        private void WriteImage(Task<Stream> obj, object state)
        {
            // Writes the downloaded stream to TempFolder/images/<atom id>.png and records that
            // name in BakFile. A small file that turns out to be a JSON error reply is deleted.
            // Otherwise the image is marked dirty and the canvas is repainted on the Dispatcher.
            LogUtil.Log.Debug("WriteImage Begin…………");
            // The state must be the IAtom passed by UpdateSource; anything else ends the method
            // after logging.
            IAtom atom = state as IAtom;
            if (atom == null)
            {
                LogUtil.Log.Error(string.Format("WriteImage Error: State Not is Shapes.Image"));
                //回调已经丢失
                return;
            }
            Shape shp = atom.Shape;
            Image image = shp as Image;
            if (image == null)
            {
                //回调已经丢失
                LogUtil.Log.Error(string.Format("WriteImage Error: State Not is Shapes.Image"));
                return;
            }
            // IsCompleted is also true for faulted and cancelled tasks. Faults are checked inside;
            // reading Result of a cancelled task throws into the outer catch.
            if (obj.IsCompleted)
            {
                string out_file = null;
                try
                {

                    // The early returns below reset IsDownLoading themselves; the reset at the
                    // end is not reached from them.
                    if (obj.IsFaulted || obj.Result == null)
                    {
                        LogUtil.Log.Error(string.Format("WriteImage Error: Result Is Null"), obj.Exception);
                        image.IsDownLoading = false;
                        return;
                    }
                    Stream stream = obj.Result;
                    string folder = Path.Combine(FileConstants.TempFolder, "images");
                    FileUtil.CreateDirectory(folder);
                    // BakFile is set before any bytes are written, so it holds the name even when
                    // a later step fails.
                    image.BakFile = atom.Id + ".png";
                    out_file = Path.Combine(folder, image.BakFile);
                    //打开文件
                    using (FileStream fs = new FileStream(out_file, FileMode.OpenOrCreate))
                    {
                        // Copies from the stream's current position to its end.
                        stream.CopyTo(fs);
                    }
                    try
                    {
                        //如果文件小于2KB， 判断文件内容是否json
                        FileInfo fileInfo = new FileInfo(out_file);
                        // A file under 2048 bytes that starts with "{" is taken as a JSON reply
                        // from the server, not an image. PNG data begins with a binary signature,
                        // never with "{".
                        if (fileInfo.Length < 2048)
                        {
                            string content = FileUtil.ReadFile(out_file, Encoding.UTF8);
                            if (content.StartsWith("{"))
                            {
                                // Only the Message of the reply is used, and only for the log.
                                var result = JsonConvert.DeserializeObject<ResultBase<string>>(content);
                                LogUtil.Log.Error(result.Message);
                                FileUtil.DeleteFile(out_file, true);
                                image.IsDownLoading = false;
                                return;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                    }
                    // The image is marked dirty here; clearing IsDownLoading and repainting run
                    // later on the UI thread.
                    image.Dirty = true;
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        image.IsDownLoading = false;
                        boardCanvas.UpdateCanvas();
                    }));
                }
                catch (Exception e)
                {
                    LogUtil.Log.Error("WriteImage", e);
                    // out_file is set only after the path is built, so the file is deleted only
                    // when the failure came after that point.
                    if (out_file != null)
                    {
                        FileUtil.DeleteFile(out_file, true);
                    }
                }
                finally
                {
                    // The finally block also runs after the early returns above, so every
                    // completed task logs an end line.
                    LogUtil.Log.Debug("WriteImage End:" + out_file + "…………");
                }
            }
            else
            {
                // A task that has not completed has no fault yet, so Exception is normally null
                // here.
                LogUtil.Log.Error("WriteImage", obj.Exception);
            }
            // On success this runs before the queued Dispatcher action, which clears the flag
            // again.
            image.IsDownLoading = false;
        }

        /// <summary>
        /// 设置当前页面
        /// </summary>
        /// <param name="fileContent">文件内容</param>
        public void SetContent(FileContent fileContent)
        {
            // OnClosing disposes whatever file is assigned here.
            boardCanvas.CurFile = fileContent;
        }

        /// <summary>
        /// 设置页面总数PPT页面和WPF列表中页面数相同
        /// </summary>
        /// <param name="count"></param>
        public void SetPageCount(int count)
        {
            // Adding pages is enabled only for a count of 0 or less; any positive count disables
            // it.
            boardControl.CanAddPage(count < 1);
            boardCanvas.SetPageCount(count);
        }

        public void SetOwner(IntPtr hwnd)
        {
            OwnerWindow = hwnd;
            // Before load the handle is only stored. WhiteBoardWindow_IsVisibleChanged applies it
            // later.
            if (this.IsLoaded)
            {
                WindowUtil.SetOwnerHandle(this, OwnerWindow);
            }
        }

        /// <summary>
        /// 设置页面缩略图
        /// </summary>
        /// <param name="fileName">PPT的名称</param>
        /// <param name="slideIndex">页面索引</param>
        public void SetThums(string fileName, int slideIndex = -1)
        {
            // slideIndex defaults to -1 and is passed on unchanged.
            this.boardControl.SetThums(fileName, slideIndex);
        }

        public void HidePageList(bool isHide)
        {
            boardControl.HidePageList(isHide);
        }

        #region 彩心触屏屏轻白板通用接口

        public void SetBackground(object sender, IEventData eventData)
        {
            // Background changes are applied only while the pointer tool is active.
            if (boardCanvas.IsPointer)
            {
                BackgroundEventData item = eventData as BackgroundEventData;
                if (item != null)
                {
                    LogUtil.Log.Debug("设置背景颜色为：" + item.BackColor);
                    // If the board is already transparent, "Transparent" falls through to the
                    // converter, which also yields a transparent brush. Other strings are parsed
                    // as colour names or hex values, and a string it cannot parse throws.
                    if (item.BackColor.Equals("Transparent") && boardCanvas.Background != Brushes.Transparent)
                    {
                        boardCanvas.Background = Brushes.Transparent;
                        return;
                    }
                    BrushConverter converter = new BrushConverter();
                    Brush ColorBrush = (Brush)converter.ConvertFromString(item.BackColor);
                    boardCanvas.Background = ColorBrush;
                }
            }
        }
        #endregion

        private void WhiteBoardWindow_Deactivated(object sender, EventArgs e)
        {
            // Leaving the window clears the canvas selection.
            boardCanvas.CleanSelect();
        }

        private void WhiteBoardWindow_Activated(object sender, EventArgs e)
        {
            // When the window is activated while minimized, StopShare is sent for the first
            // presentation entry that holds this window.
            if (this.WindowState == WindowState.Minimized)
            {
                //如果当窗体最小化了， 结束共享
                foreach (var item in PPTMsgDeal.Instance.PPTInfos)
                {
                    if (item.Value.WhiteBoardWindow == this)
                    {
                        PPTMsgDeal.Instance.SendMateMsgToPPT(item.Key, MateAddinToPPTMsgTypes.StopShare);
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// 设置或取消小圆圈是否显示
        /// </summary>
        private void SetUserPointConfig(string pointKey)
        {
            // Stores the flag locally under pointKey plus the user id, then blocks on the server
            // call. Any error, including one from Wait, is only logged.
            try
            {
                GlobalConfig.SetParams(pointKey + GlobalProperty.Instance.UserInfo.Id, true);//将是否开启设置放到用户登录关闭后保持原来的状态
                MateWebInterfaces.Main.SetUserConfig(pointKey, true).Wait();
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("SetUserPointConfig:" + ex);
            }
        }
        /// <summary>
        /// 同步独笔书写设置
        /// </summary>
        /// <param name="sender"></param> 
        /// <param name="eventData"></param>
        private void OneStrokeSetHandler(object sender, IEventData eventData)
        {
            // Sync happens only when logged in. The current IsEnableOneStroke value is sent under
            // "oneStrokeOn".
            if (string.IsNullOrEmpty(GlobalProperty.Instance.Token))
            {
                return;
            }
            NamedPipe.PipeInterfaces.Instances().SendSetUserConfig("oneStrokeOn", GlobalNotifyProperty.IsEnableOneStroke, null);
        }

        /// <summary>
        /// 处理数据中心发送来的信息 
        //就是设置这两个配置项  oneStroke或  smartCircle，如果为true则显示小圆圈
        /// </summary>
        /// <param name="sender"></param> 
        /// <param name="eventData"></param>
        private void ShowGestureHandler(object sender, IEventData eventData)
        {
            var data = eventData as ModuleEventData;
            if (data != null && !string.IsNullOrEmpty(data.EventParams))
            {
                // "oneStroke" stores and sends true and hides the gesture popup. "smartCircle" may
                // show the circle popup. "smartCircleOff" hides it. Other values do nothing.
                switch (data.EventParams)
                {
                    case "oneStroke":
                        GlobalConfig.SetParams("oneStroke" + GlobalProperty.Instance.UserInfo.Id, true);//将是否开启设置放到用户登录关闭后保持原来的状态
                        NamedPipe.PipeInterfaces.Instances().SendSetUserConfig("oneStroke", true, null);
                        boardControl.HideGesturePopup();
                        break;
                    case "smartCircle":
                        if (string.IsNullOrEmpty(GlobalProperty.Instance.Token))
                        {
                            return;//没有登录直接返回
                        }
                        var flag = GlobalConfig.GetParams("smartCircle" + GlobalProperty.Instance.UserInfo.Id);
                        // The popup appears only when a flag was stored for this user and it is
                        // false. With no stored value, or true, nothing happens.
                        if (null == flag || (bool)flag)
                        {
                            return;
                        }
                        // An existing popup is dropped when it is hidden while its owner exists,
                        // is visible and is not minimized. In every other case the same instance
                        // is shown again.
                        if (circlePointWin != null && !(circlePointWin.IsVisible || circlePointWin.Owner == null || !circlePointWin.Owner.IsVisible || circlePointWin.Owner.WindowState == WindowState.Minimized))
                        {
                            circlePointWin = null; //强制 重新实例化
                        }
                        CirclePointWin.Show();
                        break;
                    case "smartCircleOff":
                        if (circlePointWin != null)
                        {
                            circlePointWin.Hide();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// 确定设置智能小圆圈
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CirclePointWin_KnownClickEvent(object sender, RoutedEventArgs e)
        {
            // Saving "smartCircle" as true on another thread makes later smartCircle events return
            // early, so the popup is not offered again. The whiteboard is then reactivated.
            CirclePointWin.Hide();
            BasicUtil.SetThreads<string>(SetUserPointConfig, "smartCircle");
            this.Activate();
        }

        private void WhiteBoardWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Each time the window becomes visible, the owner handle is reapplied and the
            // smartCircle check runs again.
            if (object.Equals(e.NewValue, true))
            {
                WindowUtil.SetOwnerHandle(this, OwnerWindow);

                ModuleEventData data = new ModuleEventData((long)ModuleEventTypes.ConfigurationChange, "smartCircle");
                ShowGestureHandler(null, data);
            }
        }

        private void WhiteBoardWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            // Undoes the subscriptions made in WhiteBoardWindow_Loaded, so handlers are live only
            // between Loaded and Unloaded.
            UnInitEvent();
            boardControl.PageList.ScrollChanged -= PageList_ScrollChanged;
            boardControl.PageList.Loaded -= PageList_Loaded;
            boardControl.PageList.Unloaded -= PageList_Unloaded;
        }

        /// <summary>
        /// 窗体加载完成的时候，需要去PPT中获取图片，用于显示
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void WhiteBoardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LogUtil.Log.Debug("WhiteBoardWindow_Loaded:");
            boardControl.Init(boardCanvas);
            boardControl.AddExtTool(new Altimeter(), false);
            // Starts with the pointer tool when Constants.IsMicrosoftOpenPPT is true, otherwise
            // with the pen.
            boardCanvas.SetActiveTool(Constants.IsMicrosoftOpenPPT == true ? "pointer" : "pen");
            Constants.IsPPT = true;
            this.boardCanvas.UserHead.btnClose.Content = "结束放映";
            this.boardCanvas.SetInkControlType(AppTypeEnum.PPT);
            this.boardCanvas.SetEnabledGestures(Constants.GestureEnableList);
            //根据页面UID，可以更新添加修改删除页码
            boardControl.SetUserBinding(new Binding("UserInfo") { Source = GlobalProperty.Instance, Mode = BindingMode.OneWay });
            // The page list handlers added here are removed in WhiteBoardWindow_Unloaded.
            boardControl.PageList.ScrollChanged += PageList_ScrollChanged;
            boardControl.PageList.Loaded += PageList_Loaded;
            boardControl.PageList.Unloaded += PageList_Unloaded;

            InitEventBus();

            ModuleEventData data = new ModuleEventData((long)ModuleEventTypes.ConfigurationChange, "smartCircle");
            ShowGestureHandler(null, data);
            HidePageList(true);
            // With no user info, an empty token is sent over the named pipe.
            if (GlobalProperty.Instance.UserInfo.IsEmpty())
            {
                NamedPipe.PipeInterfaces.Instances().SendToken("");
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            this.IsClosing = true;
            // Closing is cancelled; the window object stays alive for reuse. IsClosing stays true
            // until the delayed hide.
            e.Cancel = true;
            this.WindowState = WindowState.Normal;
            // Restoring the normal state first lets the move above the screen's top edge take
            // effect.
            Top = -this.Height;
            boardCanvas.CurFile.Dispose();
            boardCanvas.ClearAllPages(true);
            boardCanvas.ResetWhiteBoard();
            this.WindowState = WindowState.Normal;
            // Close is sent only for the first presentation entry that holds this window.
            foreach (var item in PPTMsgDeal.Instance.PPTInfos)
            {
                if (item.Value.WhiteBoardWindow == this)
                {
                    PPTMsgDeal.Instance.SendMateMsgToPPT(item.Key, MateAddinToPPTMsgTypes.Close);
                    break;
                }
            }
            // About 60 ms later the window is hidden on the UI thread and IsClosing is cleared.
            Task.Run(async () =>
                {
                    await Task.Delay(60);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                        {
                            Hide();
                            this.IsClosing = false;
                        }));
                });
        }

        /// <summary>
        /// 页面显示以及刷新好的时候掉此函数
        /// 更新UI界面，并去PPT页面总数获取总的消息同时触发滚动事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void PageList_Loaded(object sender, RoutedEventArgs e)
        {
            //当UI更新时，最下方页码消失，需要页码停靠在之前的页面
            await Task.Delay(800);
            // After an 800 ms wait, requests presentation images starting from the last stored
            // scroll index.
            PPTMsgDeal.Instance.StartPowerPointImage(this, this.scrollIndex);
        }

        private void PageList_Unloaded(object sender, RoutedEventArgs e)
        {
            PPTMsgDeal.Instance.StopPowerPointImage(this);
        }

        /// <summary>
        /// 滚动页码PPT中存储
        /// </summary>
        private void PageList_ScrollChanged(object sender, ScrollIndexEventArgs e)
        {
            // A repeat of the same index is ignored, so only a real scroll change requests images.
            if (this.scrollIndex == e.ScrollIndex)
            {
                return;
            }
            this.scrollIndex = e.ScrollIndex;
            PPTMsgDeal.Instance.StartPowerPointImage(this, e.ScrollIndex);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Down, PageDown (Key.Next) and Right go forward; Up, Left and PageUp (Key.Prior) go
            // back. Handled is set either way.
            if (e.Key == Key.Down || e.Key == Key.Next || e.Key == Key.Next || e.Key == Key.Right)
            {
                PPTMsgDeal.Instance.Next(this);
                e.Handled = true;
            }
            if (e.Key == Key.Up || e.Key == Key.Left || e.Key == Key.Prior)
            {
                PPTMsgDeal.Instance.Previous(this);
                e.Handled = true;
            }
        }
        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            try
            {
                // Any exception from showing the cursor is swallowed.
                NativeMethods.ShowCursor(1);//用户再动鼠标的时候显示白板鼠标；
            }
            catch { }
        }

        #region Event 添加接口

        /// <summary>
        /// Uses two registration styles, by event data type and by numeric id. UnInitEvent must
        /// remove the same handlers with the same keys.
        /// </summary>
        private void InitEventBus()
        {
            //白板添加云图片
            EventBus.Instance.Register<ImageEventData>(AddImg);
            //设置白板颜色监听
            EventBus.Instance.Register<BackgroundEventData>(SetBackground);
            //监听手势配置变更事件
            EventBus.GetInstance().Register((long)ModuleEventTypes.ConfigurationChange, ShowGestureHandler);
            //监听独笔手写改变
            EventBus.GetInstance().Register((long)ModuleEventTypes.OneStroke, OneStrokeSetHandler);


        }

        private void UnInitEvent()
        {
            EventBus.Instance.UnRegister<ImageEventData>(AddImg);
            EventBus.Instance.UnRegister<BackgroundEventData>(SetBackground);
            EventBus.GetInstance().UnRegister((long)ModuleEventTypes.ConfigurationChange, ShowGestureHandler);
            EventBus.GetInstance().UnRegister((long)ModuleEventTypes.OneStroke, OneStrokeSetHandler);
        }

        #endregion Event 添加接口

        #region Page相关事件

        private void boardCanvas_WhiteBoardChangePreEvent(object sender, EventArgs e)
        {
            // false with -1 asks for the previous page; next passes true with -1.
            WhiteBoardChangePageEventArgs whiteBoardChangePageEventArgs = new WhiteBoardChangePageEventArgs(false, -1);
            PPTMsgDeal.Instance.WhiteBoardChangePage(this, whiteBoardChangePageEventArgs);
        }

        private void boardCanvas_WhiteBoardChangeNextEvent(object sender, EventArgs e)
        {
            WhiteBoardChangePageEventArgs whiteBoardChangePageEventArgs = new WhiteBoardChangePageEventArgs(true, -1);
            PPTMsgDeal.Instance.WhiteBoardChangePage(this, whiteBoardChangePageEventArgs);
        }

        private void boardCanvas_WhiteBoardChangeGotoPageEvent(object sender, int e)
        {
            // Go-to passes true with the chosen page number.
            WhiteBoardChangePageEventArgs whiteBoardChangePageEventArgs = new WhiteBoardChangePageEventArgs(true, e);
            PPTMsgDeal.Instance.WhiteBoardChangePage(this, whiteBoardChangePageEventArgs);
        }

        #endregion Page相关事件
    }
}
