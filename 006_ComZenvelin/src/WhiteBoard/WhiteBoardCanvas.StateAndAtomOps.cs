/*
 * Handles stylus-up, keyboard, mouse-wheel, activation and visibility events for the whiteboard
 * canvas, holds its page, file, tool and color state, and applies shape (atom) changes to the
 * current page. A single change runs OperaAtom → UpdateAtom → CloudOpera. CloudOpera edits the
 * page and pushes an undo record. UpdateAtom posts a ShapeEventData on the EventBus, and
 * UpdateComments sends matching events for attached comments. OperaAtoms and AddErasorUndo batch
 * eraser results into one UndoRedoList. The field curAtomClone is shared: UpdateAtom stores a
 * clone after every successful change, and the next update in CloudOpera uses that clone as its
 * undo "before" state.
 */
using Com.Zenvelin.Utils;
using Com.Zenvelin.Dot;
using Com.Zenvelin.Component.TipWindows;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Dot.Extensions;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Tools;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools.Erasors;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using EventCore;
using Newtonsoft.Json;
using RG.WPF.Controls.Ink;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// ** 理论上应该是写在Com.Zenvelin.WhiteBoard.WhiteBoardCanvas的分部类中，但是想到写的太杂乱，所以没有弄之类的分部还是原来的文件中
    /// WhiteBoardCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class WhiteBoardCanvas : Canvas, IPageCanvas
    {
        #region 这个分部类包含内容

        #region Windows系统事件OnRenderSizeChanged OnStylusUp OnKeyDown  OnMouseWheel DependencyPropertyChange

        /// <summary>
        /// Runs in three phases. It first ends any multi-finger gesture once at most one contact
        /// remains, then handles a temporary eraser, then finishes the stroke for the lifted
        /// device. The early returns in the later phases skip ReleaseAllTouchCaptures.
        /// </summary>
        protected override void OnStylusUp(StylusEventArgs e)
        {
            base.OnStylusUp(e);

            // At most one contact remains, so the scale and scroll gesture is over: its flags,
            // counters and per-finger distance lists are reset.
            if (this.TouchesOver.Count() <= 1)
            {
                if (readyToScale) readyToScale = false;
                // Renders with flag true only when readyToUpdateCanvas is false.
                if (!readyToUpdateCanvas) UpdateCanvas(true);
                //清理双指
                readyToScaleNum = 0;
                readyToScaleKList = new List<double>();
                moveLenLists = new Dictionary<int, List<double>>();
                log.Debug("----------------------clear --------------");

                RestTimer();
                this.bdCanvas.Visibility = Visibility.Hidden;


                // Outside PPT and altimeter modes, having tracked more than one contact counts as
                // a two-finger scroll. SendDotModel gets 2 in pen mode and 1 in pointer mode.
                if (!Constants.IsPPT && !Constants.IsAltimeter)
                {
                    if (MovePointsLists.Keys.Count > 1)
                    {
                        if (IsPen || IsPointer) //双指加入批注滚动事件
                        {
                            int isPen = IsPen ? 2 : 1;
                            GernerMethod.SendDotModel(DotOperaType.Dot_11_08_12, isPen);
                        }
                    }
                }

                // The tracked points are kept only in PPT mode without altimeter; every other
                // combination clears them.
                if (!Constants.IsPPT || Constants.IsAltimeter)
                    MovePointsLists.Clear();
            }

            // The temporary eraser is handled only once at most one contact remains, after its
            // size range is shrunk back with false.
            if (tempEraTool != null && this.TouchesOver.Count() <= 1)
            {
                //zoomout StrokeEraredStatus 
                this.SetEraserSizeRange(false);
                //如果临时橡皮和橡皮工具不重叠可移除临时橡皮擦
                if (!IsEraser)
                {
                    // Not in eraser tool: the temporary eraser is reset at the lift point and the
                    // method ends here, so no stroke is finished for this lift.
                    ResetTempEraTool(e.GetPosition(this));
                    return;
                }
                // Eraser tool is active, so the temporary eraser is just dropped and normal stroke
                // handling continues.
                tempEraTool = null;
            }

            // Lifts on sources that CheckCanTouch rejects stop here without releasing touch
            // captures.
            if (!CheckCanTouch(e.OriginalSource)) return;

            log.Debug("WhiteBoardTools OnStylusUp:" + this.TouchesOver.Count().ToString() + " and e.StylusDevice.Id is " + e.StylusDevice.Id.ToString());
            // Pointer and multi-pen modes track each finger in movePoints by stylus id.
            if (tempEraTool == null && (IsPointer || IsMultiPen))//添加一个是否是临时橡皮擦状态
            {
                //双指触控不会执行start move because inputdevice is null so finger1 add finger2 set nuall will cause not handlemove
                if (this.TouchesOver.Count() == 1 && this.TouchesOver.FirstOrDefault(x => x.Id == e.StylusDevice.Id) == null ||
                    this.TouchesOver.Count() > 1)
                {
                    // Either the one remaining contact is a different finger or several fingers
                    // are still down. Only this finger's points and the down point are dropped,
                    // and the stroke stays open for the others.
                    movePoints.Remove(e.StylusDevice.Id);
                    DownPoint = null;
                    return;
                }
                // All tracked points are cleared before BoardMouseUp, so the next gesture does not
                // reuse moves from this one.
                movePoints.Clear();
                //双指也需要移动，必须清空上一次的移动点
                this.BoardMouseUp(e.GetPosition(this));
                inputDevice = null;
            }
            else
            {
                // Other tools finish the stroke only for the device that started it, or when none
                // is recorded. A second finger lifting is ignored here but still has its capture
                // released below.
                if (inputDevice == null || inputDevice.Id == e.StylusDevice.Id)
                {
                    movePoints.Clear();
                    this.BoardMouseUp(e.GetPosition(this));
                    inputDevice = null;
                }
            }

            //MultiPen 多笔模式下的触摸事件，OnStylusUp情况
            this.ReleaseAllTouchCaptures();
        }

        /// <summary>
        /// Keys event
        /// </summary>
        /// <param name="e"></param>
        protected void OnWindowKeyDown(KeyEventArgs e)
        {
            // Shortcuts are handled only when Control is the sole modifier. Ctrl+Shift+Z, for
            // example, falls to the else branch and does nothing there.
            this.WriteToConsoleLine("OnWindowKeyDown:[{0}] Time :[{1}]", e.Key, e.Timestamp);
            base.OnKeyDown(e);

            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.W:
                        break;

                    case Key.X:
                        break;

                    case Key.C:

                        this.CopyAtom();
                        break;

                    case Key.V:
                        // KeyEventArgs.Timestamp is in milliseconds, so a Ctrl+V within one second
                        // of lastKeyVTime is dropped.
                        if (e.Timestamp - lastKeyVTime < 1000) return;

                        System.Console.WriteLine("lastKeyVTime = " + lastKeyVTime);
                        Paste(true, e);

                        break;

                    case Key.Z:
                        Undo(null);
                        break;

                    case Key.Y:
                        Redo(null);
                        break;

                    case Key.Add:
                    case Key.OemPlus:
                        // Zooms about the canvas centre in 0.1 steps. Rounding to one decimal
                        // keeps the scale from drifting, e.g. 1.2 + 0.1 gives 1.3 rather than
                        // 1.3000000000000003.
                        CanvasScal(new Point(this.ActualWidth / 2, this.ActualHeight / 2), Math.Round(SlideScal + 0.1, 1));
                        break;

                    case Key.Subtract:
                    case Key.OemMinus:
                        CanvasScal(new Point(this.ActualWidth / 2, this.ActualHeight / 2), Math.Round(SlideScal - 0.1, 1));
                        break;
                }
            }
            else
            {
                // Without Control, only Delete acts; it removes the current atom through
                // DeleteAtom.
                switch (e.Key)
                {
                    case Key.Up:
                        break;

                    case Key.Delete:
                        DeleteAtom();
                        break;
                }
            }
        }

        /// <summary>
        /// Mouse wheel moved (assume it's a scroll?)
        /// </summary>
        /// <param name="e"></param>
        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            // Ignored while the text tool is active. In pointer mode the wheel zooms about the
            // cursor.
            base.OnMouseWheel(e);

            if (ActiveTool.InkType == Tools.InkType.text)
                return;

            if (this.IsPointer)
            {
                Point point = e.GetPosition(this);
                // e.Delta / 120 is integer division before the multiply. One notch (120) gives
                // +0.1, 240 gives +0.2, -120 gives -0.1, and a partial delta such as 60 gives 0,
                // so the scale does not change.
                double num1 = e.Delta / 120 * 0.1;
                this.CanvasScal(point, Math.Round(SlideScal + num1, 1));

                GernerMethod.SendDotModel(DotOperaType.Dot_11_08_04, 1);
            }
        }
        #endregion

        private void WhiteBoardCanvas_KeyDown(object sender, KeyEventArgs e)
        {
            // Routes the canvas KeyDown handler into the shared shortcut logic.
            this.OnWindowKeyDown(e);
        }

        /// <summary>
        /// Detects a screen resolution change. It compares the size stored in GlobalNotifyProperty
        /// with the live SystemParameters values, and primaryScreen* caches the size that was last
        /// reported.
        /// </summary>
        private void WhiteBoardCanvas_DeactivatedOrActivated(object sender, EventArgs e)
        {
            //有时会出现初始值为0，0
            if (GlobalNotifyProperty.PrimaryScreenHeight == 0 || GlobalNotifyProperty.PrimaryScreenWidth == 0)
                return;

            // The first call after a reset seeds the cache from the global values.
            if (primaryScreenHeight == 0)
            {
                primaryScreenHeight = GlobalNotifyProperty.PrimaryScreenHeight;
                primaryScreenWidth = GlobalNotifyProperty.PrimaryScreenWidth;
            }

            // The stored and live sizes match to five decimals, so nothing changed. The cache is
            // cleared so that the next call seeds it again.
            if (Math.Round(GlobalNotifyProperty.PrimaryScreenHeight, 5) == Math.Round(SystemParameters.PrimaryScreenHeight, 5)
                &&
                Math.Round(GlobalNotifyProperty.PrimaryScreenWidth, 5) == Math.Round(SystemParameters.PrimaryScreenWidth, 5))
            {
                primaryScreenHeight = 0;
                primaryScreenWidth = 0;

                return;
            }

            // The live size differs from the cache. The cache takes the live values before the tip
            // is shown, so the same change does not raise the tip again on the next activation.
            if (Math.Round(primaryScreenWidth, 5) != Math.Round(SystemParameters.PrimaryScreenWidth, 5) ||
                Math.Round(primaryScreenHeight, 5) != Math.Round(SystemParameters.PrimaryScreenHeight, 5))
            {
                primaryScreenHeight = SystemParameters.PrimaryScreenHeight;
                primaryScreenWidth = SystemParameters.PrimaryScreenWidth;
                TipWindow.Show("发现系统分辨率发生改变，部分功能将无法正常使用，需要重启Windows", this);
                return;
            }
        }

        /// <summary>
        /// Outside PPT mode, every visibility change resets the board. Becoming visible also
        /// reloads the atoms with false.
        /// </summary>
        private void WhiteBoardCanvas_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            //ppt模式下不需要
            if (Constants.IsPPT) return;

            ResetWhiteBoard();

            //不知道什么时候调用所以再调用一次，方式再快捷键出错
            if (object.Equals(true, e.NewValue))
            {
                this.OnLoadAtoms(false);
            }
        }

        /// <summary>
        /// Window message hook: message 776 clears LastClipObject, and every other message leaves
        /// state untouched.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 776)
                this.LastClipObject = null;
            return hwnd;
        }


        #region 属性定义
        /// <summary>
        /// 构建当前操作页
        /// </summary>
        public SlidePage CurPage
        {
            // Assignment is delegated entirely to UpdatePage.
            set
            {
                UpdatePage(value);
            }
            get
            {
                // Lazily resolves the page. It takes it from CurFile when SlideIndex is in range,
                // and creates one with AddPage(-1) when the file has no slides.
                if (curPage == null)
                {
                    if (SlidesCount > SlideIndex && SlideIndex > -1)
                    {
                        curPage = CurFile.SlidePages[SlideIndex];
                    }
                    if (curPage == null && SlidesCount == 0)
                    {
                        AddPage(-1); // 创建一个页 并将其添加到页集合中
                        log.Error("curPage is null and add a page.");
                    }
                }
                // Returns the field after the attempts above. It can still be null when slides
                // exist but SlideIndex is out of range.
                return curPage;
            }
        }

        public bool IsCurPageIsNull
        {
            // Reads the field directly, so checking it never triggers the lazy page creation in
            // CurPage.
            get
            {
                return curPage == null;
            }
        }


        /// <summary>
        /// 当前白板的画笔类型
        /// 源码是在设置某种画笔类型时设置了interaction界面的工具栏状态
        /// </summary>
        public InkType InkType
        {
            get
            {
                return this.penType;
            }
            // Acts only on a real change. The toolbar mapping sees the old and new values before
            // the field is updated, and OnInkTypeChange runs after it.
            set
            {
                //防止重复操作，多次触发工具栏事件  added 2016-11-02
                if (this.penType != value)
                {
                    this.UpdateMenuSwitchPath(this.penType, value);
                    this.penType = value;

                    this.OnInkTypeChange(this.penType);
                }
            }
        }

        /// <summary>
        /// Maps an InkType onto the toolbar ToolType. Text is rewritten to pointer first, so the
        /// toolbar shows Pointer while text is active. InkType values without a case leave ToolType
        /// as it was.
        /// </summary>
        private void UpdateMenuSwitchPath(InkType field, InkType value)
        {
            if (field == value)
                return;

            if (value == InkType.text)
                value = InkType.pointer;

            switch (value)
            {
                case InkType.pointer:
                    ToolType = ToolType.Pointer;
                    break;
                case InkType.pen:
                    ToolType = ToolType.Pen;
                    break;
                case InkType.eraser:
                    ToolType = ToolType.Eraser;
                    break;
                case InkType.lasso:
                    ToolType = ToolType.Lasso;
                    break;

                case InkType.text:
                    break;
            }
        }
        /// <summary>
        /// 工具栏状态
        /// </summary>
        public ToolType ToolType
        {
            get
            {
                return toolType;
            }
            // Raises the "ToolType" notification only when the value actually changes.
            set
            {
                if (toolType != value)
                {
                    toolType = value;
                    this.SetPropretyChanged(this, "ToolType");
                }
            }
        }


        /// <summary>
        /// 当前操作的内容
        /// </summary>
        public FileContent CurFile
        {
            get { return curFile; }
            // A new file resets SlideIndex to -1 if a file was open, then sets it to 0 when the
            // new file has pages. Assigning null leaves the index at -1.
            set
            {
                if(curFile != value)
                {
                    if(curFile != null)
                    {
                        SlideIndex = -1;
                    }

                    curFile = value;
                    if (curFile != null && curFile.PageCount > 0)
                    {
                        SlideIndex = 0;
                    }
                }

                // This runs even when the same file is assigned again, so re-assigning it
                // refreshes the CurPage binding and SlidesCount. A file with 3 pages gives
                // SlidesCount 3.
                if(curFile != null)
                {
                    SetPropretyChanged(this, "CurPage");
                    SlidesCount = curFile.SlidePages.Count;
                }
            }
        }
        #endregion


        public System.Windows.Media.Color BgColor
        {
            get { return bgColor; }
            // On change, the colour is copied to the current page, deep mode is set, and the
            // canvas takes the page's Background.
            set
            {
                if (bgColor != value)
                {
                    bgColor = value;
                    if (this.curPage != null)
                    {
                        this.curPage.BgColor = value;
                    }

                    // Color.ToString yields "#AARRGGBB", so deep mode turns on only for this exact
                    // opaque colour and turns off for every other one.
                    if (value.ToString().Equals("#FF1B2920"))
                        this.IsDeepColorMode = true;
                    else
                        this.IsDeepColorMode = false;

                    if (this.curPage != null)
                        this.Background = this.curPage.Background;
                }
            }
        }


        /// <summary>
        /// 套索工具
        /// </summary>
        public LassoTool CurrentLassoTool
        {
            get { return currentLassoTool; }
            // Raises its notification on every assignment, even when the value is unchanged.
            set
            {
                currentLassoTool = value;
                SetPropretyChanged(this, "CurrentLassoTool");
            }
        }

        /// <summary>
        /// 黑色模式设置
        /// </summary>
        public bool IsDeepColorMode
        {
            get { return isDeepColorMode; }
            // Notifies on every set, without comparing to the old value.
            set
            {
                isDeepColorMode = value;
                SetPropretyChanged(this, "IsDeepColorMode");
            }
        }

        /// <summary>
        /// Other code can set this flag, but only this class can read it.
        /// </summary>
        public bool IsCurentUpdate
        {
            private get { return isCurentUpdate; }
            set { isCurentUpdate = value; }
        }

        public bool InInserting
        {
            get;
            private set;
        }

        #endregion

        #region PropertyChanged 用于控制Enable等属性
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion

        #region 操作图形
        /// <summary>
        /// 刷新画布
        /// </summary>
        public void UpdateCanvas(bool flag = false)
        {
            // Reading CurPage here may create a page when the file has none.
            if (CurPage != null)
            {
                CurPage.Render(flag);
            }
        }
        /// <summary>
        /// 操作图形
        /// </summary>
        /// <param name="atom">操作的图形</param>
        /// <param name="type">操作类型</param>
        /// <param name="param">操作生成的中间参数(比如说插入到某个ID的位置)</param>
        /// <param name="isInnerOperation">是否为内部操作？？？</param>

        public void OperaAtom(IAtom atom, ActionType type = ActionType.update, object param = null, bool isInnerOperation = false)
        {
            // A null atom is logged and ignored. A failed update (-1) skips comment following, and
            // any exception is logged rather than rethrown.
            try
            {
                if (atom == null)
                {
                    log.Error("OpearAtom atom is null");
                    return;
                }

                Console.WriteLine("OperaAtom:" + atom.Id);

                var id = UpdateAtom(atom, type, param, isInnerOperation);
                if (id == -1) return;

                UpdateComments(atom, id, param);
            }
            catch (Exception ex)
            {
                log.Error("OpearAtom", ex);
            }
        }

        /// <summary>
        /// Applies the change through CloudOpera and returns -1 if the page rejected it. Otherwise
        /// it posts a ShapeEventData and returns its event id. pushUndoList false applies the
        /// change without recording undo.
        /// </summary>
        public long UpdateAtom(IAtom atom, ActionType type = ActionType.update, object param = null, bool isInnerOperation = false, bool pushUndoList = true)
        {
            long id = UpdateAtomEvents.Default;

            try
            {
                var shapeIndex = CloudOpera(atom, type, param, isInnerOperation, pushUndoList);
                if (shapeIndex < 0) { return -1; }

                // Delete, update and move get their own event ids. Add, insert and every other
                // action keep UpdateAtomEvents.Default.
                switch (type)
                {
                    case ActionType.delete:
                        id = UpdateAtomEvents.UpdateAtomDelete;
                        break;
                    case ActionType.update:
                        id = UpdateAtomEvents.UpdateAtomUpdate;
                        break;
                    case ActionType.move:
                        id = UpdateAtomEvents.UpdateAtomMove;
                        break;
                }

                //将克隆对象放置到Undo消息中
                this.curAtomClone = atom.Clone();

                ShapeEventData evtData = new ShapeEventData(id, atom, this) { ShapeIndex = shapeIndex, PageId = CurPage.Id };
                // Pending files on a class tool are moved into the event and then cleared, so a
                // later update does not send them again.
                if (atom is ClassToolBase ctb && ctb.UpFiles != null)
                {
                    foreach (var file in ctb.UpFiles)
                    {
                        evtData.UpFiles.Add(file.Key, file.Value);
                    }
                    ctb.UpFiles.Clear();
                }

                EventBus.GetInstance().AsycTriggerId(evtData);
            }
            catch (Exception ex)
            {
                log.Error("OpearAtom", ex);
                return -1;
            }
            return id;
        }

        //2016-12-26 添加批注跟随操作
        public void UpdateComments(IAtom atom, long id, object param = null)
        {
            // Uses the atom or its Shape, whichever implements ICommentsFollow, and sends events
            // for the comment atoms attached to it.
            var cf = atom as ICommentsFollow ?? atom.Shape as ICommentsFollow;
            if (cf != null)
            {
                var msgs = new ShapesEventData(this) { PageId = CurPage.Id };
                foreach (var comment in cf.UnionAtoms)
                {
                    // A comment is included when it is still on the page, or on delete even if it
                    // is gone, so attached comments are deleted too. Its ShapeIndex is offset by
                    // baseCount.
                    int cindex = CurPage.IndexOf(comment);
                    if (cindex >= 0 || id == UpdateAtomEvents.UpdateAtomDelete)//删除当前图元，自动删除相关批注
                    {
                        ShapeEventData shapeEventData = new ShapeEventData(id, comment, this) { ShapeIndex = cindex + baseCount, PageId = CurPage.Id };
                        msgs.Add(shapeEventData);
                    }

                }

                // All comment events go out as one batch, and only when at least one was
                // collected.
                if (msgs.Count > 0)
                {
                    EventBus.GetInstance().AsycTriggerId(msgs);
                    log.Info($@"正在进行批注跟随上传，批量上传笔迹数量: {msgs.Count}");
                }
            }
        }

        /// <summary>
        ///  通用操作
        ///     方式cloud需要调用直接调用CloudOpera他会返回撤销操作对象UndoRedoObject
        /// </summary>
        /// <param name="atom"></param>
        /// <param name="type"></param>
        /// <param name="param"></param>
        /// <param name="isInnerOperation"></param>
        /// <returns></returns>
        public int CloudOpera(IAtom atom, ActionType type = ActionType.update, object param = null, bool isInnerOperation = false, bool pushUndoList = true)
        {
            // Returns the affected page index, or -1 when nothing was applied. Action types
            // without a case here also return -1 and record no undo.
            int shapeIndex = -1;
            try
            {
                // The undo object is created before the page is modified.
                var undo = this.CreateUndoObject(atom, type, isInnerOperation);

                switch (type)
                {
                    case ActionType.add:
                        shapeIndex = AddIAtom(atom);
                        break;

                    case ActionType.insert:
                        // The param is parsed as the target index. "3" inserts at 3, while null or
                        // a non-numeric param falls back to appending with AddIAtom.
                        var ids = param != null ? param.ToString() : null;
                        if (ids == null) ids = "";
                        if (Int32.TryParse(ids, out shapeIndex))
                        {
                            InsertIAtom(shapeIndex, atom);
                        }
                        else
                        {
                            shapeIndex = AddIAtom(atom);
                        }

                        break;
                    // A move needs a numeric target and an atom with the same Id already on the
                    // page; otherwise it returns -1. The undo data stores the old and new index,
                    // and the target index is returned.
                    case ActionType.move:
                        var ot = param != null ? param.ToString() : null;
                        if (ot == null) ot = "";
                        if (!Int32.TryParse(ot, out shapeIndex))
                        {
                            return -1;
                        }
                        var ele = CurPage.Find(x => x.Id == atom.Id);
                        if (ele == null) return -1;

                        var beforeIndex = CurPage.IndexOf(ele);
                        Move(atom, shapeIndex);
                        undo.OUndoRedoData.OBeforeObject = beforeIndex;
                        undo.OUndoRedoData.OAfterObject = shapeIndex;
                        break;

                    case ActionType.delete:
                        shapeIndex = Delete(atom.Id);
                        break;
                    case ActionType.update:
                        shapeIndex = Update(atom);
                        if (shapeIndex > -1)
                        {
                            // For plain and solid geometry cards, curAtomClone becomes the before
                            // state only when its type fits the updated atom; otherwise the undo
                            // object keeps what it was created with. Other atoms take curAtomClone
                            // as it is.
                            if (atom is BasePlainGeometryCard || atom is BaseSolidGeometryCard)
                            {
                                if (null != curAtomClone)
                                {
                                    if (curAtomClone.GetType().IsAssignableFrom(atom.GetType()))
                                    {
                                        undo.OUndoRedoData.OBeforeObject = curAtomClone;
                                    }
                                    else
                                    {
                                        log.Debug("这里是因为Update没做curAtomClone赋值，因此curAtomClone还是上一个Atom的克隆");
                                    }
                                }
                                else
                                {
                                    log.Debug("这里是因为Update没做curAtomClone 赋值导致的");
                                }
                            }
                            else
                            {
                                undo.OUndoRedoData.OBeforeObject = curAtomClone;
                            }
                            // A fresh clone is taken for the after state, so later edits to the
                            // live atom do not change the undo record.
                            undo.OUndoRedoData.OAfterObject = atom.Clone();
                        }
                        break;
                }

                // Undo is recorded only for an applied change, and only when the caller asked for
                // it; the record carries the affected index.
                if (shapeIndex > -1 & pushUndoList)
                {
                    undo.IShapeIndex = shapeIndex;
                    PushNewUro2UndoList(undo);
                }
            }
            catch (Exception ex)
            {
                log.Error("CloudOpera", ex);
            }
            return shapeIndex;
        }

        /// <summary>
        /// 一次性变更多个图形
        /// </summary>
        /// <param name="erasers"></param>
        /// <param name="action"></param>
        public void OperaAtoms(List<EraserAtom> erasers, ActionType action = ActionType.update)
        {
            // Applies each eraser result to the page in order. Only results flagged
            // IsNeedUpToCloud are posted and recorded, all in one UndoRedoList.
            UndoRedoList undoRedoList = new UndoRedoList() { EActionType = action };


            // The parent id comes from the first delete whose shape is a LineShape. The matching
            // page atom is handed to every insert in this batch.
            var ele = erasers.Where(p => p.Action == ActionType.delete).FirstOrDefault();
            string parentId = "";
            if (ele != null && (ele).Atom.Shape is LineShape)
            {
                parentId = ((LineShape)(ele).Atom.Shape).ParentId;
            }
            var parentAtom = CurPage.Finds(p => p.Id == parentId).FirstOrDefault();


            foreach (var item in erasers)
            {
                long id = Com.Zenvelin.Plugin.UpdateAtomEvents.Default;
                switch (item.Action)
                {
                    // Add entries are applied but keep the Default event id.
                    case ActionType.add:
                        AddIAtom(item.Atom);
                        break;
                    case ActionType.insert:
                        id = UpdateAtomEvents.UpdateAtomInsert;
                        InsertIAtom(item.Index, item.Atom, parentAtom);
                        break;
                    case ActionType.delete:
                        id = UpdateAtomEvents.UpdateAtomDelete;
                        RemoveIAtom(item.Atom);
                        break;
                    case ActionType.update:
                        id = UpdateAtomEvents.UpdateAtomUpdate;
                        UpdateIAtom(item.Atom);
                        break;
                }

                //IsNeedUpToCloud = true  上传
                if (item.IsNeedUpToCloud)
                {
                    EventBus.GetInstance().AsycTriggerId(
                                    new ShapeEventData(id, item.Atom, this)
                                    { ShapeIndex = item.Index, PageId = CurPage.Id }
                                    );

                    // Each recorded entry is inserted at the front, so the list holds entries in
                    // reverse order: the last change comes first.
                    undoRedoList.Insert(0, item.ToUndoObject());
                }

            }

            // An undo entry is pushed only if something was recorded, but the canvas is redrawn in
            // every case.
            if (undoRedoList.Count > 0)
            {
                PushNewUro2UndoList(undoRedoList);
            }

            UpdateCanvas();
        }

        /// <summary>
        /// 添加撤销的操作。用于AtomHandler
        /// </summary>
        /// <param name="erasers"></param>
        public void AddErasorUndo(List<EraserAtom> erasers)
        {
            // Unlike OperaAtoms, the eraser tool has already applied insert, delete and update to
            // the page, so only add entries are applied here. Every entry is posted and recorded,
            // and the list keeps reverse order.
            try
            {
                UndoRedoList undoRedoList = new UndoRedoList() { EActionType = ActionType.Eraser };
                ShapesEventData msgData = new ShapesEventData(this) { PageId = curPage.Id };

                foreach (var item in erasers)
                {
                    long id = UpdateAtomEvents.Default;
                    switch (item.Action)
                    {
                        case ActionType.add:
                            AddIAtom(item.Atom);
                            break;
                        case ActionType.insert:
                            id = UpdateAtomEvents.UpdateAtomInsert;
                            //工具已添加图元
                            break;
                        case ActionType.delete:
                            id = UpdateAtomEvents.UpdateAtomDelete;
                            //工具已删除元素
                            break;
                        case ActionType.update:
                            id = UpdateAtomEvents.UpdateAtomUpdate;
                            //工具已更新图元
                            break;
                    }
                    ShapeEventData evtData = new ShapeEventData(id, item.Atom, this) { ShapeIndex = item.Index, PageId = CurPage.Id };
                    msgData.Add(evtData);
                    undoRedoList.Insert(0, item.ToUndoObject());
                }
                // One batched event and one undo entry are sent together, and only for a non-empty
                // batch. Exceptions are logged and swallowed.
                if (undoRedoList.Count > 0)
                {
                    EventBus.GetInstance().AsycTriggerId(msgData);
                    PushNewUro2UndoList(undoRedoList);
                }
            }
            catch (Exception ex)
            {
                log.Error("", ex);
            }
        }
        #endregion
    }
}
