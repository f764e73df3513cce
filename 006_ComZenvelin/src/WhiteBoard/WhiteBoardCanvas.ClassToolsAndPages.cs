/*
 * Adds classroom tool cards (word cards, plane and solid geometry shapes) to the whiteboard's
 * current page, and manages the page list and the pen tip. Each add path builds a card and records
 * an undo entry (except JSON loads and PPT word cards). AddIAtom then registers the card in both
 * the page model and the canvas Children, and CloudUpdate posts a SHAPE_ADD event on the EventBus
 * once the dispatcher is idle. AddIAtom, InsertIAtom and the CheckDrawAbove overloads link line
 * shapes to the shape beneath them and reattach each host's linked atoms. Page methods edit
 * CurFile.SlidePages, publish PAGE_ADD or PAGE_REMOVE messages, then reassign SlidesCount and
 * SlideIndex; most page and pen actions end with GernerMethod.SendDotModel.
 */
#define DEBUGERRORLOG
namespace Com.Zenvelin.WhiteBoard
{
    using Com.Zenvelin.Utils;
    using Com.Zenvelin.Dot;
    using Com.Zenvelin.Constant;
    using Com.Zenvelin.Mate;
    using Com.Zenvelin.DataModel;
    using EventCore;
    using Com.Zenvelin.Internal.Ink;
    using Com.Zenvelin.MateFiles.Pages;
    using Com.Zenvelin.MateFiles.Shapes;
    using Com.Zenvelin.PenAndPaper.CloudHttp;
    using Com.Zenvelin.PenAndPaper.CloudHttp.FilesInfo;
    using Com.Zenvelin.PenAndPaper.Network;
    using Com.Zenvelin.PenAndPaper.Network.HttpApiExtend;
    using Com.Zenvelin.PenAndPaper.Network.HttpKey;
    using Com.Zenvelin.Plugin;
    using Com.Zenvelin.Utils.Serialization;
    using Com.Zenvelin.WhiteBoard.Enums;
    using Com.Zenvelin.WhiteBoard.EventBroadcast;
    using Com.Zenvelin.WhiteBoard.EventBroadcast.Receiver;
    using Com.Zenvelin.WhiteBoard.EventBroadcast.Senders;
    using Com.Zenvelin.WhiteBoard.Msgs;
    using Com.Zenvelin.WhiteBoard.MultiMedia;
    using Com.Zenvelin.WhiteBoard.Tools;
    using Com.Zenvelin.WhiteBoard.Tools.ClassTools;
    using Com.Zenvelin.WhiteBoard.UndoRedo;
    using log4net;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using RG.WPF.English.Controls;
    using RG.WPF.English.Model;
    using RG.WPF.SolidGeometry.Constans;
    using RG.WPF.SolidGeometry.Controls;
    using RG.WPF.SolidGeometry.Model;
    using RG.WPF.Toolkit.Controls;
    using RG.WPF.Toolkit.Controls.CommonTool;
    using SC.Network.OverHttp;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Web;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Ink;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Point = System.Windows.Point;

    /// <summary>
    /// 白板操作主类
    /// </summary>
    public partial class WhiteBoardCanvas : Canvas, INotifyPropertyChanged, IDisposable, IPageCanvas
    {
        /// <summary>
        /// 添加背单词内容
        /// </summary>
        /// <param name="ecdict">修改的数据</param>
        /// <param name="isPPT">是否PPT</param>
        public void AddECDict(WordControl ecdictControl, SaveECDictInfo ecdict = null, Rect rect = new Rect(), bool isSelected = true, bool isPPT = false)
        {
            // A null control ends the call before anything is created, so no card, undo entry or
            // update event appears.
            if (ecdictControl == null)
            {
                return;
            }
            if (ecdict != null)
            {
                if (!isPPT)
                {
                    ecdict.TabSelectedIndex = 0;  //默认展开词典插件
                }
                // The saved info is pushed into the control before the WordCard wraps it, so the
                // card is built around the restored content.
                ecdictControl.SetInfo(ecdict, true);
            }
            WordCard card = new WordCard(ecdictControl, this, this.CurPage.PagePara, rect, isPPT);
            // Undo is recorded only outside PPT mode; PPT cards are still added, selected or
            // deselected, and sent below.
            if (!isPPT)
            {
                this.PushNewUro2UndoList(this.CreateUndoObject(card, ActionType.add));
            }
            // AddIAtom ignores a card whose Id is already on the current page, but selection and
            // CloudUpdate still run afterwards.
            this.AddIAtom(card);
            if (isSelected)
            {
                this.SelectAtom = card;
            }
            else
            {
                // With isSelected false the card is explicitly marked unselected and SelectAtom
                // keeps its previous value.
                card.IsSelected = false;
            }
            CloudUpdate(card);
        }

        #region 显示控件并设置随机显示在白板的白色区域内

        /// <summary>
        /// Overloads without base sizes use the canvas ActualWidth and ActualHeight. All overloads
        /// reach the six-argument version, and a single div value is used for both axes.
        /// </summary>
        public Point GetRandomLocation(double width, double height, float divValue = 0.05f)
        {
            return this.GetRandomLocation(this.ActualWidth, this.ActualHeight, width, height, divValue);
        }

        public Point GetRandomLocation(double width, double height, float divWidth, float divHeight)
        {
            return this.GetRandomLocation(this.ActualWidth, this.ActualHeight, width, height, divWidth, divHeight);
        }

        public Point GetRandomLocation(double baseWidth, double baseHeigth, double width, double height, float divValue = 0.05f)
        {
            return this.GetRandomLocation(baseWidth, baseHeigth, width, height, divValue, divValue);
        }


        /// <summary>
        /// Picks a center point that moves at most div times half the base size away from the base
        /// midpoint, then subtracts half the item size so the point becomes the item's center.
        /// Example: base 1000 by 600, item 200 by 100, div 0.05 gives a center x in [475, 525) and
        /// y in [285, 315), so the top-left lands in [375, 425) by [235, 265). A div of 0 returns
        /// the exact centered position.
        /// </summary>
        public Point GetRandomLocation(double baseWidth, double baseHeigth, double width, double height, float divWeight = 0.05f, float divHeight = 0.05f)
        {
            double centerX = baseWidth * 0.5;
            double centerY = baseHeigth * 0.5;
            // NextDouble lies in [0, 1), so direction lies in [-1, 1); a fresh value is drawn for
            // each axis.
            double direction = random.NextDouble() * 2 - 1;
            double xlocation = (direction * divWeight + 1) * centerX;
            direction = random.NextDouble() * 2 - 1;
            double ylocation = (direction * divHeight + 1) * centerY;

            return new Point(xlocation - width * 0.5, ylocation - height * 0.5);
        }
        #endregion
        #region AddClassToolCard

        private void CloudUpdate(IAtom atom)
        {
            // The work is queued at ApplicationIdle, so it runs after pending layout and input
            // work. CurPage is read when the callback runs, not when CloudUpdate is called.
            Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(delegate
            {
                // The event carries ShapeIndex -1 rather than the atom's position on the page.
                ShapeEventData data = new ShapeEventData(ShapeUpdateType.SHAPE_ADD, atom, this) { PageId = CurPage.Id, ShapeIndex = -1 };
                ClassToolSyncShape cs = atom.Shape as ClassToolSyncShape;
                // UpFiles maps the atom Id to the shape's Href, which requires the atom's Shape to
                // be a ClassToolSyncShape.
                data.UpFiles.Add(atom.Id, cs.Href);
                EventBus.GetInstance().AsycTriggerId(data);
            }));
        }

        #region 直线段
        /// <summary>
        /// 新增线段
        /// </summary>
        public void AddLineSegment()
        {
            AddPlainGeometry(new LineCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 增加一条新的指定的线段
        /// </summary>
        /// <param name="hotPoints">线段的位置点</param>
        /// <param name="brush">线段的画笔工具</param>
        public void AddLineSegment(List<Point> hotPoints, Brush brush)
        {
            // Hot-point overloads start the card at (0, 0) with the given points and brush;
            // parameterless overloads leave placement to the card's own constructor.
            AddPlainGeometry(new LineCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }
        #endregion

        #region 三角形
        /// <summary>
        /// 新增三角形
        /// </summary>
        public void AddTriangle()
        {
            AddPlainGeometry(new TriangleCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 增加一个新的指定的三角形   
        /// </summary>
        /// <param name="hotPoints">线段的位置点</param>
        /// <param name="brush">线段的画笔工具</param>
        public void AddTriangle(List<Point> hotPoints, Brush brush)
        {
            AddPlainGeometry(new TriangleCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }

        /// <summary>
        /// 新增直角三角形
        /// </summary>
        public void AddRightTriangle()
        {
            AddPlainGeometry(new RightTriangleCard(this, CurPage.PagePara));
        }
        #endregion

        #region 矩形

        /// <summary>
        /// 新增矩形
        /// </summary>
        public void AddRectangle()
        {
            AddPlainGeometry(new RectangleCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 增加一个新的指定的矩形   
        /// </summary>
        /// <param name="hotPoints">线段的位置点</param>
        /// <param name="brush">线段的画笔工具</param>
        public void AddRectangle(List<Point> hotPoints, Brush brush)
        {
            AddPlainGeometry(new RectangleCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }

        #endregion

        #region 五边形

        /// <summary>
        /// 新增五边形
        /// </summary>
        public void AddPentagon()
        {
            AddPlainGeometry(new PentagonCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 增加一个五边形   
        /// </summary>
        /// <param name="hotPoints">线段的位置点</param>
        /// <param name="brush">线段的画笔工具</param>
        public void AddPentagon(List<Point> hotPoints, Brush brush)
        {
            AddPlainGeometry(new PentagonCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }
        #endregion

        #region 六边形

        /// <summary>
        /// 添加六边形
        /// </summary>
        public void AddHexagon()
        {
            AddPlainGeometry(new HexagonCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 添加一个指定的六边形
        /// </summary>
        /// <param name="hotPoints">线段的位置点</param>
        /// <param name="brush">线段的画笔工具</param>
        public void AddHexagon(List<Point> hotPoints, Brush brush)
        {
            AddPlainGeometry(new HexagonCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }
        #endregion

        #region 多边形


        /// <summary>
        /// 添加一个指定的多边形
        /// </summary>
        /// <param name="hotPoints">线段的位置点</param>
        /// <param name="brush">线段的画笔工具</param>
        public void AddPolygon(List<Point> hotPoints, Brush brush)
        {
            // PolygonCard takes the points as an array, so the list is copied with ToArray;
            // polygons have no parameterless overload in this file.
            AddPlainGeometry(new PolygonCard(this, CurPage.PagePara, new Point(0, 0), hotPoints.ToArray(), brush));
        }


        #endregion

        #region 圆形

        /// <summary>
        /// 新增圆形
        /// </summary>
        public void AddCircle()
        {
            AddPlainGeometry(new CircleCard(this, CurPage.PagePara));
        }

        /// <summary>
        /// 增加一个新的指定的圆形   
        /// </summary>
        /// <param name="hotPoints">线段的位置点</param>
        /// <param name="brush">线段的画笔工具</param>
        public void AddCircle(List<Point> hotPoints, Brush brush)
        {
            AddPlainGeometry(new CircleCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }
        #endregion

        #region 椭圆形

        /// <summary>
        /// 增加一个新的指定的椭圆形   
        /// </summary>
        /// <param name="hotPoints">线段的位置点</param>
        /// <param name="brush">线段的画笔工具</param>
        public void AddEllipse(List<Point> hotPoints, Brush brush)
        {
            AddPlainGeometry(new EllipseCard(this, CurPage.PagePara, new Point(0, 0), hotPoints, brush));
        }
        #endregion

        /// <summary>
        /// 添加平面图形
        /// </summary>
        /// <param name="card">待添加的平面图形</param>
        private void AddPlainGeometry(BasePlainGeometryCard card)
        {
            // The undo entry is created before AddIAtom places the card, and the cloud event is
            // queued last. AddIAtom's return value is not checked, so a card with an Id already on
            // the page still gets an undo entry and an event.
            if (card == null)
            {
                return;
            }
            this.PushNewUro2UndoList(this.CreateUndoObject(card, ActionType.add));
            this.AddIAtom(card);
            CloudUpdate(card);
        }

        #endregion

        #region AddClassToolCard -solidgeometry
        #region 立方体

        /// <summary>
        /// 增加一个正方体形
        /// </summary>
        public void AddCube()
        {
            // Solid shapes repeat the plane-shape sequence inline: undo entry, then page and
            // canvas insertion, then the queued cloud event.
            CubeCard card = new CubeCard(this, CurPage.PagePara);
            this.PushNewUro2UndoList(this.CreateUndoObject(card, ActionType.add));
            this.AddIAtom(card);
            CloudUpdate(card);
        }


        #endregion

        #region 圆锥

        /// <summary>
        /// 增加一个圆锥
        /// </summary>
        public void AddCone()
        {
            ConeCard card = new ConeCard(this, this.CurPage.PagePara);
            this.PushNewUro2UndoList(this.CreateUndoObject(card, ActionType.add));
            this.AddIAtom(card);
            CloudUpdate(card);
        }
        #endregion

        #region 圆柱体

        /// <summary>
        /// 增加一个圆柱体
        /// </summary>
        public void AddCylinder()
        {
            CylinderCard card = new CylinderCard(this, CurPage.PagePara);
            this.PushNewUro2UndoList(this.CreateUndoObject(card, ActionType.add));
            this.AddIAtom(card);
            CloudUpdate(card);
        }
        #endregion

        #endregion

        #region 载入图形
        public void AddSolidGeometry(string json, Rect rect)
        {
            // The type is read from the JSON first; the same JSON and parsed info then go to the
            // chosen card's constructor together with the target rect.
            ISaveInfo saveInfo = BaseSolidGeometryCard.GetSaveInfo(json);
            BaseSolidGeometryCard solidGeometryCard;
            switch (saveInfo.Type)
            {
                case GeometryType.Cube:
                    {
                        solidGeometryCard = new CubeCard(json, saveInfo, this, CurPage.PagePara, rect);
                        break;
                    }
                case GeometryType.Cone:
                    {
                        solidGeometryCard = new ConeCard(json, saveInfo, this, CurPage.PagePara, rect);
                        break;
                    }
                case GeometryType.Cylinder:
                    {
                        solidGeometryCard = new CylinderCard(json, saveInfo, this, CurPage.PagePara, rect);
                        break;
                    }
                // Any type other than cone or cylinder is loaded as a cube.
                default:
                    {
                        solidGeometryCard = new CubeCard(json, saveInfo, this, CurPage.PagePara, rect);
                        break;
                    }
            }
            // Loading from JSON only places the card; unlike the Add methods it records no undo
            // entry and queues no cloud event.
            this.AddIAtom(solidGeometryCard);
        }
        #endregion

        #region 图形编辑

        /// <summary>
        /// 切换工具模式
        /// </summary>
        /// <param name="mode"></param>
        public void ChangeClassToolMode(ClassToolEditMode mode)
        {
            // Only a selected atom that implements IClassTool receives the mode; in every other
            // case the call does nothing.
            if (SelectAtom != null)
            {
                var card = SelectAtom as IClassTool;
                if (card != null)
                {
                    card.ClassToolEditMode = mode;
                }
            }
        }

        #endregion


        #region 更新线条的相关信息

        /// <summary>
        /// 添加图层
        /// </summary>
        /// <param name="atom"></param>
        private int AddIAtom(IAtom atom)
        {
            // The duplicate check matches by Id on the current page. A match leaves both the page
            // and Children untouched and returns -1.
            if ((this.CurPage.Find(x => x.Id == atom.Id)) == null)
            {
                this.CurPage.AddShape(atom);
                this.Children.Add(atom as UIElement);
                // This one-argument call binds to the single-parameter CheckDrawAbove overload,
                // because C# prefers a candidate that needs no default values over the one with
                // the optional parent.
                CheckDrawAbove(atom);
                // Returns ShapeCount - 1 after the add, e.g. 3 when the page now holds 4 shapes.
                return this.CurPage.ShapeCount - 1;
            }
            return -1;
        }

        /// <summary>
        /// 检查图层与其上下方图层的关联
        /// </summary>
        /// <param name="atom"></param>
        private void CheckDrawAbove(IAtom atom, IAtom parent = null)
        {
            // There are two cases: a line atom looks for the shape it is drawn on, while any other
            // atom re-adds the atoms linked to it.
            LineShape line = atom.Shape as LineShape;
            if (line != null)
            {
                // 查找画在上面的图层
                AtomCollection atoms = null;
                if (parent != null)
                {
                    // When a parent is given, only that atom is tried as host. Otherwise every
                    // non-line atom that is ICommentsFollow or has a Shape is a candidate.
                    atoms = this.CurPage.Finds(p => p.Id == parent.Id);
                }
                else
                {
                    atoms = this.CurPage.Finds(x => (x is ICommentsFollow || x.Shape != null)
                        && !(x.Shape is LineShape));
                }
                int line_index = this.CurPage.IndexOf(atom);
                if (atoms?.Count > 0)
                {
                    // Reversing puts the topmost candidate first, and candidates placed after the
                    // line in page order are skipped. The line therefore attaches to the highest
                    // shape beneath it whose CheckUnion accepts it.
                    atoms.Reverse();
                    foreach (IAtom item in atoms)
                    {
                        if (this.CurPage.IndexOf(item) > line_index)
                        {
                            continue;
                        }
                        ICommentsFollow shape = item as ICommentsFollow;
                        if (shape == null)
                        {
                            // An item that is not itself ICommentsFollow is tested through its
                            // Shape; items with neither are passed over.
                            shape = item.Shape;
                            if (shape == null)
                            {
                                continue;
                            }
                        }
                        if (shape.CheckUnion(atom))
                        {
                            line.ParentId = item.Id;
                            // BaseAngle is overwritten with the host's Rotate only while it still
                            // equals 999.0, so a line that already has another angle keeps it.
                            if (line.BaseAngle == 999.0)
                            {
                                line.BaseAngle = item.Rotate;
                            }
                            // The host is sent as an update only while IsCurentUpdate is set, and
                            // the loop stops at the first host found.
                            if (IsCurentUpdate)
                            {
                                UpdateAtom(item, ActionType.update);
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                ICommentsFollow follow = atom as ICommentsFollow;
                if (follow != null)
                {
                    // Each linked atom is added with IsFirstDraw false. AddIAtom skips any whose
                    // Id is already on the page, and each one it does add runs its own
                    // CheckDrawAbove in turn.
                    foreach (var item in follow.UnionAtoms)
                    {
                        item.IsFirstDraw = false;
                        AddIAtom(item);
                    }
                }
                else
                {
                    ICommentsFollow follow_s = atom.Shape;
                    if (follow_s != null)
                    {
                        if (follow_s.UnionAtom != null)
                        {
                            foreach (var item in follow_s.UnionAtom)
                            {
                                // UnionAtom holds Ids and UnionAtoms holds the resolved atoms. An
                                // Id not yet resolved is looked up on the page and attached to the
                                // host; such an atom is already on the page, so the AddIAtom below
                                // returns -1 for it.
                                var contents_atom = follow_s.UnionAtoms.Find(x => x.Id == item);
                                if (contents_atom == null)
                                {
                                    contents_atom = this.CurPage.Find(x => x.Id == item);
                                    if (contents_atom != null)
                                    {
                                        follow_s.AddAtom(contents_atom);
                                    }
                                }
                                if (contents_atom != null)
                                {
                                    contents_atom.IsFirstDraw = false;
                                    AddIAtom(contents_atom);
                                }
                            }
                        }
                    }
                }
            }
        }

        private void CheckDrawAbove(IAtom item)
        {
            // Rebuilds a host's resolved list from its Id list by joining with the current page's
            // atoms. Ids with no atom on the page are dropped, and the join keeps the order of the
            // Id list.
            ICommentsFollow follow = item as ICommentsFollow;
            if (follow != null && follow.UnionAtom != null)
            {
                var contents = from unions in follow.UnionAtom
                               join atoms in this.CurPage.Atoms
                               on unions equals atoms.Id
                               select atoms;
                // The list is cleared before refilling, so each call starts from an empty resolved
                // list.
                follow.UnionAtoms.Clear();
                foreach (var content in contents)
                {
                    LineShape line = content.Shape as LineShape;
                    if (line != null)
                    {
                        if (line.BaseAngle == 999.0)
                        {
                            // In this branch lines only receive a missing BaseAngle; ParentId is
                            // set just in the shape branch below.
                            line.BaseAngle = item.Rotate;
                        }
                    }
                    follow.AddAtom(content);
                }

            }
            else
            {
                ICommentsFollow follow_s = item.Shape;
                if (follow_s != null && follow_s.UnionAtom != null)
                {
                    var contents = from unions in follow_s.UnionAtom
                                   join atoms in this.CurPage.Atoms
                                   on unions equals atoms.Id
                                   select atoms;
                    follow_s.UnionAtoms.Clear();
                    foreach (var content in contents)
                    {
                        LineShape line = content.Shape as LineShape;
                        if (line != null)
                        {
                            if (line.BaseAngle == 999.0)
                            {
                                line.BaseAngle = item.Rotate;
                            }
                            // Lines linked through a host's Shape are also pointed back at that
                            // host through ParentId.
                            line.ParentId = item.Id;
                        }
                        follow_s.AddAtom(content);
                    }
                }
            }
        }

        /// <summary>
        /// 插入IAtom
        /// </summary>
        /// <param name="index"></param>
        /// <param name="atom"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        private int InsertIAtom(int index, IAtom atom, IAtom parent = null)
        {
            // Works like AddIAtom but at a given index, and calls the two-argument CheckDrawAbove
            // so the caller can name the host for a line.
            if ((this.CurPage.Find(x => x.Id == atom.Id)) == null)
            {
                this.CurPage.InsertShape(atom, index);
                // The Children position is offset by baseCount and clamped to Children.Count.
                // Example: index 3, baseCount 2 and 4 children gives Math.Min(4, 5) = 4, which
                // appends.
                int i = Math.Min(this.Children.Count, index + baseCount);
                this.Children.Insert(i, atom as UIElement);
                CheckDrawAbove(atom, parent);
                // Returns the requested index on success, or -1 when the Id already exists on the
                // page.
                return index;
            }
            return -1;
        }

        /// <summary>
        /// 检查当前页所有图层的关联
        /// </summary>
        private void CheckDrawAbove()
        {
            if (this.CurPage != null && this.CurPage.Atoms != null)
            {
                // Runs the single-argument overload for each atom on the current page; a null page
                // or atom list skips the pass.
                foreach (IAtom atom in this.CurPage.Atoms)
                {
                    CheckDrawAbove(atom);
                }
            }
        }

        /// <summary>
        /// 更新IAtom
        /// </summary>
        /// <param name="atom"></param>
        private void UpdateIAtom(IAtom atom)
        {
            // Only sets the Dirty flag; nothing is redrawn or sent here.
            atom.Dirty = true;
        }

        /// <summary>
        /// 删除IAtom
        /// </summary>
        /// <param name="atom"></param>
        public void RemoveIAtom(IAtom atom)
        {
            // Removes the atom from both the page model and the canvas, with no undo entry, link
            // update or event.
            this.CurPage.RemoveShape(atom);
            this.Children.Remove(atom as UIElement);
        }

        /// <summary>
        /// 显示计时器
        /// </summary>
        public void ShowTimer()
        {
            Window mainWindow = TreeHelper.TryFindParent<Window>(this);
            var _timeWindow = TimerWindow.Instance;
            // Setting Owner keeps the timer above the main window and minimized with it, as WPF
            // owned windows behave; Topmost false keeps it from covering other applications.
            _timeWindow.Owner = mainWindow;
            _timeWindow.Topmost = false;
            if (_timeWindow.IsVisible)
            {
                _timeWindow.Activate();
            }
            else
            {
                _timeWindow.Show();
            }
            GernerMethod.SendDotModel(DotOperaType.ImportTimer);
        }
        #endregion

        #region 页面相关

        /// <summary>
        /// 设置页面的总数，主要用于载入了PPT相关信息之后
        /// 不能还原操作
        /// 会清除所有页的内容，重新定义页数
        /// </summary>
        /// <param name="count"></param>
        public void SetPageCount(int count)
        {
            // Counts below 1 become 1, so at least one page remains.
            if (count < 1)
                count = 1;
            // Every existing page is cleared first, so pages that survive the resize come back
            // empty too.
            foreach (SlidePage item in this.CurFile.SlidePages)
            {
                item.Clear();
            }
            if (count < this.SlidesCount)
            {
                // SlidesCount shrinks with each removal, so the loop counts down from the starting
                // count. Removing 5 down to 2 runs 3 passes and each drops the current tail.
                for (int i = this.SlidesCount; i > count; i--)
                {
                    this.CurFile.SlidePages.RemoveAt(this.SlidesCount - 1);
                }
            }
            else
            {
                // Growing appends blank pages with the current BgColor; e.g. going from 2 pages to
                // 5 adds three.
                for (int m = this.SlidesCount; m < count; m++)
                {
                    this.CurFile.SlidePages.Add(new SlidePage() { BgColor = this.BgColor });
                }
            }
            // The index is reset to the first page and SlidesCount is set to the target, then
            // GC.Collect runs after the page content has been released.
            this.SlideIndex = 0;
            this.SlidesCount = count;
            GC.Collect();
        }

        /// <summary>
        /// 添加新页
        /// </summary>
        public void AddPage(int index = -1)
        {
            var slidePage = new SlidePage() { BgColor = this.BgColor };

            // An index below 0 or above SlidesCount appends. An index equal to SlidesCount is also
            // valid for Insert and appends, and the event carries the final index.
            if (index < 0 || index > this.SlidesCount)
            {
                index = this.SlidesCount;
                this.CurFile.SlidePages.Add(slidePage); //修改动态PPT，动态添加页面
            }
            else
            {
                this.CurFile.SlidePages.Insert(index, slidePage);
            }
            //新增页面消息触发
            PageEventMsg pageEventMsg = new PageEventMsg(PageUpdateType.PAGE_ADD, slidePage, this);
            pageEventMsg.PageIndex = index;
            EventBus.GetInstance().AsycTriggerId(pageEventMsg);
            this.SlidesCount = 0;
            //将添加页面之后的当前页记录到配置文件中
            SetLastPageID(CurFile.Owner, slidePage.Id);
            //添加之后需要定位到新页面
            GotoPage(true, index);
            // isSlideChanged is set only after GotoPage has moved to the new page, and the dot
            // event is sent last.
            this.isSlideChanged = true;
            GernerMethod.SendDotModel(DotOperaType.AddPage);
        }

        /// <summary>
        /// 记录当前用户最后一次操作的页面ID
        /// </summary>
        public void SetLastPageID(string owner, string pageID)
        {
            // In PPT mode no page is recorded.
            if (Constants.IsPPT)
                return;
            if (string.IsNullOrEmpty(pageID))
            {
                //当传入页面ID为空时，记录日志
                this.log.Info("记录页面ID失败，传入的pageID为空");
                return;
            }
            // A null or "-1" owner maps to an empty suffix, so both share the config key
            // "lastPage".
            if (owner == null || owner == "-1")
            {
                owner = "";
            }
            // The config is written only when the stored value differs, so repeated calls for the
            // same page skip both the write and the log line.
            if (DataLayer.Instance.GetConfig("lastPage" + owner) == pageID) return;
            DataLayer.Instance.SetConfig("lastPage" + owner, pageID);
            this.log.Info(string.Format("记录this.CurFile.Owner：{0} LastPage is {1}", owner, pageID));
        }

        /// <summary>
        /// 添加一页, 同时不进行跳转。
        /// </summary>
        /// <param name="index"> 插入索引，超出范围时添加到末尾 </param>
        public void AddPageWithoutGoto(int index = -1)
        {
            // Performs the same insertion and PAGE_ADD event as AddPage, but without recording the
            // last page, navigating, setting isSlideChanged or sending a dot.
            var slidePage = new SlidePage() { BgColor = this.BgColor };

            if (index < 0 || index > this.SlidesCount)
            {
                index = this.SlidesCount;
                this.CurFile.SlidePages.Add(slidePage); //修改动态PPT，动态添加页面
            }
            else
            {
                this.CurFile.SlidePages.Insert(index, slidePage);
            }
            //新增页面消息触发
            PageEventMsg pageEventMsg = new PageEventMsg(PageUpdateType.PAGE_ADD, slidePage, this);
            pageEventMsg.PageIndex = index;
            EventBus.GetInstance().AsycTriggerId(pageEventMsg);
            this.SlidesCount = 0;
        }

        /// <summary>
        /// 插入一页
        /// </summary>
        public void InsertPage(SlidePage slidePage, int index = -1)
        {
            // A page whose Id already exists is ignored before ClearTurbo runs, so a duplicate
            // call changes nothing.
            if (this.CurFile.SlidePages.FirstOrDefault(x => x.Id == slidePage.Id) != null)
            {
                return;
            }
            ClearTurbo();
            if (index < 0 || index > this.SlidesCount)
            {
                index = this.SlidesCount;
                this.CurFile.SlidePages.Add(slidePage); //修改动态PPT，动态添加页面
            }
            else
            {
                this.CurFile.SlidePages.Insert(index, slidePage);
            }
            this.SlidesCount = 0;

            // Inserting at or before the active index advances the field curIndex directly.
            // Example: with SlideIndex 2, an insert at 1 or 2 increments curIndex, while an insert
            // at 3 does not.
            if (index <= this.SlideIndex)
            {
                curIndex++;
            }
            // A SlideIndex of -1 is set to 0 after the insert.
            if (this.SlideIndex == -1)
            {
                this.SlideIndex = 0;
            }
            SetPropretyChanged(this, "SlideIndex");
            SetPropretyChanged(this, "CanNext");
            SetPropretyChanged(this, "CanPrev");
            GernerMethod.SendDotModel(DotOperaType.AddPage, 2);
        }

        /// <summary>
        /// 删除某页
        /// </summary>
        public void DeletePage(int index)
        {
            if (index < 0)
            { //页码小于0时不需要删除，否则页面数量会从2变成0
                this.log.InfoFormat("DeletePage:{0}", index);
                return;
            }
            // An index at or beyond SlidesCount removes nothing and sends no event, but the
            // SlideIndex step and the dot below still run.
            ClearTurbo();
            if (index >= 0 && index < this.SlidesCount)
            {
                this.CurFile.SlidePages.RemoveAt(index); //修改动态PPT，动态删除页面
                PageEventMsg pageEventMsg = new PageEventMsg(PageUpdateType.PAGE_REMOVE, null, this);
                pageEventMsg.PageIndex = index;
                EventBus.GetInstance().AsycTriggerId(pageEventMsg);
            }

            // The active index steps back with the pages after the deleted one, down to 0.
            if (this.SlideIndex >= index && this.SlideIndex - 1 >= 0)
            {
                // Example: SlideIndex 3 with page 1 deleted becomes 2; SlideIndex 0 with page 0
                // deleted stays 0 because the second condition fails.
                this.SlideIndex--;
            }
            this.SlidesCount = 0;
            SetPropretyChanged(this, "CanNext");
            SetPropretyChanged(this, "CanPrev");
            GernerMethod.SendDotModel(DotOperaType.DeletePage, 1);
        }

        /// <summary>
        /// 删除多个页面
        /// </summary>
        public void DeletePages(params int[] indexs)
        {
            ClearTurbo();
            int curActiveIndex = SlideIndex;
            // The active page is captured before removal so that its new position can be looked up
            // afterwards.
            SlidePage curPage = CurPage;
            Dictionary<int, SlidePage> deleteSlides = new Dictionary<int, SlidePage>();
            foreach (var i in indexs)
            {
                // Out-of-range entries, including -1 from the Id overload, are skipped. A repeated
                // index throws from Dictionary.Add, since each index is used as a key.
                if (i >= 0 && i < this.SlidesCount)
                {
                    deleteSlides.Add(i, CurFile.SlidePages[i]);
                    if (i < curActiveIndex)
                        curActiveIndex--;
                }
            }
            PagesEventMsg pagesMsg = new PagesEventMsg(this);
            foreach (var item in deleteSlides)
            {
                // Pages are removed by reference, not by index, so earlier removals do not shift
                // the targets of later ones; each message keeps the page's original index.
                this.CurFile.SlidePages.Remove(item.Value); //修改动态PPT，动态删除页面
                PageEventMsg pageEventMsg = new PageEventMsg(PageUpdateType.PAGE_REMOVE, item.Value, this) { PageIndex = item.Key };
                pagesMsg.Add(pageEventMsg);
            }
            //WINFORM一起通知会出错
            EventBus.GetInstance().AsycTriggerId(pagesMsg);
            // SlideIndex still holds the old value here. If the active page was deleted, the last
            // remaining page becomes active; otherwise the kept page's new position is used.
            // Example: pages 0 to 4 with page 3 active, deleting 1 and 2 gives 1.
            if (indexs.Contains(SlideIndex))
            {
                curActiveIndex = CurFile.PageCount - 1;
            }
            else
            {
                curActiveIndex = CurFile.SlidePages.IndexOf(curPage);
            }
            this.SlidesCount = 0;
            this.SlideIndex = curActiveIndex;

            SetPropretyChanged(this, "CanNext");
            SetPropretyChanged(this, "CanPrev");
            GernerMethod.SendDotModel(DotOperaType.DeletePage, 2);
        }

        /// <summary>
        /// 根据页面标识号删除页面
        /// 此方法只是根据页面标识号查询当前本端存在的页面 并且确保该页面处于存在状态时方可删除
        /// 因此 该方法并不会造成当前本端含有 但是服务器下发的删除列表中不含有的页面的删除
        /// 需本批调用HTTP删除接口做支撑
        /// </summary>
        /// <param name="deleteList">页面标识号列表</param>
        public void DeletePages(List<string> deleteList)
        {
            isDeletePagesFromHttp = true; //标识从HTTP发出删除页面命令
            // Each Id becomes its current index, or -1 when no page has it, which the int overload
            // skips. The HTTP flag is raised only for the duration of that call.
            int[] indexs = new int[deleteList.Count];
            for (int i = 0; i < deleteList.Count; i++)
            {
                SlidePage page = this.CurFile.SlidePages.Where(x => x.Id == deleteList[i]).FirstOrDefault();
                if (page != null)
                {
                    indexs[i] = this.CurFile.SlidePages.IndexOf(page);
                    this.log.Info("即将删除第" + i + "页，页面ID：" + deleteList[i]);
                }
                else
                {
                    indexs[i] = -1;
                    this.log.Info(" 页面ID：" + deleteList[i] + "    未找到，无法删除");
                }
            }
            this.DeletePages(indexs);
            isDeletePagesFromHttp = false; //标识从HTTP发出删除页面命令完毕
        }

        /// <summary>
        /// 清除所有页面 <paramref name="quitMode"/> 退出模式不调用确认删除接口
        /// </summary>
        public void ClearAllPages(bool quitMode = false)
        {
            // In quit mode the HTTP flag is not raised; it is cleared afterwards in both modes.
            if (!quitMode)
            {
                isDeletePagesFromHttp = true;
            }
            // Passes every index from 0 to Count - 1, so all pages go through a single DeletePages
            // call and one combined message.
            int[] indexs = new int[CurFile.SlidePages.Count];
            for (int i = 0; i < indexs.Length; i++)
            {
                indexs[i] = i;
            }
            this.DeletePages(indexs);
            isDeletePagesFromHttp = false;  //标识从HTTP发出删除页面命令完毕
            GernerMethod.SendDotModel(DotOperaType.DeletePage, 3);
        }
        #endregion

        #region 笔相关操作

        /// <summary>
        /// 设置笔类型
        /// </summary>
        /// <param name="tag"></param>
        public void SetPenType(int tag)
        {
            // Only 4, 5 and 7 are accepted, and any other tag becomes 0. The early return happens
            // only when both the canvas and the global pen type already match.
            if (tag != 5 && tag != 4 && tag != 7)
            {
                tag = 0;
            }
            if (inkDA.PenType == (PenType)tag && InkConstants.PenType == (PenType)tag)
            {
                return;
            }
            // The stylus type changes only when the canvas pen type differs, even if only the
            // global InkConstants value was out of date.
            if (inkDA.PenType != (PenType)tag)
            {
                ChangeTurboStylusType(tag);
            }
            inkDA.PenType = InkConstants.PenType = (PenType)tag;
            // The tip transform stays at identity for every type except Marker and Calligraphy.
            Matrix m = Matrix.Identity;
            if (tag == (int)PenType.Marker)
            {
                // Marker tip: the matrix (1, 0.7, 0, 1, 0, 0) shears vertically, mapping tip point
                // (1, 0) to (1, 0.7).
                m = new Matrix(1, 0.7, 0, 1, 0, 0);
            }
            else if (tag == (int)PenType.Calligraphy)
            {
                // Calligraphy tip: the width is scaled to 0.45 first and then rotated -15 degrees,
                // since Matrix.Scale and Rotate each append; (1, 0) becomes (0.45, 0) before the
                // rotation.
                m.Scale(0.45, 1);
                m.Rotate(-15);
            }
            inkDA.StylusTipTransform = m;
            //正在获取笔的大小和颜色时不发送DOT
            if (!IsGettingPenSizeAndColor)
            {
                GernerMethod.SendDotModel(DotOperaType.PenType, tag);
            }
        }
        #endregion


        public void UpdatePage(SlidePage page)
        {
            // Pages are matched by Id, and an unknown page is appended through InsertPage.
            var tempPage = this.CurFile.SlidePages.FirstOrDefault(x => x.Id == page.Id);
            if (tempPage == null)
            {
                InsertPage(page);
                return;
            }

            var index = this.CurFile.SlidePages.IndexOf(tempPage);
            // For the active page, the CurPage change is raised and UpdatePageAtom receives the
            // new page; the list entry is not replaced by this method.
            if (index == this.SlideIndex)
            {
                this.SetPropretyChanged(this, "CurPage");
                this.UpdatePageAtom(true, page);
            }
            else
            {
                // For any other page, the incoming page replaces the stored one but inherits its
                // thumbnail path and PagePara. Class tool atoms from the old page are copied in
                // with IsFirstDraw false, while all other atoms come only from the incoming page.
                page.SnapThumbsFilePath = tempPage.SnapThumbsFilePath;//保留缩略图
                page.PagePara = tempPage.PagePara; //保留页面参数
                foreach (var atom in tempPage.Atoms) //合并批注
                {
                    if (atom is IClassTool)
                    {
                        atom.IsFirstDraw = false;
                        page.AddShape(atom);
                    }
                }
                this.CurFile.SlidePages[index] = page;
            }
        }
    }
}
