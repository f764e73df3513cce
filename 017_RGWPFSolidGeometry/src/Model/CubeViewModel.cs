/*
 * Builds and maintains the 3D visuals of a box centred on the origin: eight corner points, twelve
 * edge lines each paired with an interval line at the same index, and six face quads, all held in
 * observable collections for binding. UpdatePeaks must run first, because UpdateLines and
 * UpdatePages read Peaks. On their first call those two methods create the visuals, and on later
 * calls they only move the existing ones, so collection indices never shift. Pointer callbacks on
 * each line and quad colour them in fill mode, and recolouring an edge also recolours the matching
 * border slots of the two faces that share it. A visibility pass hides the edges meeting at the
 * corner farthest from the camera and shows their interval lines instead.
 */
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Linq;

namespace RG.WPF.SolidGeometry.Model
{
    /// <summary>
    /// 正方体图形绑定数据集
    /// </summary>
    public class CubeViewModel : BaseGeometryViewModel
    {
        #region  属性

        /// <summary>
        /// 正方体的8个顶点
        /// </summary>
        public Point3D[,] Peaks { get; private set; }

        /// <summary>
        /// 线条Modle
        /// </summary>
        public ObservableCollection<Visual3D> Lines { get; set; } = new ObservableCollection<Visual3D>();

        /// <summary>
        /// Passed as the Interval of every interval line created in UpdateLines; later updates move
        /// those lines but do not change it.
        /// </summary>
        private double interval = 0.06d;
        /// <summary>
        /// 格子之间的间距线
        /// </summary>
        public ObservableCollection<Visual3D> IntervalLines { get; set; } = new ObservableCollection<Visual3D>();
        #endregion

        #region  方法
        /// <summary>
        /// 构造函数
        /// </summary>
        public CubeViewModel() : base()
        {
            // Peaks must exist before lines and faces read it, and UpdateMode comes last so it
            // acts on the visuals just created.
            UpdatePeaks();
            UpdateLines();
            UpdatePages();
            UpdateScale();
            UpdateRotation();
            UpdateMode();
        }

        #region Line

        // 判断线条是否是可以填充的状态
        private bool Line_DownFunc(object obj)
        {
            // Lines accept a press only in fill mode with a brush chosen and a fill type other
            // than None; Quad_DownFunc uses the same test but excludes FillType.Line instead.
            return Mode == GeometryMode.Fill && FillBrush != null && FillType != FillType.None;
        }

        // 判断线条在可以填充的状态下的操作
        private void Line_MoveAction(object obj, bool move)
        {
            Brush brush;
            // When the helper reports a change, the returned brush is copied at half opacity onto
            // the interval line at the same index, which relies on Lines and IntervalLines being
            // built in lockstep.
            if (Visual3DUtil.MoveAction(obj, FillBrush, move, out brush))
            {
                BaseVisual3D visual3D = obj as BaseVisual3D;
                IntervalLineVisual3D intervalLine = IntervalLines[Lines.IndexOf(visual3D)] as IntervalLineVisual3D;
                if (intervalLine != null)
                {
                    intervalLine.MainBrush = BrushUtil.GetBrushInOpacity(brush, 0.5f);
                }
            }
        }
        /// <summary>
        /// On release, if the helper accepts the change, the released line is recoloured through
        /// UpdateLineBrush, so its interval line and the two adjoining face borders follow.
        /// </summary>
        private void Line_UpAction(object obj)
        {
            //Line可以进行颜色更改
            if (Visual3DUtil.UpAction(obj, FillBrush, LineColorChangeAction, IsExpand, this.IGeometry))
            {
                UpdateLineBrush(Lines.IndexOf(obj as BaseVisual3D), FillBrush);
            }
        }
        /// <summary>
        /// Creates a solid black edge wired to the line callbacks; GetIntervalLine sets no
        /// callbacks, so only solid lines react to the pointer.
        /// </summary>
        private LineVisual3D GetLine(Point3D point1, Point3D point2, double radius, string name = "")
        {
            return new LineVisual3D
            {
                MainBrush = Brushes.Black,
                DefaultFill = Brushes.Black,
                Point1 = point1,
                Point2 = point2,
                Radius = radius,
                Name = name,
                DownFunc = Line_DownFunc,
                MoveAction = Line_MoveAction,
                UpAction = Line_UpAction
            };
        }
        private IntervalLineVisual3D GetIntervalLine(Point3D point1, Point3D point2, double radius, double interval, string name = "")
        {
            return new IntervalLineVisual3D
            {
                MainBrush = Brushes.Black,
                DefaultFill = Brushes.Black,
                Point1 = point1,
                Point2 = point2,
                Radius = radius,
                Interval = interval,
                Name = name
            };
        }
        #endregion

        #region Quad

        /// <summary>
        /// 更新正方体的6个面
        /// </summary>
        public void UpdatePages()
        {
            // The first call creates the faces in the order pageup, pagedown, page0..page3, giving
            // index 0 top, 1 bottom and 2..5 the sides, in both Animations and CacheAnimations.
            // Later calls and the edge-to-face mapping depend on that order.
            if (Animations.Count == 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    // j wraps to the next corner, so i = 3 pairs corner 3 with corner 0 and the
                    // four side faces close the ring.
                    int j = i == 3 ? 0 : i + 1;
                    QuadVisual3D quad;
                    if (i == 0)
                    {
                        quad = GetQuad(Peaks[0, 0], Peaks[0, 1], Peaks[0, 2], Peaks[0, 3], LineRadius, "pageup");
                        Animations.Add(quad);
                        CacheAnimations.Add(quad);

                        quad = GetQuad(Peaks[1, 0], Peaks[1, 1], Peaks[1, 2], Peaks[1, 3], LineRadius, "pagedown");
                        Animations.Add(quad);
                        CacheAnimations.Add(quad);
                    }
                    // Side face i runs top i, bottom i, bottom j, top j; for example, page3 is
                    // Peaks[0,3], Peaks[1,3], Peaks[1,0], Peaks[0,0].
                    quad = GetQuad(Peaks[0, i], Peaks[1, i], Peaks[1, j], Peaks[0, j], LineRadius, $"page{i}");
                    Animations.Add(quad);
                    CacheAnimations.Add(quad);
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    int j = i == 3 ? 0 : i + 1;
                    if (i == 0)
                    {
                        UpdateQuad(CacheAnimations[0], Peaks[0, 0], Peaks[0, 1], Peaks[0, 2], Peaks[0, 3]);
                        UpdateQuad(CacheAnimations[1], Peaks[1, 0], Peaks[1, 1], Peaks[1, 2], Peaks[1, 3]);
                    }
                    // Index i + 2 skips the top and bottom faces stored at 0 and 1.
                    UpdateQuad(CacheAnimations[i + 2], Peaks[0, i], Peaks[1, i], Peaks[1, j], Peaks[0, j]);
                }
            }
        }

        /// <summary>
        /// Moves an existing quad and reapplies the current LineRadius; visuals that are not quads
        /// are left as they are.
        /// </summary>
        private void UpdateQuad(Visual3D visual, Point3D point1, Point3D point2, Point3D point3, Point3D point4)
        {
            QuadVisual3D quad = visual as QuadVisual3D;
            if (quad != null)
            {
                quad.Point1 = point1;
                quad.Point2 = point2;
                quad.Point3 = point3;
                quad.Point4 = point4;
                quad.Radius = LineRadius;
            }
        }
        private bool Quad_DownFunc(object obj)
        {
            return Mode == GeometryMode.Fill && FillBrush != null && FillType != FillType.Line;
        }
        private void Quad_MoveAction(object obj, bool move)
        {
            Brush brush;
            // Quads only get the helper's hover handling; no linked visual is updated with the
            // returned brush.
            Visual3DUtil.MoveAction(obj, FillBrush, move, out brush);
        }
        private void Quad_UpAction(object obj)
        {
            // Unlike the line variant, Animations is passed to the helper and its result is not
            // checked, so a face fill triggers no edge recolouring.
            Visual3DUtil.UpAction(obj, FillBrush, PageColorChangeAction, IsExpand, this.IGeometry, Animations);
        }
        private QuadVisual3D GetQuad(Point3D point1, Point3D point2, Point3D point3, Point3D point4, double radius, string name = "")
        {
            return new QuadVisual3D
            {
                Point1 = point1,
                Point2 = point2,
                Point3 = point3,
                Point4 = point4,
                Radius = radius,
                Name = name,
                DownFunc = Quad_DownFunc,
                MoveAction = Quad_MoveAction,
                UpAction = Quad_UpAction
            };
        }
        #endregion

        /// <summary>
        /// 更新正方体的12条边
        /// </summary>
        public void UpdateLines()
        {
            // Lines are added three per corner: index i*3 is the vertical edge from top i to
            // bottom i, i*3+1 the top edge from i to j, and i*3+2 the bottom edge from i to j.
            // Names carry the same number, so line4 runs from top corner 1 to top corner 2, and
            // IntervalLines mirror this order exactly.
            if (Lines.Count == 0)
            {
                for (int i = 0; i < 4; i++)
                {
                    int j = i == 3 ? 0 : i + 1;
                    Lines.Add(GetLine(Peaks[0, i], Peaks[1, i], LineRadius, $"line{i * 3}"));
                    Lines.Add(GetLine(Peaks[0, i], Peaks[0, j], LineRadius, $"line{i * 3 + 1}"));
                    Lines.Add(GetLine(Peaks[1, i], Peaks[1, j], LineRadius, $"line{i * 3 + 2}"));
                    IntervalLines.Add(GetIntervalLine(Peaks[0, i], Peaks[1, i], LineRadius, interval, $"Iline{i * 3}"));
                    IntervalLines.Add(GetIntervalLine(Peaks[0, i], Peaks[0, j], LineRadius, interval, $"Iline{i * 3 + 1}"));
                    IntervalLines.Add(GetIntervalLine(Peaks[1, i], Peaks[1, j], LineRadius, interval, $"Iline{i * 3 + 2}"));
                }
            }
            else
            {
                for (int i = 0; i < 4; i++)
                {
                    int j = i == 3 ? 0 : i + 1;
                    // Updates address the same i*3 + k slots used at creation, so each visual
                    // keeps its brush and name while its ends move.
                    UpdateLine(Lines[i * 3], Peaks[0, i], Peaks[1, i]);
                    UpdateLine(Lines[i * 3 + 1], Peaks[0, i], Peaks[0, j]);
                    UpdateLine(Lines[i * 3 + 2], Peaks[1, i], Peaks[1, j]);

                    UpdateIntervalLine(IntervalLines[i * 3], Peaks[0, i], Peaks[1, i]);
                    UpdateIntervalLine(IntervalLines[i * 3 + 1], Peaks[0, i], Peaks[0, j]);
                    UpdateIntervalLine(IntervalLines[i * 3 + 2], Peaks[1, i], Peaks[1, j]);
                }
            }
        }

        /// <summary>
        /// 更新线条颜色
        /// </summary>
        /// <param name="index"></param>
        /// <param name="brush"></param>
        public void UpdateLineBrush(int index, Brush brush)
        {
            // An out-of-range index or a null brush makes the call do nothing.
            if (index < 0 || index >= Lines.Count)
            {
                return;
            }
            if (brush == null)
            {
                return;
            }
            LineVisual3D line = Lines[index] as LineVisual3D;
            if (line != null)
            {
                IntervalLineVisual3D intervalLine = IntervalLines[index] as IntervalLineVisual3D;
                if (intervalLine != null)
                {
                    //0~11条线，与quad组合，以构建正方体
                    line.MainBrush = line.DefaultFill = brush;
                    // The interval line gets the same colour at half opacity.
                    intervalLine.MainBrush = intervalLine.DefaultFill = BrushUtil.GetBrushInOpacity(brush, 0.5f);

                    // Each pair names a face by its CacheAnimations index (0 top, 1 bottom, 2..5
                    // page0..page3) and a slot in that face's LineBrush; the two pairs are the two
                    // faces that share the edge. For index 0, the vertical edge at corner 0, these
                    // are page0 (2) slot 0 and page3 (5) slot 2. For index 1, the top edge from
                    // corner 0 to corner 1, they are pageup (0) slot 0 and page0 (2) slot 3.
                    KeyValuePair<int, int>? pair1 = null, pair2 = null;
                    switch (index)
                    {
                        case 0:
                            pair1 = new KeyValuePair<int, int>(2, 0);
                            pair2 = new KeyValuePair<int, int>(5, 2);
                            break;

                        case 1:
                            pair1 = new KeyValuePair<int, int>(0, 0);
                            pair2 = new KeyValuePair<int, int>(2, 3);
                            break;

                        case 2:
                            pair1 = new KeyValuePair<int, int>(1, 0);
                            pair2 = new KeyValuePair<int, int>(2, 1);
                            break;
                        case 3:
                            pair1 = new KeyValuePair<int, int>(2, 2);
                            pair2 = new KeyValuePair<int, int>(3, 0);
                            break;
                        case 4:
                            pair1 = new KeyValuePair<int, int>(0, 1);
                            pair2 = new KeyValuePair<int, int>(3, 3);
                            break;
                        case 5:
                            pair1 = new KeyValuePair<int, int>(1, 1);
                            pair2 = new KeyValuePair<int, int>(3, 1);
                            break;
                        case 6:
                            pair1 = new KeyValuePair<int, int>(3, 2);
                            pair2 = new KeyValuePair<int, int>(4, 0);
                            break;
                        case 7:
                            pair1 = new KeyValuePair<int, int>(0, 2);
                            pair2 = new KeyValuePair<int, int>(4, 3);
                            break;
                        case 8:
                            pair1 = new KeyValuePair<int, int>(1, 2);
                            pair2 = new KeyValuePair<int, int>(4, 1);
                            break;
                        case 9:
                            pair1 = new KeyValuePair<int, int>(4, 2);
                            pair2 = new KeyValuePair<int, int>(5, 0);
                            break;
                        case 10:
                            pair1 = new KeyValuePair<int, int>(0, 3);
                            pair2 = new KeyValuePair<int, int>(5, 3);
                            break;
                        case 11:
                            pair1 = new KeyValuePair<int, int>(1, 3);
                            pair2 = new KeyValuePair<int, int>(5, 1);
                            break;
                    }
                    // With twelve lines, every index that passes the range check hits a case, and
                    // each case sets both pairs.
                    if (pair1 != null)
                    {
                        UpdateLineBrush(pair1.Value, brush);
                        UpdateLineBrush(pair2.Value, brush);
                    }
                }
            }
        }
        #region 重写 ViewModelBase
        /// <summary>
        /// Peaks is rebuilt before lines and faces read it; since those visuals already exist,
        /// UpdateLines and UpdatePages only move them.
        /// </summary>
        protected override void OnHeightChanged()
        {
            UpdatePeaks();
            UpdateScale();
            UpdateLines();
            UpdatePages();
        }

        public override void UpdateGeometryVisiblity()
        {
            // In the expanded state the visibility pass is skipped.
            if (IsExpand)
            {
                return;
            }
            //默认正方体中心点在原点
            Point3D cameraPos = Viewport3DUtil.GetCameraPosition(this.IGeometry.MainViewport);
            // Finds the corner farthest from the camera. Because the test is a strict >, the first
            // such corner in row-major order, top row first, wins a tie.
            double maxLength = 0;
            Point3D maxPoint = new Point3D();
            foreach (var item in Peaks)
            {
                Vector3D length = cameraPos - item;
                if (length.Length > maxLength)
                {
                    maxLength = length.Length;
                    maxPoint = item;
                }
            }
            for (int i = 0; i < Lines.Count; i++)
            {
                var line = Lines[i] as LineVisual3D;
                // Endpoints are matched coordinate by coordinate through EqualDouble rather than
                // with ==.
                bool isBack = EqualDouble(maxPoint.X, line.Point1.X) && EqualDouble(maxPoint.Y, line.Point1.Y) && EqualDouble(maxPoint.Z, line.Point1.Z)
                    || EqualDouble(maxPoint.X, line.Point2.X) && EqualDouble(maxPoint.Y, line.Point2.Y) && EqualDouble(maxPoint.Z, line.Point2.Z);
                line.Visibility = isBack ? Visibility.Collapsed : Visibility.Visible;
                (IntervalLines[i] as UIElement3D).Visibility = isBack ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        protected override void UpdateMode()
        {
            base.UpdateMode();
            // Outside Fill and Copy modes, lines, interval lines and faces are all set visible,
            // which overrides any hiding done by UpdateGeometryVisiblity; in those two modes the
            // current visibility is kept.
            if (GeometryMode.Fill != Mode && GeometryMode.Copy != Mode)
            {
                Visual3DUtil.UpdateVisible(Lines, Visibility.Visible);
                Visual3DUtil.UpdateVisible(IntervalLines, Visibility.Visible);
                Visual3DUtil.UpdateVisible(Animations, Visibility.Visible);
            }
            // Face interiors show only in Fill mode.
            foreach (QuadVisual3D quad in Animations)
            {
                if (quad != null)
                {
                    quad.InnerVisibility = Mode == GeometryMode.Fill;
                }
            }
        }
        /// <summary>
        /// Unlike OnHeightChanged, Peaks is not rebuilt here, so lines and faces are refreshed from
        /// the current corners and LineRadius.
        /// </summary>
        protected override void UpdateGeometry()
        {
            UpdateLines();
            UpdatePages();
            UpdateScale();
        }

        protected override void UndoRedoFill(Brush brush, string name)
        {
            // Names are matched by prefix, and "Iline" names do not start with lowercase "line",
            // so they reach the second branch.
            if (name.StartsWith("line"))
            {
                foreach (var item in Lines)
                {
                    if ((item as BaseVisual3D).Name.Equals(name))
                    {
                        // Line names equal their indices, so this takes the same recolouring path
                        // as a user fill, face borders included.
                        UpdateLineBrush(Lines.IndexOf(item), brush);
                        break;
                    }
                }
            }
            else if (name.StartsWith("Iline"))
            {
                foreach (var item in IntervalLines)
                {
                    if ((item as BaseVisual3D).Name.Equals(name))
                    {
                        // The interval line's index is passed to UpdateLineBrush, which indexes
                        // Lines, so the solid edge at that position and its face borders are
                        // recoloured as well.
                        UpdateLineBrush(IntervalLines.IndexOf(item), brush);
                        break;
                    }
                }
            }
            else if (name.StartsWith("page"))
            {
                // With no break, every cached face with this name gets the brush; only its fill
                // changes, not its border slots.
                foreach (var item in CacheAnimations)
                {
                    BaseVisual3D base3D = item as BaseVisual3D;
                    if (base3D.Name.Equals(name))
                    {
                        base3D.MainBrush = brush;
                        base3D.DefaultFill = brush;
                    }
                }
            }
        }
        #endregion


        #region 功能函数
        private void UpdateLine(Visual3D visual, Point3D point1, Point3D point2)
        {
            LineVisual3D line = visual as LineVisual3D;
            if (line != null)
            {
                line.Point1 = point1;
                line.Point2 = point2;
                line.Radius = LineRadius;
            }
        }
        private void UpdateIntervalLine(Visual3D visual, Point3D point1, Point3D point2)
        {
            IntervalLineVisual3D line = visual as IntervalLineVisual3D;
            if (line != null)
            {
                line.Point1 = point1;
                line.Point2 = point2;
                line.Radius = LineRadius;
            }
        }
        //根据参数，修改正方体中间8条边的颜色
        private void UpdateLineBrush(KeyValuePair<int, int> pair, Brush brush)
        {
            // pair.Key indexes CacheAnimations, whose order is fixed by UpdatePages; entries that
            // are not quads are skipped.
            QuadVisual3D quad = CacheAnimations[pair.Key] as QuadVisual3D;
            if (quad != null)
            {
                quad.LineBrush[pair.Value] = brush;
            }
        }

        /// <summary>
        /// 更新正方体的8个顶点
        /// </summary>
        private void UpdatePeaks()
        {
            // XHeight, YHeight and ZHeight act as half-extents. Row 0 holds the corners at +y and
            // row 1 the same corners at −y, in the order (+x,+z), (+x,−z), (−x,−z), (−x,+z), so
            // consecutive columns are adjacent.
            double x = XHeight, y = YHeight, z = ZHeight;
            Peaks = new Point3D[2, 4]
            {
                {new Point3D(x,y,z), new Point3D(x, y, -z), new Point3D(-x, y, -z), new Point3D(-x, y, z)},
                {new Point3D(x,-y,z), new Point3D(x, -y, -z), new Point3D(-x, -y, -z), new Point3D(-x, -y, z)},
            };
        }


        private bool EqualDouble(double value1, double value2)
        {
            // Convert.ToDecimal keeps at most 15 significant digits, so doubles that differ only
            // beyond that compare equal; NaN, infinity or magnitudes outside decimal's range make
            // it throw OverflowException.
            return Convert.ToDecimal(value1).Equals(Convert.ToDecimal(value2));
        }
        #endregion
        #endregion
    }
}
