/*
 * Declares a loading indicator whose appearance comes wholly from a default style keyed to its own
 * type.
 */
using System.Windows;
using System.Windows.Controls;

namespace RG.WPF.Toolkit.Controls
{
    /// <summary>
    /// 进度条--声波状
    /// </summary>
    public class SoundLoading : UserControl
    {
        static SoundLoading()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SoundLoading), new FrameworkPropertyMetadata(typeof(SoundLoading)));
        }
    }
}
