/*
 * Hosts an English-Chinese dictionary control in one shared, draggable window and adds the
 * generated word to an owning whiteboard canvas. The Instance getter creates the window lazily
 * under a lock, and OnClosed clears the shared reference so the next access builds a fresh window.
 * The constructor sizes the view for the screen DPI scale, wires the control's generate event and
 * clones two pop storyboards. Show plays the show storyboard and then focuses the text box.
 * MyOwner must be set before a word is generated.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using Com.Zenvelin.WhiteBoard.Utils;
using RG.WPF.English.Controls;
using RG.WPF.English.Model;
using RG.WPF.Toolkit.StylusplugIn;
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// ECDictWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ECDictWindow : Window
    {
        /// <summary>
        /// Canvas that receives the generated word and switches to the pointer tool; it is used
        /// without a null check.
        /// </summary>
        public WhiteBoardCanvas MyOwner;
        private Storyboard closeStory;
        private Storyboard showStory;
        /// <summary>
        /// 是否生成字典，生成再开窗口
        /// </summary>
        private bool isGenerated { get; set; }

        /// <summary>
        /// Reset to null in OnClosed and when the close storyboard completes, so a closed window is
        /// not handed out again.
        /// </summary>
        private static ECDictWindow instance = null;
        private static readonly object lockObj = new object();
        public static ECDictWindow Instance
        {
            get
            {
                //加锁防止线程的并发.
                lock (lockObj)
                {
                    //如果未被实例化,调用默认的构造函数设例化
                    if (instance == null)
                    {
                        instance = new ECDictWindow();
                    }
                }
                // The return sits outside the lock, so callers get whichever window was stored
                // last.
                return instance;
            }
        }
        private ECDictWindow()
        {
            this.InitializeComponent();

            SizeF dbSize = DpiUtil.ScalSize;
            // Scales the 640 by 350 design size by the DPI factor; with a factor of 1.5 the width
            // is 960 and the scale centre is (480, 262.5), so the pop animation grows from the
            // middle.
            viewbox.Width = 640f * dbSize.Width;
            var x = 640f * dbSize.Width;
            var y = 350f * dbSize.Height;
            scaleTransform.CenterX = x / 2;
            scaleTransform.CenterY = y / 2;
            ecDictControl.RefreshViewSize();
            //修改 之前打开窗口为 隐藏 现在 为 显示
            ecDictControl.SoftKeyboard.Visibility = Visibility.Visible;

            this.Loaded += new RoutedEventHandler(this.ECDictWindow_Loaded);
            this.Closed += new EventHandler(this.ECDictWindow_Closed);
            ecDictControl.GenerateClick += EcDictControl_GenerateClick;
            ecDictControl.DbAddress = Constants.ECDictDbFile;
            isGenerated = false;

            // Cloned so the handlers attached here are not added to the shared application
            // resource.
            this.closeStory = (Application.Current.Resources["RG.Storyboard.Window.Close.Pop"] as Storyboard).Clone();
            this.closeStory.Completed += (s, a) =>
            {
                instance = null;
                // Only when a word was generated is a word control built from the current word
                // info and added to the owner in Record mode, after which the flag is cleared.
                if (this.isGenerated)
                {
                    MyOwner.SetActiveTool("pointer");
                    var word = new WordControl();
                    word.SetECDictData(this.ecDictControl.GetWordInfo(), ECDictControl.ECDictMode.Record);
                    MyOwner.AddECDict(word, (SaveECDictInfo)null, default(Rect), true, false);
                    this.isGenerated = false;
                }
                this.Close();
            };

            this.showStory = (Application.Current.Resources["RG.Storyboard.PPT.Window.Show.Pop"] as Storyboard).Clone();
            this.showStory.Completed += (s, a) => {
                ecDictControl.FocusText();
                ecDictControl.SoftKeyboard.Visibility = Visibility.Visible;
            };
        }

        private void ECDictWindow_Closed(object sender, EventArgs e)
        {
        }

        private void EcDictControl_GenerateClick(object sender, RoutedEventArgs e)
        {
            // Closing first runs OnClosed, which clears the shared instance before the word is
            // added to the owner.
            this.Close();
            this.isGenerated = true;
            var word = new WordControl();

            MyOwner.SetActiveTool("pointer");

            var saveInfo = this.ecDictControl.GetInfo();
            saveInfo.Mode = ECDictControl.ECDictMode.Record;

            MyOwner.AddECDict(word, saveInfo, default(Rect), true, false);
        }

        private void ECDictWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.ecDictControl.Loaded += ((ed, ecd) =>
            {
                // Marks the control only when the window hosting it is this dictionary window.
                if (Window.GetWindow(ed as ECDictControl) is ECDictWindow)
                {
                    (ed as ECDictControl).IsInECDictWindow = true;
                }
            });

            var content = this.Content as UIElement;
            if (content != null)
            {
                DisableSylusPlugInFrameworkElementHelper.DisableAllSylusPlugInFrameworkElementInContent(content);
            }
            PowerPointHelper.ActivedCurrentWindow();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            DragMove();
        }

        protected override void OnClosed(EventArgs e)
        {
            instance = null;
            base.OnClosed(e);
        }
        public new void Show()
        {
            base.Show();
            // A speed ratio of 0.5 makes the storyboard run twice as long; passing true to Begin
            // keeps it controllable.
            this.showStory.SetSpeedRatio(0.5);
            this.showStory.Begin(this, true);
        }
        /// <summary>
        /// Unlike Instance, this never creates a window and returns null when none is open.
        /// </summary>
        public static ECDictWindow GetWindow()
        {
            return instance;
        }
    }
}
