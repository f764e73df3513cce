/*
 * Hosts a LetterControl inside a viewbox as a movable, resizable whiteboard tool, and keeps the
 * viewbox size, canvas position and content data in step with that control. The full constructor
 * places the tool, wires the control's size and text events, and prepares a one-second timer.
 * Loaded does the first layout exactly once. Afterwards, size changes of the control rescale the
 * viewbox, and text changes restart the timer so CloudAsync runs once per burst of edits.
 * Selection state, edit mode and MoveTo switch the control between ReadOnly, Write and Ink. Info,
 * RealWidth and RealHeight read UI-thread values through the Dispatcher so they can be called from
 * other threads.
 */
using Com.Zenvelin.AiApi;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Controls;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Managers;
using Com.Zenvelin.WhiteBoard.Models;
using Com.Zenvelin.WhiteBoard.Utils;
using Newtonsoft.Json;
using RG.WPF.Chinese.Controls;
using RG.WPF.English.Controls;
using RG.WPF.Letter.Controls;
using RG.WPF.Letter.Model;
using RG.WPF.Toolkit.Commands;
using static RG.WPF.Toolkit.Controls.LetterTextBox;
using RG.WPF.Toolkit.Manipulation.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    [JsonObject(Newtonsoft.Json.MemberSerialization.OptIn)]
    public partial class Letter : ClassToolBase, IAtom
    {
        /// <summary>
        /// Defaults to false. Its change callback only reacts when the new value is false, so
        /// selecting does nothing here and deselecting resets the editing state.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register(
            "IsSelected",
            typeof(bool),
            typeof(Letter),
            new PropertyMetadata(false, OnIsSelectedChanged));

        /// <summary>
        /// Suppresses the auto-space adjustment in Classtool_ItemsChanged for the very first size
        /// change of the control, then stays false.
        /// </summary>
        bool isFirstTimeChange = true;

        /// <summary>
        /// The full constructor replaces this with the caller's rect, which is default(Rect) when
        /// none is passed; Letter_Loaded compares it against default(Rect) to decide whether a
        /// target area was supplied.
        /// </summary>
        Rect showRect = Rect.Empty;
        public SaveLetterInfo LetterData;

        System.Windows.Visibility IAtom.Visibility { get { return this.Visibility; } set { this.Visibility = value; } }

        /// <summary>
        /// Setting ClassToolEditMode to Default puts the control in ReadOnly through that setter;
        /// the owner's pen and keyboard flags are then cleared and focus is handed back to the
        /// canvas.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Letter letter = d as Letter;
            if (letter != null && !((bool)e.NewValue))
            {
                letter.ClassToolEditMode = Enums.ClassToolEditMode.Default;
                letter.Owner.IsPenWriting = false;
                letter.Owner.IsKeyboardInput = false;
                letter.classtool.ReleaseTextFocuse();
                letter.Owner.Focus();
            }
        }

        public override bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }
        Point _location;

        private double rotate;

        private WhiteBoardCanvas owner;

        private ClassToolEditMode classToolEditMode;

        LetterControl classtool;

        string letter;
        bool isJson = false;

        /// <summary>
        /// Default viewbox size is 460 by 228. Both properties are bound two-way to the viewbox,
        /// and Bound, RealWidth and RealHeight are derived from them.
        /// </summary>
        public static readonly DependencyProperty ViewboxWidthProperty =
            DependencyProperty.Register(
            "ViewboxWidth",
            typeof(double),
            typeof(Letter),
            new PropertyMetadata(460d));

        public static readonly DependencyProperty ViewboxHeightProperty =
            DependencyProperty.Register(
            "ViewboxHeight",
            typeof(double),
            typeof(Letter),
            new PropertyMetadata(228d));

        public double ViewboxWidth
        {
            get { return (double)GetValue(ViewboxWidthProperty); }
            set
            {
                SetValue(ViewboxWidthProperty, value);
            }
        }
        public double ViewboxHeight
        {
            get { return (double)GetValue(ViewboxHeightProperty); }
            set
            {
                SetValue(ViewboxHeightProperty, value);
            }
        }
        private RectangleGeometry outline;

        bool isInitOk = false;

        private ClassToolSyncShape shape;

        private string id;

        private PageParameter pagePara;

        public override Com.Zenvelin.MateFiles.Attributes.AtomAttribute AtomAttr { get; set; } = Com.Zenvelin.MateFiles.Attributes.AtomAttribute.DefaultDrawingAttribute;
        public override bool Resizable { get; set; } = true;
        public override bool KeepScale { get; set; } = true;


        /// <summary>
        /// Stores state only: no InitializeComponent, no LetterControl of its own and no timer.
        /// Clone builds its copy through this constructor, so classtool stays null in such an
        /// instance.
        /// </summary>
        public Letter(string letter, WhiteBoardCanvas owner, PageParameter parameter, bool isJson = false)
        {
            this.SecondType = ShapeType.sixiansange;
            this.DataContext = this;
            this.owner = owner;
            this.PagePara = parameter;
            this.letter = letter;
            this.isJson = isJson;
        }

        /// <summary>
        /// The stored Location is the given point mapped through the page's inverse matrix; with no
        /// page parameter it stays at its default.
        /// </summary>
        public Letter(string letter, WhiteBoardCanvas owner, PageParameter parameter, Point point, bool isJson = false, Rect rect = default(Rect)) :
            this(letter, owner, parameter, isJson)
        {
            InitializeComponent();
            this.showRect = rect;

            if (parameter != null)
            {
                this.Location = parameter.MatrixInvert.Transform(point);
            }
            this.Dirty = true;
            this.Update();

            this.StylusDown += Letter_StylusDown;
            this.PreviewMouseDoubleClick += Letter_PreviewMouseDoubleClick;
            this.Loaded += Letter_Loaded;

            this.classtool = new LetterControl(letter, isJson);
            // Starts read-only; ClassToolEditMode and OnIsSelectedChanged switch it later.
            this.classtool.Mode = LetterMode.ReadOnly;
            this.classtool.SizeChanged += Classtool_ItemsChanged;
            classtool.LetterTextChangedEvent += Classtool_LetterTextChangedEvent;
            ClassToolControl = classtool;
            viewbox.Child = classtool;
            // Two-way bindings keep the viewbox size and ViewboxWidth/ViewboxHeight identical, so
            // writing either side resizes the other.
            viewbox.SetBinding(FrameworkElement.WidthProperty, new Binding("ViewboxWidth") { Source = this, Mode = BindingMode.TwoWay });
            viewbox.SetBinding(FrameworkElement.HeightProperty, new Binding("ViewboxHeight") { Source = this, Mode = BindingMode.TwoWay });

            // Created stopped; only Classtool_LetterTextChangedEvent starts it.
            timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += Timer_Tick;
        }

        DispatcherTimer timer;

        /// <summary>
        /// Stops itself after one call, so CloudAsync runs once, one second after the last text
        /// change.
        /// </summary>
        private void Timer_Tick(object sender, EventArgs e)
        {
            CloudAsync(classtool, true, false, true);
            timer.Stop();
        }

        /// <summary>
        /// Debounce: each change restarts the one-second timer, e.g. edits at 0.0s, 0.4s and 0.9s
        /// give a single tick at about 1.9s. Changes before Loaded are ignored. The timer is
        /// recreated if Dispose set it to null.
        /// </summary>
        private void Classtool_LetterTextChangedEvent()
        {
            if (IsLoaded)
            {
                if (timer == null)
                {
                    timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(1);
                    timer.Tick += Timer_Tick;
                }
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// 加载完毕
        /// </summary>
        private void Letter_Loaded(object sender, RoutedEventArgs e)
        {
            // The layout runs only on the first Loaded, but refreshing the selection and clearing
            // IsCloudAsync happen on every Loaded.
            if(!this.isInitOk)
            {
                this.isInitOk = true;
                Rect rect = new Rect(this.Location, new Size(this.ActualWidth, this.ActualHeight));
                // With a target rect, Location is taken from it directly for cloud loads or when
                // there is no page, otherwise mapped through the inverse page matrix.
                if (this.showRect != default(Rect))
                {
                    rect = this.showRect;
                    this.Location = IsCloudAsync || PagePara == null ? this.showRect.Location : PagePara.MatrixInvert.Transform(this.showRect.Location);
                }
                else
                {
                    // Without a target the content width is fixed at 440 with a minimum of 432.
                    classtool.Width = 440;
                    classtool.SetMinWidth(classtool.Width - 8);
                }

                // Cloud loads use showRect as it is; other rects are brought into page space with
                // the inverse page transform when a page exists.
                rect = IsCloudAsync ? showRect : (PagePara != null ? PagePara.Transform.Inverse.TransformBounds(rect) : rect);

                
                // Example: ActualHeight 114 and control height 228 give a ratio of 0.5; control
                // width 440, rect width 500 and ViewboxWidth 460 give a content width of 480 and a
                // ViewboxWidth of 240.
                if (IsCloudAsync)
                {
                    double widthRateH = this.ActualHeight / this.classtool.ActualHeight;
                    double width = this.classtool.ActualWidth + rect.Width - ViewboxWidth;
                    this.classtool.Width = width;
                    this.ViewboxWidth = width * widthRateH;
                }
                else
                {
                    this.ViewboxWidth = rect.Width;
                }
                this.ViewboxHeight = rect.Height;

                // Without a target, the tool is shifted by half the size gap between rect and
                // viewbox on each axis; the shift is zero when the two already match.
                if (this.showRect == default(Rect))
                {
                    Vector offset = new Vector((rect.Width - viewbox.Width) / 2.0, (rect.Height - viewbox.Height) / 2.0);
                    this.Location = this.Location + offset;
                }
                this.InvalidateVisual();
                // The last argument is false here, whereas the debounced call from Timer_Tick
                // passes true.
                CloudAsync(classtool, true, false, false);
            }
            this.Owner.RefleshSeletion();
            IsCloudAsync = false;
        }

        /// <summary>
        /// Marking the preview event handled stops the double-click from routing any further, so
        /// neither the tool nor its ancestors act on it.
        /// </summary>
        private void Letter_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// In pen-writing mode, stylus-down is marked handled so it stops bubbling up to the
        /// canvas.
        /// </summary>
        private void Letter_StylusDown(object sender, StylusDownEventArgs e)
        {
            if (this.ClassToolEditMode == ClassToolEditMode.Penwriting)
            {
                e.Handled = true;
            }
        }


        /// <summary>
        /// Called from OnApplyTemplate with the stored letter text; its body is empty, so applying
        /// the template adds nothing further.
        /// </summary>
        private void Init(string letter)
        {
        }

        private void Classtool_ItemsChanged(object sender, SizeChangedEventArgs e)
        {
            double widthDelta = Math.Abs(e.PreviousSize.Width - e.NewSize.Width);
            // The content height minus 228 must be a multiple of 220 or 244. For example, 448 and
            // 472 qualify, and so does 228 itself, since the remainder of 0 is 0.
            bool isAutoSpace = (((classtool.ActualHeight -  228) % 220==0 || (classtool.ActualHeight - 228) % 244 == 0) && !isFirstTimeChange);
            if (isAutoSpace)
            {
                if (e.WidthChanged)
                {
                    // Scale is the tool height over the content height. Example: 228 / 456 = 0.5,
                    // so a new content width of 880 gives a ViewboxWidth of 440. The value is
                    // skipped when the ratio is NaN or infinite, or when it is within 0.001 of the
                    // current width.
                    double widthRate = this.ActualHeight / this.classtool.ActualHeight;
                    double differenceWidth = e.NewSize.Width * widthRate;
                    if (!double.IsNaN(widthRate) && !double.IsInfinity(widthRate) && (Math.Abs(this.ViewboxWidth - differenceWidth) > 0.001 || double.IsNaN(this.ViewboxWidth) || double.IsInfinity(this.ViewboxWidth)))
                    {
                        this.ViewboxWidth = e.NewSize.Width * widthRate;
                        if (this.IsSelected)
                        {
                            this.Owner.RefleshSeletion();
                        }
                    }
                }
                else if (e.HeightChanged)
                {
                    // Reached only when the width did not change; the ratio here uses widths
                    // instead of heights.
                    double heightRate = this.ActualWidth / this.classtool.ActualWidth;
                    if (!double.IsNaN(heightRate) && !double.IsInfinity(heightRate))
                    {
                        this.ViewboxHeight = e.NewSize.Height * heightRate;
                        if (this.IsSelected)
                        {
                            this.Owner.RefleshSeletion();
                        }
                    }
                }
            }
            isFirstTimeChange = false;
        }

        /// <summary>
        /// 设置数据
        /// </summary>
        public void SetText(SaveLetterInfo data, bool isJson = false)
        {
            if (data == null) { return; }
            this.classtool.SetText(data);
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Init(letter);
        }

        /// <summary>
        /// Reads the current content from the control each time; nothing is cached here.
        /// </summary>
        public SaveLetterInfo GetLetterJsonData()
        {
            return classtool.GetLetterJsonData();
        }


        #region IPaintableShape 成员

        public override Shape Shape
        {
            get
            {
                // Created lazily. A setter value that is not a ClassToolSyncShape stores null, so
                // the next read creates a fresh one.
                if (this.shape == null)
                {
                    this.shape = new ClassToolSyncShape(ShapeType.sixiansange, this);
                }
                return this.shape;
            }

            set
            {
                this.shape = value as ClassToolSyncShape;
            }
        }

        public override PageParameter PagePara
        {
            get
            {
                return pagePara;
            }
            set
            {
                // The value is stored only when it is a different reference.
                if (this.pagePara == value)
                {
                    return;  // 不赋值相同的值, 避免触发
                }
                pagePara = value;
            }
        }

        public override System.Windows.Media.Transform PageTransform { get; set; }

        public override bool IsFirstDraw { get; set; }

        public override MenuType MenuType
        {
            get { return WhiteBoard.Enums.MenuType.RemoveAble | MenuType.Delete | MenuType.Slector| MenuType.Attribute; }
        }

        public override string Id
        {
            get
            {
                // Falls back to the control's Id while empty and caches it once it is non-empty;
                // with no control it stays null.
                if (string.IsNullOrEmpty(this.id))
                {
                    this.id = this.classtool?.Id;
                }

                return this.id;
            }

            set
            {
                this.id = value;
            }
        }

        public override Point Location
        {
            get
            {
                return this._location;
            }

            // Setting the location also moves the element on its parent Canvas.
            set
            {
                this._location = value;
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }

        public override Rect Bound
        {
            // Built from the viewbox size, not ActualWidth/ActualHeight, so it reflects sizes set
            // before layout.
            get { return new Rect(Location.X, Location.Y, this.ViewboxWidth, this.ViewboxHeight); }
        }

        public Point Center
        {
            get { return Bound.Center(); }
        }

        public override bool Dirty { get; set; }

        public override Matrix ScaleMatrix { get; set; }

        public override bool CanRotate { get; set; }

        bool canTransPoint;
        public override bool CanTransPoint
        {
            get { return canTransPoint; }
            set
            {
                canTransPoint = value;
            }
        }

        public override double Rotate
        {
            get
            {
                return rotate;
            }

            set
            {
                rotate = value;
            }
        }

        /// <summary>
        /// 课堂文本编辑模式
        /// </summary>
        public override ClassToolEditMode ClassToolEditMode
        {
            get
            {
                return this.classToolEditMode;
            }

            // The mode is stored even when there is no control. Values outside the listed cases
            // leave the control's mode unchanged.
            set
            {
                if (this.classtool != null)
                {
                    switch (value)
                    {
                        case ClassToolEditMode.Default:
                            this.classtool.Mode = LetterMode.ReadOnly;
                            this.classtool.ReleaseTextFocuse();
                            break;
                        case ClassToolEditMode.Handwriting:
                        case ClassToolEditMode.KeyboardInput:
                            this.classtool.Mode = LetterMode.Write;
                            break;
                        case ClassToolEditMode.Penwriting:
                            this.classtool.Mode = LetterMode.Ink;
                            this.Focus();
                            break;
                        default:
                            break;
                    }
                }
                this.classToolEditMode = value;

            }
        }



        public override RectangleGeometry OutLine
        {
            get
            {
                // One geometry instance is reused and refreshed to the current Bound on every
                // read.
                if (this.outline == null)
                {
                    this.outline = new RectangleGeometry();
                }
                this.outline.Rect = this.Bound;

                return outline;
            }
        }


        public override WhiteBoardCanvas Owner
        {
            get
            {
                // Falls back to the visual parent when no owner was given; it stays null if that
                // parent is not a WhiteBoardCanvas.
                if (this.owner == null)
                {
                    this.owner = VisualTreeHelper.GetParent(this) as WhiteBoardCanvas;
                }
                return this.owner;
            }
            set
            {
                this.owner = value;
            }
        }

        /// <summary>
        /// The widest item plus 8, scaled by tool height over content height. Example: widest 300
        /// and a ratio of 0.5 give 154.
        /// </summary>
        public double TextboxMinWidth
        {
            get
            {
                double widthRate = this.ActualHeight / this.classtool.ActualHeight;
                return (this.classtool.GetActualMaxWidthItem() + 8) * widthRate;
            }
        }

        /// <summary>
        /// The copy shares this tool's ClassToolControl and Shape instances and gets a fresh
        /// content snapshot in LetterData and Info; this tool's LetterData is set to the same
        /// snapshot.
        /// </summary>
        public override IBaseAtom Clone()
        {
            Letter letter = new Letter("", this.Owner, this.PagePara, false);
            letter.AtomAttr = this.AtomAttr.Clone();
            letter.ViewboxHeight = this.ViewboxHeight;
            letter.ViewboxWidth = this.ViewboxWidth;
            if (this.classtool != null)
            {
                letter.LetterData = this.classtool.GetLetterJsonData();
                this.LetterData = letter.LetterData;
            }
            letter.ClassToolControl = this.ClassToolControl;
            letter.Rotate = this.Rotate;
            letter.Location = this.Location;
            letter.PagePara = this.PagePara;
            letter.EditType = this.EditType;
            letter.Info = this.classtool?.GetLetterJsonData();
            letter.Shape = this.Shape;
            return letter;
        }

        public override void Dispose()
        {
            // After timer is nulled, a later text change recreates it in
            // Classtool_LetterTextChangedEvent.
            this.classtool?.Dispose();
            timer?.Stop();
            timer = null;
        }

        /// <summary>
        /// Two letters match when both viewbox sizes are within 0.1 and their locations lie less
        /// than 1 unit apart; other atoms fall back to Equals.
        /// </summary>
        public override bool EqualAtom(IAtom atom)
        {
            if(atom is Letter letter)
            {
                if(Math.Abs(letter.ViewboxWidth - ViewboxWidth) < 0.1 && Math.Abs(letter.ViewboxHeight - ViewboxHeight) < 0.1)
                {
                    return (letter.Location - this.Location).Length < 1;
                }
                return false;
            }
            else
            {
                return Equals(atom);
            }
        }
        /// <summary>
        /// The point is not examined: the result is -1 unless the mouse or stylus is over the tool,
        /// and RemovePoint otherwise.
        /// </summary>
        public override int HitShape(Point point)
        {
            if (!(this.IsMouseOver || this.IsStylusOver))
            {
                return -1;
            }
            return (int)ShapeControlType.RemovePoint;
        }

        object info;
        public override object Info
        {
            get
            {
                // The control is read on the UI thread; when it is missing or returns null, the
                // last stored value is returned instead.
                object toolInfo = null;
                this.Dispatcher.Invoke(() =>
                {
                    toolInfo = this.classtool?.GetLetterJsonData();
                });
                this.info = toolInfo == null ? this.info : toolInfo;
                return this.info;
            }
            set
            {
                this.info = value;
            }
        }

        double realWidth;
        public override double RealWidth
        {
            get
            {
                // Dependency properties belong to the UI thread, so the read is marshalled through
                // the Dispatcher. The setter writes the property directly and so must run on that
                // thread.
                this.Dispatcher.Invoke(() =>
                {
                    this.realWidth = this.ViewboxWidth;
                });
                return this.realWidth;
            }
            set
            {
                this.ViewboxWidth=this.realWidth = value;
            }
        }

        double realHeight;
        public override double RealHeight
        {
            get
            {
                this.Dispatcher.Invoke(() =>
                {
                    this.realHeight = this.ViewboxHeight;
                });
                return this.realHeight;
            }
            set
            {
                this.ViewboxHeight = this.realHeight = value;
            }
        }

        /// <summary>
        /// An empty rect is ignored. Pen or keyboard input is ended first, and the control returns
        /// to ReadOnly.
        /// </summary>
        public override void MoveTo(Rect newRect, int index = 0)
        {
            if (newRect == Rect.Empty)
            {
                return;
            }
            if (Owner.IsPenWriting||Owner.IsKeyboardInput)
            {
                Owner.IsPenWriting = false;
                Owner.IsKeyboardInput = false;
                this.classtool.Mode = LetterMode.ReadOnly;
            }
            // Offset and scale are taken before Location changes; scale is the new width over the
            // old viewbox width.
            var offset = (newRect.Location - this.Location);
            var orginCenter = this.Location;
            var scale = newRect.Size.Width / this.ViewboxWidth;
            this.Location = newRect.Location;
            // Bound already uses the new Location here, but its size is still the old viewbox
            // size.
            bool isWidthChanged = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            bool isHeightChanged = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;
            // Index 999 and zero-sized rects skip resizing and are treated as a plain move.
            if ((isWidthChanged || isHeightChanged) && index != 999 && newRect.Height != 0 && newRect.Width != 0)
            {
                // Index 6 changes width only. Example: new width 300 and ratio 0.5 give a content
                // width of 600, a minimum of 592 and a ViewboxWidth of 300, with the height left
                // to follow the content.
                if (index == 6)
                {
                    double widthRate = this.ActualHeight / this.classtool.ActualHeight;
                    if (double.IsNaN(widthRate) || double.IsInfinity(widthRate))
                    {
                        return;
                    }
                    this.classtool.Width = newRect.Width / widthRate;
                    this.classtool.SetMinWidth(this.classtool.Width - 8);
                    this.ViewboxWidth = newRect.Width;
                }
                else
                {
                    this.ViewboxHeight = newRect.Height;
                    this.ViewboxWidth = newRect.Width;
                }
            }
            else
            {
                // With no size change, Translate gets scale 1 and the BorderMove index.
                scale = 1;
                index = (int)ShapeControlType.BorderMove;
            }
            // For index 11 the transform origin stays at the old Location; otherwise it is the new
            // rect's center.
            if (index != 11)
            {
                orginCenter = newRect.Center();
            }
            this.Translate(offset, scale, orginCenter, orginCenter, index);
        }


        public override void SaveFile()
        {
            // Each call uses a new GUID file name, and UpFiles is cleared so only this snapshot is
            // listed.
            var selectedShape = this.Shape as ClassToolSyncShape;

            if (selectedShape == null) { return; }
            if (this.UpFiles == null)
            {
                this.UpFiles = new Dictionary<string, string>();
            }
            this.UpFiles.Clear();
            selectedShape.Href = Guid.NewGuid().ToString();
            var name = selectedShape.BakFile = selectedShape.Href + ".png";
            string bakPath = Path.Combine(FileConstants.TempFolder, "images", name);
            UpFiles.Add(selectedShape.Href, bakPath);
            if (File.Exists(bakPath))
            {
                File.Delete(bakPath);
            }

            try
            {
                string dir = Path.GetDirectoryName(bakPath);
                FileUtil.CreateDirectory(dir);
                // Renders the control at 96 DPI, with its size truncated to whole pixels, into a
                // PNG under the temp images folder.
                var bmp = new RenderTargetBitmap((int)classtool.ActualWidth, (int)classtool.ActualHeight, 96, 96, PixelFormats.Default);
                bmp.Render(classtool);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bmp));
                // Any old file at this path was deleted just above, so OpenOrCreate writes a new
                // file.
                using (FileStream fi = File.Open(bakPath, FileMode.OpenOrCreate))
                {
                    encoder.Save(fi);
                }

                FileUtil.SetAccessRule(dir);
            }
            catch
            {
                // If rendering or saving throws, the partly written file is deleted; the UpFiles
                // entry added above stays.
                if (File.Exists(bakPath))
                {
                    FileUtil.DeleteFile(bakPath);
                }
            }
        }

        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo = false)
        {
            // Null input and input equal to the cached info are skipped. Only local updates are
            // passed on to CloudAsync.
            if (info != null && !info.Equals(this.info))
            {
                this.classtool.SetText(info as SaveLetterInfo);

                if (isLocal)
                {
                    CloudAsync(classtool, true, false);
                }
            }
        }

        #endregion



    }
}
