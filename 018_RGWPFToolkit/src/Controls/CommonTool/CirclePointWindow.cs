using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// The hint that introduces the smart circle (the floating round button of the slide show).
    /// </summary>
    public class CirclePointWindow : PointWindow
    {
        public CirclePointWindow()
            : base("点击屏幕上的小圆圈，可以随时打开白板工具",
                  new Ellipse { Width = 64, Height = 64, Margin = new Thickness(0, 0, 0, 16), Fill = new SolidColorBrush(Color.FromRgb(0x18, 0x90, 0xFF)) })
        {
        }
    }
}
