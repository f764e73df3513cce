/*
 * Implements a dictionary word card that looks up words in a database file through a BLLECDict
 * accessor, shows the chosen entry in tabs, speaks the word aloud and can render itself to a PNG
 * with a JSON description. Setting DbAddress creates the accessor, and a word passed to the
 * constructor is looked up at once if the accessor exists or is parked in InitWord until
 * InitECDictInfo runs. Typing in either search box restarts a 100 ms timer whose tick calls
 * SearchComboBox to refill Words with suggestions, while Enter or picking a suggestion calls the
 * async SearchWord overload to load the full entry into CurrentECDict. Changing Mode restyles
 * fonts, sizes and scroll bars, and delimitBorder sizes are copied to the viewbox scaled by
 * ZoomScale, after which the control takes the viewbox size and raises ECDictSizeChangedEvent.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.IO;
using Newtonsoft.Json;
using RG.WPF.Toolkit.Controls;
using RG.WPF.Toolkit.Controls.Helper;
using Com.Zenvelin.Constant;
using System.Speech;
using System.Speech.Synthesis;
using RG.WPF.English.BLL;
using RG.WPF.English.Model;
using Com.Zenvelin.Plugin;
using System.Windows.Threading;
using log4net;
using System.Reflection;
using RG.WPF.Toolkit;
using RG.WPF.Toolkit.Actions;
using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.StylusplugIn;
using System.Windows.Markup;
using static RG.WPF.English.Controls.ECDictControl;

namespace RG.WPF.English.Controls
{
    /// <summary>
    /// WordControl.xaml 的交互逻辑
    /// </summary>
    public partial class WordControl : UserControl, IBaseAtom, IDisposable, IComponentConnector
    {
        /// <summary>
        /// The logger is named after the declaring type, which is found by reflection at field
        /// initialisation.
        /// </summary>
        readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The three commands are bindable from the template, and InitEvent assigns SimpleCommand
        /// instances to all of them during construction: speech, insert and cancel.
        /// </summary>
        public static readonly DependencyProperty SpeechCommandProperty = DependencyProperty.Register("SpeechCommand", typeof(ICommand), typeof(WordControl), new PropertyMetadata(null));
        public static readonly DependencyProperty CancelCommandProperty = DependencyProperty.Register("CancelCommand", typeof(ICommand), typeof(WordControl), new PropertyMetadata(null));
        public static readonly DependencyProperty InsertCommandProperty = DependencyProperty.Register("InsertCommand", typeof(ICommand), typeof(WordControl), new PropertyMetadata(null));
        /// <summary>
        /// These are bubbling routed events. InsertClick is raised by Insert, CancelClick by Cancel
        /// and Close, and GenerateClick by the GenerateBtn command just before the control switches
        /// to Preview.
        /// </summary>
        public static readonly RoutedEvent InsertClickEvent = EventManager.RegisterRoutedEvent("InsertClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(WordControl));
        public static readonly RoutedEvent CancelClickEvent = EventManager.RegisterRoutedEvent("CancelClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(WordControl));
        public static readonly RoutedEvent GenerateClickEvent = EventManager.RegisterRoutedEvent("GenerateClick", RoutingStrategy.Bubble, typeof(EventHandler<RoutedEventHandler>), typeof(WordControl));
        /// <summary>
        /// Words is the suggestion list shown under both search boxes. SearchWord(string, ComboBox)
        /// replaces it with at most 10 matches, and an empty search text resets it to a new empty
        /// list.
        /// </summary>
        public static readonly DependencyProperty WordsProperty = DependencyProperty.Register("Words", typeof(List<ECDict>), typeof(WordControl), new PropertyMetadata(new List<ECDict>(), OnWordsChanges));
        /// <summary>
        /// DbAddress is the database path. The constructor sets it to ECDict.db under
        /// Constants.LocalFolder, and OnDbAddressChanged builds or clears the bLLECDict accessor
        /// each time the value changes from what it was.
        /// </summary>
        public static readonly DependencyProperty DbAddressProperty = DependencyProperty.Register("DbAddress", typeof(string), typeof(WordControl), new PropertyMetadata(string.Empty, OnDbAddressChanged));
        /// <summary>
        /// CurrentECDict is the entry being shown. The move, delete and add handlers edit its
        /// collections in place, so the edit list boxes bound to them update directly.
        /// </summary>
        public static readonly DependencyProperty CurrentECDictProperty = DependencyProperty.Register("CurrentECDict", typeof(ECDict), typeof(WordControl), new PropertyMetadata(new ECDict()));
        /// <summary>
        /// Mode drives styling: OnModeChanged restyles the view, sets IsPopupOpen and re-applies
        /// the mode's fixed width every time the value changes.
        /// </summary>
        public static readonly DependencyProperty ModeProperty = DependencyProperty.Register("Mode", typeof(ECDictControl.ECDictMode), typeof(WordControl), new PropertyMetadata(ECDictControl.ECDictMode.Default, OnModeChanged));
        /// <summary>
        /// HasText becomes true once an entry has been loaded or restored, and false while the user
        /// is editing or clearing the search text.
        /// </summary>
        public static readonly DependencyProperty HasTextProperty = DependencyProperty.Register("HasText", typeof(bool), typeof(WordControl), new PropertyMetadata(false));
        /// <summary>
        /// OnModeChanged keeps IsPopupOpen true only in Editing and EditingPackUp, and Unloaded
        /// forces it to false.
        /// </summary>
        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(WordControl), new PropertyMetadata(false));

        private const double AdaptMaxHeight = 595;
        private const double AdaptMaxWidth = 1200;
        private const double AdaptMinWidth = 760;
        private const double AdaptMinHeight = 300;
        /// <summary>
        /// InitInfoNotNull is set when the constructor receives a non-empty string. The next
        /// SearchComboBox call then returns at once and clears it, so the text written while
        /// restoring does not start a search.
        /// </summary>
        private bool InitInfoNotNull = false;

        private BLLECDict bLLECDict;
        private SpeechSynthesizer speech;

        public ICommand SpeechCommand
        {
            get { return (ICommand)GetValue(SpeechCommandProperty); }
            set { SetValue(SpeechCommandProperty, value); }
        }
        public ICommand CancelCommand
        {
            get { return (ICommand)GetValue(CancelCommandProperty); }
            set { SetValue(CancelCommandProperty, value); }
        }

        public ICommand InsertCommand
        {
            get { return (ICommand)GetValue(InsertCommandProperty); }
            set { SetValue(InsertCommandProperty, value); }
        }

        public event RoutedEventHandler InsertClick
        {
            add { AddHandler(InsertClickEvent, value); }
            remove { RemoveHandler(InsertClickEvent, value); }
        }

        public event RoutedEventHandler CancelClick
        {
            add { AddHandler(CancelClickEvent, value); }
            remove { RemoveHandler(CancelClickEvent, value); }
        }

        public event RoutedEventHandler GenerateClick
        {
            add { AddHandler(GenerateClickEvent, value); }
            remove { RemoveHandler(GenerateClickEvent, value); }
        }

        public delegate void ECDictSizeChangedHandler(Size e);
        public event ECDictSizeChangedHandler ECDictSizeChangedEvent;

        /// <summary>
        /// These brushes are looked up in the application resources on every read. The `as` cast
        /// yields null when the key is absent or holds something other than a Brush.
        /// </summary>
        private Brush border2Brush
        {
            get { return Application.Current.Resources["Brushes.Border.02"] as Brush; }
        }
        private Brush border3Brush
        {
            get { return Application.Current.Resources["Brushes.Border.03"] as Brush; }
        }

        /// <summary>
        /// ZoomScale is the factor applied to the delimitBorder size to get the viewbox size.
        /// UpdateZoomScale refreshes it from the scale the viewbox actually applied.
        /// </summary>
        public double ZoomScale { get; set; } = 1;

        /// <summary>
        /// When IsInECDictWindow is true, stylus plug-ins are switched off in the content after a
        /// search and in the synonyms list once it becomes visible.
        /// </summary>
        public bool IsInECDictWindow { get; set; }

        /// <summary>
        /// Text has no storage of its own; it reads the word of the current entry.
        /// </summary>
        public string Text
        {
            get
            {
                return CurrentECDict.Word;
            }
        }

        /// <summary>
        /// info holds the last SaveECDictInfo read from JSON. SetECDictData reuses its Id when that
        /// Id is not empty.
        /// </summary>
        SaveECDictInfo info = new SaveECDictInfo();
        /// <summary>
        /// InitWord holds a word from the constructor when no accessor exists yet. InitECDictInfo
        /// consumes it once.
        /// </summary>
        string InitWord = "";
        /// <summary>
        /// textChangedTimer debounces typing: each text change restarts it, and its tick runs one
        /// search.
        /// </summary>
        DispatcherTimer textChangedTimer = new DispatcherTimer();
        public bool isNeedUpdateModeChange = true;
        bool canSelectionChanged = true;
        bool isNeedSendToCloud = true;
        public InkPassThroughProcess InkPassThrough = new InkPassThroughProcess();
        /// <summary>
        /// Each tab selection sets isTabChanged, and the background loop in
        /// Table_List_SelectionChanged reads it to decide whether to raise TabChangedEvent.
        /// </summary>
        bool isTabChanged = true;

        /// <summary>
        /// InitializeComponent must run before InitEvent because InitEvent subscribes to named
        /// elements from the XAML. If the speech engine fails to start, the error is logged and
        /// speech stays null, and every later use goes through null-conditional calls.
        /// </summary>
        public WordControl()
        {
            InitializeComponent();

            InitEvent();
            try
            {
                speech = new SpeechSynthesizer();
                speech.Volume = 100;
                speech.Rate = -3;
                // Every installed voice whose name contains the fixed substring is selected in
                // turn, so when several match, the last one wins. Its name is kept so that Speech
                // can select it again before each utterance.
                foreach (InstalledVoice voice in speech.GetInstalledVoices())
                {
                    if (voice.VoiceInfo.Name.Contains("Zira"))
                    {
                        speech.SelectVoice(voice.VoiceInfo.Name);
                        this.currentVoice = voice.VoiceInfo.Name;
                        this.isZira = true;
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error("初始化声音失败：", ex);
            }
            // Each new card gets a fresh Id. Restoring from JSON or SetInfo can replace it later.
            Id = Guid.NewGuid().ToString();
            // Setting DbAddress runs OnDbAddressChanged before the body of the (string, bool)
            // constructor runs. That constructor can therefore test bLLECDict to decide between
            // looking up at once and deferring.
            DbAddress = System.IO.Path.Combine(Constants.LocalFolder, "ECDict.db");
            PreviewKeyDown += ECDictControl_KeyDown;
            Loaded += ECDictControl_Loaded;
            // After load, the stylus-aware buttons call the same handlers as a mouse press,
            // passing null arguments because those handlers never read them.
            this.Loaded += (ss, ee) =>
            {
                topSpeech.InvokeAction = () =>
                {
                    Speech_PreviewMouseDown(null, null);
                };

                PackUpBtn.InvokeAction = () =>
                {
                    PackUpBtn_PreviewMouseDown(null, null);
                };
            };
        }

        /// <summary>
        /// The handler waits one second on a pool thread and then runs UpdateViewbox on the UI
        /// thread. By then layout has usually produced a nonzero ActualWidth and ActualHeight;
        /// without them, UpdateViewbox returns without doing anything.
        /// </summary>
        private void ECDictControl_Loaded(object sender, RoutedEventArgs e)
        {
            Task.Run(() =>
            {
                Thread.Sleep(1000);
                this.Dispatcher.Invoke(() =>
                {
                    UpdateViewbox();
                });
            });
        }

        string locationPath;
        /// <summary>
        /// LocalFolder is computed lazily as the directory of the entry assembly. If that fails, it
        /// falls back to the location of the calling frame's assembly, which is a file path; the
        /// Directory.Exists check then trims it to its folder, for example from a path ending in
        /// app.dll to the folder holding it. The setter overrides the computed value.
        /// </summary>
        public string LocalFolder
        {
            get
            {
                if (string.IsNullOrEmpty(locationPath))
                {
                    try
                    {
                        locationPath = System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    }
                    catch (Exception ex)
                    {
                        log.Error(ex);
                        var caller = new System.Diagnostics.StackTrace()
                                                .GetFrame(1)
                                                .GetMethod()
                                                .ReflectedType;
                        var assembly = Assembly.GetAssembly(caller);
                        var path = assembly.Location;
                        locationPath = path;
                    }

                    if (!string.IsNullOrEmpty(locationPath) && !Directory.Exists(locationPath))
                    {
                        locationPath = System.IO.Path.GetDirectoryName(locationPath);
                    }
                }
                return locationPath;
            }
            set { locationPath = value; }
        }

        /// <summary>
        /// This tunnelling handler marks Up and Down as handled for the whole control, so no child
        /// list or combo box receives those keys.
        /// </summary>
        private void ECDictControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up || e.Key == Key.Down)
                e.Handled = true;

        }

        /// <summary>
        /// When json is true, eCDict is a serialised SaveECDictInfo. Otherwise it is a word to look
        /// up in Preview mode. An empty string returns before InitInfoNotNull is set, and any
        /// failure, such as malformed JSON, is only logged.
        /// </summary>
        public WordControl(string eCDict, bool json) : this()
        {
            try
            {
                if (string.IsNullOrEmpty(eCDict)) return;
                InitInfoNotNull = true;
                if (json)
                {
                    InitECDictJson(eCDict);
                }
                else
                {
                    Mode = ECDictMode.Preview;
                    // bLLECDict is non-null here only if the database file existed when this()
                    // assigned DbAddress.
                    if (bLLECDict != null)
                        GetECDictDetail(eCDict);
                    else
                        InitWord = eCDict;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        /// <summary>
        /// OnDbAddressChanged calls this right after creating the accessor, so a word deferred by
        /// the constructor is looked up exactly once.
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
        /// Assigning Mode triggers the restyle, and assigning Table_List.SelectedIndex raises the
        /// tab-change handling. A JSON text of null deserialises to null and leaves the control as
        /// it was.
        /// </summary>
        private void InitECDictJson(string eCDict)
        {
            info = JsonConvert.DeserializeObject<SaveECDictInfo>(eCDict);
            if (info == null) return;
            CurrentECDict = info.SaveECDict;
            Mode = info.Mode;
            searchComboBox.Text = CurrentECDict?.Word;
            searchScrollComboBox.Text = CurrentECDict?.Word;
            Id = info.Id;
            HasText = true;
            Table_List.SelectedIndex = info.TabSelectedIndex;
        }

        /// <summary>
        /// Right-clicks on the tab list are marked handled so they do not change the selected tab.
        /// </summary>
        private void Table_List_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// SetInfo sets isLocalSet, the next TabChangedEvent reports it, and the background loop
        /// then clears it.
        /// </summary>
        private bool isLocalSet = false;
        public delegate void TabChangedHandler(bool isLocal);

        public event TabChangedHandler TabChangedEvent;

        /// <summary>
        /// Both search boxes share the search, text-change and key handlers. Clearing
        /// searchComboBox also runs a search, which resets the suggestions, while clearing the
        /// scroll box goes through SubtractText, which also shows the soft keyboard.
        /// </summary>
        private void InitEvent()
        {
            searchComboBox.ClearCommand = new SimpleCommand(null, (x) => ClearComboBox(searchComboBox));
            searchComboBox.SearchCommand =
                new SimpleCommand(null, (x) => SearchWord(searchComboBox));
            searchScrollComboBox.ClearCommand = new SimpleCommand(null, (x) => SubtractText(searchScrollComboBox));
            searchScrollComboBox.SearchCommand = new SimpleCommand(null, (x) => SearchWord(searchScrollComboBox));

            CloseBtn.Command = new SimpleCommand(null, x => Close());
            GenerateBtn.Command = new SimpleCommand(null, x =>
            {
                RaiseEvent(new RoutedEventArgs(GenerateClickEvent, this));
                Mode = ECDictMode.Preview;
            });

            this.PackUpBtn.PreviewMouseDown += PackUpBtn_PreviewMouseDown;

            this.SpeechCommand = new SimpleCommand(null, (x) => Speech(x));
            this.InsertCommand = new SimpleCommand(null, (x) => Insert());
            this.CancelCommand = new SimpleCommand(null, (x) => Cancel());
            ExchangEditListBox.DeleteCommand = new SimpleCommand(null, (x) => DeleteCommand(nameof(ExchangEditListBox), x));
            PhraseEditListBox.DeleteCommand = new SimpleCommand(null, (x) => DeleteCommand(nameof(PhraseEditListBox), x));
            SentenceEditListBox.DeleteCommand = new SimpleCommand(null, (x) => DeleteCommand(nameof(SentenceEditListBox), x));
            SynonymsEditListBox.DeleteCommand = new SimpleCommand(null, (x) => DeleteCommand(nameof(SynonymsEditListBox), x));

            SoftKeyboard.SearchCommand = new SimpleCommand(null, (x) => SearchWord(searchScrollComboBox));
            Unloaded += CharacterControl_Unloaded;
            searchComboBox.TextChange += new RoutedEventHandler(SearchComboBox_TextChange);
            searchScrollComboBox.TextChange += new RoutedEventHandler(SearchComboBox_TextChange);
            searchComboBox.PreviewKeyDown += SearchComboBox_PreviewKeyDown;
            searchScrollComboBox.PreviewKeyDown += SearchComboBox_PreviewKeyDown;
            searchComboBox.PreviewKeyUp += SearchComboBox_PreviewKeyUp;
            searchScrollComboBox.PreviewKeyUp += SearchComboBox_PreviewKeyUp;

            searchComboBox.SelectionChanged += SearchComboBox_SelectionChangedAsync;
            searchScrollComboBox.SelectionChanged += SearchComboBox_SelectionChangedAsync;

            searchComboBox.InitedEvent += SearchComboBox_InitedEvent;
            searchScrollComboBox.InitedEvent += SearchScrollComboBox_InitedEvent;

            ExchangEditListBox.AddDoubleClick += ListBox_MouseDoubleClick;
            PhraseEditListBox.AddDoubleClick += ListBox_MouseDoubleClick;
            SentenceEditListBox.AddDoubleClick += ListBox_MouseDoubleClick;
            SynonymsEditListBox.ADDItem += SynonymsEditListBox_ADDItem;

            // Each MoveAction takes the item at i1 out and inserts it at i2, where i2 counts
            // positions after the removal. For [a, b, c], moving 0 to 2 gives [b, c, a].
            ExchangEditListBox.MoveAction = (i1, i2) =>
            {
                var tmp = CurrentECDict.Exchange[i1];
                CurrentECDict.Exchange.Remove(tmp);
                CurrentECDict.Exchange.Insert(i2, tmp);
            };
            PhraseEditListBox.MoveAction = (i1, i2) =>
            {
                var phrase = CurrentECDict.Phrase[i1];
                CurrentECDict.Phrase.Remove(phrase);
                CurrentECDict.Phrase.Insert(i2, phrase);
            };
            SentenceEditListBox.MoveAction = (i1, i2) =>
            {
                var sentence = CurrentECDict.Sentence[i1];
                CurrentECDict.Sentence.Remove(sentence);
                CurrentECDict.Sentence.Insert(i2, sentence);
            };
            SynonymsEditListBox.MoveAction = (i1, i2) =>
            {
                var synonyms = CurrentECDict.Synonyms[i1];
                CurrentECDict.Synonyms.Remove(synonyms);
                CurrentECDict.Synonyms.Insert(i2, synonyms);
            };

            this.delimitBorder.SizeChanged += delimitBorder_SizeChanged;
            this.viewbox.SizeChanged += Viewbox_SizeChanged;
            WordScrollViewr.MouseMove += WordScrollViewr_MouseMove;
            WordScrollViewr.PreviewMouseLeftButtonDown += WordScrollViewr_PreviewMouseLeftButtonDown;
            TouchDown += ECDictControl_TouchDown;
            Table_List.SelectionChanged += Table_List_SelectionChanged;
            Table_List.PreviewMouseRightButtonDown += Table_List_PreviewMouseRightButtonDown;

            this.PreviewKeyDown += ECDictControl_PreviewKeyDown;
            // With a 100 ms interval and a restart on every change, the search runs 100 ms after
            // the last keystroke rather than once per character.
            textChangedTimer.Tick += TextChangedTimer_Tick;
            textChangedTimer.Interval = TimeSpan.FromMilliseconds(100);

            // When the synonyms list becomes visible, two things happen after one second. In the
            // window host, stylus plug-ins are switched off from the delay's continuation. Then,
            // on the dispatcher, each speaker button in the list is wired to speak the item at its
            // own index.
            SynonymsListBox.IsVisibleChanged += (ss, ee) =>
            {
                if (IsInECDictWindow && ee.NewValue is bool && (bool)ee.NewValue == true)
                {
                    Task.Delay(1000).ContinueWith(t =>
                    {
                        DisableSylusPlugInFrameworkElementHelper.DisableAllSylusPlugInFrameworkElementInContent(ss as ListBox);
                    });
                }

                if (ee.NewValue is bool && (bool)ee.NewValue == true)
                {
                    Task.Delay(1000).ContinueWith(t =>
                    {
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {

                            // The items are copied into a list so that a button's index among the
                            // found buttons selects the item to speak. This relies on the buttons
                            // being found in the same order as ItemsSource.
                            List<object> items = new List<object>();
                            foreach (var item in SynonymsListBox.ItemsSource)
                            {
                                items.Add(item);
                            }
                            List<StylusPlugInButton> btns = ControlsTool.GetChildObjects<StylusPlugInButton>(SynonymsListBox);
                            foreach (var item in btns)
                            {
                                item.InvokeAction = () =>
                                {
                                    var ecdict = items[btns.IndexOf(item)];

                                    SpeechCommand.Execute(ecdict);
                                };
                            }
                        }));
                    });
                }
            };
        }

        /// <summary>
        /// DoEvents pushes a nested dispatcher frame that ends when a Background-priority callback
        /// runs. Because that priority is lower than layout, render and input, all pending work of
        /// those kinds is processed first. SearchWord calls it at the end so the new entry is laid
        /// out before it returns.
        /// </summary>
        public void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private object ExitFrame(object state)
        {
            ((DispatcherFrame)state).Continue = false;
            return null;
        }

        /// <summary>
        /// These subscriptions wait for InitedEvent because PART_EditableTextBox exists only after
        /// the combo box template has been applied.
        /// </summary>
        private void SearchScrollComboBox_InitedEvent()
        {
            searchScrollComboBox.PART_EditableTextBox.GotFocus += new RoutedEventHandler(SearchScrollComboBox_GotFocus);
            searchScrollComboBox.PART_EditableTextBox.SelectionChanged += PART_EditableTextBox_SelectionChanged;
            searchScrollComboBox.PART_EditableTextBox.PreviewMouseDown += PART_EditableTextBox_PreviewMouseDown;

        }

        /// <summary>
        /// Pressing in the scroll box's text area shows the soft keyboard and reopens the
        /// suggestion popup when suggestions exist. HasText becomes false while the user edits.
        /// </summary>
        private void PART_EditableTextBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is TextBox)
            {
                SoftKeyboard.Visibility = Visibility.Visible;
                if (Words.Count > 0 && !searchScrollComboBox.IsShowPopup)
                {
                    searchScrollComboBox.IsShowPopup = true;
                }
                HasText = false;
            }
        }

        /// <summary>
        /// This applies the same keyboard and popup behaviour to caret and selection changes, so
        /// moving the caret counts as editing.
        /// </summary>
        private void PART_EditableTextBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox)
            {
                SoftKeyboard.Visibility = Visibility.Visible;
                if (Words.Count > 0 && !searchScrollComboBox.IsShowPopup)
                {
                    searchScrollComboBox.IsShowPopup = true;
                }
                HasText = false;
            }
        }

        private void SearchComboBox_InitedEvent()
        {
            searchComboBox.PART_EditableTextBox.GotFocus += new RoutedEventHandler(SearchComboBox_GotFocus);
            searchComboBox.PART_EditableTextBox.PreviewMouseDown += PART_EditableTextBox_PreviewMouseDown1;
        }

        /// <summary>
        /// The plain combo box opens its own drop-down instead of a popup and shows no soft
        /// keyboard.
        /// </summary>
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
        /// The timer is stopped first so that each burst of typing fires only one tick. The search
        /// runs with verification, so text that has not changed since the last search is ignored.
        /// </summary>
        private void TextChangedTimer_Tick(object sender, EventArgs e)
        {
            textChangedTimer.Stop();
            SearchComboBox(textChangedCombox, true);
        }

        bool isSelectionChanged = false;
        ComboBox textChangedCombox;
        /// <summary>
        /// While isSelectionChanged is set, the next text change is consumed without restarting the
        /// timer. Otherwise, the combo box that changed is remembered for the tick.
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
        /// While the searchComboBox drop-down is open, keys are forwarded to the search-box handler
        /// so that Enter searches, and the drop-down is then closed. This handler tunnels before
        /// the combo box's own, so marking Enter as handled here keeps the combo box handler from
        /// searching a second time.
        /// </summary>
        private void ECDictControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (searchComboBox != null && searchComboBox.IsDropDownOpen)
            {
                SearchComboBox_PreviewKeyDown(searchComboBox, e);
                searchComboBox.IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// The background loop sleeps 200 ms, raises TabChangedEvent on the UI thread with the
        /// isLocalSet value, and then clears the flag. isLocalSet is reset afterwards, so only the
        /// tab change that follows SetInfo reports true.
        /// </summary>
        private void Table_List_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            isTabChanged = true;
            ShowPhoneticGrid(sender as ListBox);
            Task.Run(() =>
            {
                while (isTabChanged)
                {
                    Thread.Sleep(200);
                    this.Dispatcher.Invoke(() =>
                    {
                        TabChangedEvent?.Invoke(isLocalSet);
                    });
                    isTabChanged = false;
                }
                isLocalSet = false;
            });
        }

        /// <summary>
        /// Tab indexes map to content as follows: 0 is phonetic and translation, 1 is word forms, 2
        /// is phrases, 3 is sentences and 4 is synonyms. The empty placeholder appears only in
        /// Preview mode and only when the selected tab has nothing to show. Index -1 or any other
        /// index leaves isEmply false and hides the placeholder. A null CurrentECDict counts as
        /// empty for every tab.
        /// </summary>
        public void ShowPhoneticGrid(ListBox listBox)
        {
            var selectIndex = listBox.SelectedIndex;
            bool isEmply = false;

            switch (selectIndex)
            {
                case 0:
                    isEmply = string.IsNullOrEmpty(CurrentECDict?.ShowPhonetic) &&
                        string.IsNullOrEmpty(CurrentECDict?.ShowTranslation);
                    break;
                case 1:
                    AdaptSize(ExchangListBox);
                    isEmply = CurrentECDict?.Exchange == null || CurrentECDict?.Exchange.Count == 0;
                    break;
                case 2:
                    AdaptSize(PhraseListBox);
                    isEmply = CurrentECDict?.Phrase == null || CurrentECDict?.Phrase.Count == 0;
                    break;
                case 3:
                    AdaptSize(SentenceListBox);
                    isEmply = CurrentECDict?.Sentence == null || CurrentECDict?.Sentence.Count == 0;
                    break;
                case 4:
                    isEmply = CurrentECDict?.Synonyms == null || CurrentECDict?.Synonyms.Count == 0;
                    break;
                default:
                    break;
            }
            PhoneticGrid.Visibility = isEmply && Mode.Equals(ECDictMode.Preview) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void AdaptSize(ListBox listBox)
        {
        }

        /// <summary>
        /// Marking boundary feedback as handled stops the hosting window from shifting when a touch
        /// scroll reaches the end of its range.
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
        /// _clickPoint is the last pointer position seen during a drag, in the scroll viewer's own
        /// coordinates.
        /// </summary>
        Point _clickPoint = new Point(0, 0);
        private void WordScrollViewr_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _clickPoint = e.GetPosition((IInputElement)sender);
        }

        private void WordScrollViewr_MouseMove(object sender, MouseEventArgs e)
        {
            // The offset is measured from the previous mouse position, so each move scrolls by the
            // distance moved since the last event.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (e.Handled)
                    return;

                IInputElement element = (IInputElement)sender;
                Point current = e.MouseDevice.GetPosition(element);

                // If the previous Y was 100 and the current Y is 80, changeY is 20 and the offset
                // grows by 20. Dragging upward therefore scrolls the content up, like a finger
                // pushing it.
                double changeY = _clickPoint.Y - current.Y;
                WordScrollViewr.ScrollToVerticalOffset(WordScrollViewr.VerticalOffset + changeY);
                _clickPoint = current;
            }
        }

        /// <summary>
        /// A click on the tabs takes focus away from the search box and hides its popup and the
        /// soft keyboard.
        /// </summary>
        private void Table_List_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Table_List.Focus();

            searchScrollComboBox.IsShowPopup = false;
            SoftKeyboard.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// This toggles between each mode and its packed-up counterpart. Default and Play have no
        /// counterpart and are left unchanged.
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
            }
        }

        /// <summary>
        /// The drop-down opens only when there are suggestions to show.
        /// </summary>
        private void searchComboBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (Words == null || Words.Count == 0)
                searchComboBox.IsDropDownOpen = false;
            else
                searchComboBox.IsDropDownOpen = true;
        }

        private void SearchScrollComboBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// This acts only on the scroll combo box. It empties the text, clears the current
        /// suggestion list in place, hides the popup and keeps the soft keyboard visible for new
        /// input.
        /// </summary>
        private void SubtractText(ComboBox comboBox)
        {
            var control = comboBox as EnglishSearchScrollComboBox;
            if (control != null)
            {
                comboBox.Text = "";
                Words.Clear();
                control.IsShowPopup = false;
                SoftKeyboard.Visibility = Visibility.Visible;
                HasText = false;
            }
        }

        /// <summary>
        /// After a mode change, the mode's fixed width is re-applied before anything else and the
        /// flag is cleared. When every value is finite, the viewbox becomes the border size times
        /// ZoomScale; for example, 340 × 200 at 1.5 gives 510 × 300. UpdateSize then adopts that
        /// size.
        /// </summary>
        private void delimitBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (ModeChanged)
            {
                RefreshViewSize();
                ModeChanged = false;
            }
            if (CheckDoubleIsLegal(e.NewSize.Width) && (CheckDoubleIsLegal(e.NewSize.Height) && CheckDoubleIsLegal(ZoomScale)))
            {
                viewbox.Width = e.NewSize.Width * ZoomScale;
                viewbox.Height = e.NewSize.Height * ZoomScale;

                UpdateSize();
            }
        }

        /// <summary>
        /// This returns without doing anything until the border has been laid out with a nonzero
        /// size. It reads the scale the viewbox currently applies before recomputing the viewbox
        /// size from it.
        /// </summary>
        public void UpdateViewbox()
        {
            if (delimitBorder.ActualWidth == 0 || delimitBorder.ActualHeight == 0 || ZoomScale == 0)
            {
                return;
            }
            UpdateZoomScale();
            viewbox.Width = delimitBorder.ActualWidth*ZoomScale;
            viewbox.Height = delimitBorder.ActualHeight*ZoomScale;
            UpdateSize();
        }

        private void Viewbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSize();
        }

        /// <summary>
        /// The control copies the viewbox's actual size into its own Width and Height and reports
        /// it to listeners. Nothing happens before the control has loaded or while the viewbox
        /// width is 0.
        /// </summary>
        private void UpdateSize()
        {
            if(viewbox.Width==System.Double.NaN || !this.IsLoaded || viewbox.Width == 0)
            {
                return;
            }
            this.Width = viewbox.ActualWidth;
            this.Height = viewbox.ActualHeight;
            ECDictSizeChangedEvent?.Invoke(new Size(this.Width, this.Height));
        }

        /// <summary>
        /// The caret is moved to the end of the text after the drop-down closes. The control under
        /// the mouse is then hit-tested so that the click which closed the drop-down still reaches
        /// it as a synthetic MouseDown.
        /// </summary>
        private void SearchScrollComboBox_DropDownClosed(object sender, EventArgs e)
        {
            if (sender is EnglishSearchComboBox)
            {
                var combobox = sender as EnglishSearchComboBox;
                combobox.PART_EditableTextBox.SelectionStart = combobox.Text.Length;
            }
            if (sender is EnglishSearchScrollComboBox)
            {
                var combobox = sender as EnglishSearchScrollComboBox;
                combobox.PART_EditableTextBox.SelectionStart = combobox.Text.Length;
            }
            Point pos = Mouse.GetPosition(this);
            VisualTreeHelper.HitTest(this, FilterCallback, ResultCallback, new PointHitTestParameters(pos));
        }

        /// <summary>
        /// Hit testing visits the topmost visuals first and stops at the first focusable Control.
        /// If that control is a ListBox, the test stops without raising anything; otherwise it
        /// receives a synthetic left MouseDown.
        /// </summary>
        private HitTestFilterBehavior FilterCallback(DependencyObject o)
        {
            var control = o as Control;
            if (control != null && control.Focusable)
            {
                if (!(control is ListBox))
                {
                    MouseButtonEventArgs e = new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left);
                    e.RoutedEvent = Mouse.MouseDownEvent;
                    e.Source = control;
                    control.RaiseEvent(e);
                }
                return HitTestFilterBehavior.Stop;
            }

            return HitTestFilterBehavior.Continue;
        }

        /// <summary>
        /// All the work happens in the filter callback, so every result is simply passed over.
        /// </summary>
        private HitTestResultBehavior ResultCallback(HitTestResult r)
        {
            return HitTestResultBehavior.Continue;
        }

        /// <summary>
        /// value is the item's index in any form whose ToString parses as an int. name selects the
        /// collection to remove it from. A null value is ignored, and a non-numeric value or an
        /// index outside the list makes int.Parse or RemoveAt throw.
        /// </summary>
        private void DeleteCommand(string name, object value)
        {
            if (value == null)
            {
                return;
            }
            int tmp = int.Parse(value.ToString());
            switch (name)
            {
                case nameof(ExchangEditListBox):
                    CurrentECDict.Exchange.RemoveAt(tmp);
                    break;
                case nameof(PhraseEditListBox):
                    CurrentECDict.Phrase.RemoveAt(tmp);
                    break;
                case nameof(SentenceEditListBox):
                    CurrentECDict.Sentence.RemoveAt(tmp);
                    break;
                case nameof(SynonymsEditListBox):
                    CurrentECDict.Synonyms.RemoveAt(tmp);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only ECDict arguments are spoken. Any utterance in progress is cancelled first so that
        /// the new word interrupts it. SpeakAsync returns at once, and when speech is null nothing
        /// happens.
        /// </summary>
        private void Speech(object e)
        {
            var tmp = e as ECDict;
            if (tmp == null)
            {
                return;
            }
            if (speech?.State == SynthesizerState.Speaking)
            {
                speech?.SpeakAsyncCancelAll();
            }
            if (isZira)
            {
                speech?.SelectVoice(currentVoice);
            }
            speech?.SpeakAsync(tmp.Word);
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
        /// CancelClick is raised before the parent window, if there is one, is closed. When no
        /// Window is an ancestor, only the event is raised.
        /// </summary>
        public void Close()
        {
            this.RaiseEvent(new RoutedEventArgs(CancelClickEvent, this));
            var window = TreeHelper.TryFindParent<Window>(this);
            if (window != null)
            {
                window.Close();
            }
        }

        /// <summary>
        /// The text is emptied and a verified search runs. If lastText held a word, the empty-text
        /// branch resets the suggestions and closes the drop-down; if lastText was already empty,
        /// the search returns at once.
        /// </summary>
        public void ClearComboBox(ComboBox comboBox)
        {
            comboBox.Text = "";
            SearchComboBox(comboBox, true);
        }

        string lastText = "";
        bool searchEnterDown = false;
        bool isSearching = false;
        /// <summary>
        /// lastText holds the text of the previous call, so with verification, repeated text is
        /// skipped. Because &amp;&amp; binds tighter than ||, a pending searchEnterDown always
        /// skips one call and is cleared; this absorbs the text change caused when a full lookup
        /// writes the word back. Text that becomes empty during a search is put back. Empty text or
        /// a missing accessor clears the suggestions and closes the popups.
        /// </summary>
        public void SearchComboBox(ComboBox comboBox, bool verfity = true)
        {
            if (InitInfoNotNull)
            {
                InitInfoNotNull = false;
                return;
            }
            var cachText = lastText;
            lastText = comboBox.Text;
            if (verfity && lastText.Equals(cachText) || searchEnterDown)
            { //文字未有改变 避免了在搜索单词赋值时触发该方法，导致重新搜索
                searchEnterDown = false;
                return;
            }
            if (string.IsNullOrEmpty(lastText) && isSearching)
            {
                comboBox.Text = cachText;
                SetSelectionStart(comboBox, cachText.Length);
                return;
            }
            if (string.IsNullOrEmpty(lastText) || bLLECDict == null)
            {
                HasText = false;
                Words = new List<ECDict>();
                comboBox.IsDropDownOpen = false;
                if (comboBox is EnglishSearchScrollComboBox)
                    (comboBox as EnglishSearchScrollComboBox).IsShowPopup = false;
                return;
            }
            // isSearching brackets the synchronous suggestion query.
            // SearchComboBox_SelectionChangedAsync checks it to ignore selection changes caused by
            // the refreshed Words list.
            isSearching = true;
            SearchWord(lastText, comboBox);
            isSearching = false;
        }

        /// <summary>
        /// 光标相对字符串开始处的位置
        /// </summary>
        /// <param name="comboBox"></param>
        /// <returns></returns>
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
            if (comboBox is EnglishSearchComboBox)
            {
                return (comboBox as EnglishSearchComboBox).PART_EditableTextBox.SelectedText;
            }
            else
            {
                return (comboBox as EnglishSearchScrollComboBox).PART_EditableTextBox.SelectedText;
            }
        }

        /// <summary>
        /// This places the caret and collapses the selection to zero length. Combo boxes of any
        /// other type are left alone.
        /// </summary>
        private void SetSelectionStart(ComboBox comboBox, int start)
        {
            if (comboBox is EnglishSearchComboBox)
            {
                var combo = comboBox as EnglishSearchComboBox;
                combo.PART_EditableTextBox.SelectionStart = start;
                combo.PART_EditableTextBox.SelectionLength = 0;
            }
            else if (comboBox is EnglishSearchScrollComboBox)
            {
                var combo = comboBox as EnglishSearchScrollComboBox;
                combo.PART_EditableTextBox.SelectionStart = start;
                combo.PART_EditableTextBox.SelectionLength = 0;
            }
        }

        int start = 0;//临时保存光标位置，用于中文输入法搜索单词后光标位置以及单词修正
        /// <summary>
        /// This fetches up to 10 similar words starting at offset 0. The caret is saved and, for
        /// the plain combo box, restored after the drop-down opens, so opening it does not disturb
        /// where typing left the caret. The popup opens only when results exist and the search was
        /// not started by Enter. Callers only reach this with a non-null accessor.
        /// </summary>
        public void SearchWord(string text, ComboBox comboBox)
        {
            if (string.IsNullOrEmpty(lastText)) //搜索的字符串为空
                return;
            Words = bLLECDict.FindListLikeWord(text, 0, 10);
            if (string.IsNullOrEmpty(lastText))
            {
                Words = new List<ECDict>();
                return;
            }
            start = GetSelectionStart(comboBox);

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

        bool isZira = false;
        public String currentVoice;
        /// <summary>
        /// The button to speak is taken from the CommandParameter of the touched button.
        /// </summary>
        private void Speech_TouchDown(object sender, TouchEventArgs e)
        {
            Speech((sender as Button).CommandParameter);
        }

        /// <summary>
        /// On focus, the caret goes to the end of the existing text so that typing appends to it.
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

        /// <summary>
        /// A double-click adds a blank item of the matching type to the collection selected by the
        /// list box's Name. Synonyms are added instead through ADDItem, which supplies an entry
        /// that has already been looked up.
        /// </summary>
        private void ListBox_MouseDoubleClick(object sender, EventArgs e)
        {
            EnglishEditListBox control = sender as EnglishEditListBox;
            if (control == null || CurrentECDict == null)
            {
                return;
            }
            switch (control.Name)
            {
                case nameof(ExchangEditListBox):
                    CurrentECDict.Exchange.Add(new GeneralBean());
                    break;
                case nameof(PhraseEditListBox):
                    CurrentECDict.Phrase.Add(new ECDict());
                    break;
                case nameof(SentenceEditListBox):
                    CurrentECDict.Sentence.Add(new Example());
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The routed event arguments are expected to be ADDItemMessages carrying the entry to
        /// append.
        /// </summary>
        private void SynonymsEditListBox_ADDItem(object sender, RoutedEventArgs e)
        {
            var msg = e as SynonymsEditListBox.ADDItemMessages;
            CurrentECDict.Synonyms.Add(msg.eCDict);
        }

        /// <summary>
        /// When the combo box text matches lastText and the inner text box has the same text, the
        /// typed characters are inserted at the caret here. For example, "ap" with the caret at 2
        /// and input "p" becomes "app" with the caret at 3. Otherwise the text box's text is
        /// adopted. A search then runs immediately, and the event is marked handled so the default
        /// insertion does not add the characters twice.
        /// </summary>
        private void SearchComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var vt = e.OriginalSource as TextBox;
            if (vt == null)
                return;
            string inputText = vt.Text;

            var combox = sender as ComboBox;
            int start = GetSelectionStart(combox);
            if (combox.Text.Equals(lastText))
            {
                if (inputText.Equals(combox.Text))
                {
                    combox.Text = combox.Text.Insert(start, e.Text);
                    SetSelectionStart(combox, start + e.Text.Length);
                }
                else
                {
                    combox.Text = inputText;
                    SetSelectionStart(combox, start);
                }
            }
            SearchComboBox(sender as ComboBox);
            e.Handled = true;
        }

        /// <summary>
        /// Any other key clears searchEnterDown. Enter sets it so that the text change caused by
        /// SearchWord writing the word back is not searched again. It then starts the full lookup
        /// without awaiting it, so this handler returns at the lookup's first await.
        /// </summary>
        private void SearchComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            searchEnterDown = false;
            if (e.Key == Key.Return)
            {
                searchEnterDown = true;
                SearchWord(sender as ComboBox);
                e.Handled = true;
            }
        }

        private void SearchComboBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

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

        public async Task SearchWord(ComboBox combobox)
        {
            if (combobox == null)
            {
                return;
            }
            string text = combobox.Text.Trim();
            try
            {
                if (string.IsNullOrEmpty(text))
                    return;
                CurrentECDict = await bLLECDict.FindValue("Word", text);

                if (CurrentECDict == null)
                {
                    CurrentECDict = new ECDict { Word = text };
                    EmptyText.Text = $"未搜索到匹配单词";
                    PhoneticText.Text = $"未搜索到匹配单词";
                    EmptyGrid.Visibility = Visibility.Visible;
                    GenerateBtn.IsEnabled = false;
                }
                else
                {
                    if (Mode != ECDictMode.Play && Mode != ECDictMode.Preview)
                    {
                        EmptyText.Text = $"无匹配内容，可在单词卡中编辑添加";
                        PhoneticText.Text = $"无匹配内容，可在单词卡中编辑添加";
                    }
                    else
                    {
                        EmptyText.Text = $"无匹配内容";
                        PhoneticText.Text = $"无匹配内容";
                    }
                    EmptyGrid.Visibility = Visibility.Collapsed;
                    GenerateBtn.IsEnabled = true;
                    if (CurrentECDict.Phrase.Count < 1)
                        CurrentECDict.Phrase = new ObservableCollection<ECDict>(await bLLECDict.FindPhraseLikeWord(text, 0, 20));
                    if (CurrentECDict.Synonym.Count > 0)
                        CurrentECDict.Synonyms = new ObservableCollection<ECDict>(await bLLECDict.FindAllByWords(CurrentECDict.Synonym));
                }
                // Setting -1 and then 0 forces a SelectionChanged even when tab 0 was already
                // selected. ShowPhoneticGrid and TabChangedEvent therefore run again for the new
                // entry.
                Table_List.SelectedIndex = -1;
                Table_List.SelectedIndex = 0;
                SoftKeyboard.Visibility = Visibility.Collapsed;
                HasText = true;

                // Writing the trimmed text back starts the 100 ms text-change timer. By the time
                // it fires, the finally block has set searchEnterDown, so that debounced search is
                // skipped.
                combobox.Text = text;
            }
            catch (Exception ex)
            {
                log.Error(ex.StackTrace);
            }
            finally
            {
                searchEnterDown = true;
                // The suggestion query is posted from a pool thread back onto the dispatcher, so
                // it still runs on the UI thread, and the task is not awaited.
                var task = Task.Run(() =>
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        Words = bLLECDict.FindListLikeWord(text, 0, 10);
                    });
                });
                var combobox1 = combobox as EnglishSearchComboBox;
                if (combobox1 != null)
                {
                    // Focus moves to the next element so that the text box stops editing and the
                    // soft keyboard logic sees no active input. The drop-downs are then closed.
                    combobox1.PART_EditableTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    combobox1.IsDropDownOpen = false;
                }
                var combobox2 = combobox as EnglishSearchScrollComboBox;
                if (combobox2 != null)
                {
                    combobox2.IsShowPopup = false;
                    combobox2.PART_EditableTextBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                    combobox2.IsDropDownOpen = false;
                }
                Table_List.SelectedIndex = 0;
                SoftKeyboard.Visibility = Visibility.Collapsed;
                HasText = true;
                if (IsInECDictWindow)
                {
                    DisableSylusPlugInFrameworkElementHelper.DisableAllSylusPlugInFrameworkElementInContent(this);
                }
                // DoEvents runs pending layout and rendering so that the new entry is drawn before
                // the handler returns.
                DoEvents();

            }

        }

        /// <summary>
        /// lastText is set before the text so that the debounced search started by the text change
        /// sees unchanged text and skips itself. Null selections, and selections made while
        /// suggestions are being refreshed, are ignored.
        /// </summary>
        private void SearchComboBox_SelectionChangedAsync(object sender, SelectionChangedEventArgs e)
        {
            e.Handled = true;
            var combobox = sender as ComboBox;
            var ecdict = combobox.SelectedItem as ECDict;
            if (ecdict == null || isSearching)
            {
                return;
            }
            lastText = ecdict.Word;
            combobox.Text = ecdict.Word;
            SearchWord(sender as ComboBox);
        }

        /// <summary>
        /// This is the lookup used when loading from a word, without a search box. Like SearchWord,
        /// it fills phrases and synonyms. It then writes the word into both search boxes,
        /// re-applies the mode width, and starts CreateElementScreenshot, whose PNG is written
        /// after 500 ms while its JSON result is not used here.
        /// </summary>
        private async void GetECDictDetail(string Word)
        {
            CurrentECDict = await bLLECDict.FindValue("Word", Word);
            if (CurrentECDict == null)
            {
                CurrentECDict = new ECDict { Word = Word };
                EmptyGrid.Visibility = Visibility.Visible;
                GenerateBtn.IsEnabled = false;
            }
            else
            {
                EmptyGrid.Visibility = Visibility.Collapsed;
                GenerateBtn.IsEnabled = true;
                if (CurrentECDict.Phrase.Count < 1)
                    CurrentECDict.Phrase = new ObservableCollection<ECDict>(await bLLECDict.FindPhraseLikeWord(Word, 0, 20));
                if (CurrentECDict.Synonym.Count > 0)
                    CurrentECDict.Synonyms = new ObservableCollection<ECDict>(await bLLECDict.FindAllByWords(CurrentECDict.Synonym));
            }
            HasText = true;
            searchComboBox.Text = Word;
            searchScrollComboBox.Text = Word;
            SoftKeyboard.Visibility = Visibility.Collapsed;
            Table_List.SelectedIndex = 0;
            RefreshViewSize();
            CreateElementScreenshot();
        }

        private void CharacterControl_Unloaded(object sender, EventArgs e)
        {
            IsPopupOpen = false;
        }

        private void Speech_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Speech(CurrentECDict);
        }

        public List<ECDict> Words
        {
            get { return (List<ECDict>)GetValue(WordsProperty); }
            set { SetValue(WordsProperty, value); }
        }

        private static void OnWordsChanges(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public string DbAddress
        {
            get { return (string)GetValue(DbAddressProperty); }
            set { SetValue(DbAddressProperty, value); }
        }

        /// <summary>
        /// A path to a file that does not exist clears the accessor here and in
        /// SynonymsEditListBox. Otherwise a new accessor is built from the connection string and
        /// shared with SynonymsEditListBox so that it can look up entries, and then any deferred
        /// constructor word is loaded.
        /// </summary>
        private static void OnDbAddressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WordControl control = d as WordControl;
            var address = e.NewValue.ToString();
          
            if (!File.Exists(address))
            { 
                control.bLLECDict = null;
                control.SynonymsEditListBox.bLLECDict = null;
                return;
            }


            control.bLLECDict = new BLLECDict($"data source={address};version=3;");
            control.SynonymsEditListBox.bLLECDict = control.bLLECDict;
            control.InitECDictInfo();
        }

        public ECDict CurrentECDict
        {
            get { return (ECDict)GetValue(CurrentECDictProperty); }
            set { SetValue(CurrentECDictProperty, value); }
        }

        public ECDictControl.ECDictMode Mode
        {
            get { return (ECDictControl.ECDictMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public bool ModeChanged = false;
        /// <summary>
        /// ModeChanged tells the next delimitBorder size change to re-apply the mode width first.
        /// The restyle runs before RefreshViewSize so that the new fonts and sizes are in place
        /// when the width changes.
        /// </summary>
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WordControl control = d as WordControl;
            if (control == null)
                return;
            control.ModeChanged = true;
            control.IsPopupOpen = control.Mode.Equals(ECDictMode.Editing) || control.Mode.Equals(ECDictMode.EditingPackUp);
            control.ChangeViewStyle();
            control.RefreshViewSize();
        }

        /// <summary>
        /// This creates a one-shot timer at Render priority that runs the action on the dispatcher
        /// thread after timeSpan seconds; for example, 1.5 means about 1500 ms. The timer stops
        /// itself before invoking the action.
        /// </summary>
        public static void DelayExecute(double timeSpan, Action action)
        {
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render);
            timer.Interval = TimeSpan.FromSeconds(timeSpan);
            timer.Tick += (sender, args) =>
            {
                timer.Stop();
                action.Invoke();
            };
            timer.Start();
        }

        private double InitModeWidth = 0;

        /// <summary>
        /// The soft keyboard is visible only in Play mode. Default and Play get fixed widths of 340
        /// and 640, and the other modes keep whatever width the border already has. A width change
        /// raises delimitBorder_SizeChanged, which rescales the viewbox.
        /// </summary>
        public void RefreshViewSize()
        {
            if (Mode == ECDictMode.Play)
            {
                SoftKeyboard.Visibility = Visibility.Visible;
            }
            else
            {
                SoftKeyboard.Visibility = Visibility.Collapsed;
            }
            if (Mode.Equals(ECDictMode.Default))
            {
                delimitBorder.Width = 340;
                InitModeWidth = 340;
            }
            if (Mode.Equals(ECDictMode.Play))
            {
                delimitBorder.Width = 640;
                InitModeWidth = 640;
            }
        }


        /// <summary>
        /// Play gets the largest sizes. Preview shares Play's large list fonts but keeps the
        /// smaller 16 phonetic size and 64 image size. The editing modes get small fonts and no tab
        /// margins.
        /// </summary>
        private void ChangeViewStyle()
        {
            Preview_ShowPhonetic.FontSize = Mode.Equals(ECDictMode.Play) ? 32 : 16;
            bool largeFontFlag = Mode.Equals(ECDictMode.Play) || Mode.Equals(ECDictMode.Preview);
            Preview_ShowTranslation.FontSize = largeFontFlag ? 36 : 14;
            ControlsHelper.SetFontSize1(ExchangListBox, largeFontFlag ? 36 : 14);
            ControlsHelper.SetFontSize2(ExchangListBox, largeFontFlag ? 36 : 14);
            ControlsHelper.SetFontSize1(PhraseListBox, largeFontFlag ? 36 : 14);
            ControlsHelper.SetFontSize2(PhraseListBox, largeFontFlag ? 36 : 14);
            ControlsHelper.SetFontSize1(SentenceListBox, largeFontFlag ? 36 : 14);
            ControlsHelper.SetFontSize2(SentenceListBox, largeFontFlag ? 36 : 14);
            ControlsHelper.SetFontSize1(SynonymsListBox, largeFontFlag ? 48 : 16);
            ControlsHelper.SetFontSize2(SynonymsListBox, largeFontFlag ? 36 : 16);
            ControlsHelper.SetFontSize3(SynonymsListBox, largeFontFlag ? 36 : 14);

            PreviewGrid.Height = Mode.Equals(ECDictMode.Play) ? 207 : 147;
            EmptyImage.Height = Mode.Equals(ECDictMode.Play) ? 96 : 64;
            EmptyImage.Width = Mode.Equals(ECDictMode.Play) ? 96 : 64;
            EmptyImage.Margin = new Thickness(0, Mode.Equals(ECDictMode.Play) ? 70 : 39, 0, 0);
            EmptyText.FontSize = Mode.Equals(ECDictMode.Play) ? 14 : 12;

            PhoneticImage.Height = Mode.Equals(ECDictMode.Play) ? 96 : 64;
            PhoneticImage.Width = Mode.Equals(ECDictMode.Play) ? 96 : 64;
            PhoneticImage.Margin = new Thickness(0, Mode.Equals(ECDictMode.Play) ? 41 : 29, 0, 0);
            PhoneticText.FontSize = largeFontFlag ? 14 : 12;
            Table_List.Margin = Mode.Equals(ECDictMode.Preview) || Mode.Equals(ECDictMode.Play) ? new Thickness(16, 0, 16, 0.4) : new Thickness(0);
            Table_List.Padding = Mode.Equals(ECDictMode.Preview) || Mode.Equals(ECDictMode.Play) ? new Thickness(16, 0, 16, 0) : new Thickness(0, 0, 0, 0.4);

            if (Mode != ECDictMode.Play && Mode != ECDictMode.Preview)
            {
                EmptyText.Text = $"无匹配内容，可在单词卡中编辑添加";
                PhoneticText.Text = $"无匹配内容，可在单词卡中编辑添加";
            }
            else
            {
                EmptyText.Text = $"无匹配内容";
                PhoneticText.Text = $"无匹配内容";
            }
            // A NaN height and width let PreviewGrid size itself to its content.
            PreviewGrid.Height = Double.NaN;
            PreviewGrid.Width = Double.NaN;

            // Every ScrollBar in the visual tree is restyled. Width is 20, and the corner radius
            // is 10 in Play and 6 otherwise. Hover and pressed brushes are a clone of Border.03 in
            // Play and Preview, and of Border.02 otherwise; each pass makes one clone that all the
            // bars share.
            var listboxs = this.FindVisualChild<ScrollBar>(this);
            CornerRadius cr = new CornerRadius(6);
            Brush brush = border2Brush.Clone();
            if (Mode == ECDictMode.Play || Mode == ECDictMode.Preview)
            {
                if (Mode == ECDictMode.Play)
                    cr = new CornerRadius(10);
                brush = border3Brush.Clone();

                ControlsHelper.SetFontSize4(SentenceListBox, 14);
            }
            else
            {
                ControlsHelper.SetFontSize4(SentenceListBox, 10);
            }
            foreach (var listbox in listboxs)
            {
                listbox.Width = 20;
                ControlsHelper.SetCornerRadius(listbox, cr);
                ControlsHelper.SetHoverBackgroundBrush(listbox, brush);
                ControlsHelper.SetPressedBackgroundBrush(listbox, brush);
            }
            // The packed-up modes show the down icon and the others show the up icon, which
            // signals the direction PackUpBtn will toggle.
            if (Mode == ECDictMode.EditingPackUp || Mode == ECDictMode.PreviewPackUp)
            {
                ControlsHelper.SetIconfont(PackUpBtn, this.FindResource("icon_down_block") as string);
            }
            else
            {
                ControlsHelper.SetIconfont(PackUpBtn, this.FindResource("icon_up_block") as string);
            }
            // The placeholder's visibility depends on Mode, so it is re-evaluated after every
            // restyle.
            ShowPhoneticGrid(Table_List);
        }

        /// <summary>
        /// This returns the width the header row needs, with margins included. The word and
        /// PackUpBtn are always counted, while the phonetic and speaker parts are counted only when
        /// visible. For example, a word of 100 with margins of 8, plus a button of 24 with margins
        /// of 4, gives 136.
        /// </summary>
        public double GetTopWidth()
        {
            var width = topWord.ActualWidth + topWord.Margin.Left + topWord.Margin.Right;
            if (topPhonetic.Visibility == Visibility.Visible)
            {
                width += topPhonetic.ActualWidth + topPhonetic.Margin.Left + topPhonetic.Margin.Right;
            }
            if (topSpeech.Visibility == Visibility.Visible)
            {
                width += topSpeech.ActualWidth + topSpeech.Margin.Left + topSpeech.Margin.Right;
            }
            width += PackUpBtn.ActualWidth + PackUpBtn.Margin.Left + PackUpBtn.Margin.Right;
            return width;
        }


        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
            set { SetValue(HasTextProperty, value); }
        }

        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }

        #region IBaseAtom
        Point pressPoint;
        /// <summary>
        /// The press point is recorded only for the left button; for any other button it is reset
        /// to (0, 0).
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseDown(e);
            pressPoint = e.LeftButton == MouseButtonState.Pressed ? Mouse.GetPosition(this) : new Point();
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);

        }

        /// <summary>
        /// IsSelected becomes true only when the release happens at exactly the press point and
        /// inside the control's bounds, that is, a click without a drag.
        /// </summary>
        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            Point releasePoint = Mouse.GetPosition(this);
            this.IsSelected = pressPoint.X == releasePoint.X && pressPoint.Y == releasePoint.Y &&
                releasePoint.X >= 0 && releasePoint.X <= ActualWidth && releasePoint.Y >= 0 && releasePoint.Y <= ActualHeight;

        }



        /// <summary>
        /// Await sleeps on a pool thread, so the UI stays responsive. When this is called from the
        /// UI thread, the continuation resumes on the dispatcher, so GenECDictInfo renders on the
        /// UI thread.
        /// </summary>
        public async Task<string> CreateElementScreenshot()
        {
            await Await(500);
            return GenECDictInfo();
        }

        /// <summary>
        /// The control is rendered at 96 DPI into a bitmap whose size is rounded up, for example
        /// 300.2 to 301. It is measured and arranged at its current size first. The PNG is written
        /// to mirror/&lt;Id&gt;.png under Constants.BaseFolder, and the returned JSON carries that
        /// path, the entry, the mode, the selected tab and a new Guid rather than the control's Id.
        /// </summary>
        public string GenECDictInfo()
        {
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)Math.Ceiling(this.RenderSize.Width), (int)Math.Ceiling(this.RenderSize.Height), 96, 96, PixelFormats.Default);
            this.Measure(this.RenderSize);
            this.Arrange(new Rect(this.RenderSize));
            rtb.Render(this);

            PngBitmapEncoder pngImage = new PngBitmapEncoder();
            pngImage.Frames.Add(BitmapFrame.Create(rtb));

            SaveECDictInfo info = new SaveECDictInfo();
            var folder = System.IO.Path.Combine(Constants.BaseFolder, "mirror");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            using (var fileStream = File.Open(System.IO.Path.Combine(folder, this.Id + ".png"), FileMode.OpenOrCreate))
            {
                pngImage.Save(fileStream);
                info.Path = fileStream.Name;
            }
            info.SaveECDict = CurrentECDict;
            info.Mode = Mode;
            info.Id = Guid.NewGuid().ToString();
            info.TabSelectedIndex = Table_List.SelectedIndex;
            return JsonConvert.SerializeObject(info);
        }

        /// <summary>
        /// This is the same rendering as GenECDictInfo, delayed by 1.5 s, with sizes truncated
        /// rather than rounded up. It writes to mirror under Constants.LocalFolder and returns no
        /// description.
        /// </summary>
        private void GenElementBitmap()
        {
            DelayExecute(1.5, () =>
            {
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)RenderSize.Width, (int)RenderSize.Height, 96, 96, PixelFormats.Default);
                Measure(RenderSize);
                Arrange(new Rect(RenderSize));
                rtb.Render(this);

                PngBitmapEncoder pngImage = new PngBitmapEncoder();
                pngImage.Frames.Add(BitmapFrame.Create(rtb));

                SaveECDictInfo info = new SaveECDictInfo();
                var folder = System.IO.Path.Combine(Constants.LocalFolder, "mirror");
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                using (var fileStream = File.Open(System.IO.Path.Combine(folder, Id + ".png"), FileMode.OpenOrCreate))
                {
                    pngImage.Save(fileStream);
                    info.Path = fileStream.Name;
                }
            });
        }

        /// <summary>
        /// Clearing the search box takes the empty-text path, which assigns Words a fresh empty
        /// list before Clear runs on it.
        /// </summary>
        public void ClearSearch()
        {
            Mode = ECDictMode.Default;
            ClearComboBox(searchComboBox);
            HasText = false;
            Words.Clear();
        }

        /// <summary>
        /// The task sleeps on a pool thread, so awaiting it delays without blocking the dispatcher.
        /// </summary>
        public Task Await(int millisecondsTimeout)
        {
            Task task = new Task(() => Thread.Sleep(millisecondsTimeout));
            task.Start();
            return task;
        }

        public ECDict GetWordInfo()
        {
            return CurrentECDict;
        }

        /// <summary>
        /// This snapshot keeps the control's own Id, unlike the JSON from GenECDictInfo.
        /// </summary>
        public SaveECDictInfo GetInfo()
        {
            return new SaveECDictInfo
            {
                SaveECDict = CurrentECDict,
                Mode = Mode,
                Id = Id,
                TabSelectedIndex = Table_List.SelectedIndex
            };
        }

        /// <summary>
        /// Mode is assigned before the tab index so that the tab-change handling sees the restored
        /// mode. isLocalSet makes the following TabChangedEvent report true. If the stored index
        /// equals the current one, no selection change fires and isLocalSet stays set until the
        /// next tab change.
        /// </summary>
        public void SetInfo(SaveECDictInfo info, bool isLocal = true)
        {
            if (info == null) return;
            CurrentECDict = info.SaveECDict;
            isNeedSendToCloud = isLocal;
            Mode = info.Mode;
            Id = info.Id;
            isLocalSet = true;
            HasText = true;
            Table_List.SelectedIndex = info.TabSelectedIndex;
        }

        public string Id { get; set; }

        /// <summary>
        /// The Id is taken from the last JSON-restored info when it has one, and otherwise a new
        /// Guid is generated. Only searchComboBox shows the word.
        /// </summary>
        public void SetECDictData(ECDict eCDict, ECDictMode mode = ECDictMode.Preview)
        {
            if (eCDict == null)
                return;
            CurrentECDict = eCDict;
            searchComboBox.Text = CurrentECDict.Word;
            Id = string.IsNullOrEmpty(info.Id) ? Guid.NewGuid().ToString() : info.Id;
            HasText = true;
            Mode = mode;
            Table_List.SelectedIndex = 0;
        }

        /// <summary>
        /// The scroll box is preferred. The method returns false when neither combo box template
        /// has been applied yet.
        /// </summary>
        public bool FocusText()
        {
            bool isSuccess = true;
            if (searchScrollComboBox.PART_EditableTextBox != null)
                searchScrollComboBox.PART_EditableTextBox.Focus();
            else if (searchComboBox.PART_EditableTextBox != null)
                searchComboBox.PART_EditableTextBox.Focus();
            else isSuccess = false;
            return isSuccess;
        }

        /// <summary>
        /// This returns true for finite values only, which keeps NaN and infinite sizes out of the
        /// viewbox.
        /// </summary>
        bool CheckDoubleIsLegal(double value)
        {
            return !Double.IsNaN(value) && !Double.IsInfinity(value);
        }
        #endregion
        #region CanvasCursor
        public Point _location;

        public Point Location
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

        /// <summary>
        /// Bound is the canvas rectangle at Location with the control's current rendered size.
        /// </summary>
        public Rect Bound
        {
            get
            {
                return new Rect(Location.X, Location.Y, this.ActualWidth, this.ActualHeight);
            }
        }

        public bool IsSelected { get; set; }

        public bool Dirty { get; set; }

        public Matrix ScaleMatrix { get; set; }

        /// <summary>
        /// These capability flags tell the canvas that the card can be resized with its aspect
        /// ratio kept, but cannot be rotated or have its points transformed.
        /// </summary>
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

        public object VisualHelper { get; private set; }

        public Thickness MarginBound
        {
            get
            {
                return new Thickness(0);
            }
        }

        /// <summary>
        /// The nested initialisers set properties on the viewbox and delimitBorder that
        /// InitializeComponent created in the new instance, copying the current actual sizes. The
        /// clone shares the same entry object and always starts in Preview with its own new Id.
        /// </summary>
        public IBaseAtom Clone()
        {
            return new WordControl
            {
                viewbox = { Width = viewbox.ActualWidth, Height = viewbox.ActualHeight },
                delimitBorder = { Width = delimitBorder.ActualWidth, Height = delimitBorder.ActualHeight },
                ZoomScale = ZoomScale,
                CurrentECDict = CurrentECDict,
                DbAddress = DbAddress,
                Mode = ECDictMode.Preview
            };
        }

        /// <summary>
        /// This returns 1 when the point lies inside or on the edge of Bound, and -1 otherwise.
        /// </summary>
        public int HitShape(Point point)
        {
            if (this.Location.X <= point.X && point.X <= this.Location.X + this.ActualWidth
                && this.Location.Y <= point.Y && point.Y <= this.Location.Y + this.ActualHeight)
                return 1;
            return -1;
        }

        bool isMoveToSizeChanged = false;
        /// <summary>
        /// A rectangle with a zero side is ignored. Only the size is applied, to the viewbox; its
        /// SizeChanged handler then resizes the control through UpdateSize. The flag is cleared in
        /// UpdateZoomScale.
        /// </summary>
        public void MoveTo(Rect newRect, int index = 0)
        {
            if (newRect.Height == 0 || newRect.Width == 0)
            {
                return;
            }

            var width1 = newRect.Width;
            var height = newRect.Height;
            isMoveToSizeChanged = true;
            viewbox.Height = height;
            viewbox.Width = width1;

        }

        /// <summary>
        /// The scale is read from the transform on the viewbox's first visual child. A scale whose
        /// X and Y differ by less than 0.1 counts as uniform and uses ScaleX, otherwise ScaleY is
        /// used; for example, 1.25 and 1.3 give 1.25, while 1.0 and 1.5 give 1.5. No child, or no
        /// scale transform, means 1. Exceptions are ignored and the old value is kept.
        /// </summary>
        public void UpdateZoomScale()
        {
            try
            {
                ContainerVisual visual = VisualTreeHelper.GetChild(viewbox, 0) as ContainerVisual;
                if (visual == null)
                {
                    ZoomScale = 1;
                    isMoveToSizeChanged = false;
                    return;
                }
                ScaleTransform transform = visual.Transform as ScaleTransform;
                if (transform != null)
                {
                    if (Math.Abs(transform.ScaleX - transform.ScaleY) < 0.1)
                        ZoomScale = transform.ScaleX;
                    else
                        ZoomScale = transform.ScaleY;
                }
                else
                {
                    ZoomScale = 1;
                }
                isMoveToSizeChanged = false;
            }
            catch (Exception)
            {

            }
        }
        #endregion
        private void ListBox_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
        }
        /// <summary>
        /// The search is depth-first. It does not descend into a match, so a T nested inside
        /// another T is not collected. On an exception, it shows the message and returns null.
        /// </summary>
        private List<T> FindVisualChild<T>(DependencyObject obj) where T : DependencyObject
        {
            try
            {
                List<T> _result = new List<T>();
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if (child != null && child is T)
                    {
                        _result.Add((T)child);
                    }
                    else
                    {
                        List<T> _temp = FindVisualChild<T>(child);
                        if (_temp != null)
                        {
                            _result.AddRange(_temp);
                        }
                    }
                }
                return _result;
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
                return null;
            }
        }

        private void WordScrollViewr_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = false;
        }

        ~WordControl()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        bool disposed = false;
        /// <summary>
        /// The speech synthesizer is released only on an explicit Dispose; the finalizer path skips
        /// it. After the first call, disposed stays true and later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    speech?.Dispose();
                }
            }
            disposed = true;
        }
    }
}
