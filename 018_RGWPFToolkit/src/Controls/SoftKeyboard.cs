/*
 * Builds the keyboard in code: each entry of Rows is split on spaces into a one-row UniformGrid of
 * buttons, and a last row holds the space and search keys. Every button's click goes to Press with
 * its key string. Press either runs SearchCommand or edits whichever TextBox has keyboard focus at
 * that moment.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// An on-screen keyboard for the word card's large view: letter keys, a space, a hyphen and
    /// an apostrophe type into the focused text box, ← deletes before the caret, and the search
    /// key runs SearchCommand. The keys take no focus, so the text box keeps it.
    /// </summary>
    public class SoftKeyboard : UserControl
    {
        private const string BackKey = "←";
        private const string SearchKey = "搜索";
        /// <summary>
        /// Keys are split on single spaces, so no key may contain one; the space key is added
        /// separately in the constructor.
        /// </summary>
        private static readonly string[] Rows = { "q w e r t y u i o p", "a s d f g h j k l '", "z x c v b n m - " + BackKey };

        public static readonly DependencyProperty SearchCommandProperty =
            DependencyProperty.Register(nameof(SearchCommand), typeof(ICommand), typeof(SoftKeyboard));

        public SoftKeyboard()
        {
            StackPanel panel = new StackPanel();
            foreach (string row in Rows)
            {
                UniformGrid keys = new UniformGrid { Rows = 1 };
                foreach (string key in row.Split(' '))
                {
                    keys.Children.Add(NewKey(key));
                }
                panel.Children.Add(keys);
            }
            UniformGrid last = new UniformGrid { Rows = 1 };
            last.Children.Add(NewKey(" "));
            last.Children.Add(NewKey(SearchKey));
            panel.Children.Add(last);
            Content = panel;
        }

        public ICommand SearchCommand
        {
            get { return (ICommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }

        private Button NewKey(string key)
        {
            // The space key types " " but is labelled "space".
            Button button = new Button { Content = key == " " ? "space" : key, Focusable = false, Margin = new Thickness(2), MinHeight = 40, FontSize = 20 };
            button.Click += (s, e) => Press(key);
            return button;
        }

        private void Press(string key)
        {
            if (key == SearchKey)
            {
                if (SearchCommand != null && SearchCommand.CanExecute(null))
                {
                    SearchCommand.Execute(null);
                }
                return;
            }
            // Nothing happens when the focused element is not a TextBox or is read-only.
            TextBox box = Keyboard.FocusedElement as TextBox;
            if (box == null || box.IsReadOnly)
            {
                return;
            }
            int start = box.SelectionStart;
            if (key == BackKey)
            {
                if (box.SelectionLength > 0)
                {
                    box.SelectedText = "";
                }
                else if (start > 0)
                {
                    // With no selection, removes the character before the caret: caret 3 in "cats"
                    // gives "cas". Setting Text moves the caret, so the next line puts it back at
                    // 2.
                    box.Text = box.Text.Remove(start - 1, 1);
                    box.SelectionStart = start - 1;
                }
                return;
            }
            // Replaces any selection with the key, then puts the caret after it: "ct" with the
            // caret at 1 and key "a" gives "cat" with the caret at 2.
            box.SelectedText = key;
            box.SelectionStart = start + key.Length;
            box.SelectionLength = 0;
        }
    }
}
