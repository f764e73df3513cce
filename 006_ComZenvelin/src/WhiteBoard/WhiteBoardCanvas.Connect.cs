using System.Windows.Markup;

namespace Com.Zenvelin.WhiteBoard
{
    public partial class WhiteBoardCanvas
    {
        /// <summary>
        /// The canvas has no XAML: InitializeComponent (WhiteBoardCanvas.InkAndLayout.cs) builds its
        /// parts and attaches their handlers in code, so no markup connection id ever reaches this
        /// method.
        /// </summary>
        void IComponentConnector.Connect(int connectionId, object target)
        {
        }
    }
}
