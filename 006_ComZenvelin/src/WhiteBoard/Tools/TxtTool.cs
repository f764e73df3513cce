using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Texts;
using Com.Zenvelin.WhiteBoard.UIControls;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// Writes text on the board through a TextEditControl laid over the page where the text goes.
    /// A press on a text atom (or a double press / Edit on the selected one) opens it for editing;
    /// a press on empty board opens a new text there. The edit is stored when another press,
    /// Release or Stop ends it: a new text as an add, a changed one as an update, one emptied as a
    /// delete; a new text left empty is dropped.
    /// </summary>
    public class TxtTool : DrawTool
    {
        private TextEditControl editor;
        private IAtom editAtom;
        private bool isNew;

        public override InkType InkType
        {
            get { return InkType.text; }
        }

        /// <summary>
        /// The last text opened was a new one (AddNewText or a press on empty board), not an
        /// existing text; the toolbar then places the next new text diagonally below it.
        /// </summary>
        public bool IsAddNew { get; private set; }

        /// <summary>
        /// Opens a new text at location (canvas point); at center when location is off the board.
        /// </summary>
        public void AddNewText(Point center, Point location)
        {
            if (OwnerCanvas == null)
            {
                return;
            }
            Release();
            var board = new Rect(0, 0, OwnerCanvas.ActualWidth, OwnerCanvas.ActualHeight);
            OpenNew(board.Contains(location) ? location : center);
        }

        /// <summary>
        /// Pastes the clipboard into the open text, or onto the board when no text is open.
        /// </summary>
        public void Paste()
        {
            if (editor != null && editAtom != null)
            {
                editor.Paste();
            }
            else
            {
                OwnerCanvas?.PasteAtom();
            }
        }

        public void SelAllText()
        {
            if (editor != null && editAtom != null)
            {
                editor.SelectAll();
            }
        }

        public override bool MouseDown(Point pt, bool isDouble = false)
        {
            if (OwnerCanvas?.CurPage == null)
            {
                return false;
            }
            Release();
            IAtom atom = OwnerCanvas.CurPage.Hit(pt);
            if (atom == null && isDouble)
            {
                atom = OwnerCanvas.SelectAtom;
            }
            if (atom?.Shape is Text)
            {
                editAtom = atom;
                isNew = false;
                IsAddNew = false;
                Open();
            }
            else if (!isDouble)
            {
                OpenNew(pt);
            }
            return true;
        }

        public override void MouseMove(Point pt)
        {
        }

        public override void MouseUp(Point pt)
        {
        }

        /// <summary>
        /// Ends the open edit and stores it.
        /// </summary>
        public override void Release()
        {
            if (editAtom == null)
            {
                return;
            }
            IAtom atom = editAtom;
            editAtom = null;
            var text = (Text)atom.Shape;
            string str = editor.Text;
            text.IsEditing = false;
            OwnerCanvas.AddToolControl(editor, false);
            atom.Visibility = Visibility.Visible;
            if (isNew)
            {
                if (string.IsNullOrWhiteSpace(str))
                {
                    return;
                }
                SetText(atom, str);
                OwnerCanvas.OperaAtom(atom, ActionType.add);
            }
            else if (str != text.StrText)
            {
                if (string.IsNullOrWhiteSpace(str))
                {
                    OwnerCanvas.OperaAtom(atom, ActionType.delete);
                    return;
                }
                SetText(atom, str);
                OwnerCanvas.OperaAtom(atom, ActionType.update);
            }
            atom.InvalidateVisual();
            // The text is shown again, and with it its selection frame.
            OwnerCanvas.RefleshSeletion();
        }

        private static void SetText(IAtom atom, string str)
        {
            var text = (Text)atom.Shape;
            // The editor's lines end in Environment.NewLine; Text splits lines at CRLF.
            text.StrText = str.Replace("\r\n", "\n").Replace("\n", "\r\n");
            text.RenderSize = Rect.Empty;
            text.Geometry = null;
            atom.Dirty = true;
        }

        private void OpenNew(Point pt)
        {
            editAtom = new Atom(new Text { Owner = OwnerCanvas, Location = ToPage(pt) });
            isNew = true;
            IsAddNew = true;
            Open();
        }

        private void Open()
        {
            var text = (Text)editAtom.Shape;
            Matrix m = Matrix;
            double scale = m.M11;
            if (editor == null)
            {
                editor = new TextEditControl();
            }
            text.IsEditing = true;
            editor.Text = text.StrText;
            editor.FontFamily = new FontFamily(text.FontAttr.Font_family);
            editor.FontSize = text.FontAttr.Font_size * scale;
            editor.Foreground = text.FontAttr.Color;
            editor.TextAlignment = text.FontAttr.Text_align;
            // The typed text sits where the stored text will draw: inside the text's padding,
            // wrapped at its width.
            Thickness padding = text.Padding;
            editor.TextMargin = new Thickness(padding.Left * scale, padding.Top * scale, padding.Right * scale, padding.Bottom * scale);
            // Without a wrap width the box grows with the text.
            editor.TextWidth = text.ActualWidth > 0 ? text.ActualWidth * scale : double.NaN;
            Point location = m.Transform(text.Location);
            Canvas.SetLeft(editor, location.X);
            Canvas.SetTop(editor, location.Y);
            if (!isNew)
            {
                editAtom.Visibility = Visibility.Collapsed;
            }
            if (editor.Parent == null)
            {
                OwnerCanvas.AddToolControl(editor);
            }
            editor.SelectionStart = editor.Text.Length;
            editor.Focus();
        }
    }
}
