/*
 * Hosts a solid-geometry 3D control as a whiteboard item. The control sits inside a viewbox, and
 * the card keeps its position, size, rotation, scale and page transform in step with the owning
 * canvas. Mode, brush and unfold state reach the card through the bound Mode property and the
 * ShowIndex and BrushIndex setters, which switch cursors, menus and animations. An animated unfold
 * opens an undo record, and the storyboard-completed callback finishes it with an after-snapshot
 * and broadcasts a change event. Cards are either created fresh, then centred at a random spot and
 * selected once sizing settles, or rebuilt from saved JSON at a given rectangle.
 */
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using EventCore;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Extensions;
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.Pages;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Com.Zenvelin.Utils;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    [JsonObject(MemberSerialization.OptIn)]
    public partial class BaseSolidGeometryCard : ClassToolBase, IAtom, IBaseAtom, IDisposable
    {
        /// <summary>
        /// Canvas that holds this card. It is read through Owner, which falls back to the visual
        /// parent when this field is unset.
        /// </summary>
        protected WhiteBoardCanvas owner;
        /// <summary>
        /// Supplies the 3D view, view model, step list and save info. It is null in instances built
        /// by Clone, which is why several members read it with a null check.
        /// </summary>
        protected IBaseGeometry geometry;
        /// <summary>
        /// The geometry as a WPF control, placed inside viewbox. Its size changes drive layout
        /// through Control_SizeChanged.
        /// </summary>
        protected Control control;
        protected Point showPoint;
        /// <summary>
        /// Undo record opened by the ShowIndex setter. The storyboard-completed callback in Init
        /// fills its after-snapshot, uploads it and clears it; Undo also clears it after a fast
        /// undo.
        /// </summary>
        private UndoRedoObject uro;
        private PageParameter pagePara;

        public bool IsAnimating
        {
            get
            {
                return geometry.Playing;
            }
        }
        private double scale = 1;
        public double Scale {
            get { return scale; }
            set
            {
                // The view model is touched only when the value changes. It receives the card
                // scale times the page's horizontal scale, so 0.8 with M11 1.25 gives 1.0.
                if(scale != value)
                {
                    scale = value;
                    this.geometry.BaseViewModel.Scale = value * PagePara.Matrix.M11;
                }
            }
        }

        public bool IsDefaultCreate { get; set; } = true;


        /// <summary>
        /// Reads come straight from the view model, while writes go through ModeProperty. Init
        /// binds that property to the view model's Mode, so OnGeometryModeChanged runs whenever the
        /// geometry switches mode.
        /// </summary>
        public GeometryMode Mode
        {
            get { return geometry.BaseViewModel.Mode; }
            set { SetValue(ModeProperty, value); }
        }

        /// <summary>
        /// Leaving Fill stashes the brush index and switches to slot 0, which means no cursor and a
        /// null brush. Entering Fill brings the stashed index back. Entering any mode other than
        /// Rotate, Stretch or Fill re-reads the viewbox scale.
        /// </summary>
        private static void OnGeometryModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BaseSolidGeometryCard geometry = d as BaseSolidGeometryCard;
            if(geometry != null)
            {
                if (Equals(e.OldValue, GeometryMode.Fill))
                {
                    geometry.SaveFillColor();
                }
                if (!(Equals(e.NewValue, GeometryMode.Rotate) || Equals(e.NewValue, GeometryMode.Stretch)))
                {
                    if(Equals(e.NewValue, GeometryMode.Fill))
                    {
                        geometry.RestoreFillColor();
                    }
                    else
                    {
                        geometry.UpdateScale();
                    }
                }
            }
        }

        private int brushIndex;
        /// <summary>
        /// Indexes SCursors and SBrushes, which share one order, so one value picks a matching
        /// paint cursor and brush. Valid values run from 0 to 9, and 0 gives a null cursor and a
        /// null brush.
        /// </summary>
        public int BrushIndex
        {
            get
            {
                return brushIndex;
            }
            set
            {
                brushIndex = value;
                this.Cursor = SCursors[value];
                this.geometry.SetBrushe(SBrushes[value]);
            }
        }

        /// <summary>
        /// Mode to bring back on reselection. RestoreMode acts only when this is Expand.
        /// </summary>
        protected GeometryMode lastMode = GeometryMode.Stretch;
        private int showIndex;
        public int ShowIndex
        {
            get { return showIndex; }
            set
            {
                // Clears the canvas selection before changing state. Setting 0 folds the geometry
                // back with PutAnimation and the default menu; any other value opens that
                // animation stage with the expand menu.
                if (showIndex != value)
                {
                    showIndex = value;
                    this.Owner.CleanSelect();
                    if (value == 0)
                    {
                        this.SetMode_Default();
                        geometry.PutAnimation();
                        this.MenuType = GetDefaultMenuType();
                    }
                    else
                    {
                        this.MenuType = GetExpandMenuType();
                        geometry.OpenAnimation(value);
                    }
                    // The new undo record stores the card's index on the current page. The
                    // storyboard-completed callback in Init later completes and uploads this
                    // record.
                    uro = Owner.PushNewUro2UndoList(this, ActionType.update, true);
                    uro.IShapeIndex = Owner.CurPage.IndexOf(this);
                }
            }
        }


        RectangleGeometry outline;
        /// <summary>
        /// Reuses one RectangleGeometry. Every read refreshes its rectangle from Bound and, when
        /// Rotate is nonzero, rotates it about the bound centre.
        /// </summary>
        public override RectangleGeometry OutLine
        {
            get
            {
                if (outline == null)
                {
                    outline = new RectangleGeometry();
                }
                outline.Rect = Bound;
                Point point = Bound.Center();
                if (Rotate != 0)
                {
                    RotateTransform rotate = new RotateTransform(Rotate, point.X, point.Y);
                    outline.Transform = rotate;
                }
                return outline;
            }
        }


        public bool IsStretchMode
        {
            get
            {
                return Mode == GeometryMode.Stretch;
            }
        }

        public bool IsRotateMode
        {
            get
            {
                return Mode == GeometryMode.Rotate;
            }
        }

        public bool IsFillMode
        {
            get
            {
                return Mode == GeometryMode.Fill;
            }
        }

        public bool IsExpandMode
        {
            get
            {
                return Mode == GeometryMode.Expand;
            }
        }

        ContainerVisual containerVisual;
        /// <summary>
        /// First visual child of the viewbox, cached after the first read. UpdateScale reads its
        /// ScaleTransform to learn how far the viewbox is stretching the control.
        /// </summary>
        protected ContainerVisual ContainerVisual
        {
            get {
                if (containerVisual == null)
                {
                    containerVisual = VisualTreeHelper.GetChild(viewbox, 0) as ContainerVisual;
                }
                return containerVisual; }
        }

        protected int lastBrushIndex = 1;
        /// <summary>
        /// A value of 0 is ignored, so the remembered fill never becomes the empty slot and
        /// RestoreFillColor never restores a null brush. It starts at 1, the first colour slot.
        /// </summary>
        protected int LastBrushIndex
        {
            get { return lastBrushIndex; }
            set
            {
                if (lastBrushIndex != value)
                {
                    if (0 == value)
                    {
                        return;
                    }
                    lastBrushIndex = value;
                }
            }
        }

        /// <summary>
        /// Applies the brush as the geometry's default brush for both values of the flag, each call
        /// limited to limitBrush.
        /// </summary>
        private void SetBrush(Brush brush, Brush limitBrush)
        {
            geometry.SetDefaultBrush(brush, true, limitBrush);
            geometry.SetDefaultBrush(brush, false, limitBrush);
        }

        /// <summary>
        /// Recolours the parts that still carry the opposite default colour. For white the search
        /// target is black, and for any other colour it is white. The first brush whose string form
        /// matches, looked up in Pages or Animations and then in Lines or Annulus, becomes the
        /// limit brush. So white turns parts printing as "#FF000000" white. On a match the card is
        /// marked dirty, a save is queued and true is returned. Unknown geometry types and no match
        /// return false.
        /// </summary>
        public override bool ChangeColor(Color color)
        {
            ISaveInfo info = this.Info as ISaveInfo;
            bool flag = false;
            SolidColorBrush brush = new SolidColorBrush(color);
            string oldColor = color.ToString();
            if (color == Colors.White)
            {
                oldColor = Colors.Black.ToString();
            }
            else
            {
                oldColor = Colors.White.ToString();
            }
            switch (info.Type)
            {
                case GeometryType.Cube:
                    {
                        CubeSaveInfo saveInfo = info as CubeSaveInfo;
                        if (saveInfo != null)
                        {
                            for (int i = 0; i < saveInfo.Pages.Values.Count; i++)
                            {
                                if (saveInfo.Pages[i].ToString() == oldColor)
                                {
                                    Brush limitBrush = saveInfo.Pages[i];
                                    SetBrush(brush, limitBrush);
                                    flag = true;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                for (int i = 0; i < saveInfo.Lines.Values.Count; i++)
                                {
                                    if (saveInfo.Lines[i].ToString() == oldColor)
                                    {
                                        Brush limitBrush = saveInfo.Lines[i];
                                        SetBrush(brush, limitBrush);
                                        flag = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case GeometryType.Cone:
                    {
                        ConeSaveInfo saveInfo = info as ConeSaveInfo;
                        if (saveInfo != null)
                        {
                            for (int i = 0; i < saveInfo.Animations.Values.Count; i++)
                            {
                                if (saveInfo.Animations[i].ToString() == oldColor)
                                {
                                    Brush limitBrush = saveInfo.Animations[i];
                                    SetBrush(brush, limitBrush);
                                    flag = true;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                for (int i = 0; i < saveInfo.Annulus.Values.Count; i++)
                                {
                                    if (saveInfo.Annulus[i].ToString() == oldColor)
                                    {
                                        Brush limitBrush = saveInfo.Annulus[i];
                                        SetBrush(brush, limitBrush);
                                        flag = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;
                case GeometryType.Cylinder:
                    {
                        CylinderSaveInfo saveInfo = info as CylinderSaveInfo;
                        if (saveInfo != null)
                        {
                            for (int i = 0; i < saveInfo.Animations.Values.Count; i++)
                            {
                                if (saveInfo.Animations[i].ToString() == oldColor)
                                {
                                    Brush limitBrush = saveInfo.Animations[i];
                                    SetBrush(brush, limitBrush);
                                    flag = true;
                                    break;
                                }
                            }
                            if (!flag)
                            {
                                for (int i = 0; i < saveInfo.Annulus.Values.Count; i++)
                                {
                                    if (saveInfo.Annulus[i].ToString() == oldColor)
                                    {
                                        Brush limitBrush = saveInfo.Annulus[i];
                                        SetBrush(brush, limitBrush);
                                        flag = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    break;
                default:
                    break;
            }

            if (flag)
            {
                Dirty = true;
                // The save is queued on the dispatcher at render priority, so it runs after this
                // method has returned.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Render, (Action)(() => SaveFile(control)));
                return true;
            }
            return false;
        }

        /// <summary>
        /// The null check lets instances built by Clone, which have no geometry, set Rotate without
        /// failing.
        /// </summary>
        protected BaseGeometryViewModel viewModel
        {
            get
            {
                return geometry?.BaseViewModel;
            }
        }

        /// <summary>
        /// Used by Clone and by both public constructors. It only builds the XAML tree and tags the
        /// shape type, leaving geometry unset.
        /// </summary>
        private BaseSolidGeometryCard()
        {
            InitializeComponent();
            SecondType = ShapeType.solidgeometry;
        }

        /// <summary>
        /// Builds a brand-new card. IsDefaultCreate stays true and loadingSteps stays at 2, so
        /// Control_SizeChanged later centres and selects it.
        /// </summary>
        public BaseSolidGeometryCard(IBaseGeometry geometry, WhiteBoardCanvas owner, PageParameter parameter) :
            this()
        {
            Init(geometry, owner, parameter);
            Owner = owner;
            MenuType = GetDefaultMenuType();
            // Under a non-identity page transform, a 279 by 279 square is mapped back through the
            // inverse so the card shows at that size on the page. For example, a page scale of 2
            // gives a viewbox height of 139.5.
            if (!PagePara.Matrix.IsIdentity)
            {
                Rect rect = new Rect(0, 0, 279, 279);
                rect = PagePara.Transform.Inverse.TransformBounds(rect);
                viewbox.Height = rect.Height;
            }
            if (Owner.IsDeepColorMode)
            {
                this.geometry.SetDefaultBrush(Brushes.White);
            }
        }

        protected int loadingSteps = 2;

        /// <summary>
        /// Rebuilds a card from saved JSON at rect, which is given in page coordinates. This path
        /// neither centres nor auto-selects. When the saved state is unfolded, the card waits for
        /// only one size change and reopens the saved animation stage.
        /// </summary>
        public BaseSolidGeometryCard(IBaseGeometry geometry, WhiteBoardCanvas owner, PageParameter parameter, string json, ISaveInfo saveInfo, Rect rect) :
            this()
        {

            Init(geometry, owner, parameter);
            IsDefaultCreate = false;
            lastMode = GeometryMode.Default;
            if (saveInfo == null)
            {
                MenuType = GetDefaultMenuType();
            }
            else
            {

                SelectBrush(saveInfo.DefaulFill);
                if (saveInfo.IsUnfold)
                {
                    loadingSteps = 1;
                    MenuType = GetExpandMenuType();
                    // Writing the field instead of ShowIndex skips the setter's selection
                    // clearing, animation and undo record. A saved Animation of 0 becomes 1, so an
                    // unfolded card still has a stage to show.
                    showIndex = saveInfo.Animation == 0 ? 1 : saveInfo.Animation;
                    lastMode = GeometryMode.Expand;
                }
                else
                {
                    MenuType = GetDefaultMenuType();
                }
                geometry.InitViewPort3DInfo(json);
            }
            // The geometry starts in Default mode. An Expand kept in lastMode is applied later by
            // RestoreMode, when the card is selected.
            geometry.SetMode(GeometryMode.Default, false);
            Console.WriteLine($"Rect: {rect}");
            Point point;
            if (PagePara != null)
            {
                // Only a non-identity page matrix maps rect back into card coordinates. Every
                // branch then takes the viewbox height and the location from rect.
                if (!PagePara.Matrix.IsIdentity)
                {
                    rect = PagePara.Transform.Inverse.TransformBounds(rect);
                    viewbox.Height = rect.Height;
                    point = rect.TopLeft;
                }
                else
                {
                    viewbox.Height = rect.Height;
                    point = rect.TopLeft;
                }
            }
            else
            {
                viewbox.Height = rect.Height;
                point = rect.TopLeft;
            }
            // In PPT mode the location moves up and left by 4, which is half of the 8 that Bound
            // adds to the viewbox size.
            if (Constants.IsPPT)
            {
                point = new Point(point.X - 4, point.Y - 4);
            }
            Location = point;
            if(owner != null && owner.IsDeepColorMode)
            {
                this.geometry.SetDefaultBrush(Brushes.White.Clone());
            }
        }
        /// <summary>
        /// Defaults to Stretch and calls OnGeometryModeChanged on each change. Its value is fed by
        /// the binding to the view model that Init sets up.
        /// </summary>
        public static readonly DependencyProperty ModeProperty =
            DependencyProperty.Register("Mode", typeof(GeometryMode), typeof(BaseSolidGeometryCard),
                                        new PropertyMetadata(GeometryMode.Stretch, OnGeometryModeChanged));

        /// <summary>
        /// The first loadingSteps size changes are treated as layout settling. Each one re-reads
        /// the scale and, for a new card, re-centres it. On the last one the control is shown and a
        /// new card is selected without syncing. After that, each resize moves Location by half the
        /// size change times Scale, so the card grows around its centre. For example, width 200 to
        /// 240 at Scale 1.5 moves X left by 30.
        /// </summary>
        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (loadingSteps > 0)
            {
                UpdateScale();
                if (IsDefaultCreate)
                {
                    SetCenter();
                }
                loadingSteps--;
                if (loadingSteps == 0)
                {
                    this.control.Opacity = 1;
                    if (IsDefaultCreate)
                    {
                        Select(false, false);
                    }
                }
            }
            else
            {
                double moveX = (e.NewSize.Width - e.PreviousSize.Width) / 2;
                double moveY = (e.NewSize.Height - e.PreviousSize.Height) / 2;
                moveX *= Scale;
                moveY *= Scale;
                Location = new Point(Location.X - moveX, Location.Y - moveY);
                OnChildSizeChanged();
                // The selection outline is refreshed only when no animation is playing.
                if (!geometry.Playing)
                {
                    Owner.RefleshSeletion();
                }
            }
            this.InvalidateVisual();
        }

        /// <summary>
        /// Any line or page colour change in the geometry is synced through CloudAsync.
        /// </summary>
        private void Geometry_ColorChangedEvent(Brush oldBrush, Brush newBrush)
        {
            CloudAsync(control);
        }

        /// <summary>
        /// Hides the base method so that the render transform is rebuilt before the visual is
        /// invalidated.
        /// </summary>
        public void InvalidateVisual()
        {
            Update();
            base.InvalidateVisual();
        }

        /// <summary>
        /// Runs only when PagePara is set and Dirty is true. It combines the rotation matrix with
        /// the page matrix. When the result is not identity, it wraps it in a translation to
        /// Bound.TopLeft and back. A local point p therefore becomes (p + topLeft) times the matrix
        /// minus topLeft, which applies the page-space transform as if the card sat at its
        /// Location.
        /// </summary>
        public void Update()
        {
            if (PagePara != null && Dirty)
            {
                Matrix currentMatrix = ScaleMatrix;
                currentMatrix.Append(PagePara.Matrix);
                if (!currentMatrix.IsIdentity)
                {
                    Point center = Bound.TopLeft;
                    currentMatrix.TranslatePrepend(center.X, center.Y);
                    currentMatrix.Translate(-center.X, -center.Y);
                }
                RenderTransform = new MatrixTransform(currentMatrix);
            }
        }
        /// <summary>
        /// Deserialises into the ISaveInfo interface. Any exception is logged and written to the
        /// console, and null is returned.
        /// </summary>
        public static ISaveInfo GetSaveInfo(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<ISaveInfo>(json);
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e);
                Console.WriteLine(e);
            }
            return null;
        }

        /// <summary>
        /// Picks the concrete save-info class from the geometry type. Unknown types and parse
        /// errors both return null, and errors are logged first.
        /// </summary>
        public static ISaveInfo GetSaveInfo(string json, GeometryType type)
        {
            try
            {
                switch (type)
                {
                    case GeometryType.Cube:
                        return JsonConvert.DeserializeObject<CubeSaveInfo>(json);
                    case GeometryType.Cone:
                        return JsonConvert.DeserializeObject<ConeSaveInfo>(json);
                    case GeometryType.Cylinder:
                        return JsonConvert.DeserializeObject<CylinderSaveInfo>(json);
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                LogUtil.Log.Error(e);
                Console.WriteLine(e);
            }
            return null;
        }

        /// <summary>
        /// Selecting the card restores an Expand mode. Deselecting it first records the current
        /// mode and brush. If the card is not in any window, it drops to Default.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            bool isselected = (bool)e.NewValue;
            BaseSolidGeometryCard geometry = d as BaseSolidGeometryCard;
            if (isselected == true)
            {
                geometry.RestoreMode();
            }
            else
            {
                geometry.lastMode = geometry.Mode;
                geometry.LastBrushIndex = geometry.BrushIndex;
                var whiteBoard = Window.GetWindow(geometry);
                if (null == whiteBoard)
                {
                    geometry.SetMode_Default();
                    return;
                }

                // When the window is active and the mouse or stylus is still over the geometry
                // control, deselection keeps the current mode and stops here. lastMode and
                // LastBrushIndex have already been recorded by this point.
                if (whiteBoard.IsActive)
                {
                    if (geometry.control.IsMouseOver || geometry.control.IsStylusOver)
                    {
                        return;
                    }
                }
                // A folded Expand and a Fill are both stored as Default, so the next selection
                // does not bring them back.
                if (geometry.Mode == GeometryMode.Expand && geometry.ShowIndex == 0)
                {
                    geometry.lastMode = GeometryMode.Default;
                }
                else if (geometry.IsFillMode)
                {
                    geometry.lastMode = GeometryMode.Default;
                }
                geometry.SetMode_Default();
            }
        }

        /// <summary>
        /// Only Expand is restored. Any other lastMode leaves the current mode as it is.
        /// </summary>
        public void RestoreMode()
        {
            if (lastMode == GeometryMode.Expand)
            {
                this.geometry.SetMode(lastMode, true);
            }
        }

        public void SetMode_Default()
        {
            this.geometry.SetMode(GeometryMode.Default, true);
        }

        public void SetMode_Stretch()
        {
            this.geometry.SetMode(GeometryMode.Stretch, true);
        }

        public void SetMode_Rotate()
        {
            this.geometry.SetMode(GeometryMode.Rotate, true);
        }

        public void SetMode_Fill()
        {
            this.geometry.SetMode(GeometryMode.Fill, true);
        }

        /// <summary>
        /// The default argument of 1 picks the first colour slot.
        /// </summary>
        public void SetBrush(int brushIndex = 1)
        {
            this.BrushIndex = brushIndex;
        }

        public void SetMode_Expand()
        {
            this.geometry.SetMode(GeometryMode.Expand, true);
        }

        /// <summary>
        /// Goes through the ShowIndex setter, so it animates and records an undo entry. The default
        /// index of 1 opens the first stage.
        /// </summary>
        public void SetExpand(int index = 1)
        {
            this.ShowIndex = index;
        }

        /// <summary>
        /// Folding is ShowIndex 0, with the same selection clearing, animation and undo record as
        /// any other index change.
        /// </summary>
        public void SetMode_Fold()
        {
            this.ShowIndex = 0;
        }

        public void RandomFill()
        {
            geometry.RandomFill();
        }


        /// <summary>
        /// While an animation is running, the geometry performs a fast undo. The pending record
        /// gets its after-snapshot here and is cleared, so a later storyboard-completed callback
        /// returns early. Otherwise one step is undone from the geometry's step list, if there is
        /// one.
        /// </summary>
        public void Undo()
        {
            if (IsAnimating)
            {
                geometry.UndoFast(operation =>
                {
                    UndoRedo(operation);
                });
                uro.OUndoRedoData.OAfterObject = Clone();
                uro = null;
                return;
            }

            if (geometry.Steps.HasLast())
            {
                geometry.Steps.Undo(operation =>
                 {
                     UndoRedo(operation);
                 });
            }
        }

        /// <summary>
        /// Recovers the next step, if any, and replays it through UndoRedo.
        /// </summary>
        public void Redo()
        {
            if (geometry.Steps.HasNext())
            {
                geometry.Steps.Recover(operation =>
                 {
                     UndoRedo(operation);
                 });
            }
        }

        bool inUndo = false;

        /// <summary>
        /// Brings showIndex, lastMode and MenuType in line with a replayed operation. It writes the
        /// fields directly, so no new undo record or animation is started.
        /// </summary>
        private void UndoRedo(Operation operation)
        {
            // A fast undo only resets state. With no old info the card was folded; otherwise it
            // returns to the old animation stage. Nothing is saved or uploaded on this path.
            if (operation.IsUndoFast)
            {
                if (operation.OldInfo == null)
                {
                    showIndex = 0;
                    MenuType = GetDefaultMenuType();
                    lastMode = GeometryMode.Default;
                }
                else
                {
                    showIndex = operation.OldInfo.Animation;
                    lastMode = GeometryMode.Expand;
                    MenuType = GetExpandMenuType();
                }
                return;
            }

            // For expand operations: from folded, go to the new stage or else the old one; if
            // either side is missing, fold. Otherwise toggle between the two: with old 2 and new
            // 3, a current 2 becomes 3 and a current 3 becomes 2.
            if (operation.Type == OperationType.expand)
            {
                if (ShowIndex == 0)
                {
                    if (operation.NewInfo != null)
                    {
                        showIndex = operation.NewInfo.Animation;
                    }
                    else
                    {
                        showIndex = operation.OldInfo.Animation;
                    }
                    lastMode = GeometryMode.Expand;
                    MenuType = GetExpandMenuType();
                }
                else if (operation.OldInfo == null || operation.NewInfo == null)
                {
                    showIndex = 0;
                    lastMode = GeometryMode.Default;
                    MenuType = GetDefaultMenuType();
                }
                else if (ShowIndex == operation.OldInfo.Animation)
                {
                    showIndex = operation.NewInfo.Animation;
                }
                else
                {
                    showIndex = operation.OldInfo.Animation;
                }
                // The save waits 100 ms on a pool thread and is then marshalled back to the UI
                // thread for SaveFile.
                _ = System.Threading.Tasks.Task.Delay(100).ContinueWith(t =>
                  {
                      this.Dispatcher.Invoke(() =>
                      {
                          SaveFile(control);
                      });
                  });
            }
            // Every non-fast operation, expand or not, is saved and broadcast with the card's
            // current index on the page.
            Upload(Owner.CurPage.IndexOf(this));
        }

        /// <summary>
        /// Shared by both public constructors. It stores the geometry, owner and page parameters
        /// and binds Mode. It hosts the control in the viewbox and wires the size, colour, capture
        /// and visibility callbacks.
        /// </summary>
        private void Init(IBaseGeometry geometry, WhiteBoardCanvas canvas, PageParameter parameter)
        {
            this.geometry = geometry;
            owner = canvas;
            SetBinding(BaseSolidGeometryCard.ModeProperty, new Binding("Mode") { Source = geometry.BaseViewModel });
            PagePara = parameter;
            if (geometry is Control item)
            {
                this.control = item;
                ClassToolControl = item;
                item.SizeChanged += Control_SizeChanged;
                // Re-enables the card on each completion, but does the undo and upload work only
                // when a record is pending.
                geometry.OnStoryboardCompleted = () =>
                {
                    IsEnabled = true;
                    if (uro == null)
                    {
                        return;
                    }
                    OnChildSizeChanged();
                    uro.OUndoRedoData.OAfterObject = Clone();
                    // After a fast-forward, one of two things happens. If inUndo is set, it
                    // releases a thread waiting on auto. Otherwise it uploads against the page at
                    // the record's IPageIndex instead of the current page.
                    if (geometry.IsFastforward)
                    {
                        if (inUndo)
                        {
                            inUndo = false;
                            auto.Set();
                        }
                        else
                        {
                            UploadWithSwitchPage();
                        }
                    }
                    else
                    {
                        Upload(uro.IShapeIndex);
                        // Normal completion uploads against the recorded shape index. If nothing
                        // is selected and the pointer tool is active, it then selects this card
                        // again.
                        if (Owner.SelectAtom == null && Owner.IsPointer)
                        {
                            Owner.SelectAtom = this;
                            Owner.RefleshSeletion();
                        }
                    }

                    uro = null;
                };

                viewbox.Child = item;
            }
            geometry.LineColorChangedEvent += Geometry_ColorChangedEvent;
            geometry.PageColorChangedEvent += Geometry_ColorChangedEvent;

            // Capturing the geometry clears the canvas selection. Releasing it selects this card,
            // passing the view model's flag as the sync choice.
            viewModel.OnCaptured = () =>
            {
                this.Owner.CleanSelect();
            };
            viewModel.OnReleased = (bool b) =>
             {
                 Select(b);
             };

            // Hiding the card calls Fastforward on the geometry. The completion callback above
            // checks IsFastforward for this case.
            this.IsVisibleChanged += (s, e) =>
            {
                if (e.NewValue.Equals(false))
                {
                    geometry.Fastforward();
                }
            };
        }

        /// <summary>
        /// Set by the storyboard-completed callback when inUndo is true, which releases one waiting
        /// thread.
        /// </summary>
        System.Threading.AutoResetEvent auto = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// Saves the control first, then posts an asynchronous SolidGeometryChange event carrying
        /// the shape index and the current page id.
        /// </summary>
        private void Upload(int shapeIndex)
        {
            SaveFile(control);
            ShapeEventData eventData = new ShapeEventData((long)WhiteBoardEventTypes.SolidGeometryChange, this, owner, null);
            eventData.ShapeIndex = shapeIndex;
            eventData.PageId = Owner.CurPage.Id;
            EventBus.GetInstance().AsycTriggerId(eventData);
        }

        /// <summary>
        /// Works like Upload, but takes the shape index and page from the pending undo record and
        /// does not save first. uro must still be set when this is called.
        /// </summary>
        private void UploadWithSwitchPage()
        {
            ShapeEventData eventData = new ShapeEventData((long)WhiteBoardEventTypes.SolidGeometryChange, this, Owner, null);
            eventData.ShapeIndex = uro.IShapeIndex;
            eventData.PageId = Owner.CurFile.SlidePages[uro.IPageIndex].Id;
            EventBus.GetInstance().AsycTriggerId(eventData);
        }

        /// <summary>
        /// Selects the index of the first SBrushes entry that Equals brush. A null brush, or no
        /// match, leaves BrushIndex untouched.
        /// </summary>
        private void SelectBrush(Brush brush)
        {
            if (brush == null)
            {
                return;
            }
            foreach (Brush item in SBrushes)
            {
                if (brush.Equals(item))
                {
                    BrushIndex = SBrushes.IndexOf(item);
                    return;
                }
            }
        }

        /// <summary>
        /// Virtual, so derived cards can supply a different expand menu; the default menu below is
        /// not virtual.
        /// </summary>
        protected virtual MenuType GetExpandMenuType()
        {
            return (MenuType)61569;
        }

        protected MenuType GetDefaultMenuType()
        {
            return (MenuType)249985;
        }

        private static List<Cursor> scursors = null;
        private static List<Brush> sbrushes = null;
        
        /// <summary>
        /// Defaults to false. OnIsSelectedChanged drives mode restore on selection and mode reset
        /// on deselection.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(BaseSolidGeometryCard), new PropertyMetadata(false, OnIsSelectedChanged));

        /// <summary>
        /// Built once on first use and then shared by every card, like SBrushes.
        /// </summary>
        protected static List<Cursor> SCursors
        {
            get
            {
                if (scursors == null)
                {
                    InitCursor();
                }
                return scursors;
            }
        }

        protected static List<Brush> SBrushes
        {
            get
            {
                if (sbrushes == null)
                {
                    InitBrushes();
                }
                return sbrushes;
            }
        }


        /// <summary>
        /// Slot 0 is null, and the nine cursor files follow in list order, so the red cursor sits
        /// at 1 and the nocolor cursor at 9.
        /// </summary>
        private static void InitCursor()
        {
            scursors = new List<Cursor>() { null };
            List<string> cursors = new List<string>
            {
                "mouse_paint_red.cur",
                "mouse_paint_orange.cur",
                "mouse_paint_yellow.cur",
                "mouse_paint_black.cur",
                "mouse_paint_blue.cur",
                "mouse_paint_purple.cur",
                "mouse_paint_green.cur",
                "mouse_paint_white.cur",
                "mouse_paint_nocolor.cur"
            };
            foreach (var item in cursors)
            {
                System.Windows.Resources.StreamResourceInfo info = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/RG.WPF.Toolkit;component/Resources/mouse/" + item, UriKind.Absolute));
                scursors.Add(new Cursor(info.Stream));
            }
        }

        /// <summary>
        /// Slot 0 is null, and each key is inserted at index 1, which reverses the list. The final
        /// order is null, Red, Orange, Yellow, Black, Blue, Purple, Green, White, Transparent. This
        /// matches SCursors slot by slot; index 9, for example, pairs the nocolor cursor with the
        /// transparent brush.
        /// </summary>
        private static void InitBrushes()
        {
            sbrushes = new List<Brush>() { null };
            List<string> brushes = new List<string>
            {
                "Brushes.Shape.Transparent",
                "Brushes.Pen.White",
                "Brushes.Pen.Green",
                "Brushes.Pen.Purple",
                "Brushes.Pen.Blue",
                "Brushes.Pen.Black",
                "Brushes.Pen.Yellow",
                "Brushes.Pen.Orange",
                "Brushes.Pen.Red"
            };
            foreach (var brush in brushes)
            {
                // FindResource throws if a key is missing from the application resources.
                System.Windows.Media.Brush b = (System.Windows.Media.Brush)Application.Current.FindResource(brush);
                sbrushes.Insert(1, b);
            }
        }

        /// <summary>
        /// Remembers the current brush, unless it is 0, and switches to the empty slot, which
        /// clears both the cursor and the brush.
        /// </summary>
        private void SaveFillColor()
        {
            this.LastBrushIndex = this.BrushIndex;
            this.BrushIndex = 0;
        }

        /// <summary>
        /// Reads the field, which the LastBrushIndex setter never sets to 0.
        /// </summary>
        private void RestoreFillColor()
        {
            this.BrushIndex = lastBrushIndex;
        }

        /// <summary>
        /// Copies the viewbox's horizontal scale into Scale. Nothing happens while the viewbox
        /// child has no ScaleTransform.
        /// </summary>
        private void UpdateScale()
        {
            if (!(this.ContainerVisual.Transform is ScaleTransform scale))
            {
                return;
            }
            this.Scale = scale.ScaleX;
        }

        private void UpdateScale(double value)
        {
            Scale = value;
        }

        /// <summary>
        /// Sizes the viewbox to the control's rendered size times Scale. For example, 200 by 150 at
        /// Scale 1.5 gives 300 by 225.
        /// </summary>
        private void OnChildSizeChanged()
        {
            viewbox.Height = control.ActualHeight * Scale;
            viewbox.Width = control.ActualWidth * Scale;
        }

        /// <summary>
        /// Asks the canvas for a random spot sized in page units, then maps it back into card
        /// coordinates with the inverse page matrix.
        /// </summary>
        private void SetCenter()
        {
            Point point = Owner.GetRandomLocation(this.ActualWidth * PagePara.Matrix.M11, this.ActualHeight * PagePara.Matrix.M22, 0.05f);
            point = PagePara.MatrixInvert.Transform(point);
            Location = point;
        }

        /// <summary>
        /// By default it syncs through CloudAsync as an inner operation before selecting. The
        /// loading path passes false to select without syncing.
        /// </summary>
        private void Select(bool needToSync = true, bool isInnerOperating = true)
        {
            if (needToSync)
            {
                CloudAsync(control, true, isInnerOperating, true);
            }
            this.Owner.SelectAtom = this;
            this.Owner.RefleshSeletion();
        }

        public override PageParameter PagePara
        {
            get
            {
                return pagePara;
            }
            set
            {
                if (pagePara != value)
                {
                    pagePara = value;
                }
            }

        }

        public override System.Windows.Media.Transform PageTransform { get; set; }
        public override bool IsFirstDraw { get; set; }

        private ClassToolSyncShape shape;
        /// <summary>
        /// Created on first read. The setter keeps only a ClassToolSyncShape, so any other value
        /// makes the next read create a fresh instance.
        /// </summary>
        public override Shape Shape {
            get 
            { 
                if (shape == null)
                {
                    shape = new ClassToolSyncShape(ShapeType.solidgeometry, this);
                }
                return shape; }
            set
            {
                shape = value as ClassToolSyncShape;
             }
        }
        public override MenuType MenuType
        {
            get;
            set;
        }

        string id;
        /// <summary>
        /// An empty id is filled from the geometry's Id on read. An explicitly set id wins, which
        /// lets Clone carry the id without a geometry.
        /// </summary>
        public override string Id
        {
            get
            {
                if (string.IsNullOrEmpty(id))
                {
                    id = geometry?.Id;
                }
                return id;
            }
            set { id = value; }
        }
        /// <summary>
        /// Falls back to the visual parent when no owner is stored. Setting a deep-colour canvas
        /// switches the default brush to white.
        /// </summary>
        public override WhiteBoardCanvas Owner
        {
            get
            {
                if (owner == null)
                {
                    owner = VisualTreeHelper.GetParent(this) as WhiteBoardCanvas;
                }
                return owner;
            }
            set
            {
                owner = value;
                if (owner != null && owner.IsDeepColorMode)
                {
                    this.geometry.SetDefaultBrush(Brushes.White.Clone());
                }
            }
        }

        Point location;
        /// <summary>
        /// Stores the point and also writes the Canvas Left and Top attached properties, so the
        /// card moves at once.
        /// </summary>
        public override Point Location
        {
            get { return location; }
            set { 
                location = value;
                Canvas.SetLeft(this, value.X);
                Canvas.SetTop(this, value.Y);
            }
        }

        /// <summary>
        /// While the viewbox width is unset (NaN), the rendered size is used. Otherwise the viewbox
        /// size plus 8 is used, and MoveTo subtracts that 8 again.
        /// </summary>
        public override Rect Bound
        {
            get {
                if (double.IsNaN(viewbox.Width))
                {
                    return new Rect(Location.X, Location.Y, ActualWidth, ActualHeight);
                }
                return new Rect(Location.X, Location.Y, viewbox.Width + 8, viewbox.Height + 8);
            }
        }
        public override bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
        public override bool Dirty { get; set; }

        /// <summary>
        /// Keeps the shape matrix in step with Rotate. An identity matrix with a nonzero angle gets
        /// a rotation about the bound centre, or about the origin if Bound is empty. A zero angle
        /// resets the matrix to identity.
        /// </summary>
        public override Matrix ScaleMatrix
        {
            get
            {
                if (AtomAttr.ShapeTransform.Matrix.IsIdentity && Rotate != 0)
                {
                    Matrix matrix = Matrix.Identity;
                    var bound = Bound;
                    if (!Bound.IsEmpty)
                    {
                        Point point = Bound.Center();
                        matrix.RotateAt(Rotate, point.X, point.Y);
                    }
                    else
                    {
                        matrix.Rotate(Rotate);
                    }
                    AtomAttr.ShapeTransform.Matrix = matrix;
                }
                else if (!AtomAttr.ShapeTransform.Matrix.IsIdentity && Rotate == 0)
                {
                    AtomAttr.ShapeTransform.Matrix = Matrix.Identity;
                }
                return AtomAttr.ShapeTransform.Matrix;
            }
            set
            {
                AtomAttr.ShapeTransform.Matrix = value;
            }
        }


        /// <summary>
        /// The angle is stored modulo 360, keeping its sign, so 370 becomes 10 and -30 stays -30.
        /// It is also pushed to the view model when one exists.
        /// </summary>
        public override double Rotate
        {
            get
            {
                return AtomAttr.ShapeTransform.Rotate;
            }
            set
            {
                AtomAttr.ShapeTransform.Rotate = value % 360;
                if (viewModel != null)
                {
                    viewModel.Rotate = AtomAttr.ShapeTransform.Rotate;
                }  
            }
        }

        public override bool Resizable { get; set; }

        public override bool CanRotate { get; set; } = true;

        public override bool KeepScale { get; set; } = true;

        public override bool CanTransPoint { get; set; }

        object info;
        /// <summary>
        /// Prefers the geometry's live save info and caches it. With no geometry, or a null result,
        /// the last cached or assigned value is returned.
        /// </summary>
        public override object Info
        {
            get
            {
                ISaveInfo saveInfo = geometry?.GetSaveInfo();
                info = saveInfo == null ? info : saveInfo;
                return info;
            }
            set
            {
                info = value;
            }
        }

        double realWidth;
        /// <summary>
        /// The read goes through Dispatcher.Invoke, so it can run off the UI thread. A zero actual
        /// width keeps the previous value, and the setter also sizes the viewbox.
        /// </summary>
        public override double RealWidth
        {
            get {
                this.Dispatcher.Invoke(() =>
                {
                    realWidth = viewbox.ActualWidth == 0 ? realWidth : viewbox.ActualWidth;
                });
                return realWidth;
            }
            set
            {
                viewbox.Width = realWidth = value;
            }
        }

        double realHeight;
        public override double RealHeight
        {
            get {
                this.Dispatcher.Invoke(() =>
                {
                    realHeight = viewbox.ActualHeight == 0 ? realHeight : viewbox.ActualHeight;
                });
                return realHeight;
            }
            set
            {
                viewbox.Height = realHeight = value;
            }
        }

        Visibility IAtom.Visibility { get => Visibility; set => Visibility = value; }
        public override AtomAttribute AtomAttr { get; set; } = AtomAttribute.DefaultDrawingAttribute;

        /// <summary>
        /// Builds a snapshot for undo using the parameterless constructor, so the copy has no
        /// geometry. Its Info is a fresh save info taken from this card's geometry.
        /// </summary>
        public override IBaseAtom Clone()
        {
            return new BaseSolidGeometryCard()
            {
                Id = Id,
                Rotate = Rotate,
                Location = Location,
                PagePara = PagePara,
                EditType = EditType,
                RealWidth = RealWidth,
                RealHeight = RealHeight,
                Info = geometry.GetSaveInfo(),
                Shape = Shape,
                ClassToolControl = ClassToolControl,
            };
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Atoms count as equal only with the same Id, the same runtime type, and identical JSON
        /// for Info.
        /// </summary>
        public override bool EqualAtom(IAtom atom)
        {
            if (atom.Id != Id)
            {
                return false;
            }
            if (atom.GetType().FullName != GetType().FullName)
            {
                return false;
            }
            var str1 = JsonConvert.SerializeObject((atom as BaseSolidGeometryCard).Info);
            var str2 = JsonConvert.SerializeObject(Info);
            if (str1 != str2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns -1 while animating or when neither mouse nor stylus is over the card, and 10
        /// otherwise.
        /// </summary>
        public override int HitShape(Point point)
        {
            if (geometry.Playing)
            {
                return -1;
            }
            if (!IsMouseOver && !IsStylusOver)
            {
                return -1;
            }
            return 10;
        }

        public bool IsUndoMoveTo { get; set; }
        /// <summary>
        /// Ignores calls before the card is loaded or with an empty rect, and keeps the current
        /// location if the new one is infinite. A folded Expand or a Fill drops to Default first.
        /// </summary>
        public override void MoveTo(Rect newRect, int index = 0)
        {
            if (!IsLoaded || newRect == Rect.Empty)
            {
                return;
            }
            Point location = newRect.Location;
            if (double.IsInfinity(newRect.Location.X) || double.IsInfinity(newRect.Location.Y))
            {
                location = this.Location;
            }

            if (Mode == GeometryMode.Expand && ShowIndex == 0)
            {
                SetMode_Default();
            }
            else if (IsFillMode)
            {
                SetMode_Default();
            }
            Vector shiftDistance = location - Location;
            double shiftScale = newRect.Size.Width / Bound.Width;
            Point point = this.Location;
            Point lastRotateCenter = this.Location;
            Location = location;

            // A change above 0.1 in either dimension, with a nonzero target size, resizes the
            // viewbox to the rect minus the 8 padding. The scale is then set to the new outer
            // width over the control's actual width. During an undo move, the resize is skipped if
            // the viewbox already matches the current scale.
            bool isHeightShift = Math.Abs(newRect.Size.Width - Bound.Size.Width) > 0.1;
            bool isWidthShift = Math.Abs(newRect.Size.Height - Bound.Size.Height) > 0.1;
            if ((isWidthShift || isHeightShift) && newRect.Height != 0 && newRect.Width != 0)
            {
                if (!IsUndoMoveTo || viewbox.Width != control.ActualWidth * Scale)
                {
                    viewbox.Height = newRect.Height - 8;
                    viewbox.Width = newRect.Width - 8;
                    double value = newRect.Width / control.ActualWidth;
                    UpdateScale(value);
                }
            }
            else
            {
                shiftScale = 1;
            }
            // With index 11, the rotate centre stays at the old location. Any other index moves
            // both centres to the new rect centre before Translate.
            if (index != 11)
            {
                point = newRect.Center();
                lastRotateCenter = newRect.Center();
            }
            else
            {
                point = newRect.Center();
            }
            Translate(shiftDistance, shiftScale, lastRotateCenter, point, index, Rotate);
        }


        /// <summary>
        /// Unfolds the viewport from info only when it is non-null and differs from the last cached
        /// info.
        /// </summary>
        public override void UpdateData(object info, bool isLocal = true, bool isRedoUndo=false)
        {
            if (info != null && !info.Equals(this.info))
            {
                geometry.SetViewPortUnfold(info as ISaveInfo);
            }
        }
    }
}
