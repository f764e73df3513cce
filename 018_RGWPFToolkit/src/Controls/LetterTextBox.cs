using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// One line of the letter card: a text box over the four writing lines of English
    /// handwriting, the text's baseline on the third line. It grows with its text (never below
    /// LastMinWidth) and reports the keys that leave the line through MultiInput, for the card to
    /// split, join and move between lines.
    /// </summary>
    public class LetterTextBox : TextBox
    {
        /// <summary>
        /// Line height: four writing lines 50 apart, 35 above the first.
        /// </summary>
        public const double LineSpacing = 50;
        public const double TopLine = 35;

        /// <summary>
        /// How the line is used. The Letter_* modes and Write and InputText edit the text; ReadOnly,
        /// View and Robot (a line restored from saved data) only show it; Ink shows it under a pen
        /// layer, so it takes no input at all.
        /// </summary>
        public enum LetterMode
        {
            LetterMode_Continue,
            LetterMode_None,
            LetterMode_Point,
            LetterMode_Robot,
            ReadOnly,
            Write,
            Ink,
            InputText,
            View
        }

        public class MultiInputMessages : RoutedEventArgs
        {
            public MultiInputMessages(RoutedEvent routedEvent, object source, LetterTextBoxEvent eventMode) : base(routedEvent, source)
            {
                EventMode = eventMode;
            }

            public LetterTextBoxEvent EventMode { get; private set; }
        }

        public delegate void TextBoxSizeChangedHandler(SizeChangedEventArgs e);

        /// <summary>
        /// Raised when the line's size changes, so the card can give all lines one width.
        /// </summary>
        public event TextBoxSizeChangedHandler TextBoxSizeChangedEvent;

        public static readonly RoutedEvent MultiInputEvent =
            EventManager.RegisterRoutedEvent("MultiInput", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(LetterTextBox));

        public event RoutedEventHandler MultiInput
        {
            add { AddHandler(MultiInputEvent, value); }
            remove { RemoveHandler(MultiInputEvent, value); }
        }

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register(nameof(Mode), typeof(LetterMode), typeof(LetterTextBox), new PropertyMetadata(LetterMode.LetterMode_Continue, OnModeChanged));

        static LetterTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LetterTextBox), new FrameworkPropertyMetadata(typeof(LetterTextBox)));
        }

        public LetterTextBox()
        {
            SizeChanged += (s, e) => TextBoxSizeChangedEvent?.Invoke(e);
        }

        public LetterMode Mode
        {
            get { return (LetterMode)GetValue(ModeProperty); }
            set { SetValue(ModeProperty, value); }
        }

        public LetterMode LastLetterMode { get; set; } = LetterMode.LetterMode_Continue;

        /// <summary>
        /// The narrowest the line gets, whatever its text.
        /// </summary>
        public double LastMinWidth { get; set; }

        /// <summary>
        /// The width the text itself takes, without the box's padding.
        /// </summary>
        public double RealityWidth()
        {
            FormattedText text = new FormattedText(Text ?? "", CultureInfo.CurrentCulture, FlowDirection,
                new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            return text.WidthIncludingTrailingWhitespace;
        }

        /// <summary>
        /// Sizes the line to its text: MinWidth becomes the text width plus padding, but not less
        /// than LastMinWidth.
        /// </summary>
        public void RefreshTextLength()
        {
            MinWidth = Math.Max(LastMinWidth, RealityWidth() + Padding.Left + Padding.Right + 4);
        }

        /// <summary>
        /// Sizes the line to its text again after its text was changed from outside (a joined
        /// line) and lays it out at once, so a size change reaches the card before the next input.
        /// </summary>
        public void CirculationRefreshViewSize()
        {
            RefreshTextLength();
            UpdateLayout();
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            RefreshTextLength();
            RaiseMultiInput(LetterTextBoxEvent.TextChanged);
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == FontSizeProperty || e.Property == FontFamilyProperty)
            {
                // The text sits with its baseline on the third writing line.
                double baseline = TopLine + 2 * LineSpacing;
                Padding = new Thickness(4, Math.Max(0, baseline - FontFamily.Baseline * FontSize), 4, 0);
                RefreshTextLength();
            }
        }

        /// <summary>
        /// Enter asks for a new line; Backspace at the start of the line asks to join it to the
        /// previous one. Left at the start and Right at the end go to the end of the previous or
        /// the start of the next line (Up, Down); the Up and Down keys go to the line above or
        /// below at the same column (Left, Right).
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled || IsReadOnly)
            {
                return;
            }
            bool noSelection = SelectionLength == 0;
            switch (e.Key)
            {
                case Key.Enter:
                    e.Handled = RaiseMultiInput(LetterTextBoxEvent.Enter);
                    break;
                case Key.Back:
                    if (noSelection && SelectionStart == 0)
                    {
                        e.Handled = RaiseMultiInput(LetterTextBoxEvent.Backspace);
                    }
                    break;
                case Key.Left:
                    if (noSelection && SelectionStart == 0)
                    {
                        e.Handled = RaiseMultiInput(LetterTextBoxEvent.Up);
                    }
                    break;
                case Key.Right:
                    if (noSelection && SelectionStart == Text.Length)
                    {
                        e.Handled = RaiseMultiInput(LetterTextBoxEvent.Down);
                    }
                    break;
                case Key.Up:
                    e.Handled = RaiseMultiInput(LetterTextBoxEvent.Left);
                    break;
                case Key.Down:
                    e.Handled = RaiseMultiInput(LetterTextBoxEvent.Right);
                    break;
            }
        }

        private bool RaiseMultiInput(LetterTextBoxEvent eventMode)
        {
            RaiseEvent(new MultiInputMessages(MultiInputEvent, this, eventMode));
            return true;
        }

        private static void OnModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LetterTextBox box = (LetterTextBox)d;
            LetterMode mode = (LetterMode)e.NewValue;
            box.IsReadOnly = mode == LetterMode.ReadOnly || mode == LetterMode.View || mode == LetterMode.LetterMode_Robot || mode == LetterMode.Ink;
            box.IsHitTestVisible = !box.IsReadOnly;
            box.Cursor = box.IsReadOnly ? Cursors.Arrow : null;
        }
    }

    /// <summary>
    /// What a letter line reports through MultiInput.
    /// </summary>
    public enum LetterTextBoxEvent
    {
        Enter,
        Up,
        Down,
        Backspace,
        Left,
        Right,
        TextChanged
    }
}
