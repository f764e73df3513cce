using System.Collections.Generic;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// The board's tools by name (the InkType names the toolbar buttons give: pointer, pen,
    /// eraser, text, lasso) and the one in use. Making a tool active stops the previous one and
    /// starts the new one on OwnerElement.
    /// </summary>
    public class ToolManager
    {
        private IDrawTool activeTool;

        public ToolManager()
        {
            foreach (IDrawTool tool in new IDrawTool[] { new PointerTool(), new PenTool(), new EraserTool(), new TxtTool(), new LassoTool() })
            {
                Tools[tool.InkType.ToString()] = tool;
            }
        }

        public WhiteBoardCanvas OwnerElement { get; set; }

        public Dictionary<string, IDrawTool> Tools { get; } = new Dictionary<string, IDrawTool>();

        public IDrawTool ActiveTool
        {
            get { return activeTool; }
            set
            {
                if (activeTool == value)
                {
                    return;
                }
                activeTool?.Stop();
                activeTool = value;
                activeTool?.Start(OwnerElement);
            }
        }
    }
}
