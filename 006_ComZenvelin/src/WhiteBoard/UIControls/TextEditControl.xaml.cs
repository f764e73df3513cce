/*
 * Wraps a TextBox in a user control and exposes its text, decorations, alignment, selection start,
 * margin and width through properties that only this assembly can set. Focus goes to the inner
 * TextBox when it loads, and whenever it becomes visible after loading. Mouse and stylus presses
 * on the TextBlock are marked handled so their routing stops there.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Com.Zenvelin.WhiteBoard.UIControls
{
    /// <summary>
    /// TextEditControl.xaml 的交互逻辑
    /// </summary>
    public partial class TextEditControl : UserControl
    {
        public TextEditControl()
        {
            InitializeComponent();
        }

        public string Text
        {
            get
            {
                return textBox.Text;
            }
            internal set
            {
                textBox.Text = value;
            }
        }

        //字形
        public TextDecorationCollection TextDecorations
        {
            get { return textBox.TextDecorations; }
            internal set
            {
                textBox.TextDecorations = value;
            }
        }

        public TextAlignment TextAlignment
        {
            get { return textBox.TextAlignment; }
            internal set
            {
                textBox.TextAlignment = value;
            }
        }

        public int SelectionStart
        {
            get { return textBox.SelectionStart; }
            internal set
            {
                textBox.SelectionStart = value;
            }
        }

        public Thickness TextMargin
        {
            get { return textGrid.Margin; }
            internal set
            {
                textGrid.Margin = value;
            }
        }
        /// <summary>
        /// Worked through, setting 100 stores a Width of 104, and an ActualWidth of 104 then reads
        /// back as 100.
        /// </summary>
        public double TextWidth
        {
            //这个-4与+4是来解决白板文字编辑框因为左(右？)侧缺少间隔导致字体溢出的情况
            get { return textBox.ActualWidth - 4; }
            internal set
            {
                textBox.Width = value + 4;
            }
        }

        /// <summary>
        /// Paste and SelectAll each block the calling thread for one millisecond before focusing
        /// the TextBox.
        /// </summary>
        internal void Paste()
        {
            textBox.Paste();
            System.Threading.Thread.Sleep(1);
            textBox.Focus();
        }

        internal void SelectAll()
        {
            textBox.SelectAll();
            System.Threading.Thread.Sleep(1);
            textBox.Focus();
        }

        /// <summary>
        /// Focus and Clear hide the UserControl members with new, so only calls made through a
        /// TextEditControl reference reach the inner TextBox; TextBox_Loaded uses this Focus.
        /// </summary>
        internal new void Focus()
        {
            textBox.Focus();
        }

        internal new void Clear()
        {
            textBox.Clear();
        }

        private void TextBox_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Equals compares the boxed new value, so focus happens only on becoming visible, and
            // only once the TextBox has loaded.
            if (Equals(e.NewValue, true) && textBox.IsLoaded)
            {
                textBox.Focus();
            }
        }

        private void TextBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        private void TextBlock_StylusDown(object sender, StylusDownEventArgs e)
        {
            e.Handled = true;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {

        }

        private void TextBox_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }
    }
}
