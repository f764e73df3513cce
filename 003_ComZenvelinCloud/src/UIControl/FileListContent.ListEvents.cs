/*
 * Handles mouse, touch and pen input on the cloud file list of this partial WPF user control.
 * Pressing on a file marks the files being dragged and builds a drag preview into
 * _dragAdornerGrid. Once the pointer has travelled more than 10 units in total, PreviewDoDrag is
 * called, and releasing runs a common reset. Pressing on empty space lets a mouse drag draw a
 * rubber-band selection rectangle instead. The shared flag isDownOnFiles ties these steps
 * together: the press handlers set it, copy it into largeFile.listFiles.Tag and set
 * gridFiles.AllowDrop to its inverse, and the move handlers read it to choose between dragging and
 * rectangle selection. Static helpers map file extensions to thumbnail colour and icon resources,
 * and the back button and file type filter are handled here as well.
 */
using Com.Zenvelin.Cloud.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.Zenvelin.Cloud.Dictionaries;
using System.Threading;
using System.Windows.Controls;
using System.Windows;
using System.Reflection;
using RG.WPF.Toolkit.Controls;
using System.Windows.Media;
using Com.Zenvelin.SQLite;
using System.Windows.Input;
using System.Collections.ObjectModel;
using log4net;
using System.Threading.Tasks;
using Com.Zenvelin.DataModel;
using RG.WPF.Toolkit;
using Com.Zenvelin.Dot;
using Point = System.Windows.Point;

namespace Com.Zenvelin.Cloud.UIControl
{
    /// <summary>
    /// FileListContent.xaml 的交互逻辑
    /// </summary>
    public partial class FileListContent : System.Windows.Controls.UserControl
    {
        #region 文件列表

        /// <summary>
        /// Logger for this type. The handlers below log caught exceptions at debug level and do not
        /// rethrow them.
        /// </summary>
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        //拖拽松手前准备
        private void FilePreviewMouseOrTouchDownDragReady(CloudFileModel model)
        {
            // Every selected file is marked as dropping only when the pressed file is itself
            // selected. Pressing an unselected file leaves all flags alone here;
            // ListFiles_MouseMove later clears the old selection and marks just that file.
            CloudFileCollection files = CloudGlobal.Instance.CloudFileModels;
            //设置拖拽元素
            IEnumerable<CloudFileModel> selectModel = files.GetSelectModel;
            if (model.IsSelect)
            {
                foreach (CloudFileModel file in selectModel)
                {
                    // Hover is cleared on each file marked as dropping, so a file is never flagged
                    // as hovered and dropping at the same time by this loop.
                    file.IsDroping = true;
                    file.IsHover = false;
                }
            }

            // The preview grid is reused on every press, so its children and any row or column
            // definitions are emptied before the new preview is built.
            _dragAdornerGrid.Children.Clear();
            _dragAdornerGrid.ColumnDefinitions.Clear();
            _dragAdornerGrid.RowDefinitions.Clear();
            //根据选中文件是否包含目录布局背景
            var brushConverter = new BrushConverter();

            // The badge shows how many files are flagged as dropping, capped at "99". For example,
            // 150 dropping files show 99 and 7 show 7.
            var txtCount = new TextBlock()
            {
                Text = files.GetDropingModel.Count() <= 99 ? files.GetDropingModel.Count().ToString() : "99",
                Foreground = (Brush)brushConverter.ConvertFromString("#FFFFFF"),
                FontSize = 10,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                IsHitTestVisible = false
            };

            // The red count badge is visible only when more than one file is dropping, so a
            // single-file drag shows the icon alone.
            var borderCount = new Border()
            {
                Width = 18,
                Height = 18,
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                CornerRadius = new CornerRadius(9),
                Background = (Brush)brushConverter.ConvertFromString("#D95040"),
                Child = txtCount,
                Visibility = files.GetDropingModel.Count() > 1 ? Visibility.Visible : Visibility.Collapsed,
                IsHitTestVisible = false
            };

            //非缩略图
            if (!model.IsThumbnail)
            {
                // Non-thumbnail items get a 48x48 circle at 0.54 opacity. The extension colour
                // fills it only for plain files; folders and archives get a transparent background
                // because their layered glyphs below carry their own colours.
                Border bod1 = new Border()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Opacity = 0.54,
                    Width = 48,
                    Height = 48,
                    Background = (model.IsDir || model.IsZip) == false ? (Brush)brushConverter.ConvertFromString(model.ThumbnailColor) : (Brush)brushConverter.ConvertFromString("Transparent"),
                    CornerRadius = new CornerRadius(24),
                    IsHitTestVisible = false
                };

                // Plain files show a white icon-font glyph of size 27 on the coloured circle. For
                // folders and archives this glyph is replaced by the layered grid built below.
                TextBlock txbThumb1 = new TextBlock()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontSize = model.IsDir ? 48 : 27,
                    Text = model.ThumbnailFontIcon,
                    Foreground = model.IsDir ? (Brush)brushConverter.ConvertFromString(model.ThumbnailColor) : (Brush)brushConverter.ConvertFromString("White"),
                    Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as System.Windows.Style,
                    IsHitTestVisible = false
                };
                bod1.Child = txbThumb1;
                // Clearing again before adding leaves the preview with exactly two children: the
                // circle and the count badge.
                _dragAdornerGrid.Children.Clear();
                _dragAdornerGrid.Children.Add(bod1);
                _dragAdornerGrid.Children.Add(borderCount);


                // Folders are drawn as four icon-font glyphs stacked in one Grid cell, each with
                // its own colour. Children added later render on top, so txb4 is the topmost
                // layer.
                if (model.IsDir)
                {
                    Grid g = new Grid();
                    TextBlock txb1 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_file3_4"),
                        Foreground = (Brush)brushConverter.ConvertFromString("#FFA000"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as System.Windows.Style,
                        IsHitTestVisible = false
                    };
                    TextBlock txb2 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_file3_3"),
                        Foreground = (Brush)brushConverter.ConvertFromString("#FFA000"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as System.Windows.Style,
                        IsHitTestVisible = false
                    };

                    TextBlock txb3 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_file3_2"),
                        Foreground = (Brush)brushConverter.ConvertFromString("#FFFAED"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as System.Windows.Style,
                        IsHitTestVisible = false
                    };
                    TextBlock txb4 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_file3_1"),
                        Foreground = (Brush)brushConverter.ConvertFromString("#FDCE62"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as System.Windows.Style,
                        IsHitTestVisible = false
                    };
                    g.Children.Add(txb1);
                    g.Children.Add(txb2);
                    g.Children.Add(txb3);
                    g.Children.Add(txb4);
                    // Assigning bod1.Child swaps txbThumb1 out for the layered grid. The
                    // clear-and-add that follows yields the same two children as before.
                    bod1.Child = g;
                    _dragAdornerGrid.Children.Clear();
                    _dragAdornerGrid.Children.Add(bod1);
                    _dragAdornerGrid.Children.Add(borderCount);
                }
                else if (model.IsZip)
                {
                    // Archives use the same layering as folders, with three glyphs instead of
                    // four.
                    Grid g = new Grid();
                    TextBlock txb1 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_zip1"),
                        Foreground = (Brush)brushConverter.ConvertFromString("#FDCE62"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as System.Windows.Style,
                        IsHitTestVisible = false
                    };
                    TextBlock txb2 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_zip2"),
                        Foreground = (Brush)brushConverter.ConvertFromString("#FFA000"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as System.Windows.Style,
                        IsHitTestVisible = false
                    };

                    TextBlock txb3 = new TextBlock()
                    {
                        FontSize = 48,
                        HorizontalAlignment = HorizontalAlignment.Center,
                        VerticalAlignment = VerticalAlignment.Center,
                        Text = SR.GetString("icon_file_zip3"),
                        Foreground = (Brush)brushConverter.ConvertFromString("#FFFFFF"),
                        Style = Application.Current.TryFindResource("RG.Styles.TextBlock.Iconfont") as System.Windows.Style,
                        IsHitTestVisible = false
                    };
                    g.Children.Add(txb1);
                    g.Children.Add(txb2);
                    g.Children.Add(txb3);
                    bod1.Child = g;
                    _dragAdornerGrid.Children.Clear();
                    _dragAdornerGrid.Children.Add(bod1);
                    _dragAdornerGrid.Children.Add(borderCount);
                }
            }
            else
            {
                //缩略图
                borderCount.Margin = new Thickness(0, 0, 4, 4);
                // Thumbnail items show the local snapshot at 0.54 opacity, filling a fixed 207x123
                // box and cropped by UniformToFill. The count badge sits inside this box, inset 4
                // from the bottom-right corner by the margin set just above.
                Border bod2 = new Border()
                {
                    Width = 207,
                    Height = 123,
                    Background = new System.Windows.Media.ImageBrush(model.SnapThumbsLocal) { Opacity = 0.54, Stretch = Stretch.UniformToFill },
                    Child = borderCount,
                    IsHitTestVisible = false
                };
                // The grid was already emptied at the start of the method, so this branch adds
                // without clearing.
                _dragAdornerGrid.Children.Add(bod2);
            }
        }
        // 这里处理松手事件（顺序在预览松手后）
        private void FilePreviewMouseOrTouchDownDragReadyEnd(CloudFileModel model)
        {
            //防止没-有文件时拖拽流程继续进行
            isDownOnFiles = true;
            //防止选区过程出现拖拽状态
            largeFile.listFiles.Tag = isDownOnFiles;
            // AllowDrop stays false until ListFiles_MouseLeftButtonUp or
            // FilePreviewMouseOrTouchDownNotDrag sets it back to true. The view model then
            // receives the pressed model and the current count of dropping files.
            gridFiles.AllowDrop = false;

            (this.DataContext as CloudFileModels).DropChooseModel = model;
            (this.DataContext as CloudFileModels).DropingNum = CloudGlobal.Instance.CloudFileModels.GetDropingModel.Count();
        }
        //没有文件不拖拽
        private void FilePreviewMouseOrTouchDownNotDrag()
        {
            // A press outside any file clears the drag flag. A following mouse move with the left
            // button down then draws the selection rectangle instead of starting a drag.
            isDownOnFiles = false;
            largeFile.listFiles.Tag = isDownOnFiles;
            gridFiles.AllowDrop = true;
        }

        /// <summary>
        /// Holds the drag preview. FilePreviewMouseOrTouchDownDragReady rebuilds its content on
        /// every press over a file.
        /// </summary>
        private Grid _dragAdornerGrid = new Grid();
        /// <summary>
        /// Maps a path's extension, compared in lower case, to a colour string from SR. For
        /// example, "report.PDF" gives ".pdf" and returns the red entry. A path with no extension
        /// hits the "" case, and any unlisted extension falls back to the same green used for
        /// spreadsheets.
        /// </summary>
        internal static string GetThumbnailColor(string path)
        {
            switch (Path.GetExtension(path).ToLower())
            {
                case ".ppt":
                case ".pptx":
                    return SR.GetString("Color.Rainbow.Orange");
                case ".doc":
                case ".docx":
                case ".zip":
                case ".rar":
                    // Archives share the blue entry with Word documents and with images.
                    return SR.GetString("Color.Rainbow.Blue");
                case ".pdf":
                    return SR.GetString("Color.Rainbow.Red");
                case ".txt":
                    return SR.GetString("Color.Rainbow.Violet");
                case ".xls":
                case ".xlsx":
                case ".xlsm":
                case ".xlsb":
                case ".xlt":
                case ".xltx":
                case ".xltm":
                case ".xlam":
                    return SR.GetString("Color.Rainbow.Green");
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".bmp":
                case ".gif":
                case ".svg":
                case ".tif":
                    return SR.GetString("Color.Rainbow.Blue");
                case ".mp3":
                case ".wav":
                case ".wma":
                case ".ogg":
                case ".aac":
                    return SR.GetString("Color.Rainbow.05");
                case ".3gp":
                case ".mkv":
                case ".flv":
                case ".avi":
                case ".mov":
                case ".mp4":
                case ".rmvb":
                case ".rm":
                case ".wmv":
                case ".mpg":
                case ".swf":
                    return SR.GetString("Color.Rainbow.08");
                case "":
                    return SR.GetString("Color.Rainbow.06");
                default:
                    return SR.GetString("Color.Rainbow.Green");
            }
        }
        /// <summary>
        /// Uses the same lower-case extension lookup as GetThumbnailColor but returns icon-font
        /// resource keys. Unlike the colour map it also accepts ".tiff" and has no "" case, so a
        /// path without an extension gets the default icon.
        /// </summary>
        internal static string GetThumbnailFontIcon(string path)
        {
            switch (Path.GetExtension(path).ToLower())
            {
                case ".ppt":
                case ".pptx":
                    return SR.GetString("icon_file_ppt_2");
                case ".doc":
                case ".docx":
                    return SR.GetString("icon_file_doc_2");
                case ".pdf":
                    return SR.GetString("icon_file_pdf_2");
                case ".txt":
                    return SR.GetString("icon_file_txt_2");
                case ".xls":
                case ".xlsx":
                case ".xlsm":
                case ".xlsb":
                case ".xlt":
                case ".xltx":
                case ".xltm":
                case ".xlam":
                    return SR.GetString("icon_file_xls_2");
                case ".png":
                case ".jpg":
                case ".jpeg":
                case ".gif":
                case ".tif":
                case ".tiff":
                case ".bmp":
                case ".svg":
                    return SR.GetString("icon_file_img_2");
                case ".mp3":
                case ".wav":
                case ".wma":
                case ".ogg":
                case ".aac":
                    return SR.GetString("icon_file_mp3_2");
                case ".3gp":
                case ".mkv":
                case ".flv":
                case ".avi":
                case ".mov":
                case ".mp4":
                case ".rmvb":
                case ".rm":
                case ".wmv":
                case ".swf":
                case ".mpg":
                    return SR.GetString("icon_file_video_2");
                case ".zip":
                case ".rar":
                    return SR.GetString("icon_file_zip_2");
                default:
                    return SR.GetString("icon_file_default_2");
            }
        }

        List<CloudFileModel> deleteFiles = new List<CloudFileModel>();
        List<CloudFileModel> downLoadFiles = new List<CloudFileModel>();
        /// <summary>
        /// Each AutoResetEvent starts unsignalled, so a thread waiting on it blocks until Set is
        /// called. Each Set releases one waiter and then the event resets itself.
        /// </summary>
        AutoResetEvent autoreDownFlesh = new AutoResetEvent(false);
        AutoResetEvent autoDownload = new AutoResetEvent(false);
        AutoResetEvent autoreflesh = new AutoResetEvent(false);
        AutoResetEvent autoupload = new AutoResetEvent(false);

        /// <summary>
        /// 拖拽时, 处理选中行的touchmove事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListFiles_TouchMove(object sender, TouchEventArgs e)
        {
            // Touch moves are ignored until the control has a parent control assigned.
            if (parentControl == null)
            {
                return;
            }

            //判断是否超过一定范围内，避免激活DoDrag事件
            TouchPoint oldPos = this.touchPoint;
            TouchPoint newPos = e.GetTouchPoint(largeFile);
            // A move whose contact bounds equal those recorded at TouchEnter is dropped, so a
            // finger still resting where it entered the list cannot start a drag.
            if (oldPos != null && oldPos.Bounds == newPos.Bounds)
            {
                return;
            }
            try
            {
                // On every accepted move, the control's IsStylusOver value is copied both to the
                // global flag and to every file model.
                CloudGlobal.Instance.IsStylusOver = this.IsStylusOver;
                CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f => f.IsStylusHover = this.IsStylusOver);

                CloudFileModel hoverCloudModel = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;
                // A file whose title is being edited (BshowUpdateTitle) never starts a drag from
                // this handler.
                if (hoverCloudModel != null && hoverCloudModel.BshowUpdateTitle) { return; }
                if (this.isDownOnFiles)
                {
                    //解决小概率掉落问题
                    if (e.OriginalSource is System.Windows.Controls.ScrollViewer)
                    {
                        // When the touch lands on a ScrollViewer, all of its touch captures are
                        // released before the distance is measured.
                        var ss = e.OriginalSource as ScrollViewer;
                        if (ss != null)
                            ss.ReleaseAllTouchCaptures();
                    }
                    // Distance is the summed path length, not the straight-line displacement. For
                    // example, moves of 6 and then 5 units total 11 and pass the threshold even if
                    // the finger came back to its start. A bgnPoint equal to default(Point) means
                    // no earlier point, so the first move only records a position.
                    Point newPoint = e.GetTouchPoint(largeFile).Position;
                    if (this.bgnPoint != default(Point))
                    {
                        this.distance += (newPoint - this.bgnPoint).Length;
                    }
                    this.bgnPoint = newPoint;
                    if (this.distance > 10)
                    {
                        // For touch, the dragged file is the first entry of GetDropCloudModel, not
                        // whatever element lies under the finger.
                        CloudFileModel touchFile = GetDropCloudModel().FirstOrDefault();
                        this.PreviewDoDrag(touchFile);
                        // The foreground window path is only written to the console.
                        var foregroundPath = WindowApi.GetForegroundWindowPath();
                        Console.WriteLine(string.Format("ListFiles_TouchMove:{0}", foregroundPath));
                    }
                }
                else if (this.IsStylusOver)
                {
                    // A pen hovering with no drag in progress clears the hover highlight on every
                    // file.
                    foreach (CloudFileModel model in CloudGlobal.Instance.CloudFileModels)
                    {
                        model.IsHover = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, for example the one raised when
                // OriginalSource is not a FrameworkElement and its DataContext is read.
                log.Debug("ListFiles_TouchMove: " + ex.ToString());
            }
        }

        private void ListFiles_PriviewTouchDown(object sender, TouchEventArgs e)
        {
            //影响点击选中的效果
            if (e.OriginalSource != null && e.OriginalSource is FrameworkElement)
            {
                // Touches on a CheckBox, or on a Border whose templated parent is a CheckBox,
                // return early without touching the drag state.
                if (e.OriginalSource is Border && (e.OriginalSource as Border).TemplatedParent is CheckBox)
                {
                    return;
                }
                if (e.OriginalSource is CheckBox)//tree
                {
                    return;
                }
                if ((e.OriginalSource as FrameworkElement).DataContext is CloudFileModel)
                {
                    CloudFileModel model = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;
                    // The steps run in this order: build the preview, capture the touch device to
                    // the list so later moves and the lift are delivered to it, then set the drag
                    // flags. A touch on anything without a CloudFileModel context disables
                    // dragging instead.
                    FilePreviewMouseOrTouchDownDragReady(model);
                    e.TouchDevice.Capture(sender as FrameworkElement);
                    FilePreviewMouseOrTouchDownDragReadyEnd(model);

                }
                else
                {
                    FilePreviewMouseOrTouchDownNotDrag();
                }
            }
        }

        /// <summary>
        /// 文件的当前观察的文件
        /// </summary>
        Dictionary<string, FileSystemWatcher> dicWatch = new Dictionary<string, FileSystemWatcher>();
        private void ListFiles_TouchEnter(object sender, TouchEventArgs e)
        {
            // Records the contact as it enters the list, so ListFiles_TouchMove can ignore moves
            // that keep the same bounds.
            this.touchPoint = e.GetTouchPoint(largeFile);
        }


        private void ListFiles_TouchUp(object sender, TouchEventArgs e)
        {
            // A touch lift runs the same reset as a mouse left-button release. Null is passed for
            // the event args, which that handler never reads.
            ListFiles_MouseLeftButtonUp(sender, null);
        }

        public FileListContent()
        {
            // Both background loops are started through BasicUtil.SetThreads here in the
            // constructor, before Loaded fires. Only the download loop's return value is kept, in
            // DownLoadFileThread.
            InitializeComponent();
            log.Debug("Ctor:FileListContent:");
            this.Loaded += FileListContent_Loaded;
            this.Unloaded += FileListContent_Unloaded;
            largeFile.ScrollChanged += LargeFile_ScrollChanged;
            Com.Zenvelin.Utils.BasicUtil.SetThreads(new Action(RefleshThread), null);
            DownLoadFileThread = Com.Zenvelin.Utils.BasicUtil.SetThreads(new Action(RefleshDownloadThread), null);
        }

        private void LargeFileList_Loaded(object sender, RoutedEventArgs e)
        {
            largeFile.ScollToHome();
            // After scrolling to the top, a 100 ms delay runs its continuation on a pool thread.
            // Dispatcher.BeginInvoke then moves the binding of the global file collection back
            // onto the UI thread.
            Task.Delay(100).ContinueWith(t =>
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    (sender as LargeFileList).SetFiles(CloudGlobal.Instance.CloudFileModels);
                }));
            });
        }

        /// <summary>
        /// 文件列表恢复正常未拖拽状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListFiles_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Resets the list to its idle state: clears the selection rectangle and the dropping
            // flags, clears the drag flag and re-enables drop, removes any drag adorner and
            // unhooks mh if present. Touch lift and ListFiles_MouseMove also call it with null
            // arguments.
            ResetRect();
            ResetItemisDroping();
            isDownOnFiles = false;
            largeFile.listFiles.Tag = isDownOnFiles;
            gridFiles.AllowDrop = true;
            if (this.adorner != null)
            {
                this.AdornerLayer.Remove(this.adorner);
                this.adorner = null;
            }
            if (this.mh != null)
            {
                mh.UnHook();
                mh = null;
            }
        }

        private void ListFiles_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The context menu opens only when a parent control is set, the board is closed and
            // the search box is empty.
            if (parentControl == null || CloudGlobal.Instance.IsBoardOpen)
            {
                return;
            }
            //若search不为真.return
            if (!string.IsNullOrEmpty(txtSearch.Text))
            {
                return;
            }

            // The paste entry is enabled only when the clipboard holds a file drop list.
            btnPasteLv.IsEnabled = System.Windows.Clipboard.ContainsFileDropList();
            popLVMouseRightDown.IsOpen = true;
        }

        private DateTime fileClickTime = DateTime.Now;
        private DateTime pptSaveTime = DateTime.Now;

        /// <summary>
        /// 设置文件列表的焦点状态:正常&7f&7c拖拽
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListFiles_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                System.Windows.Controls.Primitives.Thumb isThumb = e.OriginalSource as System.Windows.Controls.Primitives.Thumb;
                // Moves are marked handled and ignored when no parent control is set, a stylus is
                // over the control, the board is open, or the source is a Thumb such as a
                // scrollbar thumb.
                if (parentControl == null || IsStylusOver || CloudGlobal.Instance.IsBoardOpen || isThumb != null)
                {
                    e.Handled = true;
                    return;
                }

                CloudGlobal.Instance.IsStylusOver = this.IsStylusOver;
                CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f => f.IsStylusHover = this.IsStylusOver);

                CloudFileModel hoverCloudModel = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;
                if (hoverCloudModel != null && hoverCloudModel.BshowUpdateTitle) { return; }//修改名称状态，不能拖拽
                // If the button is up but an adorner is still present, the drag ended without a
                // handled drop. The adorner is removed and the full reset runs. Hover is cleared
                // on all files only when exactly one file was being dragged.
                if (e.LeftButton != MouseButtonState.Pressed)
                {
                    //在拖拽过程中,偶发松开拖拽手势,但通过单机触控的消息drop事件未响应,这里选择拖拽结束恢复拖拽焦点
                    //当拖拽超出窗口再拖拽进来时,如果未通过drop事件引发终止拖拽动作,会一直处于拖拽状态直到超出窗体区域超过一定时间
                    if (this.adorner != null)
                    {
                        this.AdornerLayer.Remove(this.adorner);
                        this.adorner = null;
                        //拖拽结束后非选中文件拖拽状态原set isSelect false,这里若复制多个文件时容易出问题
                        if (GetDropCloudModel().Count == 1)
                            CloudGlobal.Instance.CloudFileModels.ToList().ForEach(f => f.IsHover = false);
                        ListFiles_MouseLeftButtonUp(null, null);
                    }

                    return;
                }
                //拖拽的宽度/高度


                if (this.isDownOnFiles)
                {
                    // Mouse distance is measured in this control's coordinates, while touch
                    // distance uses largeFile's. Both add path length against the same threshold
                    // of more than 10 units.
                    Point newPoint = e.GetPosition(this);
                    if (this.bgnPoint != default(Point))
                    {
                        this.distance += (newPoint - this.bgnPoint).Length;
                    }
                    this.bgnPoint = newPoint;
                    // Starting a drag needs a file under the pointer as well as enough distance.
                    // Dragging an unselected file first clears the existing selection, so only
                    // that file is marked dropping and hovered; dragging a selected file keeps the
                    // whole selection.
                    if (this.distance > 10 && hoverCloudModel != null)
                    {
                        var selectedModels = CloudGlobal.Instance.CloudFileModels.GetSelectModel;
                        if (!hoverCloudModel.IsSelect && selectedModels.Count() > 0)
                        {
                            foreach (CloudFileModel f in selectedModels)
                            {
                                f.IsSelect = false;
                                f.IsDroping = false;
                            }
                        }

                        if (!hoverCloudModel.IsSelect)
                        {
                            hoverCloudModel.IsDroping = true;
                            hoverCloudModel.IsHover = true;
                        }

                        CloudFileModel file = (e.OriginalSource as FrameworkElement).DataContext as CloudFileModel;
                        this.PreviewDoDrag(file);

                        var foregroundPath = WindowApi.GetForegroundWindowPath();
                        Console.WriteLine(string.Format("ListFiles_MouseMove:{0}", foregroundPath));
                    }
                }
                //先判断z左键是否按下,在通过判断选择范围

                //切记此步不能去掉,防止全选之后再次点击触发选中区域
                else if (e.LeftButton == MouseButtonState.Pressed)
                {
                    // ModifierKeys is compared for exact equality, so Ctrl alone or Shift alone
                    // collapses the rectangle to zero size and skips selection, while Ctrl+Shift
                    // does not match.
                    if (System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Control || System.Windows.Forms.Control.ModifierKeys == System.Windows.Forms.Keys.Shift)
                    {
                        this.rectSelect.Width = this.rectSelect.Height = 0;
                        return;
                    }
                    rectSelect.Visibility = Visibility.Visible;
                    // The first move after a press stores startPos. Each later move sizes the
                    // rectangle to the absolute differences and places its corner at the smaller X
                    // and Y. For example, start (100,80) and pointer (40,120) give width 60,
                    // height 40, left 40 and top 80. When the pointer is level with the start on
                    // either axis no branch matches, so the position stays where the last move put
                    // it.
                    var mp = e.MouseDevice.GetPosition((IInputElement)this.largeFile);
                    if (isFirstDown)
                    {
                        isFirstDown = false;
                        //记录第一个的起始位置
                        startPos = mp;
                    }
                    rectSelect.Height = Math.Abs(mp.Y - startPos.Y);
                    rectSelect.Width = Math.Abs(mp.X - startPos.X);
                    if (mp.Y < startPos.Y && mp.X < startPos.X)
                    {
                        Canvas.SetLeft(rectSelect, mp.X);
                        Canvas.SetTop(rectSelect, mp.Y);
                    }
                    else if (mp.Y > startPos.Y && mp.X > startPos.X)
                    {
                        Canvas.SetLeft(rectSelect, startPos.X);
                        Canvas.SetTop(rectSelect, startPos.Y);
                    }
                    else if (mp.Y > startPos.Y && mp.X < startPos.X)
                    {
                        Canvas.SetLeft(rectSelect, mp.X);
                        Canvas.SetTop(rectSelect, startPos.Y);
                    }
                    else if (mp.Y < startPos.Y && mp.X > startPos.X)
                    {
                        Canvas.SetLeft(rectSelect, startPos.X);
                        Canvas.SetTop(rectSelect, mp.Y);
                    }
                }

            }
            catch (Exception ex)
            {
                // Logged and swallowed, like the touch handler.
                log.Debug("ListFiles_MouseMove: " + ex.ToString());
            }
        }

        #region 面包屑相关
        //加载的面包屑中间件
        public ObservableCollection<Crumb> CrumbPaths = new ObservableCollection<Crumb>();
        /// <summary>
        /// 撤退事件
        /// </summary>
        public string BackSearch = "";

        private void BtnBack_Click(object sender, RoutedEventArgs e)
        {
            // Back works in priority order: first restore and clear a saved search string,
            // otherwise clear a non-empty search box, otherwise move the breadcrumb selection up.
            if (!string.IsNullOrEmpty(BackSearch))
            {
                (parentControl.DataContext as CloudFileModels).SearchString = BackSearch;
                BackSearch = "";
                return;
            }

            if (!string.IsNullOrEmpty(txtSearch.Text) && parentControl != null)
            {
                txtSearch.Text = "";
                return;
            }

            if (this.breadPath.SelectedIndex > 0)
            {
                GernerMethod.SendDotModel(DotOperaType.FILE_OPERATE_CLICK_BACK_FOLDER_BUTTON, SelectFileType.FROM_GUI);
                // The flag is set before SelectedIndex changes, so anything reacting to that
                // change already sees it set.
                this.isLastbreadPath = true;
                // From index 2 the selection jumps straight to 0, skipping 1; other indices step
                // back by one, and at index 0 nothing happens.
                if (this.breadPath.SelectedIndex == 2)
                {
                    this.breadPath.SelectedIndex = 0;
                }
                else
                {
                    this.breadPath.SelectedIndex--;
                }
            }
        }
        #endregion

        /// <summary>
        /// 文件类型切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CbxFileType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The combo box index is passed unchanged to ShowFileType; SelectedIndex is -1 when
            // nothing is selected.
            var index = ((ComboBox)sender).SelectedIndex;
            ShowFileType(index);
        }
        #endregion 文件列表

    }
}
