using System.Windows;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// The pen. Strokes are drawn and collected by the canvas's ink layer, which the canvas shows
    /// while this tool is active (OnInkTypeChange), so the board's pointer events carry no work
    /// for the tool: they reach it only with several touches down, which the canvas turns into
    /// panning and zooming.
    /// </summary>
    public class PenTool : DrawTool
    {
        public override InkType InkType
        {
            get { return InkType.pen; }
        }

        public override bool MouseDown(Point pt, bool isDouble = false)
        {
            return false;
        }

        public override void MouseMove(Point pt)
        {
        }

        public override void MouseUp(Point pt)
        {
        }

        public override void Release()
        {
        }
    }
}
