using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// The word card's search box: an editable combo box with a clear and a search button
    /// (ClearCommand, SearchCommand) and a hint shown while it is empty. Its editing text box is
    /// PART_EditableTextBox; InitedEvent says it is there, and TextChange reports each change of
    /// its text. The matching words drop down under it.
    /// </summary>
    public class EnglishSearchComboBox : SearchComboBoxBase
    {
        static EnglishSearchComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EnglishSearchComboBox), new FrameworkPropertyMetadata(typeof(EnglishSearchComboBox)));
        }
    }

    /// <summary>
    /// The search box of the large (play) view: as EnglishSearchComboBox, but the matching words
    /// show in a scrolling list that IsShowPopup opens and closes, next to the soft keyboard.
    /// </summary>
    public class EnglishSearchScrollComboBox : SearchComboBoxBase
    {
        public static readonly DependencyProperty IsShowPopupProperty =
            DependencyProperty.Register(nameof(IsShowPopup), typeof(bool), typeof(EnglishSearchScrollComboBox), new PropertyMetadata(false));

        static EnglishSearchScrollComboBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(EnglishSearchScrollComboBox), new FrameworkPropertyMetadata(typeof(EnglishSearchScrollComboBox)));
        }

        public bool IsShowPopup
        {
            get { return (bool)GetValue(IsShowPopupProperty); }
            set { SetValue(IsShowPopupProperty, value); }
        }
    }

    /// <summary>
    /// What the two search boxes share.
    /// </summary>
    public abstract class SearchComboBoxBase : ComboBox
    {
        public static readonly DependencyProperty ClearCommandProperty =
            DependencyProperty.Register(nameof(ClearCommand), typeof(ICommand), typeof(SearchComboBoxBase));

        public static readonly DependencyProperty SearchCommandProperty =
            DependencyProperty.Register(nameof(SearchCommand), typeof(ICommand), typeof(SearchComboBoxBase));

        /// <summary>
        /// True while the box shows its hint (it is empty).
        /// </summary>
        public static readonly DependencyProperty IsShowTipProperty =
            DependencyProperty.Register(nameof(IsShowTip), typeof(bool), typeof(SearchComboBoxBase), new PropertyMetadata(true));

        public static readonly RoutedEvent TextChangeEvent =
            EventManager.RegisterRoutedEvent("TextChange", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchComboBoxBase));

        protected SearchComboBoxBase()
        {
            IsEditable = true;
            IsTextSearchEnabled = false;
            StaysOpenOnEdit = true;
        }

        /// <summary>
        /// Raised once the template is applied and PART_EditableTextBox can be used.
        /// </summary>
        public event Action InitedEvent;

        public event RoutedEventHandler TextChange
        {
            add { AddHandler(TextChangeEvent, value); }
            remove { RemoveHandler(TextChangeEvent, value); }
        }

        public ICommand ClearCommand
        {
            get { return (ICommand)GetValue(ClearCommandProperty); }
            set { SetValue(ClearCommandProperty, value); }
        }

        public ICommand SearchCommand
        {
            get { return (ICommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }

        public bool IsShowTip
        {
            get { return (bool)GetValue(IsShowTipProperty); }
            set { SetValue(IsShowTipProperty, value); }
        }

        public TextBox PART_EditableTextBox { get; private set; }

        /// <summary>
        /// Shows the hint (tip true, for an empty box) or hides it.
        /// </summary>
        public void SetComboBoxBackgroud(bool tip)
        {
            IsShowTip = tip;
        }

        public override void OnApplyTemplate()
        {
            if (PART_EditableTextBox != null)
            {
                PART_EditableTextBox.TextChanged -= EditableTextBox_TextChanged;
            }
            base.OnApplyTemplate();
            PART_EditableTextBox = GetTemplateChild("PART_EditableTextBox") as TextBox;
            if (PART_EditableTextBox != null)
            {
                PART_EditableTextBox.TextChanged += EditableTextBox_TextChanged;
                InitedEvent?.Invoke();
            }
        }

        private void EditableTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            IsShowTip = string.IsNullOrEmpty(PART_EditableTextBox.Text);
            RaiseEvent(new RoutedEventArgs(TextChangeEvent, this));
        }
    }
}
