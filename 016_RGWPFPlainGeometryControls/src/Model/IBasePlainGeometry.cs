/*
 * Contract a whiteboard card uses to drive one plane shape: its identity and kind, place and zoom,
 * selection and editing state, line look, saving and loading, and undo and redo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Model
{
    /// <summary>
    /// A plane shape as its whiteboard card drives it.
    /// </summary>
    public interface IBasePlainGeometry
    {
        event EventHandler OnOperating;

        event EventHandler OnOperated;

        string Id { get; set; }

        PlainGeometryType Type { get; }

        Rect Bound { get; }

        Point Location { get; set; }

        Panel Container { get; set; }

        double Scale { get; set; }

        bool IsSelected { get; set; }

        bool IsOperating { get; set; }

        bool IsDeepColorMode { get; set; }

        Brush LineBrush { get; set; }

        bool LineStyle { get; set; }

        /// <summary>
        /// The rotation handle and rotation point set RotateHandler or RotatePoint while dragging
        /// and Selected afterwards.
        /// </summary>
        PlainGeometryMode Mode { get; set; }

        Action<Point> AdjustLocationAction { get; set; }

        Action OnModified { get; set; }

        BasePlainSaveInfo GetSaveInfo();

        /// <summary>
        /// Takes a BasePlainSaveInfo of the kind GetSaveInfo returns.
        /// </summary>
        void SetSaveInfo(BasePlainSaveInfo info);

        void SetDefaultBrush(Brush brush);

        /// <summary>
        /// Undoes the last step, then calls action with it.
        /// </summary>
        void Undo(Action<Operation> action);

        /// <summary>
        /// Counterpart of Undo, with the same kind of callback.
        /// </summary>
        void Redo(Action<Operation> action);

        void ShowPoints();

        void HidePoints();
    }
}
