using Com.Zenvelin.Constant;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using RG.WPF.English.BLL;
using RG.WPF.English.Model;
using RG.WPF.Toolkit;
using RG.WPF.Toolkit.Actions;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using RG.WPF.Toolkit.StylusplugIn;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Speech.Synthesis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Size = System.Windows.Size;
using Timer = System.Windows.Threading.DispatcherTimer;

namespace RG.WPF.English.Controls
{
    /// <summary>
    /// ECDictControl.xaml 的交互逻辑
    /// </summary>
    public partial class ECDictControl : UserControl, IBaseAtom, IDisposable
    {

        #region 扭转时不执行事件逻辑
        /// <summary>
        /// Set by the string constructor when it is given initial data; the next call to
        /// SearchComboBox clears it and returns without searching, so the first text change that
        /// follows loading is not treated as user input.
        /// </summary>
        bool InitInfoNotNull = false;
        #endregion


        readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Holds the entry restored by InitECDictJson; SetECDictData later reuses its Id, and when
        /// no JSON was loaded the Id is whatever a fresh SaveECDictInfo holds.
        /// </summary>
        SaveECDictInfo info = new SaveECDictInfo();

        /// <summary>
        /// Word waiting for a lookup because no database was open when the string constructor ran;
        /// InitECDictInfo consumes it once OnDbAddressChanged finds an existing file.
        /// </summary>
        string InitWord = "";

        /// <summary>
        /// Debounce timer for typed text; InitEvent sets its interval to 100 ms, and each text
        /// change stops and restarts it, so only a pause in typing reaches the search.
        /// </summary>
        private Timer textChangedTimer = new Timer();

        /// <summary>
        /// The combo box whose text changed last; TextChangedTimer_Tick searches in this box, so
        /// with both boxes in use the most recent sender wins.
        /// </summary>
        private ComboBox textChangedCombox;

        #region 暴露给外界的公共方法
        /// <summary>
        /// Assigned in InitEvent to call Speech; the command parameter must be an ECDict, any other
        /// value is ignored.
        /// </summary>
        public ICommand SpeechCommand
        {
            get { return (ICommand)GetValue(SpeechCommandProperty); }
            set { SetValue(SpeechCommandProperty, value); }
        }
        public static readonly DependencyProperty SpeechCommandProperty = DependencyProperty.Register("SpeechCommand", typeof(ICommand), typeof(ECDictControl), new PropertyMetadata(null));

        public ICommand CancelCommand
        {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(ECDictControl), new PropertyMetadata(null));

        public ICommand InsertCommand
        {
            get { return (ICommand)GetValue(InsertCommandProperty); }
            set { SetValue(InsertCommandProperty, value); }
        }

        public static readonly DependencyProperty InsertCommandProperty = DependencyProperty.Register("InsertCommand", typeof(ICommand), typeof(ECDictControl), new PropertyMetadata(null));

        /// <summary>
        /// Raised only by Insert, which InsertCommand calls; the event bubbles, so any ancestor
        /// element can handle it.
        /// </summary>
        public event RoutedEventHandler InsertClick
        {
            add { this.AddHandler(InsertClickEvent, value); }
            remove { this.RemoveHandler(InsertClickEvent, value); }
        }

        public static readonly RoutedEvent InsertClickEvent = EventManager.RegisterRoutedEvent("InsertClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(ECDictControl));

        /// <summary>
        /// Raised both by Cancel and by Close, so a handler also runs when the card closes its
        /// window.
        /// </summary>
        public event RoutedEventHandler CancelClick
        {
            add { this.AddHandler(CancelClickEvent, value); }
            remove { this.RemoveHandler(CancelClickEvent, value); }
        }

        public static readonly RoutedEvent CancelClickEvent = EventManager.RegisterRoutedEvent("CancelClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(ECDictControl));

        /// <summary>
        /// Raised when GenerateBtn is pressed, just before the control switches Mode to Preview.
        /// </summary>
        public event RoutedEventHandler GenerateClick
        {
            add { this.AddHandler(GenerateClickEvent, value); }
            remove { this.RemoveHandler(GenerateClickEvent, value); }
        }

        public static readonly RoutedEvent GenerateClickEvent = EventManager.RegisterRoutedEvent("GenerateClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(ECDictControl));

        #region 界面相关
        /// <summary>
        /// ECDictSizeChangedEvent carries the control's new Width and Height from UpdateSize;
        /// TabChangedEvent carries true only for the tab change that SetInfo caused.
        /// </summary>
        public delegate void ECDictSizeChangedHandler(Size e);
        public event ECDictSizeChangedHandler ECDictSizeChangedEvent;
        public delegate void TabChangedHandler(bool isLocal);
        public event TabChangedHandler TabChangedEvent;
        /// <summary>
        /// Looked up in the application resources on every read; ChangeViewStyle clones the result
        /// before giving it to the scroll bars.
        /// </summary>
        private Brush border2Brush
        {
            get {
                return Application.Current.Resources["Brushes.Border.02"] as Brush;
            }            
        }

        private Brush border3Brush
        {
            get
            {
                return Application.Current.Resources["Brushes.Border.03"] as Brush;
            }
        }

        #endregion

        /// <summary>
        /// 单词记录
        /// </summary>
        public List<ECDict> Words
        {
            get { return (List<ECDict>)GetValue(WordsProperty); }
            set { SetValue(WordsProperty, value); }
        }

        /// <summary>
        /// The default value is a list created once in the metadata; the change callback registered
        /// here does nothing.
        /// </summary>
        public static readonly DependencyProperty WordsProperty = DependencyProperty.Register("Words", typeof(List<ECDict>), typeof(ECDictControl), new PropertyMetadata(new List<ECDict> { }, new PropertyChangedCallback(OnWordsChanges)));

        private static void OnWordsChanges(DependencyObject d, DependencyPropertyChangedEventArgs e) { }

        public string DbAddress
        {
            get { return (string)GetValue(DbAddressProperty); }
            set { SetValue(DbAddressProperty, value); }
        }

        public static readonly DependencyProperty DbAddressProperty = DependencyProperty.Register("DbAddress", typeof(string), typeof(ECDictControl), new PropertyMetadata(string.Empty, new PropertyChangedCallback(OnDbAddressChanged)));

        /// <summary>
        /// Runs on every DbAddress change. A path that is not an existing file drops the data
        /// access object from both this control and SynonymsEditListBox, so searches then clear
        /// instead of querying. Otherwise it builds a connection string of the form "data
        /// source=&lt;path&gt;;version=3;", shares that one instance with the synonyms editor and
        /// runs any word queued in InitWord.
        /// </summary>
        private static void OnDbAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ECDictControl control = d as ECDictControl;
            string s = e.NewValue.ToString();
            if (!File.Exists(s))
            {
                control.bLLECDict = null;
                control.SynonymsEditListBox.bLLECDict = null;
                return;
            }

            control.bLLECDict = new BLLECDict("data source=" + s + ";version=3;");
            control.SynonymsEditListBox.bLLECDict = control.bLLECDict;

            control.InitECDictInfo();
        }

        /// <summary>
        /// The entry shown on the card; lookups replace it, and the edit list boxes add, move and
        /// delete items directly in its collections.
        /// </summary>
        public ECDict CurrentECDict
        {
            get { return (ECDict)GetValue(CurrentECDictProperty); }
            set { SetValue(CurrentECDictProperty, value); }
        }

        /// <summary>
        /// The default is a single empty ECDict created once in the metadata.
        /// </summary>
        public static readonly DependencyProperty CurrentECDictProperty = DependencyProperty.Register("CurrentECDict", typeof(ECDict), typeof(ECDictControl), new PropertyMetadata(new ECDict { }));

        public enum ECDictMode
        {
            /// <summary>
            /// 输入法内部单词卡状态
            /// </summary>
            Default,
            /// <summary>
            /// 展开查看
            /// </summary>
            Preview,
            /// <summary>
            /// 收起查看
            /// </summary>
            PreviewPackUp,
            /// <summary>
            /// 收起编辑
            /// </summary>
            EditingPackUp,
            /// <summary>
            /// 展开编辑
            /// </summary>
            Editing,
            /// <summary>
            /// 系统悬浮状态
            /// </summary>
            Play,
            /// <summary>
            /// Record, Electronic and WordControl have no branch of their own here: RefreshViewSize
            /// leaves the width unchanged, ChangeViewStyle gives them the small styling and MoveTo
            /// leaves ZoomScale as it is.
            /// </summary>
            Record,
            Electronic,
            WordControl
        }

        public ECDictMode Mode
        {
            get { return (ECDictMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(ECDictMode), typeof(ECDictControl), new PropertyMetadata(ECDictMode.Default, new PropertyChangedCallback(OnModeChanged)));

        /// <summary>
        /// Sets ModeChanged so the next border SizeChanged reruns RefreshViewSize with fresh
        /// measured widths. IsPopupOpen is true only in Editing and EditingPackUp. Styling is
        /// applied before sizing.
        /// </summary>
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ECDictControl control = d as ECDictControl;
            if (control == null)
            {
                return;
            }

            control.ModeChanged = true;
            control.IsPopupOpen = control.Mode.Equals(ECDictMode.Editing) || control.Mode.Equals(ECDictMode.EditingPackUp);
            control.ChangeViewStyle();
            control.RefreshViewSize();
        }

        /// <summary>
        /// 延迟时执行
        /// </summary>
        /// <param name="timeSpan">延迟时间</param>
        /// <param name="action">执行代码</param>
        public static void DelayExecute(double timeSpan, Action action)
        {
            Timer timer = new Timer(DispatcherPriority.Render)
            {
                Interval = TimeSpan.FromSeconds(timeSpan)
            };
            timer.Tick += ((sender, args) =>
            {
                // Stopping before the action runs makes the timer fire once, even if the action
                // throws.
                timer.Stop();
                action.Invoke();
            });
            timer.Start();
        }

        /// <summary>
        /// The soft keyboard is shown only in Play mode. Width is 340 in Default and 640 in Play.
        /// In the four preview and edit modes it is the header width with a floor of 480: a header
        /// measuring 520 gives 520, one measuring 300 gives 480. Any other mode keeps the current
        /// width. InitModeWidth records the chosen value.
        /// </summary>
        public void RefreshViewSize()
        {
            if (Mode == ECDictMode.Play)
            {
                this.SoftKeyboard.Visibility = Visibility.Visible;
            }
            else
            {
                this.SoftKeyboard.Visibility = Visibility.Collapsed;
            }

            if (Mode.Equals(ECDictMode.Default))
            {
                this.delimitBorder.Width = 340;
                InitModeWidth = 340;
            }

            if (Mode.Equals(ECDictMode.Play))
            {
                this.delimitBorder.Width = 640;
                InitModeWidth = 640;
            }
            if (Mode.Equals(ECDictMode.Preview) || Mode.Equals(ECDictMode.Editing) || Mode.Equals(ECDictMode.PreviewPackUp) || Mode.Equals(ECDictMode.EditingPackUp))
            {
                this.delimitBorder.Width = Math.Max(480, GetTopWidth());
                InitModeWidth = this.delimitBorder.Width;
            }
        }
        /// <summary>
        /// Play and Preview count as big modes and get larger list fonts, while Play alone gets the
        /// tallest preview grid and larger empty images. Default and Play keep an outer margin on
        /// the tab list and the other modes use inner padding. It ends with ShowPhoneticGrid so the
        /// empty placeholder matches the tab that is selected now.
        /// </summary>
        private void ChangeViewStyle()
        {
            this.Preview_ShowPhonetic.FontSize = Mode.Equals(ECDictMode.Play) ? 32 : 16;
            bool isBigMode = Mode.Equals(ECDictMode.Play) || Mode.Equals(ECDictMode.Preview);
            this.Preview_ShowTranslation.FontSize = isBigMode ? 24 : 14;

            ControlsHelper.SetFontSize1(this.ExchangListBox, isBigMode ? 24 : 14);
            ControlsHelper.SetFontSize2(this.ExchangListBox, isBigMode ? 24 : 14);
            ControlsHelper.SetFontSize1(this.PhraseListBox, isBigMode ? 24 : 14);
            ControlsHelper.SetFontSize2(this.PhraseListBox, isBigMode ? 24 : 14);
            ControlsHelper.SetFontSize1(this.SentenceListBox, isBigMode ? 24 : 14);
            ControlsHelper.SetFontSize2(this.SentenceListBox, isBigMode ? 24 : 14);

            ControlsHelper.SetFontSize1(this.SynonymsListBox, isBigMode ? 32 : 16);
            ControlsHelper.SetFontSize2(this.SynonymsListBox, isBigMode ? 24 : 16);
            ControlsHelper.SetFontSize3(this.SynonymsListBox, isBigMode ? 24 : 14);

            this.PreviewGrid.Height = Mode.Equals(ECDictMode.Play) ? 207 : 147;

            this.EmptyImage.Height = Mode.Equals(ECDictMode.Play) ? 96 : 64;
            this.EmptyImage.Width = Mode.Equals(ECDictMode.Play) ? 96 : 64;
            this.EmptyImage.Margin = new Thickness(0, Mode.Equals(ECDictMode.Play) ? 70 : 39, 0, 0);
            this.EmptyText.FontSize = Mode.Equals(ECDictMode.Play) ? 14 : 12;

            this.PhoneticImage.Height = Mode.Equals(ECDictMode.Play) ? 96 : 64;
            this.PhoneticImage.Width = Mode.Equals(ECDictMode.Play) ? 96 : 64;
            this.PhoneticImage.Margin = new Thickness(0, Mode.Equals(ECDictMode.Play) ? 41 : 29, 0, 0);
            this.PhoneticText.FontSize = Mode.Equals(ECDictMode.Play) ? 14 : 12;
            this.Table_List.Margin = !(Mode.Equals(ECDictMode.Default) || Mode.Equals(ECDictMode.Play)) ? new Thickness(0) : new Thickness(16, 0, 16, 0.4);
            this.Table_List.Padding = !(Mode.Equals(ECDictMode.Default) || Mode.Equals(ECDictMode.Play)) ? new Thickness(16, 0, 16, 0) : new Thickness(0, 0, 0, 0.4);
            if (Mode == ECDictMode.Play || Mode == ECDictMode.Preview)
            {
                this.EmptyText.Text = "无匹配内容";
                this.PhoneticText.Text = "无匹配内容";
            }
            else
            {
                this.EmptyText.Text = "无匹配内容，可在单词卡中编辑添加";
                this.PhoneticText.Text = "无匹配内容，可在单词卡中编辑添加";
            }

            // Only scroll bars already present in the visual tree are collected, and the search
            // does not look inside an element that is itself a ScrollBar.
            List<ScrollBar> scrollBars = this.FindVisualChild<ScrollBar>(this);
            int width = 15;
            CornerRadius cornerRadius = new CornerRadius(6);
            Brush brush = border2Brush.Clone();
            // Scroll bars are 15 wide with radius 6 by default and 23 wide with radius 10 in Play;
            // Play and Preview use the third border brush for hover and press.
            if (Mode == ECDictMode.Play || Mode == ECDictMode.Preview)
            {

                if (Mode == ECDictMode.Play)
                {
                    width = 23;
                    cornerRadius = new CornerRadius(10);
                }
                brush = border3Brush.Clone();
                ControlsHelper.SetFontSize4(this.SentenceListBox, 14);
            }
            else
            {
                ControlsHelper.SetFontSize4(this.SentenceListBox, 10);
            }
            foreach (ScrollBar sb in scrollBars)
            {
                sb.Width = width;
                ControlsHelper.SetCornerRadius(sb, cornerRadius);
                ControlsHelper.SetHoverBackgroundBrush(sb, brush);
                ControlsHelper.SetPressedBackgroundBrush(sb, brush);
            }

            // The pack-up modes show the down icon and every other mode shows the up icon,
            // matching what PackUpBtn_PreviewMouseDown does next.
            if (Mode == ECDictMode.EditingPackUp || Mode == ECDictMode.PreviewPackUp)
            {
                ControlsHelper.SetIconfont(this.PackUpBtn, this.FindResource("icon_down_block") as string);
            }
            else
            {
                ControlsHelper.SetIconfont(this.PackUpBtn, this.FindResource("icon_up_block") as string);
            }

            ShowPhoneticGrid(this.Table_List);
        }

        /// <summary>
        /// Adds ActualWidth plus left and right margins of the word, the phonetic and the speech
        /// button (each only when Visible) and the pack-up button. Example: word 200+8, phonetic
        /// 120+8, speech hidden, button 32+8 gives 376, which RefreshViewSize raises to 480.
        /// ActualWidth comes from the last layout pass, so before the first layout the sum is only
        /// the margins.
        /// </summary>
        public double GetTopWidth()
        {
            double left = this.topWord.ActualWidth + this.topWord.Margin.Left + this.topWord.Margin.Right;
            if (this.topPhonetic.Visibility == Visibility.Visible)
            {
                left += this.topPhonetic.ActualWidth + this.topPhonetic.Margin.Left + this.topPhonetic.Margin.Right;
            }
            if (this.topSpeech.Visibility == Visibility.Visible)
            {
                left += this.topSpeech.ActualWidth + this.topSpeech.Margin.Left + this.topSpeech.Margin.Right;
            }
            left += this.PackUpBtn.ActualWidth + this.PackUpBtn.Margin.Left + this.PackUpBtn.Margin.Right;
            return left;
        }
        /// <summary>
        /// Set true after a lookup finishes and false when the search text is edited, cleared or
        /// reset.
        /// </summary>
        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
            set { SetValue(HasTextProperty, value); }
        }
        public static readonly DependencyProperty HasTextProperty = DependencyProperty.Register("HasText", typeof(bool), typeof(ECDictControl), new PropertyMetadata(false));

        /// <summary>
        /// Follows Mode through OnModeChanged and is cleared when the control unloads.
        /// </summary>
        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(ECDictControl), new PropertyMetadata(false));
        #endregion

        #region 代码获取数据时传入json数据-ECDict_Control格式详见SaveECDictInfo
        /// <summary>
        /// Chains to the parameterless constructor first, so DbAddress and possibly bLLECDict
        /// already exist here. With json true the string is a serialized SaveECDictInfo; otherwise
        /// it is a word shown in Preview, looked up at once if the database is open or queued in
        /// InitWord. Null or empty input leaves a blank card with InitInfoNotNull false. Exceptions
        /// are logged and not rethrown.
        /// </summary>
        public ECDictControl(string eCDict, bool json) : this()
        {
            try
            {
                if (string.IsNullOrEmpty(eCDict))
                {
                    return;
                }
                InitInfoNotNull = true;
                if (json)
                {
                    InitECDictJson(eCDict);
                }
                else
                {
                    Mode = ECDictMode.Preview;
                    if (bLLECDict != null)
                    {
                        GetECDictDetail(eCDict);
                    }
                    else
                    {
                        InitWord = eCDict;
                    }
                }
            }
            catch (Exception e)
            {
                log.Error(e);
            }
        }

        /// <summary>
        /// Looks up the queued word and clears InitWord, so each queued word is fetched only once.
        /// </summary>
        public void InitECDictInfo()
        {
            if (!string.IsNullOrEmpty(InitWord))
            {
                GetECDictDetail(InitWord);
                InitWord = "";
            }
        }

        /// <summary>
        /// JSON that deserializes to null leaves the card unchanged. Otherwise it applies the entry
        /// and Mode (which restyles the card), writes the word into both search boxes, restores the
        /// Id and the tab, and keeps the object in info for SetECDictData.
        /// </summary>
        private void InitECDictJson(string eCDict)
        {
            info = JsonConvert.DeserializeObject<SaveECDictInfo>(eCDict);
            if (info == null)
            {
                return;
            }
            CurrentECDict = info.SaveECDict;
            Mode = info.Mode;
            searchComboBox.Text = CurrentECDict?.Word;
            searchScrollComboBox.Text = CurrentECDict?.Word;
            Id = info.Id;
            HasText = true;
            Table_List.SelectedIndex = info.TabSelectedIndex;
        }
        #endregion

        /// <summary>
        /// Connects the named XAML elements to this class, so it must run after
        /// InitializeComponent. The two search boxes share handlers but differ: the plain box's
        /// clear empties it and runs SearchComboBox, the scroll box's clear runs SubtractText. The
        /// search commands start the async lookup without awaiting it.
        /// </summary>
        private void InitEvent()
        {
            searchComboBox.ClearCommand = new SimpleCommand(null, o =>
            {
                ClearComboBox(this.searchComboBox);
            });
            searchComboBox.SearchCommand = new SimpleCommand(null, o =>
            {
                SearchWord(this.searchComboBox);
            });
            searchScrollComboBox.ClearCommand = new SimpleCommand(null, o =>
            {
                SubtractText(this.searchScrollComboBox);
            });
            searchScrollComboBox.SearchCommand = new SimpleCommand(null, o =>
            {
                SearchWord(this.searchScrollComboBox);

            });
            CloseBtn.Command = new SimpleCommand(null, o =>
            {
                Close();
            });
            GenerateBtn.Command = new SimpleCommand(null, o =>
            {
                this.RaiseEvent(new RoutedEventArgs(GenerateClickEvent, this));
                Mode = ECDictMode.Preview;
            });
            PackUpBtn.PreviewMouseDown += PackUpBtn_PreviewMouseDown;
            SpeechCommand = new SimpleCommand(null, x =>
            {
                Speech(x);
            });
            InsertCommand = new SimpleCommand(null, x =>
            {
                Insert();
            });
            CancelCommand = new SimpleCommand(null, x =>
            {
                Cancel();
            });
            // Each delete command passes the list box's Name, and DeleteCommand picks the
            // collection by that exact string, so renaming one of these list boxes in XAML stops
            // its deletions.
            ExchangEditListBox.DeleteCommand = new SimpleCommand(null, x =>
            {
                DeleteCommand(ExchangEditListBox.Name, x);
            });
            PhraseEditListBox.DeleteCommand = new SimpleCommand(null, x =>
            {
                DeleteCommand(PhraseEditListBox.Name, x);
            });
            SentenceEditListBox.DeleteCommand = new SimpleCommand(null, x =>
            {
                DeleteCommand(SentenceEditListBox.Name, x);
            });
            SynonymsEditListBox.DeleteCommand = new SimpleCommand(null, x =>
            {
                DeleteCommand(SynonymsEditListBox.Name, x);
            });

            // The soft keyboard's search key always searches the scroll box.
            SoftKeyboard.SearchCommand = new SimpleCommand(null, o =>
            {
                SearchWord(this.searchScrollComboBox);
            });
            this.Loaded += new RoutedEventHandler(CharacterControl_Loaded);
            this.Unloaded += new RoutedEventHandler(CharacterControl_Unloaded);
            // Both boxes feed one debounce timer, so text changes in either box lead to a single
            // delayed search.
            searchComboBox.TextChange += new RoutedEventHandler(SearchComboBox_TextChange);
            searchScrollComboBox.TextChange += new RoutedEventHandler(SearchComboBox_TextChange);
            searchComboBox.PreviewKeyDown += new KeyEventHandler(SearchComboBox_PreviewKeyDown);
            searchScrollComboBox.PreviewKeyDown += new KeyEventHandler(SearchComboBox_PreviewKeyDown);
            searchComboBox.PreviewKeyUp += new KeyEventHandler(SearchComboBox_PreviewKeyUp);
            searchScrollComboBox.PreviewKeyUp += new KeyEventHandler(SearchComboBox_PreviewKeyUp);
            searchComboBox.SelectionChanged += SearchComboBox_SelectionChangedAsync;
            searchScrollComboBox.SelectionChanged += SearchComboBox_SelectionChangedAsync;
            // The editable text box inside each combo exists only after its template is applied,
            // so its handlers are attached when the combo raises InitedEvent.
            searchComboBox.InitedEvent += SearchComboBox_InitedEvent;
            searchScrollComboBox.InitedEvent += SearchScrollComboBox_InitedEvent;

            // Double-clicking these three lists appends a blank item; synonyms are added through
            // ADDItem with a chosen entry instead.
            ExchangEditListBox.AddDoubleClick += new RoutedEventHandler(ListBox_MouseDoubleClick);
            PhraseEditListBox.AddDoubleClick += new RoutedEventHandler(ListBox_MouseDoubleClick);
            SentenceEditListBox.AddDoubleClick += new RoutedEventHandler(ListBox_MouseDoubleClick);
            SynonymsEditListBox.ADDItem += new RoutedEventHandler(SynonymsEditListBox_ADDItem);
            // Moves one item from i1 to i2 by removing it and inserting it again. Example:
            // [a,b,c,d] with i1 1 and i2 3 removes b to give [a,c,d], then inserts at 3, giving
            // [a,c,d,b].
            ExchangEditListBox.MoveAction = (i1, i2) =>
            {
                var temp = CurrentECDict.Exchange[i1];
                CurrentECDict.Exchange.Remove(temp);
                CurrentECDict.Exchange.Insert(i2, temp);
            };

            PhraseEditListBox.MoveAction = (i1, i2) =>
            {
                var temp = CurrentECDict.Phrase[i1];
                CurrentECDict.Phrase.Remove(temp);
                CurrentECDict.Phrase.Insert(i2, temp);
            };

            SentenceEditListBox.MoveAction = (i1, i2) =>
            {
                var temp = CurrentECDict.Sentence[i1];
                CurrentECDict.Sentence.Remove(temp);
                CurrentECDict.Sentence.Insert(i2, temp);
            };

            SynonymsEditListBox.MoveAction = (i1, i2) =>
            {
                var temp = CurrentECDict.Synonyms[i1];
                CurrentECDict.Synonyms.Remove(temp);
                CurrentECDict.Synonyms.Insert(i2, temp);
            };

            // Border size changes drive the viewbox, whose size changes drive the root grid and
            // the control itself.
            delimitBorder.SizeChanged += new SizeChangedEventHandler(delimitBorder_SizeChanged);
            viewbox.SizeChanged += new SizeChangedEventHandler(Viewbox_SizeChanged);
            Table_List.PreviewMouseLeftButtonDown += Table_List_PreviewMouseLeftButtonDown;
            // Pressing and dragging in the word area scrolls it by hand, using the point stored on
            // press.
            WordScrollViewr.MouseMove += WordScrollViewr_MouseMove;
            WordScrollViewr.PreviewMouseLeftButtonDown += WordScrollViewr_PreviewMouseLeftButtonDown;
            this.TouchDown += ECDictControl_TouchDown;
            Table_List.SelectionChanged += Table_List_SelectionChanged;
            this.PreviewKeyDown += ECDictControl_PreviewKeyDown;
            

            textChangedTimer.Tick += TextChangedTimer_Tick;
            // 100 ms between the last keystroke and the search.
            textChangedTimer.Interval = TimeSpan.FromMilliseconds(100);

            // When the synonyms list becomes visible, two follow-ups start one second later. The
            // first runs only in the dictionary window and disables stylus plug-ins in the list.
            // The second, on the UI thread, copies ItemsSource into a list and gives each
            // StylusPlugInButton found in the list an action that speaks the item at the button's
            // own index: the third button speaks datas[2].
            SynonymsListBox.IsVisibleChanged += (ss, ee) =>
              {

                 // Without braces this if covers only the if statement that follows, so the second
                 // block below runs whether or not the control is in the dictionary window.
                 if(this.IsInECDictWindow)
                  if (ee.NewValue is bool && (bool)ee.NewValue)
                  {
                      Task.Delay(1000).ContinueWith(t =>
                      {
                          DisableSylusPlugInFrameworkElementHelper.DisableAllSylusPlugInFrameworkElementInContent(ss as ListBox);
                      });
                  }
                  if (ee.NewValue is bool && (bool)ee.NewValue)
                    {
                        Task.Delay(1000).ContinueWith(t =>
                        {
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                var datas = new List<object>();
                                foreach (var item in SynonymsListBox.ItemsSource)
                                {
                                    datas.Add(item);
                                }
                                var btns = ControlsTool.GetChildObjects<StylusPlugInButton>(SynonymsListBox);
                                {

                                    foreach (var item in btns)
                                    {
                                        item.InvokeAction = () =>
                                        {
                                            var bean = datas[btns.IndexOf(item)];
                                            SpeechCommand.Execute(bean);
                                        };
                                    }
                                }
                            }));
                        });
                    }
              };
        }
        public ECDictControl()
        {
            // The named elements must exist before InitEvent attaches handlers to them.
            InitializeComponent();
            InitEvent();
            try
            {
                // Full volume and a slower rate of -3. Any failure is only logged, so speech can
                // stay null, which Speech tolerates through its null-conditional calls.
                speech = new SpeechSynthesizer
                {
                    Volume = 100
                };
                speech.Rate = -3;

                // Chooses an installed voice whose name contains the fixed substring; if several
                // match, the last one in the list is kept, and isZira records that one was found.
                foreach (InstalledVoice voice in speech.GetInstalledVoices())
                {
                    if (voice.VoiceInfo.Name.Contains("Zira"))
                    {
                        speech.SelectVoice(voice.VoiceInfo.Name);
                        currentVoice = voice.VoiceInfo.Name;
                        isZira = true;
                    }
                }

            }
            catch (Exception e)
            {
                log.Error("初始化声音失败：", e);
            }
            // Each new card gets a fresh GUID, which also names its PNG snapshot.
            Id = Guid.NewGuid().ToString();
            // Setting the default path runs OnDbAddressChanged at once, so the database opens
            // during construction when the file exists.
            DbAddress = System.IO.Path.Combine(Constants.LocalFolder, "ECDict.db");
           
            // This is the second PreviewKeyDown handler, after the one InitEvent adds; both run in
            // the order they were attached.
            this.PreviewKeyDown += ECDictControl_KeyDown;
            

            this.Loaded += ECDictControl_Loaded;
            // Touch and stylus activation of these buttons calls the mouse handlers with null
            // arguments, which works because neither handler reads its arguments.
            this.Loaded += (ss, ee) =>
              {
                  topSpeech.InvokeAction = () => { Speech_PreviewMouseDown(null, null); };
                  PackUpBtn.InvokeAction = () => { PackUpBtn_PreviewMouseDown(null, null); };
              };
        }

        private void ECDictControl_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        /// <summary>
        /// Cache behind LocalFolder; an empty value makes the next read resolve the folder again.
        /// </summary>
        private string locationPath;

        /// <summary>
        /// Resolves the entry assembly's folder on first read. If that throws, it logs the error
        /// and falls back to the location of the assembly that declares the method one stack frame
        /// up, the code reading this getter. A result that is not an existing directory is cut to
        /// its parent, so a file path like C:\app\lib.dll becomes C:\app. The setter overrides the
        /// cached value.
        /// </summary>
        public string LocalFolder
        {
            get
            {
                if (string.IsNullOrEmpty(locationPath))
                {
                    try
                    {
                        // 窗体应用程序下（如wpf等）
                        locationPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    }
                    catch (Exception e)
                    {
                        log.Error(e);
                        Type type = new StackTrace().GetFrame(1).GetMethod().ReflectedType;
                        // 类库程序（可返回调用该类库的EXE文件目录
                        locationPath = Assembly.GetAssembly(type).Location;
                    }
                    if (!string.IsNullOrEmpty(locationPath))
                    {
                        if (!Directory.Exists(locationPath))
                            locationPath = System.IO.Path.GetDirectoryName(locationPath);
                    }
                }
                return locationPath;
            }
            set
            {
                locationPath = value;
            }
        }

        /// <summary>
        /// Marking Up and Down as handled during the tunnelling preview stage keeps them from
        /// reaching child controls such as the tab list or the combo boxes.
        /// </summary>
        private void ECDictControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Pushes a nested dispatcher frame that ends when a Background-priority callback runs, so
        /// all pending work at higher priority, such as layout, rendering and input, is processed
        /// before the call returns.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }

        private object ExitFrame(object state)
        {
            ((DispatcherFrame)state).Continue = false;
            return null;
        }

        /// <summary>
        /// Clicking, focusing or moving the caret in the scroll box's text field all show the soft
        /// keyboard and reopen the suggestion popup.
        /// </summary>
        private void SearchScrollComboBox_InitedEvent()
        {
            searchScrollComboBox.PART_EditableTextBox.GotFocus += new RoutedEventHandler(SearchScrollComboBox_GotFocus);
            searchScrollComboBox.PART_EditableTextBox.SelectionChanged += new RoutedEventHandler(PART_EditableTextBox_SelectionChanged);
            searchScrollComboBox.PART_EditableTextBox.PreviewMouseDown += new MouseButtonEventHandler(PART_EditableTextBox_PreviewMouseDown);
        }

        /// <summary>
        /// Reopens the popup only when suggestions exist and it is closed; HasText goes false
        /// because the user is editing again.
        /// </summary>
        private void PART_EditableTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox)
            {
                this.SoftKeyboard.Visibility = Visibility.Visible;
                if (Words.Count > 0 && !searchScrollComboBox.IsShowPopup)
                {
                    searchScrollComboBox.IsShowPopup = true;
                }
                HasText = false;
            }
        }

        /// <summary>
        /// TextBox.SelectionChanged also fires on plain caret moves, so moving the caret has the
        /// same effect as clicking.
        /// </summary>
        private void PART_EditableTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                this.SoftKeyboard.Visibility = Visibility.Visible;
                if (Words.Count > 0 && !searchScrollComboBox.IsShowPopup)
                {
                    searchScrollComboBox.IsShowPopup = true;
                }
                HasText = false;
            }
        }

        /// <summary>
        /// The plain box reacts to clicks by opening its drop-down and never shows the soft
        /// keyboard.
        /// </summary>
        private void SearchComboBox_InitedEvent()
        {
            searchComboBox.PART_EditableTextBox.GotFocus += new RoutedEventHandler(SearchComboBox_GotFocus);
            searchComboBox.PART_EditableTextBox.PreviewMouseDown += new MouseButtonEventHandler(PART_EditableTextBox_PreviewMouseDown1);
        }

        private void PART_EditableTextBox_PreviewMouseDown1(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox)
            {
                if (Words.Count > 0 && !searchComboBox.IsDropDownOpen)
                {
                    searchComboBox.IsDropDownOpen = true;
                }
                HasText = false;
            }
        }

        /// <summary>
        /// Stopping first makes each burst of typing produce one search, run with verification so
        /// text that did not change is ignored.
        /// </summary>
        private void TextChangedTimer_Tick(object sender, EventArgs e)
        {
            textChangedTimer.Stop();
            SearchComboBox(textChangedCombox, true);
        }

        /// <summary>
        /// A change flagged by isSelectionChanged is skipped once. Otherwise the timer restarts:
        /// typing h, e, l less than 100 ms apart leads to a single search for "hel".
        /// </summary>
        private void SearchComboBox_TextChange(object sender, RoutedEventArgs e)
        {
            if (isSelectionChanged)
            {
                isSelectionChanged = false;
                return;
            }
            textChangedTimer.Stop();
            textChangedCombox = sender as ComboBox;
            textChangedTimer.Start();
        }

        /// <summary>
        /// While the plain box's drop-down is open, every key is first routed to the box's key
        /// handler and then closes the drop-down; Enter is marked handled there, so the box's own
        /// PreviewKeyDown handler does not start a second lookup.
        /// </summary>
        private void ECDictControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (this.searchComboBox != null && searchComboBox.IsDropDownOpen)
            {
                this.SearchComboBox_PreviewKeyDown(this.searchComboBox, e);
                this.searchComboBox.IsDropDownOpen = false;
            }
        }
        /// <summary>
        /// isLocalSet is reported and then cleared, so only the first tab change after SetInfo
        /// reports true.
        /// </summary>
        private void Table_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowPhoneticGrid(sender as ListBox);
            TabChangedEvent?.Invoke(isLocalSet);
            isLocalSet = false;
        }

        /// <summary>
        /// Tab 0 counts as empty when both phonetic and translation are empty; tabs 1 to 4 when
        /// their collection is null or has no items. Any other index, including -1, counts as not
        /// empty. Example: tab 2 with no phrases shows the placeholder grid. The placeholder image
        /// is hidden, keeping its space, only in Preview.
        /// </summary>
        public void ShowPhoneticGrid(ListBox listBox)
        {
            int index = listBox.SelectedIndex;
            bool isEmpty = false;
            switch (index)
            {
                case 0:
                    isEmpty = string.IsNullOrEmpty(CurrentECDict?.ShowPhonetic) && string.IsNullOrEmpty(CurrentECDict?.ShowTranslation);
                    break;

                case 1:
                    isEmpty = CurrentECDict?.Exchange == null || CurrentECDict?.Exchange.Count == 0;
                    break;
                case 2:
                    isEmpty = CurrentECDict?.Phrase == null || CurrentECDict?.Phrase.Count == 0;
                    break;
                case 3:
                    isEmpty = CurrentECDict?.Sentence == null || CurrentECDict?.Sentence.Count == 0;
                    break;
                case 4:
                    isEmpty = CurrentECDict?.Synonyms == null || CurrentECDict?.Synonyms.Count == 0;
                    break;

                default:
                    break;
            }

            PhoneticGrid.Visibility = isEmpty ? Visibility.Visible : Visibility.Collapsed;
            PhoneticImage.Visibility = Mode.Equals(ECDictMode.Preview) ? Visibility.Hidden : Visibility.Visible;
        }

        /// <summary>
        /// Marking the feedback handled stops WPF from moving the window when touch panning reaches
        /// the end of a scroll area.
        /// </summary>
        protected override void OnManipulationBoundaryFeedback(ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
            base.OnManipulationBoundaryFeedback(e);
        }

        private void ECDictControl_TouchDown(object sender, TouchEventArgs e)
        {
        }

        /// <summary>
        /// Stores the press point that WordScrollViewr_MouseMove measures its first offset from.
        /// </summary>
        private void WordScrollViewr_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _clickPoint = e.GetPosition(sender as IInputElement);
        }

        /// <summary>
        /// The offset is measured from the previous mouse position. Example: from Y 100 a move to
        /// Y 80 gives offsetY 20, which scrolls the content 20 further down.
        /// </summary>
        private void WordScrollViewr_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!e.Handled)
                {


                    IInputElement relativeTo = sender as IInputElement;
                    Point currentPoint = e.MouseDevice.GetPosition(relativeTo);
                    var offsetY = _clickPoint.Y - currentPoint.Y;
                    WordScrollViewr.ScrollToVerticalOffset(WordScrollViewr.VerticalOffset + offsetY);
                    _clickPoint = currentPoint;
                }
            }
        }
        /// <summary>
        /// A click on the tab strip takes focus away from the search boxes and hides the suggestion
        /// popup and the soft keyboard.
        /// </summary>
        private void Table_List_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Table_List.Focus();
            searchScrollComboBox.IsShowPopup = false;
            this.SoftKeyboard.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Toggles between the expanded and packed-up form of the current mode; Default, Play and
        /// the remaining modes are left unchanged.
        /// </summary>
        private void PackUpBtn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            switch (Mode)
            {
                case ECDictMode.Preview:
                    Mode = ECDictMode.PreviewPackUp;
                    break;
                case ECDictMode.Editing:
                    Mode = ECDictMode.EditingPackUp;
                    break;
                case ECDictMode.PreviewPackUp:
                    Mode = ECDictMode.Preview;
                    break;
                case ECDictMode.EditingPackUp:
                    Mode = ECDictMode.Editing;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Opens the drop-down only when there are suggestions and closes it otherwise.
        /// </summary>
        private void searchComboBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            searchComboBox.IsDropDownOpen = (Words != null && Words.Count != 0);
        }

        private void SearchScrollComboBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Acts only on the scroll box: clears its text, empties the current suggestion list in
        /// place, hides the popup and shows the soft keyboard for new input.
        /// </summary>
        private void SubtractText(ComboBox comboBox)
        {
            var v = comboBox as EnglishSearchScrollComboBox;
            if (v != null)
            {
                comboBox.Text = "";
                this.Words.Clear();
                v.IsShowPopup = false;
                this.SoftKeyboard.Visibility = Visibility.Visible;
                this.HasText = false;
            }
        }

       

        /// <summary>
        /// Set by OnModeChanged and cleared by the next border SizeChanged after it reruns
        /// RefreshViewSize.
        /// </summary>
        public bool ModeChanged = false;

        /// <summary>
        /// Width chosen by the last RefreshViewSize.
        /// </summary>
        private double InitModeWidth;

        /// <summary>
        /// After a mode change the width is recomputed once, when measured sizes are current. If
        /// the new width is NaN or infinite nothing else happens; otherwise, when height and
        /// ZoomScale are also finite, the viewbox takes the border size times ZoomScale: a 480×300
        /// border at 1.5 gives 720×450.
        /// </summary>
        private void delimitBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ModeChanged)
            {
                this.RefreshViewSize();
                ModeChanged = false;
            }

            if (!CheckDoubleIsLegal(e.NewSize.Width))
            {
                return;
            }
            if (CheckDoubleIsLegal(e.NewSize.Height) && CheckDoubleIsLegal(ZoomScale))
            {
                viewbox.Width = e.NewSize.Width * ZoomScale;
                viewbox.Height = e.NewSize.Height * ZoomScale;

                UpdateSize();
            }
        }

        /// <summary>
        /// The root grid follows the viewbox; UpdateSize repeats the copy and then resizes the
        /// control itself.
        /// </summary>
        private void Viewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.RootGrid.Width = this.viewbox.Width;
            this.RootGrid.Height = this.viewbox.Height;
            this.UpdateSize();
        }

        /// <summary>
        /// Copies the explicit Width and Height, not the measured sizes, so an unset viewbox size
        /// leaves the control sized automatically.
        /// </summary>
        void UpdateSize()
        {
            this.RootGrid.Width = this.viewbox.Width;
            this.RootGrid.Height = this.viewbox.Height;
            this.Width = this.RootGrid.Width;
            this.Height = this.RootGrid.Height;
            ECDictSizeChangedEvent?.Invoke(new Size(Width, Height));
        }

        /// <summary>
        /// Puts the caret at the end of whichever box closed. It then hit-tests this control at the
        /// mouse position so the element under the pointer gets a mouse-down.
        /// </summary>
        private void SearchScrollComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (sender is EnglishSearchComboBox)
            {
                var sss = sender as EnglishSearchComboBox;
                sss.PART_EditableTextBox.SelectionStart = sss.Text.Length;
            }
            if (sender is EnglishSearchScrollComboBox)
            {
                var sss = sender as EnglishSearchScrollComboBox;
                sss.PART_EditableTextBox.SelectionStart = sss.Text.Length;
            }

            Point p = Mouse.GetPosition(this);
            VisualTreeHelper.HitTest(this, FilterCallback, ResultCallback, new PointHitTestParameters(p));
        }

        /// <summary>
        /// Raises a synthetic left MouseDown on the first focusable Control the walk reaches,
        /// except a ListBox, and stops the walk at that control whether or not an event was raised.
        /// </summary>
        private HitTestFilterBehavior FilterCallback(DependencyObject o)
        {

            if (o is Control c && c.Focusable)
            {
                if (!(c is ListBox))
                {
                    var e = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                    e.RoutedEvent = Mouse.MouseDownEvent;
                    e.Source = c;
                    c.RaiseEvent(e);
                }
                return HitTestFilterBehavior.Stop;
            }
            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// Results need no handling; the filter does the work.
        /// </summary>
        private HitTestResultBehavior ResultCallback(HitTestResult r)
        {
            return HitTestResultBehavior.Continue;
        }


        /// <summary>
        /// The value is an item index that must parse as an int, and the name picks the collection:
        /// "2" from PhraseEditListBox removes Phrase[2]. A null value or an unknown name does
        /// nothing.
        /// </summary>
        private void DeleteCommand(string name, object value)
        {
            if (value == null)
            {
                return;
            }


            int index = int.Parse(value.ToString());

            switch (name)
            {
                case "ExchangEditListBox":
                    CurrentECDict.Exchange.RemoveAt(index);
                    break;
                case "PhraseEditListBox":
                    CurrentECDict.Phrase.RemoveAt(index);
                    break;
                case "SentenceEditListBox":
                    CurrentECDict.Sentence.RemoveAt(index);
                    break;
                case "SynonymsEditListBox":
                    CurrentECDict.Synonyms.RemoveAt(index);
                    break;
                default:
                    break;
            }
        }

        #region 
        /// <summary>
        /// Only ECDict parameters are spoken. Speech still running is cancelled so the new word
        /// starts at once, the matched voice is selected again before each word, and SpeakAsync
        /// returns without waiting for speech to end.
        /// </summary>
        private void Speech(object e)
        {
            if (!(e is ECDict))
            {
                return;
            }
            ECDict eCDict = e as ECDict;
            if (speech?.State == SynthesizerState.Speaking)
            {
                speech?.SpeakAsyncCancelAll();
            }
            if (isZira)
            {
                speech?.SelectVoice(currentVoice);
            }
            speech?.SpeakAsync(eCDict.Word);
        }

        private void Cancel()
        {
            this.RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
        }
        private void Insert()
        {
            this.RaiseEvent(new RoutedEventArgs(InsertClickEvent, this));
        }
        /// <summary>
        /// Raises CancelClick first and then closes the hosting Window if one is found; without a
        /// window only the event is raised.
        /// </summary>
        public void Close()
        {
            this.RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
            var chooseCandidateWindow = TreeHelper.TryFindParent<Window>(this);
            if (chooseCandidateWindow != null)
                chooseCandidateWindow.Close();
        }
        #endregion
        /// <summary>
        /// Clearing the text and searching resets the suggestions, closes the drop-down and sets
        /// HasText false, unless the previous text was already empty or a search is running.
        /// </summary>
        public void ClearComboBox(ComboBox comboBox)
        {
            comboBox.Text = "";
            SearchComboBox(comboBox, true);
        }

        #region SearchComboBox
        /// <summary>
        /// Gate in front of the suggestion query. Example: lastText "hel" and the box now holds
        /// "hell", so the texts differ and a query runs. With verify, unchanged text returns early.
        /// If searchEnterDown is set, as a finished lookup leaves it, the flag is cleared and
        /// nothing runs.
        /// </summary>
        public void SearchComboBox(ComboBox comboBox, bool verfity = true)
        {
            if (InitInfoNotNull)
            {
                InitInfoNotNull = false;
                return;
            }

            string lastString = this.lastText;
            this.lastText = comboBox.Text;
            if ((verfity && lastText.Equals(lastString)) || searchEnterDown)
            {
                searchEnterDown = false;
                return;
            }

            // Text emptied while a query is in progress is put back, with the caret at its end.
            if (string.IsNullOrEmpty(lastText) && isSearching)
            {
                comboBox.Text = lastString;
                SetSelectionStart(comboBox, lastString.Length);
                return;
            }

            // Empty text or no open database clears the suggestions, closes both popup kinds and
            // sets HasText false.
            if (string.IsNullOrEmpty(lastText) || bLLECDict == null)
            {
                this.HasText = false;
                Words = new List<ECDict> { };
                comboBox.IsDropDownOpen = false;
                if (comboBox is EnglishSearchScrollComboBox)
                {
                    (comboBox as EnglishSearchScrollComboBox).IsShowPopup = false;
                }
                return;
            }
            // The query runs synchronously on the UI thread, so isSearching is true only during
            // it, which is what makes suggestion selection changes raised during the query get
            // ignored.
            isSearching = true;
            SearchWord(lastText, comboBox);

            isSearching = false;
        }

        /// <summary>
        /// Any box that is not an EnglishSearchComboBox is treated as an
        /// EnglishSearchScrollComboBox.
        /// </summary>
        private int GetSelectionStart(ComboBox comboBox)
        {
            if (comboBox is EnglishSearchComboBox)
            {
                return (comboBox as EnglishSearchComboBox).PART_EditableTextBox.SelectionStart;
            }
            else
            {
                return (comboBox as EnglishSearchScrollComboBox).PART_EditableTextBox.SelectionStart;
            }
        }

        private string GetSelectionText(ComboBox comboBox)
        {
            if (comboBox is EnglishSearchComboBox v)
            {
                return v.PART_EditableTextBox.SelectedText;
            }
            else
            {
                return (comboBox as EnglishSearchScrollComboBox).PART_EditableTextBox.SelectedText;
            }

        }

        /// <summary>
        /// Collapses the selection to a caret at start; other combo types are left untouched.
        /// </summary>
        private void SetSelectionStart(ComboBox comboBox, int start)
        {
            if (comboBox is EnglishSearchComboBox)
            {

                var comboV = comboBox as EnglishSearchComboBox;
                comboV.PART_EditableTextBox.SelectionStart = start;
                comboV.PART_EditableTextBox.SelectionLength = 0;
            }
            else if (comboBox is EnglishSearchScrollComboBox)
            {

                var comboV = comboBox as EnglishSearchScrollComboBox;
                comboV.PART_EditableTextBox.SelectionStart = start;
                comboV.PART_EditableTextBox.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Checks the lastText field, not the text parameter, before querying. The caret position
        /// is saved before the drop-down opens and put back after it. Suggestions stay closed when
        /// there are none or searchEnterDown is set.
        /// </summary>
        public void SearchWord(string text, ComboBox comboBox)
        {
            if (string.IsNullOrEmpty(lastText))
            {
                return;
            }

            Words = bLLECDict.FindListLikeWord(text, 0, 10);

            if (string.IsNullOrEmpty(lastText))
            {
                Words = new List<ECDict>();
                return;
            }

            this.start = GetSelectionStart(comboBox);
            if (comboBox is EnglishSearchComboBox)
            {
                comboBox.IsDropDownOpen = Words != null && Words.Count != 0 && !searchEnterDown;
                SetSelectionStart(comboBox, start);
            }
            else if (comboBox is EnglishSearchScrollComboBox)
            {
                (comboBox as EnglishSearchScrollComboBox).IsShowPopup = Words != null && Words.Count != 0 && !searchEnterDown;
            }
        }
        #endregion

        /// <summary>
        /// The sender must be a Button whose CommandParameter is the entry to speak.
        /// </summary>
        private void Speech_TouchDown(object sender, TouchEventArgs e)
        {
            Speech((sender as Button).CommandParameter);
        }

        /// <summary>
        /// Focus puts the caret at the end of the text.
        /// </summary>
        private void SearchComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
            searchComboBox.PART_EditableTextBox.SelectionStart = searchComboBox.Text.Length;
        }

        private void SearchComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            searchComboBox.IsDropDownOpen = false;
        }

        private void SearchScrollComboBox_GotFocus(object sender, RoutedEventArgs e)
        {
        }

        private void SearchScrollComboBox_LostFocus(object sender, RoutedEventArgs e)
        {
            searchScrollComboBox.IsShowPopup = false;
        }

        #region 双击新增新词条
        /// <summary>
        /// Appends a blank word form, phrase or example to the collection named by the list box; it
        /// does nothing without a current entry or for other senders.
        /// </summary>
        private void ListBox_MouseDoubleClick(object sender, EventArgs e)
        {
            if (!(sender is EnglishEditListBox))
            {
                return;
            }
            if (CurrentECDict == null)
            {
                return;
            }
            switch ((sender as EnglishEditListBox).Name)
            {
                case "ExchangEditListBox":
                    CurrentECDict.Exchange.Add(new GeneralBean { });
                    break;
                case "PhraseEditListBox":
                    CurrentECDict.Phrase.Add(new ECDict { });
                    break;
                case "SentenceEditListBox":
                    CurrentECDict.Sentence.Add(new Example { });
                    break;
                default:
                    break;
            }

        }

        /// <summary>
        /// The routed args must be ADDItemMessages; the entry they carry is appended to the
        /// synonyms.
        /// </summary>
        private void SynonymsEditListBox_ADDItem(object sender, RoutedEventArgs e)
        {
            var arg = e as SynonymsEditListBox.ADDItemMessages;
            CurrentECDict.Synonyms.Add(arg.eCDict);
        }
        #endregion

        /// <summary>
        /// Inserts the typed text at the caret itself, then searches and marks the event handled so
        /// the text box does not insert it a second time. Example: "hel" with the caret at 3 and
        /// input "l" becomes "hell" with the caret at 4. When the combo text differs from lastText
        /// no insert happens; when the text box disagrees, its text is copied into the combo.
        /// </summary>
        private void SearchComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            if (textBox == null)
            {
                return;
            }
            var editingText = textBox.Text;

            ComboBox comboBox = sender as ComboBox;
            var start = GetSelectionStart(comboBox);
            if (comboBox.Text.Equals(lastText))
            {
                if (editingText.Equals(comboBox.Text))
                {
                    comboBox.Text = comboBox.Text.Insert(start, e.Text);
                    this.SetSelectionStart(comboBox, start + e.Text.Length);
                }
                else
                {
                    comboBox.Text = editingText;
                    this.SetSelectionStart(comboBox, start);
                }
            }

            SearchComboBox(sender as ComboBox);
            e.Handled = true;
        }

        /// <summary>
        /// Every key clears searchEnterDown; Enter sets it, starts the lookup without awaiting it
        /// and marks the key handled, and the flag also keeps the suggestion list closed.
        /// </summary>
        private void SearchComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            searchEnterDown = false;
            if (e.Key == Key.Enter)
            {
                searchEnterDown = true;
                SearchWord(sender as ComboBox);

                e.Handled = true;
            }
        }

        private void SearchComboBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Forwards the tip flag to whichever of the two box types this is.
        /// </summary>
        private void SetComboBoxBackgroud(ComboBox combox, bool tip)
        {
            if (combox is EnglishSearchComboBox)
            {
                (combox as EnglishSearchComboBox).SetComboBoxBackgroud(tip);
            }
            else
            {
                (combox as EnglishSearchScrollComboBox).SetComboBoxBackgroud(tip);
            }
        }
        /// <summary>
        /// Looks up the trimmed text by exact word. If nothing matches, the card shows a
        /// placeholder entry holding that word with a not-found message, and Generate is disabled.
        /// If a match is found, empty phrases are filled with up to 20 phrase matches and the
        /// synonym words are resolved to full entries. Errors only log their stack trace.
        /// </summary>
        public async Task SearchWord(ComboBox combobox)
        {
            if (combobox == null)
            {
                return;
            }
            string text = combobox.Text.Trim();
            try
            {
                // Returning here still runs the finally block, so even empty text closes the
                // popups and sets HasText.
                if (string.IsNullOrEmpty(text))
                {
                    return;
                }

                CurrentECDict = await bLLECDict.FindValue("Word", text);
                if (CurrentECDict == null)
                {
                    this.CurrentECDict = new ECDict() { Word = text };
                    EmptyText.Text = "未搜索到匹配单词";
                    PhoneticText.Text = "未搜索到匹配单词";
                    EmptyGrid.Visibility = Visibility.Visible;
                    GenerateBtn.IsEnabled = false;
                }
                else
                {
                    if (Mode == ECDictMode.Play || Mode == ECDictMode.Preview)
                    {
                        EmptyText.Text = "无匹配内容";
                        PhoneticText.Text = "无匹配内容";
                    }
                    else
                    {
                        EmptyText.Text = "无匹配内容，可在单词卡中编辑添加";
                        PhoneticText.Text = "无匹配内容，可在单词卡中编辑添加";
                    }
                    EmptyGrid.Visibility = Visibility.Collapsed;
                    GenerateBtn.IsEnabled = true;
                    if (CurrentECDict.Phrase.Count<1)
                    {
                        var o = new ObservableCollection<ECDict>(await bLLECDict.FindPhraseLikeWord(text, 0, 20));
                        CurrentECDict.Phrase = o;
                    }

                    if (CurrentECDict.Synonym.Count > 0)
                    {
                        CurrentECDict.Synonyms = new ObservableCollection<ECDict>(await bLLECDict.FindAllByWords(CurrentECDict.Synonym));
                    }

                  

                }
                // Setting -1 and then 0 forces a SelectionChanged even when tab 0 was already
                // selected, so the placeholder is recomputed for the new entry.
                Table_List.SelectedIndex = -1;
                Table_List.SelectedIndex = 0;
                this.SoftKeyboard.Visibility = Visibility.Collapsed;
                HasText = true;
                // Writing the trimmed word back causes a text change whose debounced search is
                // then swallowed by searchEnterDown set in the finally block.
                combobox.Text = text;
            }
            catch (Exception e)
            {
                log.Error(e.StackTrace);

            }
            finally
            {

                searchEnterDown = true;
                // A thread-pool task hands the suggestion refresh back to the UI thread through
                // Dispatcher.Invoke, so it runs after the current UI work and skips when the
                // database was closed.
                Task.Run(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        if (bLLECDict == null)
                        {
                            return;
                        }
                        Words = bLLECDict.FindListLikeWord(text, 0, 10);
                    }
                    );

                }
                    );




                if (combobox is EnglishSearchComboBox ennn)
                {
                    // Moving focus out of the text field and closing the drop-down ends editing
                    // once the lookup is done.
                    ennn.PART_EditableTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    ennn.IsDropDownOpen = false;
                }
                if (combobox is EnglishSearchScrollComboBox entt)
                {
                    entt.IsShowPopup = false;
                    entt.PART_EditableTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    entt.IsDropDownOpen = false;
                }
                Table_List.SelectedIndex = 0;
                this.SoftKeyboard.Visibility = Visibility.Collapsed;
                HasText = true;
                if (this.IsInECDictWindow)
                    DisableSylusPlugInFrameworkElementHelper.DisableAllSylusPlugInFrameworkElementInContent(this);
                // Flushes pending layout and rendering before the method returns.
                this.DoEvents();
            }
        }

        #region 扭转执行代码
        private bool searchEnterDown = false;
        private bool isSelectionChanged = false;

        /// <summary>
        /// Takes a chosen suggestion, ignoring selection changes raised during a running query.
        /// lastText is set before the text so the debounced search sees unchanged text and does
        /// nothing; then a full lookup of that word runs.
        /// </summary>
        private void SearchComboBox_SelectionChangedAsync(object sender, SelectionChangedEventArgs e)
        {

            e.Handled = true;
            ComboBox comboBox = sender as ComboBox;
            if (!(comboBox.SelectedItem is ECDict))
            {
                return;
            }
            ECDict eCDict = comboBox.SelectedItem as ECDict;
            if (isSearching)
            {

                return;
            }
            this.lastText = eCDict.Word;
            comboBox.Text = eCDict.Word;
            SearchWord(sender as ComboBox);
        }

        /// <summary>
        /// Null while DbAddress does not point to an existing file.
        /// </summary>
        private BLLECDict bLLECDict;

        /// <summary>
        /// Performs the same lookup as SearchWord(ComboBox) without the messages or focus handling,
        /// writes the word into both boxes, resizes the card, and starts a snapshot without
        /// awaiting it, so the PNG is written about half a second later and the returned JSON is
        /// not used.
        /// </summary>
        private async void GetECDictDetail(string Word)
        {
            CurrentECDict = await bLLECDict.FindValue("Word", Word);
            if (CurrentECDict == null)
            {
                this.CurrentECDict = new ECDict() { Word = Word };
                EmptyGrid.Visibility = Visibility.Visible;
                GenerateBtn.IsEnabled = false;
            }
            else
            {
                EmptyGrid.Visibility = Visibility.Collapsed;
                GenerateBtn.IsEnabled = true;
                if (CurrentECDict.Phrase.Count < 1)
                {
                    CurrentECDict.Phrase = new ObservableCollection<ECDict>(await bLLECDict.FindPhraseLikeWord(Word, 0, 20));
                }

                if (CurrentECDict.Synonym.Count > 0)
                {
                    CurrentECDict.Synonyms = new ObservableCollection<ECDict>(await bLLECDict.FindAllByWords(CurrentECDict.Synonym));

                }
            }
            HasText = true;
            searchComboBox.Text = Word;
            searchScrollComboBox.Text = Word;
            SoftKeyboard.Visibility = Visibility.Collapsed;
            Table_List.SelectedIndex = 0;
            this.RefreshViewSize();
            this.CreateElementScreenshot();
        }
        private void CharacterControl_Loaded(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Unloading closes the popup state so a reloaded card starts without it.
        /// </summary>
        private void CharacterControl_Unloaded(object sender, EventArgs e)
        {
            IsPopupOpen = false;
        }
        #endregion

        #region 参数
        /// <summary>
        /// 输入框文本
        /// </summary>
        public string Text
        {
            get
            {

                return CurrentECDict.Word;
            }
        }
        #endregion

        /// <summary>
        /// Scale factor from MoveTo that multiplies the border size to give the viewbox size; 1
        /// means unscaled.
        /// </summary>
        public double ZoomScale { get; set; } = 1;

        private void Speech_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Speech(CurrentECDict);
        }

        /// <summary>
        /// When true, stylus plug-in elements are disabled after lookups and when the synonyms list
        /// appears.
        /// </summary>
        public bool IsInECDictWindow
        {
            get;
            set;
        }
        private bool canSelectionChanged = true;

        public InkPassThroughProcess InkPassThrough = new InkPassThroughProcess();

        /// <summary>
        /// Last pointer position used by the drag-to-scroll handler.
        /// </summary>
        private Point _clickPoint = new Point(0, 0);

        #region IBaseAtom成员
        /// <summary>
        /// A GUID by default; it names the PNG written by the snapshot methods.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Top-left corner in host coordinates; Bound and HitShape measure from it and MoveTo sets
        /// it.
        /// </summary>
        public System.Windows.Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
            }
        }

        public System.Windows.Point _location;

        /// <summary>
        /// Uses the laid-out ActualWidth and ActualHeight.
        /// </summary>
        public Rect Bound
        {
            get => new Rect(Location.X, Location.Y, this.ActualWidth, this.ActualHeight);
        }

        /// <summary>
        /// Set on mouse-up by OnPreviewMouseUp.
        /// </summary>
        public bool IsSelected { get; set; }

        public bool Dirty { get; set; }

        public Matrix ScaleMatrix { get; set; }

        public bool Resizable
        {
            get
            {
                return true;
            }
        }

        public bool KeepScale
        {
            get
            {
                return true;
            }
        }

        public bool CanRotate
        {
            get
            {
                return false;
            }
        }

        public bool CanTransPoint
        {
            get
            {
                return false;
            }
        }

        public double Rotate { get; set; }

        public object VisualHelper
        {
            get; private set;
        }

        /// <summary>
        /// 控件内外边距
        /// </summary>
        public Thickness MarginBound
        {
            get => new Thickness(0);
        }
        #endregion
        /// <summary>
        /// The copy takes the measured viewbox and border sizes, the zoom, the database path and
        /// the same ECDict object, so edits through one card show in the other. It always opens in
        /// Preview and keeps the new GUID from its constructor.
        /// </summary>
        public IBaseAtom Clone()
        {
            ECDictControl control = new ECDictControl();
            control.viewbox.Width = viewbox.ActualWidth;
            control.viewbox.Height = viewbox.ActualHeight;
            control.delimitBorder.Width = delimitBorder.ActualWidth;
            control.delimitBorder.Height = delimitBorder.ActualHeight;
            control.ZoomScale = ZoomScale;
            control.CurrentECDict = CurrentECDict;
            control.DbAddress = DbAddress;
            control.Mode = ECDictMode.Preview;
            return control;
        }

        /// <summary>
        /// Prefers the scroll box's text field and falls back to the plain box; it returns false
        /// only when neither template has been applied.
        /// </summary>
        public bool FocusText()
        {
            bool isEditor = true;

            if (searchScrollComboBox.PART_EditableTextBox == null)
            {
                if (searchComboBox.PART_EditableTextBox == null)
                {
                    isEditor = false;
                }
                else
                {
                    searchComboBox.PART_EditableTextBox.Focus();
                }
            }
            else
            {
                searchScrollComboBox.PART_EditableTextBox.Focus();
            }

            return isEditor;
        }

        /// <summary>
        /// Bounds are inclusive: with Location (10,20) and size 100×50, point (110,70) gives 1 and
        /// (111,70) gives -1.
        /// </summary>
        public int HitShape(System.Windows.Point point)
        {
            if (Location.X <= point.X && point.X <= Location.X + this.ActualWidth && Location.Y <= point.Y && point.Y <= Location.Y + this.ActualHeight)
            {
                return 1;
            }

            return -1;
        }

        /// <summary>
        /// Moves the card, and for a non-zero rectangle sizes the viewbox to it and derives
        /// ZoomScale from the border. In the expanded modes the height ratio is used and index 999
        /// selects the width ratio; the pack-up modes do the opposite. Example: a 600×300 rectangle
        /// over a 480×200 border in Preview gives 300/200 = 1.5, or 1.25 with index 999. A
        /// non-finite ratio, such as from a border measuring 0, gives 1.
        /// </summary>
        public void MoveTo(Rect newRect, int index = 0)
        {
            Location = new Point(newRect.X, newRect.Y);
            // A zero width or height only moves the card and keeps its size and zoom.
            if (newRect.Height != 0 && newRect.Width != 0)
            {
                double _w = newRect.Width, _h = newRect.Height;
                switch (Mode)
                {
                    case ECDictMode.Default:
                    case ECDictMode.Preview:
                    case ECDictMode.Editing:
                    case ECDictMode.Play:
                        double OH = index == 999 ? _w / delimitBorder.ActualWidth : _h / delimitBorder.ActualHeight;
                        if (CheckDoubleIsLegal(OH))
                        {
                            ZoomScale = OH;
                        }
                        else
                        {
                            ZoomScale = 1;
                        }
                        break;
                    case ECDictMode.PreviewPackUp:
                    case ECDictMode.EditingPackUp:
                        double W = index == 999 ? _h / delimitBorder.ActualHeight : _w / delimitBorder.ActualWidth;
                        if (CheckDoubleIsLegal(W))
                        {
                            ZoomScale = W;
                        }
                        else
                        {
                            ZoomScale = 1;
                        }
                        break;
                    default:
                        break;
                }

                viewbox.Height = _h;
                viewbox.Width = _w;
            }
        }
        /// <summary>
        /// 检测Double是否符合要求
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private bool CheckDoubleIsLegal(double value)
        {
            // Rejects NaN and both infinities; zero and negative values pass.
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        #region 生成单词卡信息

        public SaveECDictInfo GetInfo()
        {
            // The snapshot holds a reference to CurrentECDict, not a copy.
            return new SaveECDictInfo() { SaveECDict = CurrentECDict, Mode = Mode, Id = Id, TabSelectedIndex = Table_List.SelectedIndex };
        }

        /// <summary>
        /// Set by SetInfo and cleared after the next tab change is reported.
        /// </summary>
        private bool isLocalSet;

        /// <summary>
        /// Null info is ignored. The flag is set before the tab index so TabChangedEvent reports
        /// true; if the index does not change, no event fires and the flag stays set until the next
        /// tab change.
        /// </summary>
        public void SetInfo(SaveECDictInfo info)
        {
            if (info == null)
            {
                return;
            }
            CurrentECDict = info.SaveECDict;
            Mode = info.Mode;
            Id = info.Id;
            this.isLocalSet = true;
            Table_List.SelectedIndex = info.TabSelectedIndex;
        }

        /// <summary>
        /// Null is ignored; only the plain search box gets the word, and the Id comes from the
        /// JSON-loaded info, or a new GUID when that Id is empty.
        /// </summary>
        public void SetECDictData(ECDict eCDict, ECDictMode mode = ECDictMode.Preview)
        {
            if (eCDict == null)
            {
                return;
            }
            CurrentECDict = eCDict;
            searchComboBox.Text = CurrentECDict.Word;
            Id = string.IsNullOrEmpty(info.Id) ? Guid.NewGuid().ToString() : info.Id;
            HasText = true;
            Mode = mode;
            Table_List.SelectedIndex = 0;
        }

        /// <summary>
        /// Waits 500 ms on a pool thread; because the await resumes on the UI thread, the rendering
        /// that follows runs there.
        /// </summary>
        public async Task<string> CreateElementScreenshot()
        {
            await Await(500);
            return this.GenECDictInfo();
        }

        /// <summary>
        /// Measures and arranges at the current render size, then renders at 96 dpi with the size
        /// rounded up, so 480.4×300 becomes a 481×300 bitmap. The PNG goes to the mirror folder
        /// under BaseFolder as &lt;Id&gt;.png. The returned JSON holds that path, the entry, the
        /// mode and the tab index, and is stamped with a fresh GUID.
        /// </summary>
        public string GenECDictInfo()
        {
            RenderTargetBitmap renderBit = new RenderTargetBitmap((int)Math.Ceiling(RenderSize.Width), (int)Math.Ceiling(RenderSize.Height), 96d, 96d, PixelFormats.Default);
            Measure(RenderSize);
            Arrange(new Rect(RenderSize));
            renderBit.Render(this);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(renderBit));
            SaveECDictInfo info = new SaveECDictInfo();
            string bg_path = System.IO.Path.Combine(Constants.BaseFolder, "mirror");
            if (!System.IO.Directory.Exists(bg_path))
            {
                System.IO.Directory.CreateDirectory(bg_path);
            }
            using (System.IO.FileStream fs = System.IO.File.Open(System.IO.Path.Combine(bg_path, Id + ".png"), FileMode.OpenOrCreate))
            {
                encoder.Save(fs);
                info.Path = fs.Name;
            }


            info.SaveECDict = CurrentECDict;
            info.Mode = Mode;
            info.Id = Guid.NewGuid().ToString();
            info.TabSelectedIndex = Table_List.SelectedIndex;
            return JsonConvert.SerializeObject(info);
        }






        /// <summary>
        /// Same rendering one and a half seconds later through DelayExecute, with the size
        /// truncated instead of rounded and the mirror folder under LocalFolder; it writes only the
        /// PNG.
        /// </summary>
        private void GenElementBitmap()
        {
            DelayExecute(1.5, () =>
            {
                RenderTargetBitmap renderBit = new RenderTargetBitmap((int)RenderSize.Width, (int)RenderSize.Height, 96d, 96d, PixelFormats.Default);
                this.Measure(RenderSize);
                this.Arrange(new Rect(RenderSize));
                renderBit.Render(this);
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderBit));
                SaveECDictInfo info = new SaveECDictInfo();
                string bg_path = System.IO.Path.Combine(Constants.LocalFolder, "mirror");
                if (!System.IO.Directory.Exists(bg_path))
                {
                    System.IO.Directory.CreateDirectory(bg_path);
                }
                using (System.IO.FileStream fs = System.IO.File.Open(System.IO.Path.Combine(bg_path, Id + ".png"), FileMode.OpenOrCreate))
                {
                    encoder.Save(fs);
                    info.Path = fs.Name;
                }

            });
        }
        #endregion

        /// <summary>
        /// Returns the card to Default, clears the plain search box, and empties the current
        /// suggestion list in place.
        /// </summary>
        public void ClearSearch()
        {
            Mode = ECDictMode.Default;
            ClearComboBox(this.searchComboBox);
            HasText = false;
            Words.Clear();
        }
        /// <summary>
        /// The returned task sleeps on a pool thread and completes after the given milliseconds;
        /// the UI thread is not blocked.
        /// </summary>
        public Task Await(int millisecondsTimeout)
        {
            var t = new Task(() =>
            {
                Thread.Sleep(millisecondsTimeout);
            });
            t.Start();
            return t;
        }
        public ECDict GetWordInfo()
        {
            return CurrentECDict;
        }

        #region 查找指定
        /// <summary>
        /// Depth-first walk of the visual tree that collects every element of type T and does not
        /// look inside a match. It returns an empty list when nothing matches; on an exception it
        /// shows the message and returns null.
        /// </summary>
        private List<T> FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            try
            {
                List<T> childList = new List<T>();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject temp = VisualTreeHelper.GetChild(obj, i);
                    if (temp != null && temp is T)
                    {
                        childList.Add((T)temp);
                    }
                    else
                    {
                        var iii = FindVisualChild<T>(temp);
                        if (iii != null)
                        {
                            childList.AddRange(iii);
                        }
                    }

                }
                return childList;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return null;
            }

        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            // The press point is recorded only for a left press; any other press stores (0,0).
            pressPoint = e.LeftButton == MouseButtonState.Pressed ? Mouse.GetPosition(this) : new Point();
        }

        protected override void OnPreviewMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
        }

        /// <summary>
        /// Selection is a click that did not move: press at (50,40) and release at (50,40) inside
        /// the bounds gives true, and a release at (51,40) gives false.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            Point point = Mouse.GetPosition(this);
            IsSelected = pressPoint.X == point.X && pressPoint.Y == point.Y && point.X >= 0 && point.X <= this.ActualWidth && point.Y >= 0 && point.Y <= this.ActualHeight;
        }

        private Point pressPoint;
        #endregion

        private SpeechSynthesizer speech;

        /// <summary>
        /// isZira shows whether a matching voice was found; currentVoice holds its name so Speech
        /// can select it again.
        /// </summary>
        bool isZira = false;
        public string currentVoice;

        /// <summary>
        /// Last text seen by SearchComboBox, or the word of a chosen suggestion; the verify check
        /// compares new text against it.
        /// </summary>
        private string lastText = "";

        private bool isSearching;

        /// <summary>
        /// Caret position saved by SearchWord before the drop-down opens.
        /// </summary>
        private int start;


        #region 释放资源
        bool disposed = false;
        /// <summary>
        ///实现IDisposable中的Dispose方法
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///必须，以备程序员忘记了显式调用Dispose方法
        /// </summary>
        ~ECDictControl()
        {
            Dispose(false);
        }
        /// <summary>
        ///非密封类修饰用protected virtual 
        ///密封类修饰用private
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    speech.Dispose();
                }
            }
            disposed = true;
        }
        #endregion

        private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
    }
}
