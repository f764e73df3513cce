using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// The signed-in user's head: its content (a picture or the name) in a round frame.
    /// </summary>
    public class UserHeader : ContentControl
    {
        static UserHeader()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(UserHeader), new FrameworkPropertyMetadata(typeof(UserHeader)));
        }
    }
}
