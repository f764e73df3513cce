using System.Text;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// The whiteboard reads its pen brushes, popup styles, pen previews and storyboards from
    /// Application.Resources; a program that defines none gets Themes/WhiteBoard.xaml merged there
    /// before the first canvas or toolbar is made.
    /// </summary>
    internal static class WhiteBoardResources
    {
        internal static void Merge()
        {
            ControlsTool.MergeResourcesWhenMissing("pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Themes/WhiteBoard.xaml", "Brushes.Pen.Red");
        }
    }

    public partial class WhiteBoardCanvas
    {
        static WhiteBoardCanvas()
        {
            WhiteBoardResources.Merge();
            // CreateText measures long text in GB2312, which .NET has only from this provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }
    }

    public partial class WhiteBoardControl
    {
        static WhiteBoardControl()
        {
            WhiteBoardResources.Merge();
        }
    }
}
