/*
 * Provides a base control that holds a word list, a current entry, a display mode and popup/text
 * flags, and a synonym list box with a live-search combo box. When Mode changes on an
 * ECDictControl, its popup is opened or closed and its size is refreshed shortly after. In the
 * list box, typed text is put into the combo box by hand, and that starts a search. The search is
 * held back by a timer before the data layer is queried. Picking a result loads the full entry by
 * ID and sends it up in the bubbling ADDItem event. The lastText and isSearching fields link these
 * handlers.
 */
using RG.WPF.English.Model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace RG.WPF.English.Controls
{
    public class BaseControl : UserControl
    {
        // using a DependencyProperty as the backing store for Words.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WordsProperty =
            DependencyProperty.Register("Words", typeof(List<ECDict>), typeof(BaseControl), new PropertyMetadata(new List<ECDict>()));
        public List<ECDict> Words
        {
            get { return (List<ECDict>)GetValue(WordsProperty); }
            set { SetValue(WordsProperty, value); }
        }
        public static readonly DependencyProperty CurrentECDictProperty =
            DependencyProperty.Register("CurrentECDict", typeof(ECDict), typeof(BaseControl), new PropertyMetadata(new ECDict()));
        public ECDict CurrentECDict
        {
            get { return (ECDict)GetValue(CurrentECDictProperty); }
            set { SetValue(CurrentECDictProperty, value); }
        }
        public enum ECDictMode
        {
            Default, Preview, PreviewPackUp, EditingPackUp, Editing, Play
        }
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(ECDictMode), typeof(BaseControl), new PropertyMetadata(ECDictMode.Default, OnModeChanged));
        public ECDictMode Mode
        {
            get { return (ECDictMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }
        /// <summary>
        /// This only acts on an ECDictControl; any other target is ignored. The popup is open only
        /// in Editing or EditingPackUp. The size refresh waits 0.1 s so the new mode's layout can
        /// apply first.
        /// </summary>
        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ECDictControl item))
            {
                return;
            }
            item.IsPopupOpen = item.Mode.Equals(ECDictMode.Editing) || item.Mode.Equals(ECDictMode.EditingPackUp);
            DelayExecute(0.1, () => item.RefreshViewSize());
        }


        /// <summary>
        /// A one-shot delay: each call makes its own timer, stops it on the first tick and runs the
        /// action once on the dispatcher thread. Earlier pending calls are not cancelled.
        /// </summary>
        public static void DelayExecute(double timeSpan, System.Action action)
        {
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Render)
            {
                Interval = System.TimeSpan.FromSeconds(timeSpan)
            };
            timer.Tick += (object sender, System.EventArgs args) =>
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }

        public static readonly DependencyProperty HasTextProperty =
            DependencyProperty.Register("HasText", typeof(bool), typeof(BaseControl), new PropertyMetadata(false));
        public bool HasText
        {
            get { return (bool)GetValue(HasTextProperty); }
            set { SetValue(HasTextProperty, value); }
        }
        public static readonly DependencyProperty IsPopupOpenProperty =
            DependencyProperty.Register("IsPopupOpen", typeof(bool), typeof(BaseControl), new PropertyMetadata(false));
        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }
    }
}
namespace RG.WPF.English.Controls
{
    public class SynonymsEditListBox : RG.WPF.Toolkit.Controls.EnglishEditListBox
    {
        static SynonymsEditListBox()
        {
            // Makes the control look up a default style keyed to this type, so its own template,
            // with the searchComboBox part, is used.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SynonymsEditListBox), new FrameworkPropertyMetadata(typeof(SynonymsEditListBox)));
        }
        public SynonymsEditListBox()
        {
        }
        public static readonly DependencyProperty WordsProperty =
            DependencyProperty.Register("Words", typeof(List<Model.ECDict>), typeof(SynonymsEditListBox), new PropertyMetadata(new List<Model.ECDict>()));
        public List<Model.ECDict> Words
        {
            get { return (List<Model.ECDict>)GetValue(WordsProperty); }
            set { SetValue(WordsProperty, value); }
        }
        private RG.WPF.Toolkit.Controls.EnglishSearchComboBox searchComboBox;
        public RG.WPF.English.BLL.BLLECDict bLLECDict;
        public static readonly RoutedEvent ADDItemEvent =
            EventManager.RegisterRoutedEvent("ADDItem", RoutingStrategy.Bubble, typeof(EventHandler<ADDItemMessages>), typeof(SynonymsEditListBox));
        public event RoutedEventHandler ADDItem
        {
            add { AddHandler(ADDItemEvent, value); }
            remove { RemoveHandler(ADDItemEvent, value); }
        }
        public class ADDItemMessages : RoutedEventArgs
        {
            public ADDItemMessages(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
            public Model.ECDict eCDict { get; set; }
        }
        /// <summary>
        /// Handlers and commands are wired only when the template has a part named searchComboBox
        /// of the expected type.
        /// </summary>
        private void Init()
        {
            searchComboBox = GetTemplateChild("searchComboBox") as RG.WPF.Toolkit.Controls.EnglishSearchComboBox;
            if (searchComboBox != null)
            {
                searchComboBox.SelectionChanged += SearchComboBox_SelectionChanged;
                searchComboBox.ClearCommand = new RG.WPF.Toolkit.Actions.SimpleCommand(null, x => ClearComboBox());
                searchComboBox.SearchCommand = new RG.WPF.Toolkit.Actions.SimpleCommand(null, x => SearchComboBox(searchComboBox, false));
                searchComboBox.PreviewTextInput += SearchComboBox_PreviewTextInput;
                searchComboBox.PreviewKeyDown += SearchComboBox_PreviewKeyDown;
                searchComboBox.PreviewKeyUp += SearchComboBox_PreviewKeyUp;
            }
        }

        /// <summary>
        /// Typed text is put into the combo box text at the caret by hand. Any selected range is
        /// replaced first. The event is then marked handled so the text box does not insert it
        /// again. For example, "cat" with the caret at 1 and "o" typed gives "coat". "cat" with the
        /// "a" selected and "u" typed gives "cut". In both cases the caret goes to 2.
        /// </summary>
        private void SearchComboBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {

            var text = (e.OriginalSource as TextBox).Text;
            if (!(sender is RG.WPF.Toolkit.Controls.EnglishSearchComboBox comboBox))
            {
                return;
            }
            int selectionStart = comboBox.PART_EditableTextBox.SelectionStart;
            int selectionLength = comboBox.PART_EditableTextBox.SelectionLength;
            if (selectionLength == 0)
            {
                comboBox.Text = comboBox.Text.Insert(selectionStart, e.Text);
            }
            else
            {
                var newText = text.Remove(selectionStart, selectionLength).Insert(selectionStart, e.Text);
                comboBox.Text = newText;
            }
            // The caret moves one position past where the insertion started, and the selection is
            // collapsed.
            SetSelectionStart(comboBox, (selectionStart + 1));
            SearchComboBox(sender as ComboBox);
            e.Handled = true;
        }
        private int GetSelectionStart(ComboBox comboBox)
        {
            return (comboBox as RG.WPF.Toolkit.Controls.EnglishSearchComboBox).PART_EditableTextBox.SelectionStart;
        }
        private void SetSelectionStart(ComboBox comboBox, int start)
        {
            var searchBox = (comboBox as RG.WPF.Toolkit.Controls.EnglishSearchComboBox);
            searchBox.PART_EditableTextBox.SelectionStart = start;
            searchBox.PART_EditableTextBox.SelectionLength = 0;
        }
        private void SearchComboBox_TextChange(object sender, RoutedEventArgs e)
        {
            SearchComboBox(sender as ComboBox);
            e.Handled = true;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Init();
        }
        /// <summary>
        /// This backs the combo box's clear command. It empties the text and the result list.
        /// </summary>
        public void ClearComboBox()
        {
            searchComboBox.Text = "";
            Words = new List<Model.ECDict>();
        }
        /// <summary>
        /// With verfity true, a search is skipped when the text matches the last searched text. The
        /// search command passes false to force a search anyway.
        /// </summary>
        public void SearchComboBox(ComboBox comboBox, bool verfity = true)
        {
            SetComboBoxBackgroud(comboBox, string.IsNullOrEmpty(comboBox.Text));
            var lastText = this.lastText;
            this.lastText = comboBox.Text;
            if (verfity)
            {
                if (this.lastText.Equals(lastText))
                {
                    return;
                }
            }
            // An empty text that arrives while isSearching is set is treated as passing: the
            // previous text is put back and the caret goes to its end. Otherwise, empty text
            // clears the results.
            if (string.IsNullOrEmpty(this.lastText))
            {
                if (isSearching)
                {
                    comboBox.Text = lastText;
                    SetSelectionStart(comboBox, lastText.Length);
                    return;
                }
                Words = new List<Model.ECDict>();
                comboBox.IsDropDownOpen = false;
                return;
            }
            if (bLLECDict == null)
            {
                Words = new List<Model.ECDict>();
                comboBox.IsDropDownOpen = false;
                return;
            }
            // The selection is cleared while isSearching is true, so SelectionChanged ignores it.
            // The caret is saved first and put back after focusing, so the user's typing position
            // holds.
            isSearching = true;
            start = GetSelectionStart(comboBox);
            comboBox.SelectedIndex = -1;
            comboBox.SelectedItem = null;
            comboBox.SelectedValue = null;
            comboBox.IsDropDownOpen = true;
            (comboBox as RG.WPF.Toolkit.Controls.EnglishSearchComboBox).PART_EditableTextBox.Focus();
            (comboBox as RG.WPF.Toolkit.Controls.EnglishSearchComboBox).PART_EditableTextBox.SelectionStart = start;
            (comboBox as RG.WPF.Toolkit.Controls.EnglishSearchComboBox).PART_EditableTextBox.SelectionLength = 0;
            SearchWord(this.lastText);
            // SearchWord only starts a timer and returns, so isSearching covers just this
            // synchronous part, not the query itself.
            isSearching = false;
        }
        private void SearchComboBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter is swallowed so it does not commit or select anything in the combo box.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
            if (e.Key == Key.ImeProcessed)
            {
                // While an input method is composing, the empty-text background hint is turned
                // off.
                SetComboBoxBackgroud(sender as ComboBox, false);
            }
        }
        private void SearchComboBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Backspace and Delete change the text without text input, so the search is run again
            // here once the key is released.
            if (e.Key == Key.Back || e.Key == Key.Delete || e.Key == Key.Space)
            {
                SearchComboBox(sender as ComboBox);
            }
        }
        private void SetComboBoxBackgroud(ComboBox combox, bool tip)
        {
            if (combox is RG.WPF.Toolkit.Controls.EnglishSearchComboBox comboBox)
            {
                comboBox.SetComboBoxBackgroud(tip);
            }
        }

        /// <summary>
        /// The last text searched. It is shared by SearchComboBox, the SearchWord tick and the
        /// selection handler, which sets it to the picked word.
        /// </summary>
        private string lastText;
        /// <summary>
        /// Guards the synchronous part of SearchComboBox against SelectionChanged and against empty
        /// text arriving during that part.
        /// </summary>
        private bool isSearching;
        private int start;
        /// <summary>
        /// The debounce timer used by SearchWord.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// Each call stops any pending timer, so only the last call within 0.2 s queries. If "a"
        /// and then "ap" are typed 0.1 s apart, only "ap" is looked up. The tick skips the query if
        /// lastText has been cleared since the call. The query uses the captured text with 0 and
        /// 10.
        /// </summary>
        public void SearchWord(string text)
        {
            if (timer != null && timer.IsEnabled)
            {
                timer.Stop();
            }
            timer = new DispatcherTimer(DispatcherPriority.Render)
            {
                Interval = System.TimeSpan.FromSeconds(0.2)
            };
            timer.Tick += (object sender, System.EventArgs args) =>
            {
                timer.Stop();
                if (string.IsNullOrEmpty(lastText))
                {
                    return;
                }
                Words = bLLECDict.FindListLikeWord(text, 0, 10);
            };
            timer.Start();
        }
        /// <summary>
        /// Ignored when there is no data layer, the selection is not an ECDict, or a search is
        /// setting the selection. lastText is set to the picked word so the same text does not
        /// search again. If lookup by ID returns null, an empty ECDict is sent instead.
        /// </summary>
        private async void SearchComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (bLLECDict == null)
            {
                return;
            }
            if (!((sender as ComboBox).SelectedItem is Model.ECDict item))
            {
                return;
            }
            if (isSearching)
            {
                return;
            }
            lastText = item.Word;
            item.ShamString = item.Word;
            ADDItemMessages messages = new ADDItemMessages(SynonymsEditListBox.ADDItemEvent, this)
            {
                eCDict = (await bLLECDict.FindAllByID(item.ID)) ?? new Model.ECDict()
            };
            RaiseEvent(messages);
            searchComboBox.IsDropDownOpen = false;
            // The text box is cleared directly, so lastText still holds the picked word.
            searchComboBox.PART_EditableTextBox.Text = "";
        }
    }
}
