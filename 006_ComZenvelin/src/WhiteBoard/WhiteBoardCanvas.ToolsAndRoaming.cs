/*
 * Handles the whiteboard canvas's tool lifecycle, layer moves, page recolouring, pointer input,
 * image pasting and the pan/zoom ("roaming") of the current page. Pointer handlers pass each event
 * to the active tool first, then decide whether a drag should pan the page instead. A gesture
 * records a baseline in DownPoint, downMatrix and downSlideScale, and CanvsMove, CanvasScal and
 * CanvasRoaming compute each new CurPage.PagePara.Matrix from that baseline. EndRoming resets the
 * baseline so later zooms start from the live page matrix. A one-second timer, restarted by
 * RestTimer, hides the bdCanvas grid and the scale display after zooming stops.
 */
using Com.Zenvelin.Utils;
using Com.Zenvelin.Dot;
using Com.Zenvelin.SharedResource;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Texts;
using Com.Zenvelin.WhiteBoard.Ink;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Tools;
using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using ShareFile.Pages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using RG.WPF.SolidGeometry;
using Com.Zenvelin.DataModel.Enum;
using EventCore;
using Com.Zenvelin.Component;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Interaction;
using Zenvelin.Internal.Ink;
using Com.Zenvelin.DataModel.Ai;
using Com.Zenvelin.WhiteBoard.DJ;

using Zenvelin.Extensions;
using Com.Zenvelin.Extensions;
using WPFTest;
using Timer = System.Timers.Timer;
using ElapsedEventHandler = System.Timers.ElapsedEventHandler;
using Texts = Com.Zenvelin.MateFiles.Texts;
using Shapes = Com.Zenvelin.MateFiles.Shapes;
using ShapeType = Com.Zenvelin.MateFiles.Shapes.ShapeType;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// 画布
    /// </summary>
    public partial class WhiteBoardCanvas : Canvas, INotifyPropertyChanged, IDisposable, IPageCanvas
    {
        #region 原子操作相关
        /// <summary>
        /// 移动指定原子的位置，而非复制替换 将参数中的原子的显示位置移动到第index层
        /// </summary>
        /// <param name="IAtom"></param>
        /// <param name="newIndex"></param>
        private void Move(IAtom IAtom, int newIndex)
        {
            // Re-resolve the atom by Id on the current page, so a caller may pass a detached copy.
            // If no atom on the page has that Id, nothing moves.
            IAtom = CurPage.Find(x => x.Id == IAtom.Id);
            if (IAtom == null)
            {
                return;
            }
            // The atom is removed before reinserting, so the target index counts positions without
            // it. Removing first can lower Atoms.Count by one before the clamp below.
            RemoveIAtom(IAtom);

            // Page index and Children index differ by baseCount. For example, with baseCount 2,
            // four remaining atoms and a requested index of 10, the atom goes to page slot 4 and
            // child slot min(Children.Count, 6).
            newIndex = Math.Min(CurPage.Atoms.Count, newIndex);
            CurPage.InsertShape(IAtom, newIndex);
            int pageIndex = newIndex;
            newIndex = Math.Min(Children.Count, newIndex + baseCount);
            Children.Insert(newIndex, IAtom as UIElement);

            // Grouped atoms may carry their union list on the atom itself or on its Shape, so both
            // are checked.
            ICommentsFollow comIAtom = IAtom as ICommentsFollow;
            if (comIAtom == null)
            {
                comIAtom = IAtom.Shape as ICommentsFollow;
            }

            if (comIAtom != null)
            {
                #region 形状组合
                // The list is copied before the removals and reassigned afterwards, so the group
                // keeps its original membership and order whatever the loop does to it.
                List<IAtom> lst = comIAtom.UnionAtoms.Clone();

                // Each union member is pulled out and reinserted one slot after the previous
                // insertion. Because the loop walks from the last entry down, the last member
                // lands directly after the primary atom and the first member ends up last.
                for (int i = comIAtom.UnionAtoms.Count - 1; i >= 0; i--)
                {
                    IAtom one = comIAtom.UnionAtoms[i];

                    RemoveIAtom(one);

                    newIndex++;
                    newIndex = newIndex > Children.Count ? Children.Count : newIndex;

                    pageIndex++;
                    pageIndex = Math.Min(CurPage.Atoms.Count, pageIndex);
                    CurPage.InsertShape(one, pageIndex);
                    Children.Insert(newIndex, one as UIElement);
                }
                comIAtom.UnionAtoms = lst;
                #endregion
            }

            // Redraw and notify comments only after every insertion, so listeners see the final
            // layer order.
            UpdateCanvas(true);
            UpdateComments(IAtom, (long)ComentTriggerEvent.AtomMoveLayer, null);
        }
        #endregion

        #region 工具栏
        /// <summary>
        /// 初始化工具栏
        /// </summary>
        private void InitTools()
        {
            try
            {
                // Creation runs once. Later calls skip this block and only reset the active tool
                // to the pen.
                if (ToolManager == null)
                {
                    ToolManager = new ToolManager { OwnerElement = this };
                    resizingContext = new SizeGripContext();
                    // Timer_Tick fires after one second, and RestTimer restarts this countdown on
                    // every zoom step.
                    timer = Com.Zenvelin.Utils.BasicUtil.SetTimers(Timer_Tick, 1000);
                    // The grid overlay is bound to this canvas's actual size so it always covers
                    // the visible area.
                    bdCanvas.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = this });
                    bdCanvas.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = this });

                }

                SetActiveTool(InkType.pen.ToString());
            }
            catch (Exception ex)
            {
                log.Error("InitTools", ex);
            }
        }
        /// <summary>
        /// 反初始化canvas
        /// </summary>
        private void UnInitTool()
        {
            // The active tool is cleared before the file is disposed, so no tool keeps working on
            // a disposed file.
            SetActiveTool(null);
            if (CurFile != null)
                CurFile.Dispose();
        }

        /// <summary>
        /// 清空最大值几最小值
        /// </summary>
        private void ClearMaxOrMinVec()
        {
            // Zero is the "no limit yet" value that CanvsMove checks before clamping. The allow
            // flags reset so the first drag of a new gesture re-evaluates every edge.
            minVecY = 0;
            maxVecY = 0;
            minVecX = 0;
            maxVecX = 0;

            allowBottom = false;
            allowLeft = false;
            allowRight = false;
            allowTop = false;
        }

        /// <summary>
        /// 检查slide缩放比 并初始化缩放
        /// </summary>
        /// <param name="slideScal"></param>
        private void CheckSlideScal(double slideScal = 2.4, double animationTime = 500)
        {
            // Only zooms out: nothing happens when the current scale is already at or below the
            // threshold.
            if (SlideScal <= slideScal)
                return;

            // Animated zoom-out loop that lowers SlideScal by 0.01 per step until it reaches the
            // threshold.
            SetActiveTool(null);
            int methodRunTimes = 0;
            int doEventNum = 0;
            long time = 0;
            Stopwatch stopwatch = new Stopwatch();
            // allTimes estimates the remaining step count, and useTime records each step's
            // duration.
            double allTimes = (SlideScal - 0.4) / 0.01;
            double avgTime = 9999;
            List<long> useTime = new List<long>();
            isAddImgScaling = true;


            if (SelectAtom != null)
            {
                SelectAtom = null;
                RefleshSeletion();
            }
            // The UI is pumped (DoEvents plus a 1 ms sleep) on the first two steps, and afterwards
            // only while the average step time times the step estimate stays under animationTime.
            // For example, from scale 3.0 the estimate is 260 steps, so at 1 ms a step (260 < 500)
            // every step is shown. At 3 ms a step (780 > 500) the rest runs without repainting.
            while (SlideScal > slideScal)
            {
                lock (this.lockObject)
                {
                    if (!IsPointer)
                    {
                        SetActiveTool(null);
                    }

                    stopwatch.Start();

                    // Resetting downMatrix makes CanvasScal scale the live page matrix rather than
                    // a stale gesture baseline.
                    downMatrix = Matrix.Identity;
                    CanvasScal(new Point(ActualWidth / 2, ActualHeight / 2), SlideScal - 0.01);

                    methodRunTimes++;

                    if (useTime.Count != 0)
                        avgTime = useTime.Average();


                    if (methodRunTimes <= 2 || avgTime * allTimes < animationTime)
                    {
                        Com.Zenvelin.Utils.DispatcherHelper.DoEvents();
                        System.Threading.Thread.Sleep(1);
                        doEventNum++;
                    }

                    useTime.Add(stopwatch.ElapsedMilliseconds);
                    time += stopwatch.ElapsedMilliseconds;
                    stopwatch.Reset();
                }
            }
            stopwatch.Stop();
            stopwatch = null;
            isAddImgScaling = false;

            Console.WriteLine("End and doEventNum is " + doEventNum);
            // If the matrix's horizontal scale still exceeds SlideScal by more than 0.20, the
            // matrix is rebuilt. It is reset to identity with SlideScal 1, then scaled once
            // straight to the target so the two agree again.
            if (CurPage.PagePara.Matrix.M11 - 0.20 > SlideScal)
            {
                log.Error("又出错了，缩放还是不对，需要再次排查");
                Console.WriteLine("!!!" + CurPage.PagePara.Matrix.M11);
                double targetScal = SlideScal;
                CurPage.PagePara.Matrix = new Matrix();
                SlideScal = 1;
                CanvasScal(new Point(ActualWidth / 2, ActualHeight / 2), targetScal);
            }



        }

        /// <summary>
        /// 把当前页的背景色和页底色 替换成 传入的 颜色 
        /// 1.找到是白板和税局 切是SolidGeometry的修改颜色
        /// 2.找到是白板和税局 切是PlainGeometry的修改颜色
        /// 3.修改画笔默认颜色
        /// </summary>
        /// <param name="color"></param>
        private void ChangeCurPageBackground(Color color)
        {
            // Exits early when there is no page, or when the colour is unchanged so that no events
            // are raised twice.
            if (CurPage == null)
            {
                log.Error("ChangeCurPageBackground Error :CurPage is null");
                log.Error((new StackTrace()).ToString());
                return;
            }

            if (CurPage.BgColor == color)
            {
                log.Error("ChangeCurPageBackground Error :颜色相同 不用改，肯定是哪里出问题了传进来两次");
                log.Error((new StackTrace()).ToString());
                return;
            }

            // 背景色修改成 黑 黑板 /黑色 海报
            this.BgColor = color;

            // Foreground is white only when the new background equals the literal compared below;
            // any other background gets black shapes, text, strokes and pen.
            Color forecolor = Colors.White;

            if (color.ToString() != "#FF1B2920")
                forecolor = Colors.Black;

            //传出去用的文件 切要同步到AI端的  RectPicture 图元 的缩略图
            Dictionary<string, string> upFiles = new Dictionary<string, string>();


            ShapesEventData shapes = new ShapesEventData(this) { PageId = CurPage.Id };
            int changeNum = 0;

            // Each helper recolours one category of atoms, appends a ShapeChange entry to the
            // shared batch and increments changeNum for each atom whose ChangeColor reported a
            // change.
            ChangeSolidGeometryColor(forecolor, ref shapes, ref upFiles, ref changeNum);
            ChangePlainGeometryColor(forecolor, ref shapes, ref upFiles, ref changeNum);
            ChangeTextElementColor(forecolor, ref shapes, ref changeNum);
            ChangeStrokeColor(forecolor, ref shapes, ref changeNum);
            ChangeChoosePenColor(forecolor);

            log.InfoFormat("ChangeCurPageColor :Change Shape Count is {0}", changeNum);

            // Only redraw when at least one atom changed; the thumbnail and the three events below
            // are produced regardless.
            if (changeNum > 0)
                this.UpdateCanvas(false);

            CreateThumbNow(CurPage, true);

            EventBus.GetInstance().AsycTriggerId(new PageEventMsg((long)MsgType.PageBackGroundChange, CurPage, this) { PageIndex = this.SlideIndex });
            EventBus.GetInstance().AsycTriggerId(shapes);

            PageEventMsg content = new PageEventMsg((long)MsgType.FileUploadNotify, CurPage, this) { PageIndex = this.SlideIndex };

            // The page thumbnail is keyed by the page Id. Dictionary.Add throws if a geometry Href
            // collected above has that same key.
            upFiles.Add(CurPage.Id, CurPage.SnapThumbsFilePath);

            content.UpFiles = upFiles;
            EventBus.GetInstance().AsycTriggerId(content);

        }

        /// <summary>
        /// 修改填充型 图元颜色
        /// </summary>
        /// <param name="color"></param>
        /// <param name="shapes"></param>
        /// <param name="files"></param>
        private void ChangeSolidGeometryColor(Color color, ref ShapesEventData shapes, ref Dictionary<string, string> files, ref int changeNum)
        {
            // Filters solid geometry cards into a list before iterating, and reports only atoms
            // whose ChangeColor returned true.
            foreach (Com.Zenvelin.MateFiles.Pages.IAtom aSolid in CurPage.Atoms.Where(x => x is BaseSolidGeometryCard).ToList<IAtom>())
            {
                if (aSolid.ChangeColor(color))
                {
                    ShapeEventData shape = new ShapeEventData((long)MsgType.ShapeChange, aSolid, this) { ShapeIndex = CurPage.IndexOf(aSolid), PageId = CurPage.Id };
                    // A null Href becomes an empty string, so the looked-up thumbnail path becomes
                    // "images\.png" under the temp folder.
                    var Href = ((aSolid as BaseSolidGeometryCard).Shape as ClassToolSyncShape).Href ?? string.Empty;
                    var path = System.IO.Path.Combine(FileConstants.TempFolder, @"images", Href) + ".png";

                    // A missing thumbnail is logged and left out of the upload map, but the shape
                    // change is still added to the batch.
                    if (File.Exists(path))
                    {
                        files.Add(Href, path);
                    }
                    else
                    {
                        log.ErrorFormat("SolidGeometry 未生成缩略图", Href);
                    }

                    shapes.Add(shape);
                    changeNum++;
                    Console.WriteLine(string.Format("shapes add new shape {0}", shape.Content.Shape.ToString()));
                }
            }
        }

        /// <summary>
        /// 修改非填充型图元颜色
        /// </summary>
        /// <param name="color"></param>
        /// <param name="shapes"></param>
        /// <param name="files"></param>
        private void ChangePlainGeometryColor(Color color, ref ShapesEventData shapes, ref Dictionary<string, string> files, ref int changeNum)
        {
            // Mirrors ChangeSolidGeometryColor for plain (unfilled) geometry cards, with the same
            // thumbnail lookup under the temp images folder keyed by Href.
            foreach (Com.Zenvelin.MateFiles.Pages.IAtom aplain in CurPage.Atoms.Where(x => x is BasePlainGeometryCard).ToList<IAtom>())
            {
                if (aplain.ChangeColor(color))
                {
                    ShapeEventData shape = new ShapeEventData((long)MsgType.ShapeChange, aplain, this) { ShapeIndex = CurPage.IndexOf(aplain), PageId = CurPage.Id };

                    var Href = ((aplain as BasePlainGeometryCard).Shape as ClassToolSyncShape).Href ?? string.Empty;
                    var path = System.IO.Path.Combine(FileConstants.TempFolder, @"images", Href) + ".png";
                    if (File.Exists(path))
                    {
                        files.Add(Href, path);
                    }
                    else
                    {
                        log.ErrorFormat("PlainGeometry 没生成缩略图 ", Href);
                    }
                    shapes.Add(shape);
                    changeNum++;
                    Console.WriteLine(string.Format("shapes add new shape {0}", shape.Content.Shape.ToString()));
                }
            }
        }

        /// <summary>
        /// 修改文本框的颜色 
        /// </summary>
        /// <param name="color"></param>
        /// <param name="shapes"></param>
        /// <param name="changeNum"></param>
        private void ChangeTextElementColor(Color color, ref ShapesEventData shapes, ref int changeNum)
        {
            // Text atoms are recoloured and reported without any thumbnail upload.
            foreach (Com.Zenvelin.MateFiles.Pages.IAtom item in CurPage.Atoms.Where(x => x.Shape is Text).ToList<IAtom>())
            {
                if (item.ChangeColor(color))
                {
                    ShapeEventData shape = new ShapeEventData((long)MsgType.ShapeChange, item, this) { ShapeIndex = CurPage.IndexOf(item), PageId = CurPage.Id };
                    shapes.Add(shape);
                    changeNum++;
                    Console.WriteLine(string.Format("shapes add new shape {0}", shape.Content.Shape.ToString()));
                }
            }

        }

        /// <summary>
        /// 线条颜色 切换
        /// </summary>
        /// <param name="color"></param>
        /// <param name="shapes"></param>
        /// <param name="changeNum"></param>
        private void ChangeStrokeColor(Color color, ref ShapesEventData shapes, ref int changeNum)
        {
            // Line shapes are recoloured and reported like text, with no thumbnail upload.
            foreach (Com.Zenvelin.MateFiles.Pages.IAtom istroke in CurPage.Atoms.Where(x => x.Shape is LineShape))
            {
                if (istroke.ChangeColor(color))
                {
                    ShapeEventData shape = new ShapeEventData((long)MsgType.ShapeChange, istroke, this) { ShapeIndex = CurPage.IndexOf(istroke), PageId = CurPage.Id };
                    shapes.Add(shape);
                    changeNum++;
                    Console.WriteLine(string.Format("shapes add new shape {0}", shape.Content.Shape.ToString()));
                }
            }
        }


        /// <summary>
        /// Change the color of the pens(including the color of the pen selected and the pen bar).
        /// </summary>
        /// <param name="changeColor"></param>
        private void ChangeChoosePenColor(Color changeColor)
        {
            // Only swaps between white and black pens. Any other pen colour, or a request that
            // matches neither case, leaves the pen alone.
            if (PenColor == Colors.White && changeColor == Colors.Black)
            {
                // The first open PenSettingWindow has its black radio button checked so the
                // settings panel reflects the new pen colour.
                foreach (Window window in Application.Current.Windows)
                {
                    PenSettingWindow targetWindow = window as PenSettingWindow;
                    if (targetWindow != null)
                    {
                        targetWindow.penSettingControl.rbtnBlack.IsChecked = true;
                        break;
                    }
                }

                if (PenColor != Colors.Black)
                {
                    PenColor = Colors.Black;
                    // The new pen colour is persisted through SavePenKindMode.
                    SavePenKindMode();
                }
                return;
            }
            else if (PenColor == Colors.Black && changeColor == Colors.White)
            {
                foreach (Window window in Application.Current.Windows)
                {
                    PenSettingWindow targetWindow = window as PenSettingWindow;
                    if (targetWindow != null)
                    {
                        targetWindow.penSettingControl.rbtnWhite.IsChecked = true;
                        break;
                    }
                }

                if (PenColor != Colors.White)
                {
                    PenColor = Colors.White;
                    SavePenKindMode();
                }
            }
        }

        /// <summary>
        /// 改当前页的背景颜色 支持 #FF1B2920  或 FF1B2920 格式
        /// </summary>
        /// <param name="color"></param>
        private void ChangeCurPageBackground(string color)
        {
            //如果是空用黑板色
            if (string.IsNullOrEmpty(color))
            {
                color = "#FF1B2920";
            }
            //如果是沒有#开头的补一个
            if (!color.StartsWith("#"))
            {
                color = "#" + color;
            }

            Color forecolor;

            var c = ColorConverter.ConvertFromString(color);

            // A null conversion result is logged and the change abandoned; otherwise the parsed
            // colour goes to the Color overload.
            if (c != null)
            {
                forecolor = (Color)c;
            }
            else
            {
                log.ErrorFormat("传入的color有误{0}", color);
                return;
            }
            ChangeCurPageBackground(forecolor);
        }
        #endregion
        #region  操作板鼠标事件
        /// <summary>
        /// 画板鼠标按下
        /// </summary>
        /// <param name="point"></param>
        private void BoardMouseDown(Point point)
        {
            // Input is ignored when there is no active tool, or while roaming or inserting.
            if (ActiveTool == null)
            {
                log.Error("BoardMouseDown ActiveTool is Null");
                return;
            }
            log.DebugFormat("BoardMouseDown:{1}-{0}", point,ActiveTool.InkType);
            if (inRoaming || InInserting)
                return;

            // Refreshes the content bounds (AtomMost*) that CanvsMove uses to limit panning, and
            // clears the previous gesture's pan limits.
            CurPage.UpdateMostBound();
            ClearMaxOrMinVec();
            // Hit-testing runs before the tool sees the press, and a clone of the hit atom is kept
            // in curAtomClone as its state before the tool changes it.
            IAtom pickAtom = CurPage.Hit(point);
            if (pickAtom != null)
                curAtomClone = pickAtom.Clone() as IAtom;
            ActiveTool.MouseDown(point);
            //选中了已存在原子
            if (pickAtom != null)
            {
                Console.WriteLine(string.Format("{0:T}  WhiteBoardTools - BoardMouseDown", DateTime.Now));
                ShowAtomMenu = false;
            }
            else
            {
                // A press on empty space clears the selection.
                SelectAtom = null;
            }
            // DownPoint is set only when roaming is allowed and nothing is selected;
            // BoardMouseMove needs it to start a pan.
            if (CanRoaming && SelectAtom == null)
            {
                DownPoint = point;
            }
            // Passes whether an eraser tool is currently held to SetEraserSizeRange.
            SetEraserSizeRange((tempEraTool != null));
        }

        /// <summary>
        /// 画板鼠标双击
        /// </summary>
        /// <param name="point"></param>
        private void BoardMouseDoubleDown(Point point)
        {
            //没有按着左键 不处理双击
            if (Mouse.LeftButton == MouseButtonState.Released)
                return;
            //双击文本
            if (InInserting)
                return;
            // Double-clicking a text atom whose tool is registered selects it and switches to the
            // text tool before the press is forwarded. The tool therefore receives the
            // double-press with the text already selected.
            IAtom pickAtom = CurPage.Hit(point);
            if (pickAtom != null)
            {
                if (pickAtom.Name == InkType.text.ToString() && ToolManager.Tools.ContainsKey(pickAtom.Name))
                {
                    SelectAtom = pickAtom;
                    SetActiveTool(InkType.text.ToString());
                }
            }
            ActiveTool.MouseDown(point, true);
            // Notifies bindings of MenuType, since the selection or tool may have changed.
            SetPropretyChanged(this, "MenuType");
        }

        /// <summary>
        /// 画板鼠标移动
        /// </summary>
        /// <param name="point"></param>
        private void BoardMouseMove(Point point)
        {
            // The tool always sees the move first; roaming logic below runs only with no eraser
            // held and no selection.
            ActiveTool.MouseMove(point);
            //如果是橡皮状态直接退出
            if (tempEraTool != null)
                return;
            if (SelectAtom == null)
            {
                if (DownPoint != null)
                {
                    if (IsPointer || IsMultiPen)
                    {
                        // Once roaming, every move pans the page relative to DownPoint.
                        if (inRoaming)
                        {
                            CanvsMove(point);
                        }
                        else
                        {
                            // Adds the straight-line distance from the press point on every move,
                            // not the step since the last move. Three moves each 4 px from
                            // DownPoint therefore sum to 12 and start roaming on the third.
                            distance += (point - DownPoint.Value).Length;
                            // With Constants.IsAltimeter set, or with a pen in PPT mode, a drag
                            // never turns into a pan.
                            if (Constants.IsAltimeter)
                            {
                                return;
                            }
                            if ((IsPPT && IsPen && !Constants.IsAltimeter))
                                return;

                            if (distance > 10)
                            {
                                StartRoaming(point);
                                distance = 0;
                            }
                        }
                    }
                }
                return;
            }
        }

        /// <summary>
        /// 画板鼠标抬起
        /// </summary>
        /// <param name="point"></param>
        private void BoardMouseUp(Point point)
        {
            if (InInserting)
                return;

            System.Console.WriteLine(string.Format("{0:T} WhiteBoardTools - BoardMouseUp", DateTime.Now));

            // Releases captures and clears pan limits before the tool finishes, then hides the
            // grid and ends any roaming.
            ReleaseMouseCapture();
            ReleaseAllTouchCaptures();
            ClearMaxOrMinVec();

            ActiveTool.MouseUp(point);
            ShowAtomMenu = true;
            bdCanvas.Visibility = System.Windows.Visibility.Hidden;
            EndRoming();
        }
        #endregion
        /// <summary>
        /// 计时器
        /// </summary>
        private void Timer_Tick()
        {
            // Hides the scale display and, through the Dispatcher, the grid overlay once the timer
            // elapses without a restart.
            ShowScal = false;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                bdCanvas.Visibility = System.Windows.Visibility.Hidden;
            }));
        }
        /// <summary>
        /// 重置计时器
        /// </summary>
        private void RestTimer()
        {
            if (timer != null)
            {
                // Stop then Start restarts the full one-second countdown, so the grid stays
                // visible while zoom steps keep arriving.
                timer.Stop();
                timer.Start();
            }
        }
        /// <summary>
        /// 画背景
        /// </summary>
        /// <param name="curPoint"></param>
        private void DrawBoderBack(Point curPoint)
        {
            bdCanvas.Visibility = System.Windows.Visibility.Visible;
            var thick = 1;

            // The grid cell starts as backgroundSpace scaled by SlideScal and is doubled or halved
            // into the range backgroundSpace/2 to backgroundSpace*2. With backgroundSpace 20,
            // scale 0.3 gives 6, then 12; scale 5 gives 100, then 50, then 25.
            double min = backgroundSpace * SlideScal;
            while (min < backgroundSpace / 2)
            {
                min *= 2;
            }
            while (min > backgroundSpace * 2)
            {
                min /= 2;
            }
            Point p = curPoint;

            // The tile origin is shifted by the point's remainder modulo the cell size, so the
            // grid's phase follows the zoom or drag point.
            p = new Point(p.X % min - min, p.Y % min - min);

            SolidColorBrush backgroundBrush = new SolidColorBrush(Colors.Transparent);
            var c = SR.GetValue("Color.Border.02");
            // The grid lines use the themed border colour at 15% opacity over a transparent fill.
            SolidColorBrush lineBrush = new SolidColorBrush((Color)c) { Opacity = 0.15 };

            DrawingBrush dp = new DrawingBrush(
                new GeometryDrawing(
                    backgroundBrush, new Pen(lineBrush, thick), new RectangleGeometry(new Rect(0, 0, min, min))
                    ))
            {
                Stretch = Stretch.Fill,
                TileMode = TileMode.Tile,
                Viewport = new Rect(p.X, p.Y, min, min),
                ViewportUnits = BrushMappingMode.Absolute
            };

            bdCanvas.Background = dp;
        }

        /// <summary>
        /// 粘贴图片
        /// </summary>
        /// <param name="isCtrlV">是否通过Ctrl+V粘贴</param>
        /// <param name="files">文件</param>
        private void PastImages(bool isCtrlV = false, params string[] files)
        {
            // Zooms the page out to at most 2.4 before inserting.
            CheckSlideScal(2.4, 500);

            double w = Shapes.Image.DefaultMaxSize.Width;
            double h = Shapes.Image.DefaultMaxSize.Height;
            Point p;
            // Ctrl+V places images relative to the centre of a default-sized box; otherwise they
            // start at the mouse position.
            p = isCtrlV ? new Point((ActualWidth - w) / 2, (ActualHeight - h) / 2) : Mouse.GetPosition(this);
            UndoRedoList undoRedos = new UndoRedoList { EActionType = ActionType.batch };
            ShapesEventData shapes = new ShapesEventData(this);
            int addCount = 0;
            foreach (var file in files)
            {
                Shapes.Image imgs = CreateImage(file, (int)w, (int)h, false);
                if (imgs != null)
                {
                    // Each image is offset a further 16 px both ways, so images pasted at mouse
                    // (100,100) land at (116,116), (132,132), (148,148).
                    p = p + new Vector(16, 16);

                    imgs.Location = p;

                    Atom IAtom = new Atom() { Shape = imgs };


                    AddIAtom(IAtom);
                    undoRedos.Add(CreateUndoObject(IAtom, ActionType.add, false));

                    ShapeEventData shape = new ShapeEventData((long)MsgType.ShapeAdd, IAtom, this) { PageId = CurPage.Id, ShapeIndex = -1 };

                    // The upload map keeps the original file path under the atom Id, then the
                    // image's Href is replaced by that Id.
                    shape.UpFiles.Add(IAtom.Id, imgs.Href);
                    imgs.Href = IAtom.Id;

                    shapes.Add(shape);

                    addCount++;
                    // Files that CreateImage rejects are skipped, and the last image added ends up
                    // selected.
                    SelectAtom = IAtom;
                }
            }
            // Undo entry and add event are pushed only if at least one image was created, as one
            // batch.
            if (undoRedos.Count > 0)
            {
                PushNewUro2UndoList(undoRedos);
                EventBus.GetInstance().AsycTriggerId(shapes);
            }
        }
        #region 画布漫游
        /// <summary>
        /// 开始漫游
        /// </summary>
        private void StartRoaming(Point point)
        {
            log.Info("StartRoaming:" + (IsPointer || IsMultiPen));

            if (IsPointer || IsMultiPen)
            {
                // Clears the last-insert positions and counts, and the control's last text
                // position.
                ResetLastObject();
                LastCloudImgPoint = new Point();
                LastAppImgPoint = new Point();
                LastInsertImgPoint = new Point();
                LastInsertImgCount = 0;
                LastAppImgCount = 0;

                WhiteBoardControl control = ControlsTool.FindVisualChild<WhiteBoardControl>(Window.GetWindow(this));
                if (control != null)
                {
                    control.LastAddTextPoint = new Point();
                }

                // Baseline for the gesture: later moves and zooms are computed from this matrix,
                // point and scale, not incrementally.
                inRoaming = true;
                downMatrix = CurPage.PagePara.Matrix;
                DownPoint = point;

                downSlideScale = SlideScal;

                GernerMethod.SendDotModel(DotOperaType.WhiteBoardMouseDownMove, new object[] { 1 });
            }
        }
        /// <summary>
        /// 结束漫游
        /// </summary>
        private void EndRoming()
        {
            log.Info("EndRoming:" + inRoaming);
            if (inRoaming)
            {
                //如果有触摸的手指个数大于 1  就不结束 漫游
                if (TouchesOver.Count() == 1 && TouchesOver.First().IsActive == false || TouchesOver.Count() > 1)
                {
                    return;
                }

                inRoaming = false;
                ReleaseMouseCapture();
                lastLen = -1;
                // lastLen -1 and a far-away lastPoint reset the values kept between moves.
                lastPoint = new Point(300000, 300000);
            }
            // An identity downMatrix makes the next CanvasScal use the live page matrix instead of
            // a gesture baseline.
            downMatrix = Matrix.Identity;
            DownPoint = null;
        }
        /// <summary>
        /// 画布移动
        /// </summary>
        private void CanvsMove(Point point)
        {
            if (CanRoaming == false)
                return;

            // vec is the total drag since DownPoint, applied to the baseline matrix first only to
            // test the edges.
            Vector vec = point - DownPoint.Value;
            Matrix matrix = downMatrix;
            matrix.Translate(vec.X, vec.Y);
            Matrix inverMatrix = CurPage.PagePara.MatrixInvert;
            // The content's extreme corners are mapped to screen coordinates, with each offset
            // divided by M11, to compare against the viewport edges.
            Point rightBottomPt = new Point(CurPage.AtomMostRight, CurPage.AtomMostBottom);
            rightBottomPt = new MatrixTransform(inverMatrix).Inverse.Transform(rightBottomPt);
            Point leftTopPt = new Point(CurPage.AtomMostLeft, CurPage.AtomMostTop);
            leftTopPt = new MatrixTransform(inverMatrix).Inverse.Transform(leftTopPt);
            double CanvaRightBottomY = rightBottomPt.Y + inverMatrix.OffsetY / inverMatrix.M11;
            double CanvaLeftTopY = leftTopPt.Y + inverMatrix.OffsetY / inverMatrix.M11;


            #region  漫游判断逻辑 不让移出去

            double CanvaRightBottomX = rightBottomPt.X + inverMatrix.OffsetX / inverMatrix.M11;
            double CanvaLeftTopX = leftTopPt.X + inverMatrix.OffsetX / inverMatrix.M11;

            // Per direction: while the content edge stays more than minOffset inside the view,
            // that direction is allowed. Once it crosses, the drag at which it crossed is stored
            // once as the limit. If the first move is already out, the limit becomes ±0.01, which
            // nearly freezes that direction.
            if (vec.Y < 0)/* 往上移*/
            {
                if (-matrix.OffsetY + minOffset < CanvaRightBottomY)
                {
                    allowTop = true;
                }
                else if (allowTop)
                {
                    if (minVecY == 0)
                    {
                        // Solving -(downMatrix.OffsetY + vec.Y) + minOffset = CanvaRightBottomY
                        // for vec.Y. With minOffset 50, CanvaRightBottomY 300 and baseline offset
                        // 0, the limit is -250, so dragging up 400 is clamped to -250.
                        minVecY = minOffset - CanvaRightBottomY - downMatrix.OffsetY;
                    }

                }
                else
                {
                    minVecY = -0.01;
                    allowTop = true;
                }
            }

            if (vec.Y > 0)/* 往下移*/
            {
                if (this.ActualHeight - matrix.OffsetY - minOffset > CanvaLeftTopY)
                {
                    allowBottom = true;
                }
                else if (allowBottom)
                {
                    if (maxVecY == 0)
                    {
                        maxVecY = this.ActualHeight - minOffset - CanvaLeftTopY - downMatrix.OffsetY;
                    }
                }
                else
                {
                    maxVecY = 0.01;
                    allowBottom = true;
                }
            }

            if (vec.X < 0)/* 往左移*/
            {
                if (-matrix.OffsetX + minOffset < CanvaRightBottomX)
                {
                    allowLeft = true;
                }
                else if (allowLeft)
                {
                    if (minVecX == 0)
                    {
                        minVecX = minOffset - CanvaRightBottomX - downMatrix.OffsetX;
                    }

                }
                else
                {
                    minVecX = -0.01;
                    allowLeft = true;
                }
            }

            if (vec.X > 0 /* 往右移*/)
            {
                if (this.ActualWidth - matrix.OffsetX - minOffset > CanvaLeftTopX)
                {
                    allowRight = true;
                }
                else if (allowRight)
                {
                    if (maxVecX == 0)
                    {
                        maxVecX = this.ActualWidth - minOffset - CanvaLeftTopX - downMatrix.OffsetX;
                    }
                }
                else
                {
                    maxVecX = 0.01;
                    allowRight = true;
                }
            }
            #endregion

            if (vec.X != 0 || vec.Y != 0)
            {
                // The test translation is discarded; the clamped drag is applied to the baseline
                // again.
                matrix = downMatrix;
                if (vec.X > 0)
                {
                    // A zero limit means "not reached", so the drag passes through unclamped.
                    if (maxVecX != 0 && vec.X > maxVecX)
                    {
                        vec.X = maxVecX;
                    }
                }
                else if (vec.X < 0)
                {
                    if (minVecX != 0 && vec.X < minVecX)
                    {
                        vec.X = minVecX;
                    }
                }

                if (vec.Y > 0)
                {
                    if (maxVecY != 0 && vec.Y > maxVecY)
                    {
                        vec.Y = maxVecY;
                    }
                }
                else if (vec.Y < 0)
                {
                    if (minVecY != 0 && vec.Y < minVecY)
                    {
                        vec.Y = minVecY;
                    }
                }

                matrix.Translate(vec.X, vec.Y);


                // Writes the new transform to the page and redraws.
                CurPage.PagePara.Matrix = matrix;
                UpdateCanvas();
            }

        }

        /// <summary>
        /// 缩放
        /// </summary>
        /// <param name="pt"></param>
        /// <param name="scal"></param>
        /// <returns></returns>
        private double CanvasScal(Point pt, double scal)
        {
            // Returns 1 without changing anything when roaming is disabled or the rounded, clamped
            // scale equals the current one. In the unchanged case only the hide timer restarts.
            if (CanRoaming == false)
            {
                return 1;
            }
            ShowScal = true;
            // The requested scale is rounded to two decimals and clamped to 0.3–5.
            scal = Math.Round(scal, 2);
            scal = Math.Min(scal, 5);
            scal = Math.Max(scal, 0.3);

            if (scal == SlideScal)
            {
                RestTimer();
                return 1;
            }

            // The matrix is scaled by the ratio to the current scale: from 2.0 to 1.5 it is scaled
            // by 0.75 around pt. During a gesture the baseline matrix is used, otherwise the live
            // page matrix.
            double currentPageScal = scal / SlideScal;
            Matrix matrix = downMatrix;

            if (matrix.IsIdentity)
            {
                matrix = CurPage.PagePara.Matrix;
            }

            matrix.ScaleAt(currentPageScal, currentPageScal, pt.X, pt.Y);

            CurPage.PagePara.Matrix = matrix;
            UpdateCanvas();
            RefleshSeletion();

            bdCanvas.Visibility = System.Windows.Visibility.Visible;
            DrawBoderBack(pt);
            // SlideScal is updated after the transform so the ratio above always uses the previous
            // scale; the applied scale is returned.
            SlideScal = scal;


            return scal;
        }
        /// <summary>
        /// 画布漫游
        /// </summary>
        /// <param name="newPoint"></param>
        /// <param name="scal"></param>
        /// <param name="id">触控ID</param>
        private void CanvasRoaming(Point newPoint, double scal, int id)
        {
            // Requires an active baseline from StartRoaming and a page; a NaN scale is logged and
            // ignored.
            if (CanRoaming == false || DownPoint == null || CurPage == null)
            {
                Console.WriteLine("DownPoint is Null return");
                return;
            }

            if (Double.IsNaN(scal))
            {
                log.Error("scal is double.NaN");
                return;
            }
            Vector vec = newPoint - DownPoint.Value;
            Matrix matrix = downMatrix;

            // The requested scale is rounded to two decimals and clamped to 0.3–5.
            scal = Math.Round(scal, 2);
            scal = Math.Min(scal, 5);
            scal = Math.Max(scal, 0.3);

            if (readyToScale)
            {
                // While scaling, the hide timer is stopped so the grid stays visible for the whole
                // pinch.
                timer?.Stop();
                ShowScal = true;

                if (IsPen && inputDevice == null)
                {
                    // For a pen with no stored device, the current stylus device is taken as the
                    // device whose id drives the zoom.
                    inputDevice = Stylus.CurrentStylusDevice;
                }
                int roamingID = inputDevice.Id;

                // If that device's id is not among the touches exactly once, the first touch's id
                // is used. Events from any other id return without touching the matrix.
                if (TouchesOver.Where(x => x.Id == roamingID).Count() != 1)
                {
                    roamingID = TouchesOver.FirstOrDefault().Id;
                }

                if (id == roamingID)
                {
                    // Scaling is relative to the scale at gesture start around the original press
                    // point. With downSlideScale 1 and scal 1.5 the baseline is scaled 1.5, so
                    // repeated events do not compound.
                    matrix.ScaleAt(scal / downSlideScale, scal / downSlideScale, DownPoint.Value.X, DownPoint.Value.Y);
                    SlideScal = scal;
                }
                else
                {
                    return;
                }
            }
            else
            {
                // Without scaling, the total drag is applied to the baseline, as a plain pan with
                // no edge limits.
                matrix.Translate(vec.X, vec.Y);
            }

            CurPage.PagePara.Matrix = matrix;

            // The matrix is always stored, but redraw waits for readyToUpdateCanvas; the grid is
            // redrawn only while scaling.
            if (readyToUpdateCanvas)
            {
                UpdateCanvas(true);
            }

            if (readyToScale)
            {
                DrawBoderBack(newPoint);
            }
        }
        #endregion
    }
}
