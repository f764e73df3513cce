/*
 * Hosts a letter-editing control in a draggable window that fades in, lets the user type, and
 * fades out before reporting the outcome through two callbacks. Show loads the saved letter JSON,
 * or the control's default data, into the control and plays the entrance animation. When that
 * animation completes, the control switches to input mode. The insert and cancel buttons both play
 * closeStory, and its Completed handler decides which callback fires from the letterData field.
 * The insert button sets that field to the "insert" marker before playing the animation.
 */
using Com.Zenvelin.Utils;
using log4net;
using Newtonsoft.Json;
using RG.WPF.Letter.Controls;
using RG.WPF.Letter.Model;
using RG.WPF.Toolkit.Base;
using System;
using System.Security.Policy;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using static RG.WPF.Toolkit.Controls.LetterTextBox;

namespace Com.Zenvelin.MateAddin.Windows
{
    public partial class LetterWindow : Window, IClassToolWindow
    {
        /// <summary>
        /// Raised after the fade-out when letterData held a loaded letter and the insert button was
        /// not used; an empty letterData fires neither callback.
        /// </summary>
        public Action CancelAction;
        /// <summary>
        /// Receives the screenshot JSON produced by the control and the Path value read from that
        /// JSON.
        /// </summary>
        public Action<string,string> InsertAction;
        Storyboard closeStory;
        Storyboard showStory;
        SaveLetterInfo baseInfo = null;
        float ratio = 0;
        float baseHeight = 0;
        private static Object lockObj = new Object();
        private static LetterWindow instance = null;
        private bool isShowStoryCompleted = false;
        /// <summary>
        /// Lazily creates one shared window under lockObj; OnClosed clears the field, so the next
        /// read after a close builds a fresh window with the default constructor arguments.
        /// </summary>
        public static LetterWindow Instance {
            get { 
                lock (lockObj)
                {
                    if(instance == null)
                    {
                        instance = new LetterWindow();
                    }
                }
                return instance;
            }
        }

        /// <summary>
        /// Holds either the saved letter JSON passed in, or the "insert" marker once the insert
        /// button is pressed; closeStory's Completed handler branches on it.
        /// </summary>
        private string letterData = string.Empty;

        public LetterWindow(string letter="",float ratio=0.42f,float baseHeight=0f, Action cancelAction=null, Action<string,string> insertAction=null)
        {
            InitializeComponent();
            // Scales the design width by the DPI factor, e.g. 248 at a factor of 1.5 gives 372;
            // LetterControl_SizeChanged1 later replaces it with the control's actual width times
            // the same factor.
            this.viewbox.Width = 248 * DpiUtil.ScalSize.Width;
            this.ratio = ratio;
            this.baseHeight = baseHeight;
            this.letterData = letter;
            this.CancelAction = cancelAction;
            this.InsertAction = insertAction;
            this.InitControl(letter);
            this.MouseLeftButtonDown += Window_MouseLeftButtonDown;
            letterControl.SizeChanged += this.LetterControl_SizeChanged1;
            this.IsVisibleChanged += LetterWindow_IsVisibleChanged;
        }

        private void LetterWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The buttons are collapsed while hidden and shown again whenever the window becomes
            // visible.
            if (this.IsVisible)
            {
                this.btnInsert.Visibility = this.btnCancel.Visibility = Visibility.Visible;
            }
            else
            {
                this.btnInsert.Visibility = this.btnCancel.Visibility = Visibility.Collapsed;
            }
        }

        private void LetterControl_SizeChanged1(object sender, SizeChangedEventArgs e)
        {
            this.viewbox.Width = e.NewSize.Width * DpiUtil.ScalSize.Width;
        }

        public void Show()
        {
            // The control's default data is read first, so an empty letterData still has something
            // to load.
            baseInfo = letterControl.GetLetterJsonData(null);
            if (!string.IsNullOrEmpty(letterData))
            {
                SaveLetterInfo data = JsonConvert.DeserializeObject<SaveLetterInfo>(letterData);
                letterControl.SetText(data);
            }
            else
            {
                letterControl.SetText(this.baseInfo);
            }
            // Opacity starts at 0 so the fade-in runs from fully transparent. The window is shown
            // before Top is read, so the slide starts 20 units above the shown position and ends
            // on it, e.g. Top 300 animates from 280 to 300 over 0.3 seconds alongside opacity 0 to
            // 1.
            this.Opacity = 0;
            base.Show();
            double top = this.Top;
            Storyboard showStory = new Storyboard();
            DoubleAnimation doubleAnimation = new DoubleAnimation(top - 20, top, TimeSpan.FromSeconds(0.3));
            DoubleAnimation doubleAnimation2 = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.3));
            showStory.Children.Add(doubleAnimation);
            showStory.Children.Add(doubleAnimation2);
            Storyboard.SetTarget(doubleAnimation, this);
            Storyboard.SetTarget(doubleAnimation2, this);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Window.TopProperty));
            Storyboard.SetTargetProperty(doubleAnimation2, new PropertyPath(Window.OpacityProperty));
            // The popup, input mode and focus are only set once the entrance animation has
            // finished.
            showStory.Completed += (s, a) =>
            {
                popup.Topmost = true;
                popup.IsOpen = true;
                PopupLocation.Visibility = Visibility.Visible;
                letterControl.Mode = LetterMode.InputText;
                letterControl.FocusText();
                isShowStoryCompleted = true;
            };
            showStory.Begin(this, true);
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // DragMove lets a left-button press anywhere on the window move it.
            this.DragMove();
        }

        private void InitControl(string letter)
        {

            // The fade-out is built once here and reused by both buttons; it lasts 0.15 seconds.
            closeStory = new Storyboard();
            DoubleAnimation doubleAnimation2 = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(0.15));
            closeStory.Children.Add(doubleAnimation2);
            Storyboard.SetTarget(doubleAnimation2, this);
            Storyboard.SetTargetProperty(doubleAnimation2, new PropertyPath(Window.OpacityProperty));
            closeStory.Completed += (s, a) =>
            {
                if (!string.IsNullOrEmpty(letterData))
                {
                    // The "insert" marker means the insert button was pressed. The control's
                    // screenshot output replaces it and is parsed as SaveLetterInfo to pass its
                    // Path along with the raw JSON.
                    if (letterData == "insert")
                    {
                        letterData = letterControl.CreateElementScreenshot();
                        var data = JsonConvert.DeserializeObject<SaveLetterInfo>(letterData);
                        InsertAction?.Invoke(this.letterData, data.Path);
                    }
                    else {

                        CancelAction?.Invoke();
                    }
                }
                // The popup and control state are reset after Close, whichever branch ran.
                this.popup.IsOpen = false;
                Close();
                letterControl.IsPopupOpen = false;
                letterControl.Mode = LetterMode.View;
            };
            btnInsert.Click += new RoutedEventHandler(LetterControl_InsertClickAsync);
            btnCancel.Click += new RoutedEventHandler(LetterControl_CancelClick);
            letterControl.SizeChanged += this.LetterControl_SizeChanged;
        }

        private void LetterControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
        }
        private void LetterControl_CancelClick(object sender, RoutedEventArgs e)
        {
            closeStory.Begin(this, true);
        }

        private void LetterControl_InsertClickAsync(object sender, RoutedEventArgs e)
        {
            // Overwrites any loaded letter JSON with the marker that closeStory's Completed
            // handler checks.
            letterData = "insert";
            closeStory.Begin(this, true);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // a closed window cannot be shown again, so Instance makes a new one
            if (instance == this)
                instance = null;
        }

        /// <summary>
        /// Raises the control's CancelClickEvent with the control as source; this method does not
        /// start closeStory itself.
        /// </summary>
        public void Cancel()
        {
            this.letterControl.RaiseEvent(new RoutedEventArgs(LetterControl.CancelClickEvent, this.letterControl));
        }
    }
}
