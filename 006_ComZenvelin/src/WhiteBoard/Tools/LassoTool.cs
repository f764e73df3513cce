using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// Draws a loop around ink strokes and keeps the strokes mostly inside it selected (IsKeep).
    /// The kept loop can be dragged to move those strokes, or deleted with them, through the
    /// canvas's LassoControl, which shows the loop (Outline) and binds to this tool. Each move or
    /// delete is stored as one batch (undo and sync).
    /// </summary>
    public class LassoTool : DrawTool, INotifyPropertyChanged
    {
        private readonly List<Point> loop = new List<Point>();
        private readonly List<IAtom> selected = new List<IAtom>();
        private bool drawing;
        private bool isKeep;
        private Geometry outline;

        // the move in progress
        private Point moveFrom;
        private List<IAtom> beforeMove;
        private bool moved;

        public event PropertyChangedEventHandler PropertyChanged;

        public override InkType InkType
        {
            get { return InkType.lasso; }
        }

        /// <summary>
        /// A loop with selected strokes is kept on the board.
        /// </summary>
        public bool IsKeep
        {
            get { return isKeep; }
            private set
            {
                isKeep = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsKeep)));
            }
        }

        /// <summary>
        /// The loop on the canvas (canvas coordinates), null when there is none.
        /// </summary>
        public Geometry Outline
        {
            get { return outline; }
            private set
            {
                outline = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Outline)));
            }
        }

        /// <summary>
        /// With a kept loop a press inside it or on its popup is left to the LassoControl (false)
        /// and a press elsewhere drops the loop and is consumed (true). Otherwise the press starts
        /// a new loop.
        /// </summary>
        public override bool MouseDown(Point pt, bool isDouble = false)
        {
            if (IsKeep)
            {
                if (IsPopupMouseOver() || (Outline != null && Outline.FillContains(pt)))
                {
                    return false;
                }
                Clear(true);
                return true;
            }
            loop.Clear();
            loop.Add(pt);
            drawing = true;
            Outline = null;
            return true;
        }

        public override void MouseMove(Point pt)
        {
            if (!drawing || (pt - loop[loop.Count - 1]).Length < 2)
            {
                return;
            }
            loop.Add(pt);
            Outline = LoopGeometry(false);
        }

        public override void MouseUp(Point pt)
        {
            if (!drawing)
            {
                return;
            }
            drawing = false;
            loop.Add(pt);
            Geometry area = LoopGeometry(true);
            selected.Clear();
            if (loop.Count > 2 && OwnerCanvas?.CurPage != null)
            {
                Matrix page = Matrix;
                foreach (IAtom atom in OwnerCanvas.CurPage.Atoms)
                {
                    if (atom.Shape is LineShape line && line.StylusPoints != null && line.StylusPoints.Count > 0)
                    {
                        int inside = line.StylusPoints.Count(p => area.FillContains(page.Transform(p.ToPoint())));
                        // A stroke belongs to the loop when more than half of its points do.
                        if (inside * 2 > line.StylusPoints.Count)
                        {
                            selected.Add(atom);
                        }
                    }
                }
            }
            foreach (IAtom atom in selected)
            {
                atom.IsSelected = true;
            }
            Outline = selected.Count > 0 ? area : null;
            IsKeep = selected.Count > 0;
        }

        /// <summary>
        /// Drops the loop and its selection; isActive (the lasso is the tool in use, so its page
        /// is on screen) redraws the strokes.
        /// </summary>
        public void Clear(bool isActive)
        {
            drawing = false;
            loop.Clear();
            foreach (IAtom atom in selected)
            {
                atom.IsSelected = false;
            }
            selected.Clear();
            beforeMove = null;
            Outline = null;
            IsKeep = false;
            if (isActive)
            {
                OwnerCanvas?.UpdateCanvas(false);
            }
        }

        public bool IsPopupMouseOver()
        {
            return OwnerCanvas?.lasso != null && OwnerCanvas.lasso.IsPopupMouseOver;
        }

        public override void Release()
        {
            Clear(OwnerCanvas != null);
        }

        #region the kept loop (LassoControl)

        internal void BeginMove(Point pt)
        {
            if (!IsKeep)
            {
                return;
            }
            moveFrom = pt;
            moved = false;
            beforeMove = selected.Select(a => a.Clone() as IAtom).ToList();
        }

        internal void MoveSelection(Point pt)
        {
            if (beforeMove == null || OwnerCanvas?.CurPage == null)
            {
                return;
            }
            Vector move = pt - moveFrom;
            moveFrom = pt;
            moved = true;
            Vector onPage = OwnerCanvas.CurPage.PagePara.MatrixInvert.Transform(move);
            foreach (IAtom atom in selected)
            {
                var line = (LineShape)atom.Shape;
                line.MoveTo(onPage.X, onPage.Y);
                atom.Dirty = true;
                line.UpdateGeometry();
                atom.InvalidateVisual();
            }
            for (int i = 0; i < loop.Count; i++)
            {
                loop[i] += move;
            }
            Outline = LoopGeometry(true);
        }

        internal void EndMove()
        {
            if (beforeMove == null || !moved)
            {
                beforeMove = null;
                return;
            }
            var items = new List<EraserAtom>();
            for (int i = 0; i < selected.Count; i++)
            {
                items.Add(new EraserAtom
                {
                    Atom = selected[i],
                    Index = OwnerCanvas.CurPage.IndexOf(selected[i]),
                    Action = ActionType.update,
                    OldValue = beforeMove[i],
                    NewValue = selected[i].Clone()
                });
            }
            beforeMove = null;
            OwnerCanvas.OperaAtoms(items, ActionType.batch);
        }

        internal void DeleteSelection()
        {
            if (!IsKeep || OwnerCanvas?.CurPage == null)
            {
                return;
            }
            // Highest index first, so the indices still to remove stay where they were.
            var items = selected.Select(a => new EraserAtom { Atom = a, Index = OwnerCanvas.CurPage.IndexOf(a), Action = ActionType.delete })
                .OrderByDescending(a => a.Index).ToList();
            Clear(true);
            OwnerCanvas.OperaAtoms(items, ActionType.batch);
        }

        #endregion

        private Geometry LoopGeometry(bool closed)
        {
            var figure = new PathFigure(loop[0], new PathSegment[] { new PolyLineSegment(loop.Skip(1), true) }, closed);
            return new PathGeometry(new[] { figure });
        }
    }
}
