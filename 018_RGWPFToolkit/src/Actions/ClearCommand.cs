/*
 * Clears the control passed as the command parameter: a TextBox gets empty Text, a ContentControl
 * gets null Content, and a PasswordBox gets an empty Password. One shared instance is created on
 * first read of Clear, and CanExecute always returns true, so a bound button stays enabled.
 */
using System;
using System.Windows.Input;
using System.Windows.Controls;
namespace RG.WPF.Toolkit.Actions
{
    /// <summary>
    /// 清空控件内容，支持 TextBox、ContentControl 和 PasswordBox；
    /// 使用时将 Command 绑定到 ClearCommand.Clear，CommandParameter 绑定到要清空的控件
    /// </summary>
    public class ClearCommand : ICommand
    {
        private static ClearCommand clear = null;
        public static ClearCommand Clear
        {
            get
            {
                if (clear == null)
                {
                    clear = new ClearCommand();
                }
                return clear;
            }
        }

        public ClearCommand() { }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The type checks run in this order and stop at the first match; a null parameter or a
            // control of any other type is left untouched and raises no error.
            TextBox txt = parameter as TextBox;
            if (txt != null)
            {
                txt.Text = "";
                return;
            }
            ContentControl cc = parameter as ContentControl;
            if (cc != null)
            {
                cc.Content = null;
                return;
            }
            PasswordBox pb = parameter as PasswordBox;
            if (pb != null)
            {
                pb.Password = "";
                return;
            }
        }

        private void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, EventArgs.Empty);
            }
        }
    }
}
