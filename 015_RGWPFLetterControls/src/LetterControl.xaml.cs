/*
 * Provides a multi-line text element for a canvas: an ItemsControl whose items are LetterTextBox
 * lines stacked vertically and sized together. Each box is its own container, and when WPF
 * prepares one, AttachHandlers hooks its key and size events and recomputes the control's height.
 * Element_MultiInput turns Enter, Backspace and arrow keys from a box into splitting, merging or
 * moving focus between neighbouring boxes. State enters through the string constructor or SetText
 * and leaves through GenLetterInfo (which also writes a PNG snapshot) or GetLetterJsonData, all
 * sharing the Id and the info field. Changes to the Mode dependency property are pushed down to
 * every line box.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Plugin;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Letter.Model;
using RG.WPF.Toolkit.Actions;
using RG.WPF.Toolkit.Controls;
using static RG.WPF.Toolkit.Controls.LetterTextBox;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RG.WPF.Letter.Controls
{
    public class LetterControl : ItemsControl, IBaseAtom, IDisposable
    {
        /// <summary>
        /// Logger for the declaring type; the string constructor is the only shown caller, and it
        /// uses it to record exceptions.
        /// </summary>
        private readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public double ZoomScale { get; set; } = 1;

        private Point pressPoint;
        /// <summary>
        /// Holds the Mode value from before its latest change. AttachHandlers copies it into each
        /// newly prepared box, and when it is LetterMode_Point, new boxes inherit their width
        /// settings and Backspace may keep the merged box.
        /// </summary>
        public LetterTextBox.LetterMode LastLetterMode = LetterMode.LetterMode_Continue;
        /// <summary>
        /// OnModeChanged resets this to 0. With that value, the Backspace test LastCount &lt;
        /// Items.Count is always true when it runs, because that branch needs at least two items.
        /// </summary>
        public int LastCount = 0;
        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register(nameof(CancelCommand), typeof(ICommand), typeof(LetterControl));
        public static readonly DependencyProperty InsertCommandProperty = DependencyProperty.Register(nameof(InsertCommand), typeof(ICommand), typeof(LetterControl));


        /// <summary>
        /// Defaults to false. OnModeChanged sets it true only for LetterMode_Continue, and
        /// unloading the control sets it back to false.
        /// </summary>
        public static readonly DependencyProperty IsPopupOpenProperty =
          DependencyProperty.Register(nameof(IsPopupOpen), typeof(bool), typeof(LetterControl), new PropertyMetadata(false));

        /// <summary>
        /// Joins every line and puts a "\n" after each one, so boxes "ab" and "c" give "ab\nc\n"
        /// and an empty control gives "". Splitting that result on '\n' yields one more entry than
        /// there are boxes.
        /// </summary>
        public string Text
        {
            get
            {
                var aa = "";
                foreach (LetterTextBox box in Items)
                {
                    aa += box.Text + "\n";

                }
                return aa;
            }
        }
        public ICommand CancelCommand
        {
            set
            {
                SetValue(CancelCommandProperty, value);
            }
            get
            {
                return (ICommand)GetValue(CancelCommandProperty);
            }
        }

        public ICommand InsertCommand
        {
            set
            {
                SetValue(InsertCommandProperty, value);
            }
            get
            {
                return (ICommand)GetValue(InsertCommandProperty);
            }
        }

        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }
        /// <summary>
        /// Makes the control look up its default style keyed by its own type; Init expects that
        /// style's template to have a part named "Border".
        /// </summary>
        static LetterControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LetterControl), new FrameworkPropertyMetadata(typeof(LetterControl)));

        }


        private Border border;
        /// <summary>
        /// Both events bubble and are raised by Insert and Cancel when InsertCommand or
        /// CancelCommand executes.
        /// </summary>
        public static readonly RoutedEvent InsertClickEvent = EventManager.RegisterRoutedEvent("InsertClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(LetterControl));
        public static readonly RoutedEvent CancelClickEvent = EventManager.RegisterRoutedEvent("CancelClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(LetterControl));

        /// <summary>
        /// Seeds one empty line so the control always starts with a box to type in. The new GUID Id
        /// is replaced when saved state carrying an Id is loaded.
        /// </summary>
        public LetterControl()
        {
            this.Loaded += new RoutedEventHandler(LetterControl_Loaded);
            this.Unloaded += new RoutedEventHandler(LetterControl_Unloaded);
            InsertCommand = new SimpleCommand(null, x => Insert());
            CancelCommand = new SimpleCommand(null, x => Cancel());
            var firstLetter = new LetterTextBox();
            firstLetter.ApplyTemplate();
            Items.Add(firstLetter);
            this.Id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// With json true, letters is a serialized SaveLetterInfo whose Id, lines and widths are
        /// restored. With json false, each '\n'-separated piece becomes a line. Null or empty input
        /// keeps the single default box, and any exception, such as malformed JSON, is logged while
        /// the control keeps whatever was built before it.
        /// </summary>
        public LetterControl(string letters, bool json = true) : this()
        {
            try
            {
                if (string.IsNullOrEmpty(letters)) return;


                List<string> texts;
                if (json)
                {
                    // Stores the result in the info field, so a later GenLetterInfo call updates
                    // this same object.
                    info = JsonConvert.DeserializeObject<SaveLetterInfo>(letters);
                    this.Id = info.Id;
                    if (info == null || info.Letters == null || info.Letters.Count == 0)
                        return;
                    texts = info.Letters;
                }
                else
                {
                    texts = letters.Split('\n').ToList();
                }


                // Removes the default box from the parameterless constructor so that only the
                // loaded lines remain.
                Items.Clear();
                foreach (var text in texts)
                {
                    var item = new LetterTextBox { Text = text };
                    var nextLetter = item;
                    // The saved width is applied only when the saved minimum is at least 200, the
                    // floor that GetMaxWidthItem and GenLetterInfo use. For example, a saved 150
                    // leaves the box at its default width.
                    if (info.LastMinWidth >= 200)
                    {
                        nextLetter.LastMinWidth = info.LastMinWidth;
                        nextLetter.Width = info.Width;
                    }
                    nextLetter.ApplyTemplate();
                    nextLetter.RefreshTextLength();
                    Items.Add(nextLetter);
                    // Because Items was cleared, this holds only for the last line. The caret goes
                    // to its end, and keyboard focus is queued at Background priority so it runs
                    // after higher-priority dispatcher work such as layout.
                    if (Items.Count == texts.Count)
                    {
                        nextLetter.SelectionStart = nextLetter.Text.Length;
                        this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                               new Action(() =>
                               {
                                   Keyboard.Focus(nextLetter);
                               }
                                ));
                    }

                }

            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// Snapshot of Text taken when Mode switches to LetterMode_None.
        /// </summary>
        string oldText = string.Empty;
        /// <summary>
        /// Setting Mode runs OnModeChanged, which applies the value to every existing line box.
        /// </summary>
        public LetterTextBox.LetterMode Mode
        {
            // 使用DependencyProperty作为Mode的后备存储。这使得Mode支持动画、样式、绑定等
            get { return (LetterMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        // 使用DependencyProperty作为Mode的后备存储。这使得Mode支持动画、样式、绑定等
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(LetterMode), typeof(LetterControl), new PropertyMetadata(LetterMode.LetterMode_Continue, OnModeChanged));
        /// <summary>
        /// Copies the new mode into each box and records the old mode on both the control and each
        /// box. In LetterMode_None it also moves keyboard focus and logical focus to the last line
        /// and snapshots the text. It reads Items[Count - 1], so that path needs at least one line.
        /// </summary>
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var letterControl = d as LetterControl;
            if (letterControl == null)
                return;

            LetterMode oldMode = (LetterMode)e.OldValue;

            LetterMode newMode = (LetterMode)e.NewValue;
            foreach (LetterTextBox letter in letterControl.Items)
            {
                letter.Mode = letterControl.Mode;
                letterControl.LastLetterMode = oldMode;
                letter.LastLetterMode = oldMode;
                letterControl.LastCount = 0;
            }

            // Opens the popup for LetterMode_Continue and closes it for any other mode.
            letterControl.IsPopupOpen = letterControl.Mode.Equals(LetterMode.LetterMode_Continue);

            if (newMode == LetterMode.LetterMode_None)
            {
                var letter = letterControl.Items[letterControl.Items.Count - 1] as LetterTextBox;
                letter.Focus();
                letterControl.oldText = letterControl.Text;
                FocusManager.SetFocusedElement(letterControl, letter);
            }

        }


        // 初始化的时候执行，需要重写这个方法
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Runs after the base call so that the template's named parts exist when Init looks
            // them up.
            Init();
        }

        // 初始化的逻辑判断
        private void Init()
        {
            // The as cast leaves border null if the template has no element named "Border" or it
            // is not a Border.
            border = GetTemplateChild("Border") as Border;
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }
        /// <summary>
        /// Any item that is not already a LetterTextBox is wrapped in a new one, so every container
        /// is a LetterTextBox and the casts in the prepare and clear overrides hold.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new LetterTextBox();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is LetterTextBox;
        }

        /// <summary>
        /// Called when WPF generates or reuses a container for an item; the box only gets its
        /// handlers and layout at this point.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            AttachHandlers((LetterTextBox)element);
        }

        /// <summary>
        /// In Point mode the new box copies its min widths from the first box, or from the second
        /// box when the new box is the first. Every box except the first gets a 24-unit top margin.
        /// The height is 220 per box plus margins plus 8; for example, three boxes give 220 + 244 +
        /// 244 + 8 = 716.
        /// </summary>
        private void AttachHandlers(LetterTextBox element)
        {
            element.MultiInput += Element_MultiInput;

            if (LastLetterMode == LetterMode.LetterMode_Point)
            {
                var lastBox = Items[0] as LetterTextBox;
                lastBox.Margin = new Thickness(0);
                if (lastBox.Equals(element) && Items.Count > 1)
                {
                    lastBox = Items[1] as LetterTextBox;
                }
                element.LastMinWidth = lastBox.LastMinWidth;
                element.MinWidth = lastBox.MinWidth;

            }

            element.LastLetterMode = LastLetterMode;
            element.TextBoxSizeChangedEvent += Element_TextBoxSizeChangedEvent;
            // A box inserted at index 0 (for example by Enter with the caret at position 0)
            // becomes the new top line. Its margin is cleared, and every other box is given the
            // top margin, including the one that used to be first.
            if (Items.IndexOf(element) != 0 && Items.Count > 1)
            {
                element.Margin = new Thickness(0, 24, 0, 0);
            }
            else if (Items.IndexOf(element) == 0 && Items.Count > 1)
            {
                element.Margin = new Thickness(0);
                for (int i = 1; i < Items.Count; i++)
                {
                    var textbox = Items[i] as LetterTextBox;
                    if (textbox != null)
                    {
                        textbox.Margin = new Thickness(0, 24, 0, 0);
                    }

                }

            }
            double height = 0;
            foreach (LetterTextBox box in Items)
            {
                height += (220 + box.Margin.Top + box.Margin.Bottom);
            }
            this.Height = height + 2 + 6;
        }


        private void Element_TextBoxSizeChangedEvent(SizeChangedEventArgs e)
        {
            // The control becomes the widest line plus 8, and every box gets that width as its
            // minimum, so all lines stay equally wide. For example, a widest result of 300 makes
            // the control 308 wide.
            double width = this.GetMaxWidthItem();
            this.Width = width + 2 + 6;
            foreach (LetterTextBox item in Items)
            {
                item.MinWidth = width;
            }
        }

        /// <summary>
        /// Enter splits at the caret: for "hello" with the caret at 2, "he" stays and a new box
        /// with "llo" goes below. With the caret at 0 (including an empty line), an empty box is
        /// inserted above; with the caret at the end, an empty box goes below. Focus moves to the
        /// new box and LetterTextChangedEvent is raised.
        /// </summary>
        private void Element_MultiInput(object sender, RoutedEventArgs e)
        {
            LetterTextBox textBox = sender as LetterTextBox;
            LetterTextBox.MultiInputMessages msg = e as LetterTextBox.MultiInputMessages;
            var index = Items.IndexOf(textBox);
            LetterTextBox newtb = null;
            switch (msg.EventMode)
            {
                case LetterTextBoxEvent.Enter:
                    newtb = new LetterTextBox();
                    newtb.ApplyTemplate();
                    if (textBox.SelectionStart != 0 && textBox.SelectionStart < textBox.Text.Length)
                    {
                        var text = textBox.Text;
                        var start = textBox.SelectionStart;
                        textBox.Text = text.Substring(0, start);
                        newtb.Text = text.Substring(start, text.Length - start);
                        Items.Insert(index + 1, newtb);
                    }
                    else if (textBox.SelectionStart == 0)
                    {
                        Items.Insert(index, newtb);
                    }
                    else if (textBox.SelectionStart == textBox.Text.Length)
                    {
                        Items.Insert(index + 1, newtb);
                    }
                    newtb.Focus();
                    this.LetterTextChangedEvent?.Invoke();
                    break;
                // Up and Down do nothing at the first or last line. Otherwise they move to the
                // neighbouring box and put the caret at its end (Up) or its start (Down).
                case LetterTextBoxEvent.Up:

                    if (index > 0)
                    {
                        newtb = Items[index - 1] as LetterTextBox;
                        newtb.Focus();
                        newtb.SelectionStart = newtb.Text.Length;
                    }
                    break;
                case LetterTextBoxEvent.Down:
                    if (index < Items.Count - 1)
                    {
                        newtb = Items[index + 1] as LetterTextBox;
                        newtb.Focus();
                        newtb.SelectionStart = 0;
                    }

                    break;
                // Backspace appends this line to the previous one and places the caret at the
                // join: "ab" followed by "cd" gives "abcd" with the caret at 2. The first line, or
                // a lone line, is left untouched.
                case LetterTextBoxEvent.Backspace:
                    if (Items.Count > 1 && index != 0)
                    {
                        newtb = Items[index - 1] as LetterTextBox;
                        var lastPosition = newtb.Text.Length;
                        newtb.Text = newtb.Text + textBox.Text;
                        if (LastLetterMode!= LetterMode.LetterMode_Point || this.LastCount < this.Items.Count)
                        {
                            Items.Remove(textBox);
                        }
                       
                        newtb.Focus();
                        newtb.SelectionStart = lastPosition;
                        newtb.CirculationRefreshViewSize();
                    }
                    break;
                // Left and Right keep the caret column and clamp it to the neighbour's length. For
                // example, caret 5 moving to a 3-character line lands at 3.
                case LetterTextBoxEvent.Left:
                    if (index > 0)
                    {
                        newtb = Items[index - 1] as LetterTextBox;
                        newtb.Focus();
                        newtb.SelectionStart = textBox.SelectionStart > newtb.Text.Length ? newtb.Text.Length : textBox.SelectionStart;
                    }
                    break;
                case LetterTextBoxEvent.Right:
                    if (index < Items.Count - 1)
                    {
                        newtb = Items[index + 1] as LetterTextBox;
                        newtb.Focus();
                        newtb.SelectionStart = textBox.SelectionStart > newtb.Text.Length ? newtb.Text.Length : textBox.SelectionStart;
                    }
                    break;
                case LetterTextBoxEvent.TextChanged:

                    this.LetterTextChangedEvent?.Invoke();
                    break;
                default: break;

            }

        }

        /// <summary> Undoes the specified base class element. </summary>
        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            // The element is cast to LetterTextBox, which holds because of the container overrides
            // above.
            base.ClearContainerForItemOverride(element, item);
            RemoveHandlers((LetterTextBox)element);
        }

        /// <summary>
        /// Detaches the MultiInput handler and recomputes the height with the same 220-per-box
        /// formula, over whatever boxes Items holds when this runs.
        /// </summary>
        private void RemoveHandlers(LetterTextBox element)
        {
            element.MultiInput -= Element_MultiInput;
            double height = 0;
            foreach (LetterTextBox box in Items)
            {
                height += (220 + box.Margin.Top + box.Margin.Bottom);
            }
            this.Height = height + 2 + 6;
        }
        protected override Size MeasureOverride(Size constraint)
        {
            return base.MeasureOverride(constraint);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // A press with any other button stores (0,0). A click without the left button
            // therefore counts as selection only if it is released exactly at the top-left corner.
            this.pressPoint = e.LeftButton == MouseButtonState.Pressed
                ? Mouse.GetPosition(this)
                : new Point();
        }



        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            Point releasePoint = Mouse.GetPosition(this);


            // Selection requires releasing at exactly the press position and inside the control's
            // bounds, so any drag, even by one pixel, clears IsSelected.
            this.IsSelected = pressPoint.X == releasePoint.X && pressPoint.Y == releasePoint.Y && releasePoint.X >= 0 && releasePoint.X <= this.ActualWidth && releasePoint.Y >= 0 && releasePoint.Y <= this.ActualHeight;
        }


        /// <summary>
        /// Insert and Cancel are the bodies of InsertCommand and CancelCommand, and raise the
        /// routed events instead of acting directly.
        /// </summary>
        private void Insert()
        {
            this.RaiseEvent(new RoutedEventArgs(InsertClickEvent, this));
        }

        private void Cancel()
        {
            this.RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
        }
        /// <summary>
        /// 创建图元截图。
        /// </summary>
        /// <returns>返回图元信息的JSON。</returns>
        public string CreateElementScreenshot()
        {
            // Returns the same JSON as GenLetterInfo, including its side effect of writing the PNG
            // file.
            return GenLetterInfo();
        }
        public string GenLetterInfo()
        {
            // The bitmap is rendered at 96 DPI with sizes rounded up, so a RenderSize of 300.4 x
            // 715.2 gives 301 x 716. Measure and Arrange at that size run before Render so the
            // layout matches the bitmap.
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)(Math.Ceiling(this.RenderSize.Width)), (int)(Math.Ceiling(this.RenderSize.Height)), 96d, 96d, PixelFormats.Default);
            this.Measure(new Size(Math.Ceiling(this.RenderSize.Width), Math.Ceiling(this.RenderSize.Height)));
            this.Arrange(new Rect(new Size(Math.Ceiling(this.RenderSize.Width), Math.Ceiling(this.RenderSize.Height))));
            bitmap.Render(this);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            // Reusing the existing info keeps fields this method does not touch, such as Paths,
            // from earlier loads.
            if (this.info == null)
                this.info = new SaveLetterInfo();

            var filePath = Path.Combine(Constants.BaseFolder, "mirror");
            if (!Directory.Exists(filePath))
            {
                Directory.CreateDirectory(filePath);
            }
            // Writes to a file named by Id in the mirror folder under Constants.BaseFolder, and
            // stores the stream's full name as info.Path.
            using (var s = File.Open(Path.Combine(filePath, this.Id + ".png"), FileMode.OpenOrCreate))
            {
                encoder.Save(s);
                info.Path = s.Name;
            }
            info.Letters.Clear();
            // LastMinWidth is always saved as 200 here, not read from the boxes.
            var minWidth = 200;
            foreach (LetterTextBox box in this.Items)
            {
                info.Letters.Add(box.Text);
            }
            info.Id = this.Id;
            info.LastMinWidth = minWidth;
            info.Width = this.Width;
            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// Builds the same data as GenLetterInfo without rendering or writing a file. Paths is
        /// cleared and LastMinWidth is taken from the first box, so at least one line must exist.
        /// </summary>
        public SaveLetterInfo GetLetterJsonData(SaveLetterInfo info = null)
        {
            if (info == null) info = new SaveLetterInfo();
            info.Letters.Clear();
            double minWidth;
            foreach (LetterTextBox box in this.Items)
            {
                info.Letters.Add(box.Text);
            }
            info.Paths.Clear();
            minWidth = (Items[0] as LetterTextBox).LastMinWidth;
            info.LastMinWidth = minWidth;
            info.Width = this.Width;
            info.Id = this.Id;
            return info;
        }

        /// <summary>
        /// 添加文本信息
        /// </summary>
        /// <param name="info">信息。</param>
        public void SetText(SaveLetterInfo info)
        {
            // Null info or an empty line list leaves the current lines untouched. Otherwise all
            // boxes are replaced by LetterMode_Robot boxes that carry the saved LastMinWidth.
            if (info == null || info.Letters == null || info.Letters.Count == 0)
                return;
            this.Items.Clear();
            this.Id = info.Id;
            var hasLetter = false;
            foreach (var text in info.Letters)
            {
                if (!string.IsNullOrEmpty(text))
                {
                    hasLetter = true;
                }
                LetterTextBox ltb = new LetterTextBox() { Text = text };
                ltb.Mode = LetterMode.LetterMode_Robot;
                ltb.LastMinWidth = info.LastMinWidth;
                ltb.ApplyTemplate();
                ltb.RefreshTextLength();
                this.Items.Add(ltb);
            }
            // When every saved line is empty, a Path shape is created for each entry in
            // info.Paths, using StrokeBrush for both stroke and fill.
            if (!hasLetter)
            {
                foreach (var path in info.Paths)
                {
                    System.Windows.Shapes.Path newpath = new System.Windows.Shapes.Path();
                    newpath.Stroke = StrokeBrush;
                    newpath.Fill = StrokeBrush;
                    newpath.Data = path;
                }

            }

        }


        /// <summary>
        /// 生成Bitmap。
        /// </summary>
        private void GenElementBitmap()
        {
            // 等待渲染完成
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render);
            // The Tick handler stops the timer first so it fires only once per start. It then
            // renders using truncated rather than rounded-up sizes, and saves under
            // Constants.LocalFolder instead of Constants.BaseFolder.
            timer.Interval = TimeSpan.FromSeconds(1.5);
            timer.Tick += (sender, args) =>
            {
                timer.Stop();

                RenderTargetBitmap bitmap = new RenderTargetBitmap((int)(this.RenderSize.Width), (int)(this.RenderSize.Height), 96d, 96d, PixelFormats.Default);
                this.Measure(this.RenderSize);
                this.Arrange(new Rect(this.RenderSize));
                bitmap.Render(this);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmap));
                var filePath = Path.Combine(Constants.LocalFolder, "mirror");
                if (!Directory.Exists(filePath))
                {
                    Directory.CreateDirectory(filePath);
                }
                using (var s = File.Open(Path.Combine(filePath, this.Id + ".png"), FileMode.OpenOrCreate))
                {
                    encoder.Save(s);
                    this.info.Path = s.Name;
                }
            };

        }
        /// <summary>
        /// Returns the widest line's RealityWidth plus 4, raised to that line's LastMinWidth, with
        /// a floor of 200. A box is compared only by its raw width, so lines of raw 150
        /// (LastMinWidth 250) and raw 180 (LastMinWidth 0) start at 250, neither 154 nor 184 beats
        /// it, and the result is 250. No lines gives 200.
        /// </summary>
        public double GetMaxWidthItem()
        {
            int width = 200;
            if (Items.Count == 0) return width;
            LetterTextBox item = Items[0] as LetterTextBox;
            var maxWidth = item.RealityWidth() + 4;
            if (maxWidth < item.LastMinWidth) maxWidth = item.LastMinWidth;
            for (int i = 0; i < Items.Count; i++)
            {
                LetterTextBox box = Items[i] as LetterTextBox;
                var itemWidth = box.RealityWidth() + 4;
                if (itemWidth >= maxWidth)
                {
                    item = box;
                    if (box.LastMinWidth > itemWidth)
                    {
                        itemWidth = box.LastMinWidth;
                    }
                    maxWidth = itemWidth;
                }
            }
            if (maxWidth < 200) return 200;
            return maxWidth;
        }

        /// <summary>
        /// Same scan but ignores LastMinWidth: raw widths 150 and 320 give 324, and anything under
        /// 200 becomes 200.
        /// </summary>
        public double GetActualMaxWidthItem()
        {
            int width = 200;
            if (Items.Count == 0) return width;
            var maxWidth = (Items[0] as LetterTextBox).RealityWidth() + 4;
            for (int i = 0; i < Items.Count; i++)
            {
                LetterTextBox box = Items[i] as LetterTextBox;
                var itemWidth = box.RealityWidth() + 4;
                if (itemWidth >= maxWidth)
                {
                    maxWidth = itemWidth;
                }
            }
            if (maxWidth < 200) return 200;
            return maxWidth;
        }

        /// <summary>
        /// Focuses the last line and places the caret at its end; with no lines it does nothing.
        /// </summary>
        public void FocusText()
        {
            if (this.Items.Count > 0)
            {
                var tb = this.Items[this.Items.Count - 1] as LetterTextBox;
                if (tb != null)
                {
                    tb.Focus();
                    tb.Select(tb.Text.Length, 0);
                }
            }
        }

        /// <summary>
        /// Clears keyboard focus only when some element currently holds it.
        /// </summary>
        public void ReleaseTextFocuse()
        {
            if (Keyboard.FocusedElement != null)
            {
                Keyboard.ClearFocus();
                Keyboard.Focus(null);
            }
        }

        /// <summary>
        /// Sets all three width values to the same number, so each line is exactly that wide until
        /// GetMaxWidthItem-driven resizing raises MinWidth again.
        /// </summary>
        public void SetMinWidth(double width)
        {
            foreach (LetterTextBox item in this.Items)
            {
                item.LastMinWidth = width;
                item.MinWidth = width;
                item.Width = width;
            }
        }

        /// <summary>
        /// CLR wrappers over the routed events, so handlers attached here also receive events
        /// bubbling from this control.
        /// </summary>
        public event RoutedEventHandler InsertClick
        {
            add
            {
                this.AddHandler(InsertClickEvent, value);
            }
            remove
            {
                this.RemoveHandler(InsertClickEvent, value);
            }
        }

        public event RoutedEventHandler CancelClick
        {
            add
            {
                this.AddHandler(CancelClickEvent, value);
            }
            remove
            {
                this.RemoveHandler(CancelClickEvent, value);
            }
        }

        public delegate void LetterChideSizeChangedHandler(Size e);
        public delegate void LetterTextChangedHandler();

        /// <summary>
        /// Raised after Enter inserts a line and whenever a box reports TextChanged.
        /// </summary>
        public event LetterTextChangedHandler LetterTextChangedEvent;

        private void LetterControl_Loaded(object sender, EventArgs e)
        {
        }
        private void LetterControl_Unloaded(object sender, EventArgs e)
        {
            IsPopupOpen = false;
        }

        /// <summary>
        /// Names the PNG snapshot file and is written into saved data. It is a fresh GUID unless
        /// loaded state replaces it.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Shared by the constructor, GenLetterInfo and the bitmap timer, which read and update the
        /// same object.
        /// </summary>
        private SaveLetterInfo info = new SaveLetterInfo();
        /// <summary>
        /// Setting Location also sets Canvas.Left and Canvas.Top, which position the control only
        /// when its parent is a Canvas.
        /// </summary>
        public Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }


        public Rect Bound
        {
            get
            {
                // Uses actual size, so it has zero width and height before the first layout pass.
                return new Rect(this.Location.X, this.Location.Y, this.ActualWidth, this.ActualHeight);
            }
        }

        public Thickness MarginBound { get { return new Thickness(0); } }
        public bool IsSelected { get; set; }
        /// <summary>
        /// Writing this public field directly bypasses the Canvas updates done by Location.
        /// </summary>
        public Point _location;
        public bool Dirty { get; set; }
        public Matrix ScaleMatrix { get; set; }
        public bool Resizable { get { return true; } }
        public bool KeepScale { get { return true; } }
        public bool CanRotate { get { return false; } }
        public bool CanTransPoint { get { return false; } }
        public double Rotate { get; set; }
        /// <summary>
        /// The copy gets a new Id and only the line texts; mode, widths, location and saved info
        /// are not carried over. Clearing first drops the default empty box.
        /// </summary>
        public IBaseAtom Clone()
        {
            LetterControl letterControl = new LetterControl();
            letterControl.Items.Clear();
            foreach (LetterTextBox box in Items)
            {
                letterControl.Items.Add(new LetterTextBox() { Text = (box as LetterTextBox).Text });
            }
            return letterControl;
        }
        /// <summary>
        /// Returns 1 for a point inside the Bound rectangle, edges included, and -1 otherwise. For
        /// example, with Location (10,20) and size 300 x 716, point (310,736) gives 1 and (311,20)
        /// gives -1.
        /// </summary>
        public int HitShape(Point point)
        {
            if (Location.X <= point.X && point.X <= Location.X + ActualWidth
                                  && Location.Y <= point.Y && point.Y <= Location.Y + ActualHeight)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }
        public void MoveTo(Rect newRect, int index = 0)
        {
        }
        private bool disposed = false;
        ~LetterControl()
        {
            this.Dispose(false);
        }
        /// <summary>
        /// 描述： 释放所有资源
        /// </summary>
        public void Dispose()
        {
            // Suppresses the finalizer after Dispose(true) has run.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// 描述：实现基类方法，释放资源实现类
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // The finalizer and Dispose() both end here; this sets the disposed flag.
            disposed = true;
        }


        /// <summary>
        /// Defaults to black and supplies the stroke and fill for the Path shapes built in SetText.
        /// </summary>
        public Brush StrokeBrush
        {
            get { return (Brush)GetValue(StrokeBrushProperty); }
            set { SetValue(StrokeBrushProperty, value); }
        }

        public static readonly DependencyProperty StrokeBrushProperty =
            DependencyProperty.Register("StrokeBrush", typeof(Brush), typeof(LetterControl), new PropertyMetadata(Brushes.Black));

    }


}
