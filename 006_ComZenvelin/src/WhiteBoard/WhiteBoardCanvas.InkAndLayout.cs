/*
 * Turns pen input on the whiteboard canvas into page shapes. A finished stroke is taken off the
 * ink control and rebuilt by AddShape as a shape that matches the current pen type. AddShape adds
 * it to the current page, records it for undo and publishes it on the event bus. One-stroke shape
 * recognition runs in three steps that share the recognizedShape and currentPath fields.
 * OnStylusStop recognizes the stroke and shows a preview path, the move event reshapes that
 * preview, and the end event swaps it for a real triangle, quadrilateral, polygon, ellipse, circle
 * or line. InitializeComponent builds the child elements and wires these handlers, and a small
 * automation peer gives the canvas its class name.
 */
namespace Com.Zenvelin.WhiteBoard
{
    using Com.Zenvelin.Dot;
    using global::Zenvelin.Internal.Ink.Utils;
    using Com.Zenvelin.WhiteBoard.Msgs;
    using Com.Zenvelin.Utils;
    using log4net;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using Com.Zenvelin.MateFiles.Attributes;
    using Com.Zenvelin.MateFiles.Pages;
    using Com.Zenvelin.MateFiles.Shapes;
    using Com.Zenvelin.MateFiles;
    using static System.Windows.Input.StylusPointCollection;
    using Com.Zenvelin.Internal.Ink;
    using ShapeType = Com.Zenvelin.Internal.Ink.ShapeType;
    using Com.Zenvelin.WhiteBoard.UndoRedo;
    using Com.Zenvelin.Constant;
    using Com.Zenvelin.Internal.Event;
    using EventCore;
    using Zenvelin.Internal.Ink;
    using Interaction;
    using System.Drawing;
    using Point = System.Windows.Point;
    using Size = System.Windows.Size;
    using Brush = System.Windows.Media.Brush;
    using FileLine = Com.Zenvelin.MateFiles.Attributes.Line;

    /// <summary>
    /// 白板的画布
    /// </summary>
    public partial class WhiteBoardCanvas : Canvas, INotifyPropertyChanged, IPageCanvas, IDisposable
    {
        #region 属性设置

        /// <summary>
        /// Registers the IsPPT dependency property with a default of false; every change to it runs
        /// OnIsPPTChanged.
        /// </summary>
        public static readonly DependencyProperty IsPPTProperty =
            DependencyProperty.Register("IsPPT", typeof(bool), typeof(WhiteBoardCanvas),
            new FrameworkPropertyMetadata(false,
                                          new PropertyChangedCallback(OnIsPPTChanged)));

        /// <summary>
        /// 墨迹发生变化
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InkControl_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            // The pen-draw operation is reported for every collected stroke, including strokes
            // that are discarded below.
            GernerMethod.SendDotModel(DotOperaType.USER_WHITEBOARD_PEN_DRAW, new object[0]);

            // The points are copied into a new collection before the stroke is removed from the
            // ink control. Only the copied points, wrapped by AddShape, stay on the canvas.
            StylusPointCollection temp = new StylusPointCollection(e.Stroke.StylusPoints);
            this.inkControl.Strokes.Remove(e.Stroke);

            // In PPT mode, unless IsAltimeter is set, a stroke that ends while the page is
            // changing is dropped. It has already been removed from the ink control, so it leaves
            // nothing behind.
            if (Constants.IsPPT && !Constants.IsAltimeter && isChangingPage)
            {
                return;
            }
            // The returned atom is not used here.
            AddShape(temp);
        }

        /// <summary>
        /// 添加墨迹图形
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        private MateFiles.Pages.Atom AddShape(StylusPointCollection points)
        {
            // The shape class is chosen by InkConstants.PenType. Every branch sets the points,
            // color and width on the shape, copies color and width into AtomAttr.Line so the atom
            // carries them, and wraps the shape in an Atom. Any pen type not matched below becomes
            // a plain WritingShape.
            MateFiles.Shapes.Shape shapeBase = null;
            MateFiles.Pages.Atom iAtom = null;

            Com.Zenvelin.WhiteBoard.UndoRedo.UndoRedoObject uro;

            if (InkConstants.PenType == PenType.HardPen)
            {
                // The hard pen is the only branch that sets IsFirstDraw to true.
                shapeBase = new HardPenWritingShape()
                {
                    StylusPoints = points,
                    LineColor = inkDA.Color,
                    LineSize = inkDA.Width,
                    IsFirstDraw = true
                };
                (shapeBase as HardPenWritingShape).AtomAttr.Line = new FileLine()
                {
                    Stroke = inkDA.Color,
                    Width = inkDA.Width
                };
                iAtom = new MateFiles.Pages.Atom()
                {
                    Shape = shapeBase as HardPenWritingShape
                };
            }
            else if (InkConstants.PenType == PenType.Highlighter)
            {
                System.Windows.Media.Color newColor = inkDA.Color;
                // The highlighter lowers the ink alpha by the transparency share of 256. For
                // example, with Opacity 0.5 and an opaque color, 256 * 0.5 = 128, so alpha 255
                // becomes 127. With Opacity 1 the difference is 0 and the color is unchanged.
                int colorAlphaDiff = Convert.ToInt32(256 * (1 - InkConstants.Opacity));
                newColor.A = (byte)(newColor.A - colorAlphaDiff);
                shapeBase = new HighLightPenWritingShape()
                {
                    StylusPoints = points,
                    LineColor = newColor,
                    LineSize = inkDA.Width,
                    IsFirstDraw = false
                };
                (shapeBase as HighLightPenWritingShape).AtomAttr.Line = new FileLine()
                {
                    Stroke = newColor,
                    Width = inkDA.Width
                };
                iAtom = new MateFiles.Pages.Atom()
                {
                    Shape = shapeBase as HighLightPenWritingShape
                };
            }
            else if (InkConstants.PenType == PenType.ChineseBrush)
            {
                // The brush pen leaves IsFirstDraw at its default.
                shapeBase = new ChineseBrushPenWritingShape()
                {
                    StylusPoints = points,
                    LineColor = inkDA.Color,
                    LineSize = inkDA.Width,
                };
                (shapeBase as ChineseBrushPenWritingShape).AtomAttr.Line = new FileLine()
                {
                    Stroke = inkDA.Color,
                    Width = inkDA.Width,
                };
                iAtom = new MateFiles.Pages.Atom()
                {
                    Shape = shapeBase as ChineseBrushPenWritingShape
                };
            }
            else
            {
                shapeBase = new WritingShape()
                {
                    StylusPoints = points,
                    LineColor = inkDA.Color,
                    LineSize = inkDA.Width,
                    IsFirstDraw = false
                };
                (shapeBase as WritingShape).AtomAttr.Line = new FileLine()
                {
                    Stroke = inkDA.Color,
                    Width = inkDA.Width
                };
                iAtom = new MateFiles.Pages.Atom()
                {
                    Shape = shapeBase as WritingShape
                };
            }
            // The atom is added to the page before the undo record is created and pushed, so undo
            // refers to an atom that is already on the page. The event below takes
            // CurPage.ShapeCount - 1 as the new shape's index, which relies on the atom having
            // just been added as the last shape.
            AddIAtom(iAtom);
            uro = CreateUndoObject(iAtom, ActionType.add);
            this.PushNewUro2UndoList(uro);

            // 推送到外面
            EventBus.GetInstance().AsycTriggerId(new ShapeEventData(PPTInteractionEventConstants.GET_ATOM_WHITEBOARD,
                iAtom,this,null)
            {
                // pagedid
                PageId = CurPage.Id,
                ShapeIndex = CurPage.ShapeCount - 1
            });
            // The same atom instance is returned that was added, recorded for undo and sent on the
            // event bus.
            return iAtom;
        }

        /// <summary>
        /// 识别几何图形时，完成整个绘制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void inkControl_OnStylusStop(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
            // Clearing the preview first means a stroke rejected below leaves nothing for the move
            // and end handlers, which both check currentPath for null.
            currentPath = null;

            // 一笔画识别条件限制,小于2个点,特殊控制
            if (e.Stroke.StylusPoints.Count < 2)
            {
                e.Handled = false;//不做识别处理
                return;
            }

            // 特殊案例优化
            StylusPointCollection stylusPointCollection = e.Stroke.StylusPoints;

            // This check targets strokes whose start and end lie within 15 units of each other.
            // With more than 3 points, indices 1 to Count - 3 are searched for one farther than 15
            // from the start. If none is found, the stroke is treated as a tiny scribble and not
            // recognized. For example, with 5 points only indices 1 and 2 are checked. Near-closed
            // strokes of 2 or 3 points skip this check and go on to recognition.
            if (Com.Zenvelin.Utils.PointUtil.GetDistance(stylusPointCollection[0].ToPoint(), stylusPointCollection[stylusPointCollection.Count - 1].ToPoint()) < 15)
            {
                if (stylusPointCollection.Count > 3)
                {
                    // 第一个点与后面某个点的距离大于15，则认为识别有效
                    Point pA = stylusPointCollection[0].ToPoint();
                    bool isValidate = false;
                    for (int i = 1; i < stylusPointCollection.Count - 2; i++)
                    {
                        Point pB = stylusPointCollection[i].ToPoint();
                        if (Com.Zenvelin.Utils.PointUtil.GetDistance(pA, pB) > 15)
                        {
                            isValidate = true;
                            break;
                        }
                    }

                    if (!isValidate)
                    {
                        e.Handled = false;//不做识别处理
                        return;
                    }
                }
            }

            // The result is kept in the recognizedShape field, which the move and end handlers
            // read. A null result or NoneShape rejects the stroke.
            recognizedShape = ShapeRecogniser.Instance.Recognition(e.Stroke);
            if (recognizedShape == null || recognizedShape.Type == ShapeType.NoneShape)
            {
                e.Handled = false;//不做识别
                return;
            }

            log.Info($"一笔画 识别成功:{recognizedShape?.Type}" );
            //不使用插件中的识别流程
            e.Handled = true;

            // 暂时使用自有实现
            currentPath = new System.Windows.Shapes.Path()
            {
                Stroke = new SolidColorBrush(e.Stroke.DrawingAttributes.Color),
                StrokeThickness = e.Stroke.DrawingAttributes.Width,
                Data = recognizedShape.Geometry
            };

            // The preview path uses the stroke's color and width with the recognized geometry. The
            // end handler removes it and reuses its brush.
            this.Children.Add(currentPath);
        }

        /// <summary>
        /// 移动，路径重新绘制
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void inkControl_ShapeRecognizedMoveEvent(object sender, ShapeRecognizedEventArgs e)
        {
            if (recognizedShape == null || currentPath == null)
            {
                return;
            }
            // The recognizer builds new geometry from the move vector and the current point, and
            // that geometry replaces the preview's data.
            var newGeometry = recognizedShape.Move(e.MoveVector, e.CurrentPoint);
            currentPath.Data = newGeometry;
        }

        private void inkControl_ShapeRecognizedEndEvent(object sender, EventArgs e)
        {
            if (currentPath != null && recognizedShape != null)
            {
                // Dispatcher.Invoke runs this block on the canvas's dispatcher thread, because it
                // changes Children and the page. The caller waits until the block finishes.
                this.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // The brush is saved before the preview is removed, because it gives the
                        // final shape its color.
                        Brush brush = currentPath.Stroke;
                        this.Children.Remove(currentPath);

                        List<Point> hotPoints = null;
                        // Circles and ellipses get their key points from GetEllipseHotPoints;
                        // every other type uses HotPoints directly.
                        if (recognizedShape.Type == ShapeType.Circle || recognizedShape.Type == ShapeType.Ellipse)
                        {
                            hotPoints = recognizedShape.GetEllipseHotPoints();
                        }
                        else
                        {
                            hotPoints = recognizedShape.HotPoints;
                        }

                        // 当前PPT图形位置需要根据偏移进行校准重置
                        if (!CurPage.PagePara.Matrix.IsIdentity)
                        {
                            // When the page has a transform, its inverse maps the recognized
                            // points back into page coordinates. For example, if the page matrix
                            // only translates by (100, 0), a hot point at (150, 20) is stored as
                            // (50, 20).
                            var matrix = CurPage.PagePara.Matrix;
                            matrix.Invert();
                            for (int i = 0; i < hotPoints.Count; i++)
                            {
                                hotPoints[i] = matrix.Transform(hotPoints[i]);
                            }
                        }

                        if (hotPoints == null)
                        {
                            log.Info("一笔画 关键点为空");
                            return;
                        }

                        // The pointer tool is selected before the shape is built, even for types
                        // that the switch then ignores.
                        this.SetActiveTool("pointer");
                        // Each family of recognized types goes to one builder and sends its own
                        // usage report with a count of 1. All quadrilaterals become rectangles,
                        // and shapes with seven to ten sides share AddPolygon. NoneShape and
                        // unknown types add nothing.
                        switch (recognizedShape.Type)
                        {
                            // 三角形
                            case ShapeType.EquilateralTriangle:
                            case ShapeType.AcuteTriangle:
                            case ShapeType.ObtuseTriangle:
                            case ShapeType.RightTriangle:
                            case ShapeType.RightIsoscelesTriangle:
                                AddTriangle(hotPoints, brush);
                                GernerMethod.SendDotModel(DotOperaType.USER_WHITEBOARD_INK_SHAPE_TRIANGLE, new object[] { 1 });
                                break;
                            case ShapeType.Square:
                            case ShapeType.Rhombus:
                            case ShapeType.IrRegularQuadrilateral:
                            case ShapeType.Parallelogram:

                            case ShapeType.TrapeZium:
                            case ShapeType.RightTrapezoid:
                            case ShapeType.RectangularParallelogram:
                            case ShapeType.IrRegularTrapezium:
                                AddRectangle(hotPoints, brush);
                                GernerMethod.SendDotModel(DotOperaType.USER_WHITEBOARD_INK_SHAPE_RECTANGLE, new object[] { 1 });
                                break;
                            case ShapeType.RegularPentagon:
                            case ShapeType.IrRegularPentagon:
                                AddPentagon(hotPoints, brush);
                                GernerMethod.SendDotModel(DotOperaType.USER_WHITEBOARD_INK_SHAPE_PENTAGON, new object[] { 1 });
                                break;
                            case ShapeType.RegularHexagon:
                            case ShapeType.IrRegularHexagon:
                                AddHexagon(hotPoints, brush);
                                GernerMethod.SendDotModel(DotOperaType.USER_WHITEBOARD_INK_SHAPE_HEXAGON, new object[] { 1 });
                                break;
                            case ShapeType.RegularHeptagon:
                            case ShapeType.IrRegularHeptagon:
                            case ShapeType.RegularOctagon:
                            case ShapeType.IrRegularOctagon:
                            case ShapeType.RegularNonagon:
                            case ShapeType.IrRegularNonagon:
                            case ShapeType.RegularDecagon:
                            case ShapeType.IrRegularDecagon:
                                AddPolygon(hotPoints, brush);
                                GernerMethod.SendDotModel(DotOperaType.USER_WHITEBOARD_INK_SHAPE_POLYGON, new object[] { 1 });
                                break;
                            case ShapeType.Ellipse:
                                AddEllipse(hotPoints, brush);
                                GernerMethod.SendDotModel(DotOperaType.USER_WHITEBOARD_INK_SHAPE_ELLIPSE, new object[] { 1 });
                                break;
                            case ShapeType.Circle:
                                AddCircle(hotPoints, brush);
                                GernerMethod.SendDotModel(DotOperaType.USER_WHITEBOARD_INK_SHAPE_CIRCLE, new object[] { 1 });
                                break;
                            case ShapeType.Line:
                                AddLineSegment(hotPoints, brush);
                                GernerMethod.SendDotModel(DotOperaType.USER_WHITEBOARD_INK_SHAPE_LINE, new object[] { 1 });
                                break;
                            case ShapeType.NoneShape:
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only the stack trace is logged. By this point the preview path may
                        // already have been removed, in which case no shape replaces it.
                        log.Error(ex.StackTrace);
                    }
                });
            }
        }
        #endregion Custom events

        #region Event handlers

        /// <summary>
        /// Intentionally empty; a data context change has no effect on the canvas.
        /// </summary>
        private void WhiteBoardCanvas_DataContextChanged(object sender,
                              DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion Event handlers

        #region 布局

        /// <summary>
        /// 构建画布的界面元素
        /// </summary>
        public void InitializeComponent()
        {
            canvas = this;

            gridCM = new ContextMenu();
            gridCM.Loaded += GridCM_Loaded;
            gridCM.Opened += GridCM_Opened;
            MenuItem pasteItem = new MenuItem()
            {
                Header = "粘贴"
            };
            pasteItem.Click += RbPasteClick;
            gridCM.Items.Add(pasteItem);
            this.ContextMenu = gridCM;

            rectangle = new Border();
            this.Children.Add(rectangle);

            bdCanvas = new Border();
            this.Children.Add(bdCanvas);

            ToolCanvas = new Canvas();
            this.Children.Add(ToolCanvas);

            inkControl = new Com.Zenvelin.Internal.InkControl();
            inkControl.OnStylusStop += inkControl_OnStylusStop;
            inkControl.PPTModeDeviceUpEvent += inkControl_PPTModeDeviceUpEvent;
            inkControl.ShapeRecognizedEndEvent += inkControl_ShapeRecognizedEndEvent;
            inkControl.StylusPluginObjectEvent += inkControl_StylusPluginObjectEvent;
            inkControl.ShapeRecognizedMoveEvent += inkControl_ShapeRecognizedMoveEvent;
            inkControl.StrokeCollected += InkControl_StrokeCollected;
            this.Children.Add(inkControl);

            lasso = new LassoControl();
            this.Children.Add(lasso);
        }

        #endregion 布局
    }

    /// <summary>
    /// UICanvas automation peer.
    /// </summary>
    internal class UICanvasPeer : FrameworkElementAutomationPeer
    {
        #region Constructor

        /// <summary>
        /// Automation peer for a WhiteBoardCanvas; it passes the owner unchanged to the framework
        /// element peer.
        /// </summary>
        public UICanvasPeer(WhiteBoardCanvas owner)
            : base(owner)
        {
        }

        #endregion

        #region Overrides

        /// <summary>
        /// UI automation clients see the class name "UICanvas" for the canvas, not the default one.
        /// </summary>
        protected override string GetClassNameCore()
        {
            return "UICanvas";
        }

        #endregion Overrides
    }
}
