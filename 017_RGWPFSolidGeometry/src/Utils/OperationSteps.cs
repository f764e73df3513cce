/*
 * Keeps a solid's edit history as two stacks of Operation and replays steps through the owner. Add
 * stamps each step with the view model's current mode before pushing it. Undo and Recover move one
 * step between the stacks, and the private Apply picks what to restore from the step's type and
 * its old or new half. The undo half is OldInfo and Stretch/Rotate/Fill Old; the redo half is the
 * matching New values.
 */
using RG.WPF.SolidGeometry.Controls;
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Utils
{
    /// <summary>
    /// A solid's undo and redo stacks. Undo and Recover apply the step to the solid, then call
    /// the caller's action with it. Adding a step clears the redo stack.
    /// </summary>
    public class OperationSteps
    {
        /// <summary>
        /// The owner is the only way steps reach the solid: every branch of Apply writes through it
        /// or its BaseViewModel.
        /// </summary>
        private readonly IBaseGeometry owner;
        private readonly Stack<Operation> lastSteps = new Stack<Operation>();
        private readonly Stack<Operation> nextSteps = new Stack<Operation>();

        public OperationSteps(IBaseGeometry owner)
        {
            this.owner = owner;
        }

        public void Add(Operation operation)
        {
            // The step records the mode that was current when it was added; Apply does not read
            // Mode, so it travels with the operation to the callers' actions.
            operation.Mode = owner.BaseViewModel.Mode;
            lastSteps.Push(operation);
            // For example, after two Undo calls, an Add makes those two steps unrecoverable.
            nextSteps.Clear();
        }

        public bool HasLast()
        {
            return lastSteps.Count > 0;
        }

        public bool HasNext()
        {
            return nextSteps.Count > 0;
        }

        public void Undo(Action<Operation> action)
        {
            // On an empty stack nothing changes and the action is not called; Recover does the
            // same.
            if (lastSteps.Count == 0)
            {
                return;
            }
            Operation operation = lastSteps.Pop();
            // The state is restored and the stacks are updated before the action runs, so a
            // callback that checks HasLast or HasNext sees the new counts.
            Apply(operation, true);
            nextSteps.Push(operation);
            action?.Invoke(operation);
        }

        public void Recover(Action<Operation> action)
        {
            if (nextSteps.Count == 0)
            {
                return;
            }
            Operation operation = nextSteps.Pop();
            Apply(operation, false);
            lastSteps.Push(operation);
            action?.Invoke(operation);
        }

        public void Reset()
        {
            lastSteps.Clear();
            nextSteps.Clear();
        }

        private void Apply(Operation operation, bool undo)
        {
            // Info may be null; each branch below then falls back to another source or does
            // something different.
            var info = undo ? operation.OldInfo : operation.NewInfo;
            switch (operation.Type)
            {
                case OperationType.Stretch:
                    owner.BaseViewModel.Vector = undo ? operation.Stretch.Old : operation.Stretch.New;
                    owner.ResetViewportState();
                    break;
                case OperationType.Rotate:
                    // With unfold info the whole unfolded view is restored; otherwise Rotate must
                    // hold at least two vectors, which become the camera's two direction
                    // arguments.
                    if (info != null)
                    {
                        owner.SetViewPortUnfold(info);
                    }
                    else
                    {
                        Vector3D[] directions = undo ? operation.Rotate.Old : operation.Rotate.New;
                        owner.MainViewport.SetCameraInfo(directions[0], directions[1]);
                    }
                    owner.ResetViewportState();
                    owner.BaseViewModel.UpdateGeometryVisiblity();
                    break;
                case OperationType.Fill:
                    // A per-part fill takes precedence over whole-geometry colours from info; when
                    // both are null, the step changes nothing but still moves between stacks.
                    if (operation.Fill != null)
                    {
                        owner.BaseViewModel.FillPart(undo ? operation.Fill.Old : operation.Fill.New, operation.Fill.Name);
                    }
                    else if (info != null)
                    {
                        owner.InitGeometryColor(info);
                    }
                    break;
                case OperationType.Unfold:
                    // Null info stops the animation; a redo of a step marked IsUndoFast goes
                    // through RedoFast with the whole operation; every other case restores the
                    // unfold info. With no default branch, other types only move between stacks.
                    if (info == null)
                    {
                        owner.StopAnimation(true);
                    }
                    else if (!undo && operation.IsUndoFast)
                    {
                        owner.RedoFast(operation);
                    }
                    else
                    {
                        owner.SetViewPortUnfold(info);
                    }
                    break;
            }
        }
    }
}
