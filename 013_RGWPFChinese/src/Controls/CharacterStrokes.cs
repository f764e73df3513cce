using log4net;
using RG.WPF.Chinese.BLL;
using RG.WPF.Chinese.Model;
using RG.WPF.Toolkit.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// One character box of the Hanzi card: the pinyin over a writing grid in which the character
    /// is drawn from its stroke outlines (grey), with the strokes written over them in order by
    /// the stroke-order animation. Characters without stroke data show as text. While editing,
    /// typing, the arrow and Delete keys, clicks and the delete button are sent to the
    /// CharactersControl as MultiInput events.
    /// </summary>
    [TemplatePart(Name = "PART_Canvas", Type = typeof(Canvas))]
    [TemplatePart(Name = "PART_Text", Type = typeof(TextBlock))]
    [TemplatePart(Name = "PART_Pinyin", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Input", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Tools", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_Delete", Type = typeof(StylusPlugInButton))]
    public class CharacterStrokes : Control
    {
        /// <summary>
        /// The pen width of the animated strokes, in the 1024 × 1024 box of the stroke data.
        /// </summary>
        private const double StrokeWidth = 128;

        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly List<CharacterStrokeAnimation> animations = new List<CharacterStrokeAnimation>();
        private BLLChineseCharacter characterBll;
        private CharacterInfo characterInfo;
        private Canvas canvas;
        private TextBlock textBlock;
        private FrameworkElement pinyinBlock;
        private FrameworkElement tools;

        public BLLChinesePhrases bllChinesePhrases;
        public TextBox inputTextBox;
        public StylusPlugInButton delectBtn;

        public static readonly DependencyProperty CharacterProperty =
            DependencyProperty.Register("Character", typeof(string), typeof(CharacterStrokes),
                new PropertyMetadata(string.Empty, OnCharacterChanged));

        public static readonly DependencyProperty PinyinProperty =
            DependencyProperty.Register("Pinyin", typeof(string), typeof(CharacterStrokes),
                new PropertyMetadata(string.Empty, OnPinyinChanged));

        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(CharacterMode), typeof(CharacterStrokes),
                new PropertyMetadata(CharacterMode.Default, (d, e) => ((CharacterStrokes)d).UpdateMode()));

        public static readonly DependencyProperty SelectedVisibilityProperty =
            DependencyProperty.Register("SelectedVisibility", typeof(Visibility), typeof(CharacterStrokes),
                new PropertyMetadata(Visibility.Collapsed));

        public static readonly RoutedEvent CharacterChangedEvent = EventManager.RegisterRoutedEvent(
            "CharacterChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CharacterStrokes));

        public static readonly RoutedEvent MultiInputEvent = EventManager.RegisterRoutedEvent(
            "MultiInput", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CharacterStrokes));

        static CharacterStrokes()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CharacterStrokes), new FrameworkPropertyMetadata(typeof(CharacterStrokes)));
        }

        public event RoutedEventHandler CharacterChanged
        {
            add { AddHandler(CharacterChangedEvent, value); }
            remove { RemoveHandler(CharacterChangedEvent, value); }
        }

        /// <summary>
        /// Carries MultiInputMessages.
        /// </summary>
        public event RoutedEventHandler MultiInput
        {
            add { AddHandler(MultiInputEvent, value); }
            remove { RemoveHandler(MultiInputEvent, value); }
        }

        public string Character
        {
            get => (string)GetValue(CharacterProperty);
            set => SetValue(CharacterProperty, value);
        }

        /// <summary>
        /// The reading shown over the character (tone-marked).
        /// </summary>
        public string Pinyin
        {
            get => (string)GetValue(PinyinProperty);
            set => SetValue(PinyinProperty, value);
        }

        public CharacterMode Mode
        {
            get => (CharacterMode)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        /// <summary>
        /// The frame of the box that is being edited.
        /// </summary>
        public Visibility SelectedVisibility
        {
            get => (Visibility)GetValue(SelectedVisibilityProperty);
            set => SetValue(SelectedVisibilityProperty, value);
        }

        public string DbAddress { get; set; }

        /// <summary>
        /// The character look-up; a character set before it is given is looked up then.
        /// </summary>
        public BLLChineseCharacter bllChineseCharacter
        {
            get { return characterBll; }
            set
            {
                characterBll = value;
                if (value != null && !string.IsNullOrEmpty(Character) && (characterInfo == null || characterInfo.Strokes == null))
                {
                    LoadCharacter();
                }
            }
        }

        /// <summary>
        /// What the box saves: the character, its readings, strokes and animation state; null for
        /// an empty box. Setting it (restoring) draws the saved strokes.
        /// </summary>
        public CharacterInfo CharacterInfo
        {
            get { return characterInfo; }
            set
            {
                characterInfo = value;
                if (value != null && Character != value.Character)
                {
                    Character = value.Character;
                }
                Draw();
            }
        }

        /// <summary>
        /// Typing goes in before the character (true) or after it.
        /// </summary>
        public bool CursorLeft
        {
            get { return cursorLeft; }
            set
            {
                cursorLeft = value;
                if (inputTextBox != null)
                {
                    inputTextBox.HorizontalAlignment = value ? HorizontalAlignment.Left : HorizontalAlignment.Right;
                }
            }
        }
        private bool cursorLeft;

        /// <summary>
        /// The caret's place in the box: 0 before the character, 1 after it.
        /// </summary>
        public int SelectedIndex
        {
            get { return CursorLeft ? 0 : 1; }
            set { CursorLeft = value == 0; }
        }

        public bool IsTestFocused
        {
            get { return inputTextBox != null && inputTextBox.IsKeyboardFocusWithin; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            canvas = GetTemplateChild("PART_Canvas") as Canvas;
            textBlock = GetTemplateChild("PART_Text") as TextBlock;
            pinyinBlock = GetTemplateChild("PART_Pinyin") as FrameworkElement;
            inputTextBox = GetTemplateChild("PART_Input") as TextBox;
            tools = GetTemplateChild("PART_Tools") as FrameworkElement;
            delectBtn = GetTemplateChild("PART_Delete") as StylusPlugInButton;
            if (pinyinBlock != null)
            {
                pinyinBlock.MouseLeftButtonDown += (s, e) =>
                {
                    RaiseMultiInput(CharacterEventMode.Speech);
                    e.Handled = true;
                };
            }
            if (inputTextBox != null)
            {
                inputTextBox.PreviewTextInput += InputTextBox_PreviewTextInput;
                inputTextBox.PreviewKeyDown += InputTextBox_PreviewKeyDown;
                CursorLeft = cursorLeft;
            }
            if (delectBtn != null)
            {
                delectBtn.PreviewMouseDown += (s, e) =>
                {
                    RaiseMultiInput(CharacterEventMode.Deleting);
                    e.Handled = true;
                };
                delectBtn.InvokeAction = () => RaiseMultiInput(CharacterEventMode.Deleting);
            }
            Draw();
            UpdateMode();
        }

        /// <summary>
        /// A click on the box selects it for editing while the card is edited, and plays the
        /// stroke order otherwise.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (IsEditing)
            {
                if (Mode != CharacterMode.TextInput)
                {
                    RaiseMultiInput(CharacterEventMode.Selected);
                }
                FocusText();
            }
            else
            {
                PlayAnimation();
            }
        }

        private bool IsEditing
        {
            get
            {
                return Mode == CharacterMode.Default || Mode == CharacterMode.TextInput
                    || Mode == CharacterMode.HandWriting || Mode == CharacterMode.Recognize;
            }
        }

        /// <summary>
        /// Shows the box as its Mode says: the typing box only in TextInput (focused, framed), the
        /// delete button only while editing.
        /// </summary>
        public void UpdateMode()
        {
            if (tools != null)
            {
                tools.Visibility = IsEditing ? Visibility.Visible : Visibility.Collapsed;
            }
            if (inputTextBox != null)
            {
                inputTextBox.Visibility = Mode == CharacterMode.TextInput ? Visibility.Visible : Visibility.Collapsed;
            }
            if (Mode == CharacterMode.TextInput)
            {
                SelectedVisibility = Visibility.Visible;
                FocusText();
            }
            else if (!IsEditing)
            {
                SelectedVisibility = Visibility.Collapsed;
            }
        }

        public void FocusText()
        {
            if (inputTextBox != null && inputTextBox.IsVisible)
            {
                inputTextBox.Focus();
                Keyboard.Focus(inputTextBox);
            }
        }

        /// <summary>
        /// Fills an empty reading with the character's first one, and keeps the reading shown as
        /// the selected one.
        /// </summary>
        public void UpdatePinyin()
        {
            if (string.IsNullOrEmpty(Pinyin) && characterInfo?.Pinyins != null && characterInfo.Pinyins.Count > 0)
            {
                Pinyin = characterInfo.Pinyins[0].Pinyin;
            }
            if (characterInfo != null)
            {
                characterInfo.SelectedPinyin = Pinyin;
            }
        }

        /// <summary>
        /// The reading as a SAPI phoneme ("hao 3"), "" when there is none.
        /// </summary>
        public string GetPhoneme()
        {
            return PinyinInfo.ToPhoneme(Pinyin);
        }

        /// <summary>
        /// The box was emptied: its reading and strokes go and the card's text has changed.
        /// </summary>
        public void CharacterNullOrEmpty()
        {
            characterInfo = null;
            Pinyin = string.Empty;
            Draw();
            RaiseMultiInput(CharacterEventMode.TextChanged);
        }

        /// <summary>
        /// Writes the strokes one after another; the other boxes stop theirs.
        /// </summary>
        public void PlayAnimation()
        {
            if (animations.Count == 0)
            {
                return;
            }
            RaiseMultiInput(CharacterEventMode.PlayAnimation);
            foreach (var stroke in animations)
            {
                stroke.ResetAnimation();
            }
            NextStroke(0);
        }

        /// <summary>
        /// Stops the stroke-order animation and shows the whole character.
        /// </summary>
        public void HoldAnimation()
        {
            foreach (var stroke in animations)
            {
                stroke.HoldEndAnimation(true);
            }
        }

        private void NextStroke(int order)
        {
            if (order < animations.Count)
            {
                animations[order].Continue = order < animations.Count - 1;
                animations[order].StartAnimation();
            }
        }

        private static void OnCharacterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (CharacterStrokes)d;
            if (string.IsNullOrEmpty(item.Character))
            {
                item.characterInfo = null;
                item.Draw();
            }
            else
            {
                item.LoadCharacter();
            }
            item.RaiseEvent(new RoutedEventArgs(CharacterChangedEvent, item));
        }

        private static void OnPinyinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = (CharacterStrokes)d;
            if (item.characterInfo != null)
            {
                item.characterInfo.SelectedPinyin = item.Pinyin;
            }
        }

        /// <summary>
        /// Shows the character as text at once, then draws it from the database's strokes; a box
        /// restored with its strokes keeps them.
        /// </summary>
        private async void LoadCharacter()
        {
            string character = Character;
            if (characterInfo == null || characterInfo.Character != character)
            {
                characterInfo = new CharacterInfo { Character = character, Pinyins = new List<PinyinInfo>(), SelectedPinyin = Pinyin };
                Draw();
            }
            if (characterBll == null)
            {
                return;
            }
            CharacterInfo found = null;
            try
            {
                found = await characterBll.FindInfoByCharacterAsync(character);
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            if (found == null || Character != character || characterInfo == null || (characterInfo.Strokes != null && characterInfo.Strokes.Count > 0))
            {
                return;
            }
            characterInfo = new CharacterInfo
            {
                Character = found.Character,
                LocalId = found.LocalId,
                Radical = found.Radical,
                Pinyins = found.Pinyins,
                Strokes = found.Strokes,
                Medians = found.Medians,
                SelectedPinyin = characterInfo.SelectedPinyin
            };
            Draw();
            UpdatePinyin();
        }

        /// <summary>
        /// One grey outline and one animated stroke per stroke. The animated stroke follows the
        /// stroke's median, clipped to its outline. A restored character shows the strokes its
        /// saved animation state had completed; a new one shows all.
        /// </summary>
        private void Draw()
        {
            if (canvas == null)
            {
                return;
            }
            canvas.Children.Clear();
            animations.Clear();
            var info = characterInfo;
            bool hasStrokes = info?.Strokes != null && info.Medians != null && info.Strokes.Count > 0 && info.Strokes.Count == info.Medians.Count;
            if (textBlock != null)
            {
                textBlock.Visibility = hasStrokes ? Visibility.Collapsed : Visibility.Visible;
            }
            if (!hasStrokes)
            {
                return;
            }
            if (info.Animations == null)
            {
                info.Animations = new Dictionary<int, AnimationInfo>();
            }
            bool restored = info.Animations.Count > 0;
            try
            {
                for (int i = 0; i < info.Strokes.Count; i++)
                {
                    Geometry outline = Geometry.Parse(info.Strokes[i]);
                    canvas.Children.Add(new Path { Data = outline, Fill = Brushes.LightGray });

                    double[,] points = info.Medians[i];
                    var figure = new PathFigure { StartPoint = new Point(points[0, 0], points[0, 1]) };
                    var line = new PolyLineSegment();
                    double length = 0;
                    for (int p = 1; p < points.GetLength(0); p++)
                    {
                        line.Points.Add(new Point(points[p, 0], points[p, 1]));
                        length += Math.Sqrt(Math.Pow(points[p, 0] - points[p - 1, 0], 2) + Math.Pow(points[p, 1] - points[p - 1, 1], 2));
                    }
                    figure.Segments.Add(line);

                    AnimationInfo animationInfo;
                    if (!info.Animations.TryGetValue(i, out animationInfo))
                    {
                        animationInfo = new AnimationInfo();
                        info.Animations[i] = animationInfo;
                    }
                    bool completed = !restored || animationInfo.IsCompleted;
                    var stroke = new CharacterStrokeAnimation(animationInfo, i)
                    {
                        Stroke = Foreground,
                        StrokeThickness = StrokeWidth,
                        Clip = outline,
                        Medians = (int)Math.Ceiling(2 * length / StrokeWidth),
                        NextStroke = NextStroke
                    };
                    stroke.Strokes = new PathGeometry(new[] { figure });
                    canvas.Children.Add(stroke);
                    animations.Add(stroke);
                    if (completed)
                    {
                        stroke.HoldEndAnimation(true);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
        }

        private void InputTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = true;
            string input = Regex.Replace(e.Text ?? string.Empty, @"[^\p{IsCJKUnifiedIdeographs}]", string.Empty);
            if (input.Length == 0)
            {
                return;
            }
            List<PinyinExact> exacts = GetPinyinExacts(input);
            if (string.IsNullOrEmpty(Character))
            {
                Pinyin = exacts[0].Pinyin;
                Character = input.Substring(0, 1);
                UpdatePinyin();
                if (input.Length > 1)
                {
                    RaiseMultiInput(CharacterEventMode.InsertRigth, input.Substring(1), exacts.Skip(1).ToList());
                }
                else
                {
                    RaiseMultiInput(CharacterEventMode.TextChanged);
                }
            }
            else
            {
                RaiseMultiInput(CursorLeft ? CharacterEventMode.InsertLeft : CharacterEventMode.InsertRigth, input, exacts);
            }
        }

        /// <summary>
        /// Left and Right move the caret over the character, then to the next box; Delete removes
        /// the character after the caret.
        /// </summary>
        private void InputTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            bool empty = string.IsNullOrEmpty(Character);
            switch (e.Key)
            {
                case Key.Left:
                    if (!CursorLeft && !empty)
                    {
                        CursorLeft = true;
                    }
                    else
                    {
                        RaiseMultiInput(CharacterEventMode.MoveLeft);
                    }
                    e.Handled = true;
                    break;
                case Key.Right:
                    if (CursorLeft && !empty)
                    {
                        CursorLeft = false;
                    }
                    else
                    {
                        RaiseMultiInput(CharacterEventMode.MoveRight);
                    }
                    e.Handled = true;
                    break;
                case Key.Delete:
                    var message = new MultiInputMessages(MultiInputEvent, this) { EventMode = CharacterEventMode.DeletingBack, Offset = CursorLeft ? 0 : 1 };
                    RaiseEvent(message);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// The reading of each typed character as the words of the phrase table give it.
        /// </summary>
        private List<PinyinExact> GetPinyinExacts(string input)
        {
            var cuts = new JiebaNet.Segmenter.JiebaSegmenter().Cut(input, false, true).ToList();
            List<Phrases> phrases = bllChinesePhrases?.FindAll("Phrase", cuts.ToArray()) ?? new List<Phrases>();
            var owner = (CharactersControl)ItemsControl.ItemsControlFromItemContainer(this);
            return owner.ExtractPinyinExact(cuts, phrases);
        }

        private void RaiseMultiInput(CharacterEventMode mode, string input = null, List<PinyinExact> exacts = null)
        {
            RaiseEvent(new MultiInputMessages(MultiInputEvent, this) { EventMode = mode, InputString = input, exacts = exacts });
        }
    }
}
