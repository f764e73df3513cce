using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using System;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// What the pointer, pen, text and lasso tools share: the canvas they work on between Start and
    /// Stop, and the page matrix that maps page points to that canvas.
    /// </summary>
    public abstract class DrawTool : IDrawTool
    {
        public abstract InkType InkType { get; }

        /// <summary>
        /// Page to canvas (the current page's matrix); identity without a page.
        /// </summary>
        public Matrix Matrix
        {
            get
            {
                var page = OwnerCanvas?.CurPage;
                return page == null ? Matrix.Identity : page.PagePara.Matrix;
            }
        }

        public IAtom Data { get; set; }

        public IAtomAttribute OptionSettings { get; set; }

        public WhiteBoardCanvas OwnerCanvas { get; private set; }

        public virtual bool WindowMousePenetration
        {
            get { return false; }
        }

        public virtual void Start(WhiteBoardCanvas c)
        {
            OwnerCanvas = c ?? throw new ArgumentNullException(nameof(c));
        }

        public virtual void Stop()
        {
            Release();
            OwnerCanvas = null;
        }

        public abstract bool MouseDown(Point pt, bool isDouble = false);

        public abstract void MouseMove(Point pt);

        public abstract void MouseUp(Point pt);

        public abstract void Release();

        /// <summary>
        /// A canvas point on the current page.
        /// </summary>
        protected Point ToPage(Point pt)
        {
            return OwnerCanvas.CurPage.PagePara.MatrixInvert.Transform(pt);
        }
    }
}
