using System;
using System.Text;
using System.Windows;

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
            ResourceDictionary resources = Application.Current?.Resources;
            if (resources == null || resources.Contains("Brushes.Pen.Red"))
            {
                return;
            }
            resources.MergedDictionaries.Add(new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/Com.Zenvelin.WhiteBoard;component/Themes/WhiteBoard.xaml", UriKind.Absolute)
            });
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
