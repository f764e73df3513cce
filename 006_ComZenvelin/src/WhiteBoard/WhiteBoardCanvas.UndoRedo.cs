/*
 * Keeps two stacks of UndoRedoObject records for the whiteboard canvas, replays them against the
 * current page and broadcasts the resulting shape events on the EventBus; it also handles page
 * turning, turbo ink settings and ink-control visibility. An edit is recorded through
 * PushNewUro2UndoList, which snapshots the atom and empties RedoList. Undo moves the newest record
 * from UndoList to RedoList before applying it, and Redo moves it back. Each case is dispatched by
 * EActionType to helpers such as RemoveIAtom, InsertIAtom, UndoUpdate and UndoEraser. Every
 * GotoPage call ends in RefleshPage, which clears both stacks, so history never survives a page
 * change.
 */
using Com.Zenvelin.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Com.Zenvelin.DataModel.Settings;
using Com.Zenvelin.DataModel.Settings.Controls;
using Com.Zenvelin.Dot;
using RGui.Control.Dialog;
using RG.Client.APP.WhiteBoard;
using Com.Zenvelin.Interaction.Msgs;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Constant.Dot.Operation;
using Com.Zenvelin.Internal;
using Win = System.Windows;
using Com.Zenvelin.MsgCore.Commands;
using Com.Zenvelin.Dot.Logic;
using Com.Zenvelin.Interaction.Datas.Notify;
using Com.Zenvelin.TrGlobal;
using Com.Zenvelin.Plugin;
using EventCore;
using Msg = Com.Zenvelin.WhiteBoard.Msgs.ShapeEventData;
using log4net;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.DataModel.Client;
using Com.Zenvelin.MateFiles.Msgs;
using Com.Zenvelin.Component.Controls;
using Com.Zenvelin.Login;
using SC.Network;
using System.Web;
using Com.Zenvelin.Language;
using Com.Zenvelin.UserInfo.DataModel;
using Zenvelin.Utils;
using Com.Zenvelin.Permission.DataModel.Res;
using UserInfo.Common;
using Com.Zenvelin.MateFiles.Client;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Image = Com.Zenvelin.MateFiles.Shapes.Image;
using Shape = Com.Zenvelin.MateFiles.Shapes.Shape;
using Path = System.IO.Path;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 电子白板的输入区域
    /// 自由文本区域、涂鸦区域、页区域、PPT文件区域
    /// 撤销还原的全局信息
    /// </summary>
    public partial class WhiteBoardCanvas
        : Canvas, INotifyPropertyChanged, IDisposable, IPageCanvas
    {
        #region 撤销还原相关
        /// <summary>
        /// Recorded actions in the order they were done, with the newest last; PushUndoList drops
        /// the oldest entry once the count passes MaxUndoListCount.
        /// </summary>
        private ObservableCollection<UndoRedoObject> UndoList
        {
            set { undoList = value; }
            get { return undoList; }
        }
        /// <summary>
        /// Actions taken back by Undo, newest last; any newly recorded action empties this list so
        /// Redo can only replay a straight chain of undos.
        /// </summary>
        private ObservableCollection<UndoRedoObject> RedoList
        {
            set { redoList = value; }
            get { return redoList; }
        }

        /// <summary>
        /// 清空操作栈
        /// </summary>
        public void CleanUro2UndoList()
        {
            // Resets both stacks and both flags together; RefleshPage calls this after every page
            // change.
            UndoList.Clear();
            RedoList.Clear();
            this.CanRedo = false;
            this.CanUndo = false;
        }
        /// <summary>
        /// 添加新的UR到UndoList
        /// </summary>
        /// <param name="atom">对象</param>
        /// <param name="actionType">操作类型</param>
        public UndoRedoObject PushNewUro2UndoList(IBaseAtom atom, ActionType actionType = ActionType.add, bool isInnerOperation = false)
        {
            // CreateUndoObject clones the atom now, so this must be called before the atom is
            // changed or the before snapshot will already hold the new state.
            UndoRedoObject uro = this.CreateUndoObject(atom, actionType, isInnerOperation);
            PushNewUro2UndoList(uro);
            return uro;
        }

        public void PushNewUro2UndoList(UndoRedoObject uro)
        {
            PushUndoList(uro);
            // A fresh action makes the undone branch unreachable, so redo history is discarded
            // here.
            RedoList.Clear();
            this.CanRedo = true;
            // Marks the current slide as modified.
            this.isSlideChanged = true;
        }

        /// <summary>
        /// 撤销
        /// </summary>
        /// <param name="uro">撤销对象</param>
        public void Undo(UndoRedoObject uro = null)
        {
            // A null argument means a top-level user undo: selection is cleared and the record is
            // moved from the undo stack to the redo stack. Batch members are passed in explicitly,
            // so their recursive calls leave both stacks alone.
            if (uro == null)
            {
                CleanSelect();
                uro = this.PopUndoList();
                if (uro != null)
                {
                    this.PushRedoList(uro);
                }
            }

            // Still null here only when the undo stack was empty, so nothing is applied or
            // broadcast.
            if (uro == null)
            {
                return;
            }

            try
            {
                switch (uro.EActionType)
                {
                    case ActionType.add:
                    case ActionType.insert:
                        // Undoing an add or insert takes the atom off the page.
                        this.RemoveIAtom(uro.OActionObject as IAtom);
                        break;
                    case ActionType.delete:
                        // Undoing a delete puts the atom back at the index stored when the action
                        // was recorded.
                        InsertIAtom(uro.IShapeIndex, uro.OActionObject as IAtom);
                        break;
                    case ActionType.move:
                        // For a move, OBeforeObject holds the earlier position as a boxed int. The
                        // return skips the common event broadcast below.
                        Move(uro.OActionObject as IAtom, (int)uro.OUndoRedoData.OBeforeObject);
                        return;
                    case ActionType.update:
                        // UndoUpdate sends its own event, so the common broadcast is skipped.
                        UndoUpdate(uro);
                        return;
                    case ActionType.Eraser:
                        // UndoEraser sends one combined message for all its steps, so the common
                        // broadcast is skipped.
                        UndoEraser(uro);
                        return;
                    case ActionType.batch:
                        // The inner steps of a batch are undone in the reverse of the order they
                        // were stored, with each one broadcasting its own event; the batch itself
                        // then yields no event because CreateShapeEvent has no case for batch.
                        foreach (var uro2 in Enumerable.Reverse((uro as UndoRedoList).UndoRedoObjects))
                        {
                            Undo(uro2);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // A failure in any case is logged, and the event for the record is still built and
                // sent below.
                log.Error("Undo", e);
            }

            // CreateShapeEvent returns null for action types it has no mapping for, and then
            // nothing is sent.
            var notifyEvents = CreateShapeEvent(uro);
            if (notifyEvents != null)
            {
                EventBus.GetInstance().AsycTriggerId(notifyEvents);
            }
        }

        /// <summary>
        /// 还原
        /// </summary>
        public void Redo(UndoRedoObject uro = null)
        {
            // Same stack handling as Undo, in mirror image: the record leaves the redo stack and
            // goes back onto the undo stack.
            if (uro == null)
            {
                CleanSelect();
                uro = this.PopRedoList();
                if (uro != null)
                {
                    PushUndoList(uro);
                }
            }
            if (uro == null)
            {
                return;
            }

            switch (uro.EActionType)
            {
                case ActionType.add:
                    // Redoing an add appends the atom, while an insert goes back to its recorded
                    // index.
                    AddIAtom(uro.OActionObject as IAtom);
                    break;
                case ActionType.insert:
                    InsertIAtom(uro.IShapeIndex, uro.OActionObject as IAtom);
                    break;
                case ActionType.delete:
                    RemoveIAtom(uro.OActionObject as IAtom);
                    break;
                case ActionType.move:
                    // Moves forward to the position stored in OAfterObject.
                    Move(uro.OActionObject as IAtom, (int)uro.OUndoRedoData.OAfterObject);
                    return;
                case ActionType.update:
                    // The false argument makes UndoUpdate apply the after snapshot instead of the
                    // before one.
                    UndoUpdate(uro, false);
                    return;
                case ActionType.Eraser:
                    UndoEraser(uro, false);
                    return;
                case ActionType.batch:
                    // Batch members are replayed in their stored order, which is the reverse of
                    // how Undo walks them.
                    foreach (var uro2 in (uro as UndoRedoList).UndoRedoObjects)
                    {
                        Redo(uro2);
                    }
                    break;
                default:
                    break;
            }
            // Only cases that break out of the switch reach this redraw; move, update and Eraser
            // return early.
            UpdateCanvas(false);

            var notifyEvents = CreateShapeEvent(uro, false);
            if (notifyEvents != null)
            {
                EventBus.GetInstance().AsycTriggerId(notifyEvents);
            }
        }

        private void UndoUpdate(UndoRedoObject uro, bool undo = true)
        {
            var uroData = uro.OUndoRedoData;
            // Picks the snapshot to restore: the before state for undo, the after state for redo.
            // If that snapshot is not an IAtom, nothing is changed.
            IAtom u = undo ? uroData.OBeforeObject as IAtom : uroData.OAfterObject as IAtom;
            if (u == null)
            {
                return;
            }

            string atomID = (uro.OActionObject as IAtom).Id;
            // The live atom on the current page is looked up by Id and changed in place rather
            // than swapped for the snapshot object.
            IAtom c = CurPage.Find(x => x.Id == atomID);
            if (c == null)
            {
                log.Error("对象没了，应该查查是不是前面哪里有错了");
                return;
            }

            string oStrGeometry2 = String.Empty;

            if (c.Name == "image")
            {
                // The image backup file name is saved before the shape may be replaced by a clone,
                // and is written back afterwards.
                oStrGeometry2 = (c.Shape as Image).BakFile;
            }

            // This shape-level restore runs only when the snapshot's shape implements
            // ICommentsFollow.
            var obs = u.Shape as ICommentsFollow;
            if (obs != null)
            {
                var fs = c.Shape as ICommentsFollow;
                if (fs != null)
                {
                    if (c.Rotate != u.Rotate)
                    {
                        c.Rotate = u.Rotate;
                    }

                    // The edit type comes from the live shape when undoing and from the snapshot
                    // when redoing.
                    c.MoveTo(u.Shape.Bound, undo ? fs.EditType : obs.EditType);
                }
                var shape = c.Shape as LineShape;
                var fromShape = u.Shape as LineShape;
                if (shape != null && fromShape != null)
                {
                    // Line shapes keep their object and only take the snapshot's stylus points,
                    // after which the geometry is rebuilt. Other shapes are replaced by a clone of
                    // the snapshot shape, with the live UnionAtoms carried over.
                    shape.StylusPoints = fromShape.StylusPoints;
                    shape.Dirty = true;
                    shape.UpdateGeometry();
                }
                else
                {
                    var unionAtoms = c.Shape.UnionAtoms;
                    c.Shape = u.Shape.Clone();
                    c.Shape.UnionAtoms = unionAtoms;
                }
            }

            if (c.Name == "image")
            {
                (c.Shape as Image).BakFile = oStrGeometry2;
                (u.Shape as Image).BakFile = oStrGeometry2;
            }

            if (c is UserControl)
            {
                // Atoms that are UserControls, meaning the card types below, are restored through
                // their own UpdateData and MoveTo instead of by swapping shapes.
                c.Rotate = u.Rotate;

                var fchard = c as HanziCard;
                var tochard = u as HanziCard;
                if (fchard != null && tochard != null)
                {
                    // The edit type passed to MoveTo is 9, or 5 when the character text or the
                    // number of characters differs between the two cards.
                    int afterEditType = 9;
                    var fci = fchard.Info as RG.WPF.Chinese.Model.SaveCharacterInfo;
                    var tci = tochard.Info as RG.WPF.Chinese.Model.SaveCharacterInfo;
                    if (fchard.Hanzi != tochard.Hanzi
                        || fci.Characters.Count != tci.Characters.Count)
                    {
                        afterEditType = 5;
                    }

                    fchard.UpdateData(tci, true);
                    c.MoveTo(u.Bound, afterEditType);
                }
                else
                {
                    var fl = c as Letter;
                    var tol = u as Letter;
                    if (fl != null && tol != null)
                    {
                        // A letter whose JSON differs from the snapshot is moved with edit type
                        // 999 and gets its data reloaded. When only the bounds changed, it is
                        // moved with edit type 9.
                        if (fl.GetLetterJsonData() != tol.LetterData)
                        {
                            c.MoveTo(u.Bound, 999);
                            fl.UpdateData(tol.Info, true);
                        }
                        else
                        {
                            c.MoveTo(u.Bound, 9);
                        }
                    }
                    else
                    {
                        var fwordcard = c as WordCard;
                        var towordcard = u as WordCard;
                        // Word cards are restored only when both objects share an Id and differ by
                        // EqualAtom. The bounds are moved only when the mode is unchanged.
                        if (fwordcard != null && towordcard != null
                            && fwordcard.Id == towordcard.Id && !fwordcard.EqualAtom(towordcard))
                        {
                            var mode = fwordcard.Mode;
                            if (towordcard.Mode == mode)
                            {
                                c.MoveTo(u.Bound, 9);
                            }
                            fwordcard.UpdateData(towordcard.Info, true, true);
                        }
                        else
                        {
                            var bsgc = c as BaseSolidGeometryCard;
                            if (bsgc != null && u is BaseSolidGeometryCard)
                            {
                                // Changes made inside a solid geometry card are replayed by the
                                // card's own Undo or Redo. Otherwise only a bounds change is
                                // restored.
                                if (uro.IsInnerOperation)
                                {
                                    if (undo)
                                    {
                                        bsgc.Undo();
                                    }
                                    else
                                    {
                                        bsgc.Redo();
                                    }
                                }
                                else if (c.Bound != u.Bound)
                                {
                                    // Rotation is zeroed and IsUndoMoveTo is set around MoveTo,
                                    // then the snapshot's rotation is applied afterwards.
                                    c.Rotate = 0;
                                    bsgc.IsUndoMoveTo = true;
                                    c.MoveTo(u.Bound, 9);
                                    bsgc.IsUndoMoveTo = false;
                                    c.InvalidateVisual();

                                    c.Rotate = u.Rotate;
                                }
                            }
                            else
                            {
                                // 理论上来说各个几何卡片应该有公共接口操作，但是因为目前split版改动比较大
                                // 先暂时这样处理
                                var bpgc = c as BasePlainGeometryCard;
                                // Plain geometry cards are restored only for inner operations,
                                // through their own undo and redo.
                                if (bpgc != null && u is BasePlainGeometryCard && uro.IsInnerOperation)
                                {
                                    if (undo)
                                    {
                                        bpgc.Undo();
                                    }
                                    else
                                    {
                                        bpgc.Redo();
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Pushes the restored state to the page and redraws before listeners are told.
            UpdateIAtom(c);
            c.InvalidateVisual();
            CreateShapeEvent(uro);

            // Broadcasts the update with event code 113, the recorded shape index and the current
            // page id, then hands the same code to UpdateComments for the atom.
            var notifyEvents = new ShapeEventData(113L, c, this, null) { ShapeIndex = uro.IShapeIndex, PageId = CurPage.Id };
            EventBus.GetInstance().AsycTriggerId(notifyEvents);

            UpdateComments(c, 113L);
        }

        //撤销橡皮自动删除的图形
        private void UndoEraser(UndoRedoObject uro, bool undo = true)
        {
            // An eraser record is an UndoRedoList of delete, update and add or insert steps. They
            // are applied in stored order in both directions, and their events are gathered into
            // one ShapesEventData message.
            UndoRedoList list = uro as UndoRedoList;
            Msgs.ShapesEventData msg = new ShapesEventData(this);
            msg.PageId = CurPage.Id;
            foreach (var uroI in list.UndoRedoObjects)
            {
                Msgs.ShapeEventData notifyEvents = null;
                switch (uroI.EActionType)
                {
                    case ActionType.delete:
                        if (undo)
                        {
                            InsertIAtom(uroI.IShapeIndex, uroI.OActionObject as IAtom);
                            notifyEvents = new ShapeEventData(UpdateAtomEvents.UpdateAtomInsert, uroI.OActionObject as IAtom, this, null)
                            {
                                PageId = CurPage.Id,
                                ShapeIndex = uroI.IShapeIndex
                            };
                        }
                        else
                        {
                            this.RemoveIAtom(uroI.OActionObject as IAtom);
                            notifyEvents = new ShapeEventData(UpdateAtomEvents.UpdateAtomDelete, uroI.OActionObject as IAtom, this, null)
                            {
                                PageId = CurPage.Id,
                                ShapeIndex = uroI.IShapeIndex
                            };
                        }
                        break;
                    case ActionType.update:
                        // An update step stores either a geometry string, which is written into
                        // the atom's StringShape, or a whole Shape, which replaces the atom's
                        // shape.
                        object o = undo ? uroI.OUndoRedoData.OBeforeObject : uroI.OUndoRedoData.OAfterObject;
                        if (o is string)
                        {
                            StringShape s = (uroI.OActionObject as IAtom).Shape as StringShape;
                            s.StrGeometry = o as string ?? "";
                        }

                        else
                        {

                            (uroI.OActionObject as IAtom).Shape = o as Shape;
                        }


                        UpdateIAtom(uroI.OActionObject as IAtom);
                        notifyEvents = new ShapeEventData(UpdateAtomEvents.UpdateAtomUpdate, uroI.OActionObject as IAtom, this, null)
                        {
                            PageId = CurPage.Id,
                            ShapeIndex = uroI.IShapeIndex
                        };
                        break;
                    case ActionType.add:
                    case ActionType.insert:
                        // Undoing an added step removes the atom, and redoing it inserts it at its
                        // recorded index.
                        if (undo)
                        {
                            RemoveIAtom(uroI.OActionObject as Atom);
                            notifyEvents = new ShapeEventData(UpdateAtomEvents.UpdateAtomDelete, uroI.OActionObject as Atom, this, null)
                            {
                                PageId = CurPage.Id,
                                ShapeIndex = uroI.IShapeIndex
                            };
                        }
                        else
                        {
                            InsertIAtom(uroI.IShapeIndex, uroI.OActionObject as Atom);
                            notifyEvents = new ShapeEventData(UpdateAtomEvents.UpdateAtomInsert, uroI.OActionObject as Atom, this, null)
                            {
                                PageId = CurPage.Id,
                                ShapeIndex = uroI.IShapeIndex
                            };
                        }
                        break;
                    default:
                        break;
                }

                if (notifyEvents != null)
                {
                    msg.Add(notifyEvents);
                }
            }
            // The canvas is redrawn once after all steps, and then the single combined message is
            // sent.
            UpdateCanvas(false);

            EventBus.GetInstance().AsycTriggerId(msg);
        }


        #region UndoListMethod
        /// <summary>
        /// 上一步的列表
        /// </summary>
        /// <param name="uro">对象</param>
        private void PushUndoList(UndoRedoObject uro)
        {
            // The size check runs before the add, so the list can hold MaxUndoListCount + 1
            // entries. With a limit of 50, a push at 51 entries removes one and adds one, leaving
            // 51.
            if (this.UndoList.Count > WhiteBoardCanvas.MaxUndoListCount)
            {
                UndoList.RemoveAt(0);
            }
            this.UndoList.Add(uro);
            this.CanUndo = true;
            Console.WriteLine("UndoList.Count:" + this.UndoList.Count);
        }
        /// <summary>
        /// 在上一步列表中最后一个
        /// </summary>
        /// <returns>对象</returns>
        private UndoRedoObject PopUndoList()
        {
            // Returns null on an empty stack; Undo treats that as nothing to do.
            if (this.UndoList.Count == 0)
            {
                return null;
            }
            // 得到页面更改的撤销栈
            UndoRedoObject uro = this.UndoList[this.UndoList.Count - 1];
            this.UndoList.Remove(uro);
            // Raises a change notification for CanUndo so bound controls re-read it.
            SetPropretyChanged(this, nameof(CanUndo));
            return uro;
        }

        /// <summary>
        /// 下一步的列表
        /// </summary>
        /// <param name="uro">对象</param>
        private void PushRedoList(UndoRedoObject uro)
        {
            this.RedoList.Add(uro);
            this.CanRedo = true;
            Console.WriteLine("UndoList.Count:" + this.UndoList.Count);
        }

        /// <summary>
        /// 在下一步列表中最后一个
        /// </summary>
        /// <returns>对象</returns>
        private UndoRedoObject PopRedoList()
        {
            // Returns null on an empty stack; Redo treats that as nothing to do.
            if (this.RedoList.Count == 0)
            {
                return null;
            }
            // 得到页面更改的还原栈
            var uro = this.RedoList[this.RedoList.Count - 1];
            this.RedoList.Remove(uro);
            this.CanRedo = true;
            return uro;
        }
        #endregion

        private UndoRedoObject CreateUndoObject(IBaseAtom atom, ActionType actionType = ActionType.add, bool isInnerOperation = false)
        {
            // Only the before snapshot is filled here. The redo path of UndoUpdate reads
            // OAfterObject and does nothing when it is not an IAtom.
            UndoData uurData = new UndoData()
            {
                OBeforeObject = atom.Clone()
            };
            // IShapeIndex is the shape count at recording time, the slot just past the last shape;
            // on a page with 3 shapes it records 3. IPageIndex is the current slide index.
            UndoRedoObject uro = new UndoRedo.UndoRedoObject()
            {
                EActionType = actionType,
                EObjectType = ObjectType.Atom,
                OActionObject = atom,
                OUndoRedoData = uurData,
                IShapeIndex = this.CurPage.ShapeCount,
                IPageIndex = this.SlideIndex,
                IsInnerOperation = isInnerOperation
            };

            return uro;
        }

        private Msgs.ShapeEventData CreateShapeEvent(UndoRedoObject uro, bool undo = true)
        {
            // -1 marks "no event": move, Eraser and batch records fall through and return null.
            long action = -1;
            switch (uro.EActionType)
            {
                // The mapping depends on direction. Add gives delete on undo and Default on redo,
                // insert gives delete or insert, delete gives Default or delete, and update gives
                // update both ways.
                case ActionType.add:
                    action = undo ? UpdateAtomEvents.UpdateAtomDelete : UpdateAtomEvents.Default;
                    break;
                case ActionType.insert:
                    action = undo ? UpdateAtomEvents.UpdateAtomDelete : UpdateAtomEvents.UpdateAtomInsert;
                    break;
                case ActionType.delete:
                    action = undo ? UpdateAtomEvents.Default : UpdateAtomEvents.UpdateAtomDelete;
                    break;
                case ActionType.update:
                    action = UpdateAtomEvents.UpdateAtomUpdate;
                    break;
                default:
                    break;
            }

            if (action == -1)
            {
                return null;
            }

            var msg = new Msgs.ShapeEventData(action, uro.OActionObject as IAtom, this, null)
            {
                ShapeIndex = uro.IShapeIndex,
                PageId = CurPage.Id
            };
            Atom Atom = uro.OActionObject as Atom;
            if (Atom != null)
            {
                // Events that re-create an image atom carry its backup file for upload, keyed by
                // atom Id. A BakFile of "a.png" gives TempFolder\images\a.png.
                if (action == UpdateAtomEvents.Default || action == UpdateAtomEvents.UpdateAtomInsert)
                {
                    var image = Atom.Shape as Image;
                    if (image != null)
                    {
                        string file = Path.Combine(FileConstants.TempFolder, "images", image.BakFile);
                        msg.UpFiles.Add(Atom.Id, file);
                    }
                }
            }
            return msg;
        }
        #endregion

        #region public

        /// <summary>
        /// 翻到某页
        /// </summary>
        public void GotoPage(bool next = true, int index = -1, bool isFromPPT = false)
        {
            // The finally block makes RefleshPage run after every call, including the early return
            // and the out-of-range throw, so undo history is cleared each time.
            try
            {
                this.ClearTurbo();
                this.ClearLasso();
                log.Debug($"GotoPage:[{next} - {index}]");
                // 清除选择
                this.CleanSelect();
                // An explicit index takes priority over the next flag. Without one, the page steps
                // by one and stops at either end without wrapping.
                if (index > -1)
                {
                    if (index > (this.SlidesCount - 1))
                    {
                        // Indexes at or above SlidesCount throw, while negative ones select
                        // relative navigation instead.
                        throw new ArgumentOutOfRangeException("PageIndex is Out of PageSlides");
                    }
                    // Asking for the page already shown only records it as the last page, and no
                    // page event is sent.
                    if (this.SlideIndex == index)
                    {
                        if (this.curPage != null)
                        {
                            this.SetLastPageID(this.CurFile.Owner, this.curPage.Id);
                        }
                        return;
                    }
                    this.SlideIndex = index;
                }
                else if (next)
                {
                    if (this.SlideIndex < (this.SlidesCount - 1))
                    {
                        this.SlideIndex++;
                    }
                }
                else
                {
                    if (this.SlideIndex > 0)
                    {
                        this.SlideIndex--;
                    }
                }
                // Remembers the page now shown as the file owner's last page.
                if (this.curPage != null)
                {
                    this.SetLastPageID(this.CurFile.Owner, this.curPage.Id);
                }

                // 发生翻页时执行
                PageEventMsg notifyEvents = new PageEventMsg(103L, this.curPage, this, null)
                {
                    PageIndex = this.SlideIndex

                };
                EventBus.GetInstance().AsycTriggerId(notifyEvents);

                // Reports 1 for a relative step and 2 for a jump to an explicit index.
                GernerMethod.SendDotModel(DotOperaType.ControlChangePage, index < 0 ? 1 : 2);
            }
            finally
            {
                this.RefleshPage();
            }
        }

        public void Pre()
        {
            // When a handler is attached, navigation is handed to it entirely and this canvas does
            // not change its own page.
            if (this.WhiteBoardChangePreEvent == null)
            {
                this.GotoPage(false); // 默认为上一页
            }
            else
            {
                GernerMethod.SendDotModel(DotOperaType.ControlChangePage, 2);
                this.WhiteBoardChangePreEvent(this, EventArgs.Empty);
            }
        }

        public void Next()
        {
            if (this.WhiteBoardChangeNextEvent == null)
            {
                this.GotoPage();// 默认为NEXT
            }
            else
            {
                GernerMethod.SendDotModel(DotOperaType.ControlChangePage, 2);
                this.WhiteBoardChangeNextEvent(this, EventArgs.Empty);
            }
        }

        public void GotoPage(int index)
        {
            // Negative indexes are ignored here, because GotoPage(bool, int) would read them as
            // relative navigation.
            if (index < 0)
            {
                return;
            }
            if (this.WhiteBoardChangeGotoPageEvent == null)
            {
                this.GotoPage(true, index);// 默认为NEXT
            }
            else
            {
                GernerMethod.SendDotModel(DotOperaType.ControlChangePage, 1);
                this.WhiteBoardChangeGotoPageEvent(this, index);
            }
        }

        public void SetInkControlCursorNull()
        {
            this.inkControl.Cursor = null;
        }

        #region turbo
        /// <summary>
        /// 使用Turbo
        /// </summary>
        public bool EnableTurbo
        {
            get
            {
                return this.enableTurbo;
            }
            set
            {
                // The port name is set before turbo is switched on, so the ink control has a port
                // to use when it enables.
                this.enableTurbo = value;
                //由主备控制器判断使用那个COM口
                //断开QR 使用IR时，IR应该是有值的
                //连接QR 使用QR时，IR也是有值，但为空
                //要以QR中是否有值来判断到底使用那个接收器
                this.inkControl.TurboPortName = Com.Zenvelin.Constant.GlobalConfig.TurboCOMName;
                this.inkControl.EnableTurbo = value;
            }
        }
        public void ClearTurbo()
        {
            // Clearing is sent only when an ink control exists and turbo is on; otherwise the call
            // does nothing.
            if (this.inkControl != null && this.inkControl.EnableTurbo)
            {
                this.inkControl.SendTurboClear();
            }
        }

        public void ChangeTurboStylusType(int stylusType)
        {
            // Same guard as ClearTurbo: the stylus type is forwarded only while turbo is active.
            if (this.inkControl != null && this.inkControl.EnableTurbo)
            {
                this.inkControl.ChangeTurboStylusType(stylusType);
            }
        }
        #endregion
        /// <summary>
        /// 关闭白板后回收inkCobntrol的资源
        /// 释放画笔，否则关闭白板，ppt服务就无法关闭
        /// </summary>
        public void ReleaseInkControl(object sender, IEventData eventData)
        {
            // Its signature matches an EventBus handler, so it can be subscribed directly to an
            // event.
            this.inkControl.ReleaseAll();
        }
        #endregion

        #region 重载
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
        }
        #endregion

        #region 切换墨水
        /// <summary>
        /// 切换墨水类型时设置inkControl的可见性
        /// </summary>
        protected virtual void OnInkTypeChange(InkType inkType)
        {
            // Only the pen ink type shows the ink control. Pointer, lasso and every other type
            // collapse it so that input reaches the canvas.
            switch (inkType)
            {
                case InkType.pen:
                    this.inkControl.Visibility = Visibility.Visible;
                    break;
                case InkType.pointer:
                case InkType.lasso:
                default:
                    this.inkControl.Visibility = Visibility.Collapsed;
                    break;
            }
        }
        #endregion

        public void SetPropretyChanged(object sender, string eas)
        {
            // The sender is passed through as given, so callers can raise notifications on behalf
            // of another object.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(sender, new PropertyChangedEventArgs(eas));
            }
        }

        private void RefleshPage()
        {
            // Runs after every page change: it re-enables both navigation flags, discards undo and
            // redo history, and syncs SlideScal with the new page's width scale.
            this.CanNext = true;
            this.CanPrev = true;
            this.CleanUro2UndoList();
            if (this.CurPage != null)
            {
                this.SlideScal = this.CurPage.PagePara.Scal.Width;
            }
        }

        private void ClearLasso()
        {
            if (this.CurrentLassoTool != null)
            {
                // Passes whether the lasso is the active tool, so Clear can act on that.
                this.CurrentLassoTool.Clear(this.ToolManager.ActiveTool == this.CurrentLassoTool);
            }
        }
    }
}
