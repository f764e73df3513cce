using System.Windows;

namespace Com.Zenvelin.UserControls
{
    /// <summary>
    /// Attached properties the control templates bind to.
    /// </summary>
    public static class ControlAttachProperty
    {
        /// <summary>
        /// The text of a PasswordBox, for a template that can show it in plain text (a PasswordBox's
        /// own Password cannot be bound).
        /// </summary>
        public static readonly DependencyProperty PasswordTextProperty = DependencyProperty.RegisterAttached(
            "PasswordText", typeof(string), typeof(ControlAttachProperty), new FrameworkPropertyMetadata(string.Empty));

        public static string GetPasswordText(DependencyObject obj)
        {
            return (string)obj.GetValue(PasswordTextProperty);
        }

        public static void SetPasswordText(DependencyObject obj, string value)
        {
            obj.SetValue(PasswordTextProperty, value);
        }
    }
}
