using System;
using System.Collections.Generic;

namespace RG.WPF.PlainGeometry.Model
{
    /// <summary>
    /// A shape's undo and redo stacks. Adding a step clears the redo stack.
    /// </summary>
    public class OperationSteps
    {
        private readonly Stack<Operation> undoSteps = new Stack<Operation>();
        private readonly Stack<Operation> redoSteps = new Stack<Operation>();
        private readonly Controls.BasePlainGeometry owner;

        public OperationSteps(Controls.BasePlainGeometry owner)
        {
            this.owner = owner;
        }

        public void Add(Operation step)
        {
            undoSteps.Push(step);
            redoSteps.Clear();
        }

        /// <summary>
        /// Undoes the last step on the shape, then calls action with it. Nothing happens when
        /// there is no step.
        /// </summary>
        public void Undo(Action<Operation> action)
        {
            if (undoSteps.Count == 0)
            {
                return;
            }
            Operation step = undoSteps.Pop();
            owner.Undo(step);
            redoSteps.Push(step);
            action?.Invoke(step);
        }

        public void Redo(Action<Operation> action)
        {
            if (redoSteps.Count == 0)
            {
                return;
            }
            Operation step = redoSteps.Pop();
            owner.Redo(step);
            undoSteps.Push(step);
            action?.Invoke(step);
        }
    }
}
