using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// Selects the atom under a press and drags it. The move is stored as one update (undo and
    /// sync) when the press ends; a press that does not travel changes nothing. Plain geometry
    /// cards are only selected: they move themselves. Resizing and turning go through the
    /// selection handles (SizeGripContext).
    /// </summary>
    public class PointerTool : DrawTool
    {
        /// <summary>
        /// Canvas distance a press must travel before it moves the atom.
        /// </summary>
        private const double MoveThreshold = 3;

        private Point downCanvasPoint;
        private Point downPagePoint;
        private Point downLocation;
        private bool moved;

        public override InkType InkType
        {
            get { return InkType.pointer; }
        }

        /// <summary>
        /// Over a slide, presses with the pointer pass through to the presentation.
        /// </summary>
        public override bool WindowMousePenetration
        {
            get { return true; }
        }

        public override bool MouseDown(Point pt, bool isDouble = false)
        {
            Data = null;
            IAtom atom = OwnerCanvas?.CurPage?.Hit(pt);
            if (atom == null)
            {
                return false;
            }
            if (OwnerCanvas.SelectAtom != atom)
            {
                OwnerCanvas.SelectAtom = atom;
            }
            OwnerCanvas.RefleshSeletion();
            if (!(atom is BasePlainGeometryCard))
            {
                Data = atom;
                downCanvasPoint = pt;
                downPagePoint = ToPage(pt);
                downLocation = atom.Location;
                moved = false;
            }
            return true;
        }

        public override void MouseMove(Point pt)
        {
            IAtom atom = Data;
            if (atom == null || (!moved && (pt - downCanvasPoint).Length < MoveThreshold))
            {
                return;
            }
            moved = true;
            // Cards take 5 for a move, shapes 11 (the codes MoveTo and Update use).
            int index = atom is ClassToolBase ? 5 : 11;
            atom.MoveTo(new Rect(downLocation + (ToPage(pt) - downPagePoint), atom.Bound.Size), index);
            if (atom.Rotate != 0)
            {
                // A turned atom turns about its new centre.
                atom.ScaleMatrix = Matrix.Identity;
            }
            atom.Dirty = true;
            atom.InvalidateVisual();
        }

        public override void MouseUp(Point pt)
        {
            IAtom atom = Data;
            Data = null;
            if (atom != null && moved)
            {
                OwnerCanvas.OperaAtom(atom, ActionType.update);
            }
        }

        public override void Release()
        {
            Data = null;
        }
    }
}
