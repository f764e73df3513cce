/*
 * Erases ink strokes on the current slide page of a WhiteBoardCanvas as the pointer drags over
 * them, and records the changes for undo. Start binds the tool to a canvas and hooks the per-frame
 * rendering event. MouseDown, MouseMove and MouseUp then form one gesture: each segment from
 * bgn_point to the new point is tested against every LineShape on the page, and each hit stroke is
 * replaced by its surviving pieces through OperaAtoms. The collected EraserAtom records are handed
 * to AddErasorUndo on release. The eraser radius grows with pointer speed between the static
 * minSize and maxSize and is drawn as a translucent ellipse inside an adorner.
 */
using Com.Zenvelin.Utils;
using Com.Zenvelin.Dot;
using Com.Zenvelin.Internal;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Media = System.Windows.Media;
using Mouse = System.Windows.Input.Mouse;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    public class EraserTool : IDrawTool
    {
        public int Radius //根据橡皮尺寸变化而变化时更改大小
        {
            get
            {
                // The stored radius is in screen units; dividing by the canvas's horizontal scale
                // M11 converts it to canvas units, e.g. radius 21 at scale 2 gives (21 + 1) / 2 =
                // 11. It needs OwnerCanvas, so it only works after Start.
                var scale = OwnerCanvas.RenderTransform.Value.M11;
                return (int)((radius + 1) / scale);
            }
            set
            {
                radius = value;

                try
                {
                }
                catch (Exception ex)
                {
                    log.Error("Create Cursor Exception", ex);
                    OwnerCanvas.Cursor = Cursors.SizeAll;
                }
            }
        }

        public string Name
        {
            get { return "eraser"; }
        }

        public IAtom Data
        {
            get
            {
                return null;
            }
        }

        public bool WindowMousePenetration
        {
            get { return true; }
        }

        /// <summary>
        /// Looked up lazily from OwnerCanvas and cached; UpdateCursor clears the cache whenever it
        /// moves the cursor border to a new parent, so the layer is fetched again.
        /// </summary>
        private AdornerLayer AdornerLayer
        {
            get
            {
                if (mAdornerLayer == null)
                {
                    mAdornerLayer = AdornerLayer.GetAdornerLayer(OwnerCanvas);
                }
                return mAdornerLayer;
            }
        }

        /// <summary>
        /// Initialized from the static minSize at construction; Start passes it to UpdateCursor,
        /// while gestures size the cursor from cursize.
        /// </summary>
        private int radius = (int)minSize;
        private readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Set by MouseDown's loop to each page shape in turn; Stop clears its selection and drops
        /// it.
        /// </summary>
        private Com.Zenvelin.MateFiles.Pages.IAtom shape;
        /// <summary>
        /// Current eraser radius in screen units, recomputed on each pointer event by UpdataCurSize
        /// and kept within [minSize, maxSize].
        /// </summary>
        private double cursize = -1;
        /// <summary>
        /// Radius at the previous move event; it gives the start width of the next segment and
        /// anchors the smoothing in UpdataCurSize.
        /// </summary>
        private double lastSize = minSize;

        /// <summary>
        /// Start of the current segment in canvas coordinates; null outside a gesture, and
        /// EraserLine reads its Value, so it must be set before any erase.
        /// </summary>
        private Point? bgn_point = null;
        /// <summary>
        /// Undo records for one gesture; EraserLine merges into it and MouseUp hands it to
        /// AddErasorUndo before it is cleared.
        /// </summary>
        private System.Collections.Generic.List<EraserAtom> erasers = new System.Collections.Generic.List<EraserAtom>();
        private List<Com.Zenvelin.MateFiles.Pages.IAtom> list_polyLine;
        private bool isErasering = false;//橡皮是否在擦除中

        private Ellipse ellipseCursor = null; //bind ellipse
        private Border borderCursor = null; //add border on top of ellipse, which is responsible for displaying cursor
        private DragDropAdorner adorner = null;//drag and drop adorner container for the previous border
        private AdornerLayer mAdornerLayer = null;//AdornerLayer for current canvas, by set the prevous border/adorner container on top of ellipse to display cursor

        /// <summary>
        /// Builds the cursor visuals once: the ellipse hides the system cursor over itself with
        /// Cursors.None, and ZIndex -1 puts the border below sibling controls with the default
        /// index.
        /// </summary>
        public EraserTool()
        {
            ellipseCursor = new Ellipse()
            {
                Fill = new SolidColorBrush((Color)SR.GetValue("Color.Basic.White"))
                {
                    Opacity = 0.6
                },
                StrokeThickness = 1,
                Stroke = SR.GetValue("Brushes.Brand.Main") as Brush,
                Cursor = Cursors.None
            };

            borderCursor = new Border()
            {
                Child = ellipseCursor
            };

            Panel.SetZIndex(borderCursor, -1);

            borderCursor.Margin = new System.Windows.Thickness(-9999999, -9999999, 0, 0);//cover the orginal mouse cursor


            list_polyLine = new List<Com.Zenvelin.MateFiles.Pages.IAtom>();
        }

        /// <summary>
        /// Running, decaying total of movement used by UpdataCurSize; ResetMouseStatus does not
        /// reset it, so it carries over between gestures.
        /// </summary>
        private double movedistan = 0; //橡皮移动的总距离
        /// <summary>
        /// Picks 48 to 90 when isEraserInPen is true and 21 to 72 otherwise. minSize and maxSize
        /// are static, so the change applies to every EraserTool instance, and the current and last
        /// sizes restart at the new minimum.
        /// </summary>
        public void SetEraserSizeRange(bool isEraserInPen)
        {
            if (isEraserInPen)
            {
                minSize = 48d;
                maxSize = 90d;
            }
            else
            {
                minSize = 21d;
                maxSize = 72d;
            }
            cursize = minSize;
            lastSize = minSize;
        }

        /// <summary>
        /// Only acts while the cursor adorner exists: it makes the adorner follow the given stylus
        /// device and restarts the segment at that device's position, so the next move measures
        /// from there.
        /// </summary>
        public void SetCurDevice(StylusDevice currentDevice)
        {
            if (adorner != null)
            {
                adorner.InputDevice = currentDevice;
                bgn_point = currentDevice.GetPosition(this.OwnerCanvas);
            }
        }

        private MateFiles.Attributes.IAtomAttribute optionSettings;

        public MateFiles.Attributes.IAtomAttribute OptionSettings
        {
            get
            {
                return optionSettings;
            }
            set
            {
                optionSettings = value;
            }
        }

        public System.Windows.Media.Matrix Matrix
        {
            get;set;
        }
        /// <summary>
        /// 获取绘图类型
        /// </summary>
        InkType IDrawTool.InkType
        {
            get { return InkType.eraser; }
        }

        /// <summary>
        /// Both explicit members return null, and the setter discards the value.
        /// </summary>
        IAtom IDrawTool.Data
        {
            get
            {
                return null;
            }
            set
            {
            }

        }

        /// <summary>
        /// Callers using the IDrawTool interface see false here, while the public
        /// WindowMousePenetration property on the class returns true.
        /// </summary>
        bool IDrawTool.WindowMousePenetration
        {
            get { return false; }
        }

        private WhiteBoardCanvas ownerCanvas;
        public WhiteBoardCanvas OwnerCanvas
        {
            get
            {
                return ownerCanvas;
            }
            private set
            {
                ownerCanvas = value;
            }
        }

        /// <summary>
        /// Binds the tool to a canvas. The cursor is built right away only if the left button is
        /// already down; otherwise the first MouseDown builds it. Each Start adds a rendering
        /// handler and only Stop removes one, so calls should be paired.
        /// </summary>
        public void Start(WhiteBoardCanvas c)
        {
            if (c == null)
            {
                throw new ArgumentNullException();
            }
            OwnerCanvas = c;
            if (OwnerCanvas != null)
            {
                try
                {
                    if (Mouse.LeftButton == MouseButtonState.Pressed)
                    {
                        UpdateCursor(radius);
                    }
                }
                catch (Exception ex)
                {
                    // If building the cursor fails, the canvas falls back to the SizeAll system
                    // cursor instead.
                    log.Error("Create Cursor Exception", ex);
                    OwnerCanvas.Cursor = Cursors.SizeAll;
                }

                CompositionTarget.Rendering += OnCompositionTargetRendering;
            }
        }

        public void Stop()
        {
            if (OwnerCanvas != null)
            {
                // ResetMouseStatus releases capture on OwnerCanvas, so it must run before
                // OwnerCanvas is cleared.
                ResetMouseStatus();
                OwnerCanvas.Cursor = Cursors.Arrow;
                OwnerCanvas = null;
            }
            if (shape != null)
            {
                shape.IsSelected = false;
                shape = null;
            }

            CompositionTarget.Rendering -= OnCompositionTargetRendering;
        }

        /// <summary>
        /// Begins a gesture. It clears the previous records and starts a zero-length segment at pt,
        /// then erases under that point on every LineShape. It reports the use through
        /// SendDotModel, redraws, and captures the mouse so later moves reach the tool. Always
        /// returns false; exceptions are logged and swallowed.
        /// </summary>
        public bool MouseDown(Point pt, bool isDouble = false)
        {
            try
            {
                if (OwnerCanvas == null)
                {
                    log.Debug("EraserTool MouseDown:OwnerCanvas is Null.");
                    return false;
                }

                isErasering = true;
                cursize = minSize;
                lock (erasers)
                {
                    erasers.Clear();
                    Console.WriteLine("MouseDown:erasers.Clear");
                }
                bgn_point = pt;
                // With bgn_point equal to pt the movement is zero, so the size comes only from
                // minSize and lastSize.
                UpdataCurSize(pt);

                UpdateCursor(cursize);
                // Walks from the last index down: if OperaAtoms removes or inserts at index i, the
                // lower indices still to be visited keep pointing at the same shapes.
                for (int i = OwnerCanvas.CurPage.ShapeCount - 1; i > -1; i--)
                {
                    shape = OwnerCanvas.CurPage[i];
                    if (shape.Shape is LineShape)
                    {
                        EraserLine(pt, shape, i);
                    }
                }

                GernerMethod.SendDotModel(DotOperaType.Drawing_Eraser_Apply);//发送橡皮擦使用上报事件
                OwnerCanvas.UpdateCanvas(false);
                OwnerCanvas.CaptureMouse();
            }
            catch (Exception ex)
            {
                log.Error("IDrawTool.MouseDown", ex);
            }
            return false;
        }

        /// <summary>
        /// Extends the gesture by one segment from bgn_point to pt, resizing the eraser from the
        /// segment length and testing every LineShape against the swept area. lastSize and
        /// bgn_point then move to this point, so the next segment starts where this one ended.
        /// </summary>
        public void MouseMove(Point pt)
        {
            if (OwnerCanvas == null)
            {
                return;
            }
            if (!isErasering)
            {
                log.Debug("EraserTool MouseMove:isErasering is false.");
                return;
            }

            // A missing start point makes this segment zero-length instead of failing in
            // EraserLine.
            if (!bgn_point.HasValue)
            {
                bgn_point = pt;
            }
            UpdataCurSize(pt);
            UpdateCursor(cursize);
            SlidePage slidePage = OwnerCanvas.CurPage;
            for (int i = slidePage.ShapeCount - 1; i > -1; i--)
            {
                var itom = slidePage[i];
                if (itom.Shape is LineShape)
                {
                    EraserLine(pt, itom, i);
                }
            }
            OwnerCanvas.UpdateCanvas(false);
            lastSize = cursize;
            bgn_point = new Point(pt.X, pt.Y);
        }

        /// <summary>
        /// Hands the records to the canvas undo stack under the same lock MouseDown uses to clear
        /// them, then ResetMouseStatus drops capture, the adorner and the list. With no OwnerCanvas
        /// it returns early and leaves the state as it is.
        /// </summary>
        public void MouseUp(Point pt)
        {
            lock (erasers)
            {
                if (OwnerCanvas == null)
                {
                    log.Debug("EraserTool MouseUp:OwnerCanvas is Null.");
                    return;
                }
                OwnerCanvas.AddErasorUndo(erasers);
            }
            ResetMouseStatus();
        }

        void IDrawTool.Release()
        {
        }

        // 擦除方法
        private void EraserLine(Point point, IAtom iatom, int i)
        {
            // Converts the segment ends to page coordinates and asks SubPointForArea for the
            // stroke pieces outside the swept area. If anything was removed, the stroke is
            // replaced through OperaAtoms by a delete record plus one insert record per piece, all
            // at index i. Those records are then merged into erasers.
            List<EraserAtom> lst = new List<EraserAtom>();
            LineShape newLineshape = iatom.Shape as LineShape;
            if (newLineshape == null)
            {
                return;
            }

            //Convert eraser point to atom 
            var atomEraserBegin = ChangePointToAtom(bgn_point.Value);
            // ChangePointToAtom undoes the page transform, so the eraser ends and the stroke's
            // StylusPoints share one coordinate space.
            var atomEraserEnd = ChangePointToAtom(point);

            // Half the stroke's LineSize is added so a hit counts once the stroke's edge enters
            // the eraser, and the sum is scaled by SlideScal; e.g. lastSize 40, LineSize 4 and
            // SlideScal 2 give (40 + 2) / 2 = 21. The lastSize value fills both width arguments
            // and the cursize value the last one.
            double eraserShapeWidth = (lastSize + 0.5 * newLineshape.LineSize) / OwnerCanvas.SlideScal;
            double eraserShapeWeight = (cursize + 0.5 * newLineshape.LineSize) / OwnerCanvas.SlideScal;


            bool IsErased = false;
            var newLines = InkOperation.SubPointForArea(newLineshape.StylusPoints,
                new EraserInfo(atomEraserBegin, atomEraserEnd, eraserShapeWidth, eraserShapeWidth, EraserType.RGSmart, eraserShapeWeight),
                out IsErased);

            if (IsErased)//判断是否被橡皮删除过
            {
                #region 加入删除操作列表
                //原有线段加入删除操作列表
                EraserAtom ea = new EraserAtom()
                {
                    Atom = iatom,
                    Index = i,
                    Action = ActionType.delete,
                    IsNeedUpToCloud = false
                };
                lst.Add(ea);

                //加入新增操作列表
                if (newLines.Count > 0)
                {
                    // No pieces means the whole stroke was erased, so only the delete record is
                    // applied.
                    foreach (StylusPointCollection styluspoints in newLines)
                    {
                        // Each piece keeps the original stroke's settings through Clone; Geometry
                        // is cleared, the piece's points replace the originals, and the new Atom
                        // gets a null Id.
                        LineShape newlineShape = newLineshape.Clone() as LineShape;
                        newlineShape.Geometry = null;
                        newlineShape.StylusPoints = styluspoints;

                        ea = new EraserAtom()
                        {
                            Atom = new Atom(newlineShape)
                            {
                                IsFirstDraw = false,
                                Id = null
                            },
                            Index = i,
                            Action = ActionType.insert,
                            IsNeedUpToCloud = false
                        };
                        lst.Add(ea);
                    }
                }
                #endregion

                OwnerCanvas.OperaAtoms(lst, ActionType.Eraser);

                #region 变化原有线条列表中线条信息
                //如果包含则除去第一个删除线段，因为不需修改
                if (this.erasers.FindAll(x => x.Atom == iatom).Count > 0)
                {
                    // If a record already refers to iatom, such as a piece inserted earlier in
                    // this gesture, its delete record and older records are dropped. E.g. A cut
                    // into B and C gives [del A, ins B, ins C]; cutting B into D gives lst [del B,
                    // ins D], and erasers becomes [del A, ins C, ins D].
                    lst.RemoveAt(0);
                    this.erasers.RemoveAll(x => x.Atom == iatom);
                }
                this.erasers.AddRange(lst);
                #endregion
            }
        }

        /// <summary>
        /// Returns the tool to its idle state after a gesture or on Stop; ReleaseMouseCapture needs
        /// OwnerCanvas, so callers check it first.
        /// </summary>
        private void ResetMouseStatus()
        {
            isErasering = false;
            bgn_point = null;
            cursize = minSize;
            lastSize = cursize;

            OwnerCanvas.ReleaseMouseCapture();

            if (adorner != null)
            {
                AdornerLayer.Remove(adorner);
                adorner = null;
            }

            erasers.Clear();
        }

        /// <summary>
        /// Shows the outline with radius size, never below minSize. Off the UI thread it re-posts
        /// itself through the application dispatcher and returns at once, and it does nothing
        /// without an Application.
        /// </summary>
        private void UpdateCursor(double size)
        {
            if (Application.Current == null)
            {
                return;
            }
            if (Application.Current.Dispatcher.Thread != System.Threading.Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(
                    new System.Action(() =>
                    {
                        UpdateCursor(size);
                    })
                );
                return;
            }

            // Moves the border into the current canvas's ToolCanvas when it sits elsewhere; the
            // cached AdornerLayer is dropped because it may come from a previous canvas.
            if (borderCursor.Parent != OwnerCanvas.ToolCanvas)
            {
                if (borderCursor.Parent != null)
                {
                    (borderCursor.Parent as Panel).Children.Remove(borderCursor);
                }
                mAdornerLayer = null;
                OwnerCanvas.AddToolControl(borderCursor, true);//绑定到slidepage中的ToolCanvas上
            }

            size = Math.Max(size, minSize);

            // Created once per gesture, since ResetMouseStatus removes it, and bound to the stylus
            // device current at creation; SetCurDevice can rebind it.
            if (adorner == null)
            {
                adorner = new DragDropAdorner(borderCursor);
                adorner.InputDevice = System.Windows.Input.Stylus.CurrentStylusDevice;
                AdornerLayer.Add(adorner);
            }

            // size is a radius, so the outline is twice as wide, e.g. 21 gives a 42 by 42 border.
            borderCursor.Width = size * 2;
            borderCursor.Height = size * 2;

            AdornerLayer.Update();
        }

        /// <summary>
        /// Maps a screen point into page space by inverse-transforming a square at the point with
        /// side PressureFactor and taking the top-left of the result; the returned point keeps the
        /// original pressure.
        /// </summary>
        private StylusPoint ChangePointToAtom(StylusPoint styluspoint)
        {
            Rect anotherpage = new Rect(styluspoint.ToPoint(), new Size(styluspoint.PressureFactor, styluspoint.PressureFactor));
            anotherpage = OwnerCanvas.CurPage.PagePara.Transform.Inverse.TransformBounds(anotherpage);
            // 区域逆向变换，然后得到区域位置计算点位信息
            return new StylusPoint(anotherpage.X, anotherpage.Y, styluspoint.PressureFactor);
        }

        private Point ChangePointToAtom(Point point)
        {
            // Pressure 0.5 makes the probe square 0.5 by 0.5.
            return ChangePointToAtom(new StylusPoint(point.X, point.Y, 0.5f)).ToPoint();
        }

        /// <summary>
        /// Shared by all instances and changed by SetEraserSizeRange; every size computed here is
        /// clamped to this range.
        /// </summary>
        private static double minSize = 21;
        private static double maxSize = 72;

        /// <summary>
        /// Maps the segment length in screen units linearly onto [minSize, maxSize], reaching
        /// maxSize at 15 or more. The result is blended with lastSize by the segment's share of the
        /// decaying total, weighted again with lastSize by the InkConstants ratios, and clamped.
        /// </summary>
        private void UpdataCurSize(Point point)
        {
            Vector v = point - (bgn_point.Value);
            // Multiplying by the canvas scale M11 turns the canvas-space length into screen units,
            // matching the threshold of 15 below.
            double moveDistance = v.Length * OwnerCanvas.RenderTransform.Value.M11;

            movedistan += moveDistance;
            cursize = minSize + (maxSize - minSize) * Math.Min(1, moveDistance / 15);//设定当手移动的速度大于15的时候速度将变为最大值
            if (movedistan > 0)
            {
                // The total decays by 5% per call but never drops below 10. E.g. with range 21 to
                // 72, a first segment of 7.5 gives 21 + 51 * 0.5 = 46.5, the total becomes
                // max(7.125, 10) = 10, and with lastSize 21 the blend is 0.25 * 21 + 0.75 * 46.5 =
                // 40.125.
                movedistan = Math.Max(movedistan * 0.95, 10);
                cursize = (1 - moveDistance / movedistan) * lastSize + (moveDistance / movedistan) * cursize;
            }

            cursize = lastSize * InkConstants.PreWeightRatio + cursize * InkConstants.WeightRatio;
            // The weight moveDistance / movedistan can exceed 1 when a segment is longer than the
            // decayed total, so these clamps keep the result inside the range.
            cursize = Math.Max(cursize, minSize);
            cursize = Math.Min(cursize, maxSize);
        }

        /// <summary>
        /// Runs every rendered frame while the tool is started, but re-places the cursor only
        /// during a gesture with the left button down.
        /// </summary>
        private void OnCompositionTargetRendering(object sender, EventArgs e)
        {
            if (isErasering && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                UpdateCursor(cursize);
            }
        }
    }

    /// <summary>
    /// One undo entry for an erase: a deleted or inserted atom with its page index, which
    /// ToUndoObject converts for the undo stack.
    /// </summary>
    public class EraserAtom
    {
        private Com.Zenvelin.WhiteBoard.UndoRedo.ActionType action = Com.Zenvelin.WhiteBoard.UndoRedo.ActionType.none;
        /// <summary>
        /// 获取或设置动作类型
        /// </summary>
        public Com.Zenvelin.WhiteBoard.UndoRedo.ActionType Action
        {
            get { return action; }
            set
            {
                action = value;
            }
        }

        private Com.Zenvelin.MateFiles.Pages.IAtom atom;
        /// <summary>
        /// 获取或设置元件
        /// </summary>
        public Com.Zenvelin.MateFiles.Pages.IAtom Atom
        {
            get { return atom; }
            set
            {
                // value must not be null, since its Shape is read first; for
                // ChineseBrushPenWritingShape strokes it is also cast to Atom for RenderOptions.
                if ((value).Shape is ChineseBrushPenWritingShape)//设置笔刷的模式，优化笔尖性能
                {
                    RenderOptions.SetBitmapScalingMode(value as Atom, BitmapScalingMode.Unspecified);
                }

                atom = value;
            }
        }

        private object oldValue;
        /// <summary>
        /// 获取或设置之前的值
        /// </summary>
        public object OldValue
        {
            get { return oldValue; }
            set
            {
                oldValue = value;
            }
        }

        private object newValue;
        /// <summary>
        /// 获取或设置后来的值
        /// </summary>
        public object NewValue
        {
            get { return newValue; }
            set
            {
                newValue = value;
            }
        }

        /// <summary>
        /// -1 until set; EraserLine sets it to the stroke's page index.
        /// </summary>
        private int index = -1;
        /// <summary>
        /// 获取或设置动作元件索引
        /// </summary>
        public int Index
        {
            get { return index; }
            set
            {
                index = value;
            }
        }
        /// <summary>
        /// Defaults to true, but each record EraserLine creates sets it to false.
        /// </summary>
        private bool isNeedUpToCloud = true;
        /// <summary>
        /// 获取或设置此次是否上传服务器
        /// </summary>
        public bool IsNeedUpToCloud
        {
            get { return isNeedUpToCloud; }
            set
            {
                isNeedUpToCloud = value;
            }
        }

        /// <summary>
        /// Packs the record into an UndoRedoObject typed as an atom action; OldValue and NewValue
        /// go into its UndoData and stay null for records from EraserLine, which sets neither.
        /// </summary>
        public UndoRedoObject ToUndoObject()
        {
            UndoData ud = new UndoData()
            {
                OBeforeObject = OldValue,
                OAfterObject = NewValue
            };

            return new UndoRedoObject()
            {
                EActionType = this.Action,
                EObjectType = ObjectType.Atom,
                OActionObject = this.Atom,
                OUndoRedoData = ud,
                IShapeIndex = this.Index
            };
        }
    }
}
