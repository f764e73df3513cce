/*
 * Builds a ring as a chain of short cylinders, one per entry in CirclePoints, where X, Y and Z
 * give the start of a segment and W is the angle of its direction in the XZ plane. Any change to a
 * geometry property rebuilds both meshes through GeometryChanged, and brush changes go through
 * BrushChanged. A range of indices can be drawn dashed, and Type chooses which of the solid and
 * dashed segments appear. Type 3 halves the opacity of the brush. When Hotspot is on, a wider mesh
 * with a transparent material is built over the same segments.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 圆环/圆环虚线
    /// </summary>
    internal class AnnulusVisual3D : BaseVisual3D
    {
        /// <summary>
        /// 路径
        /// </summary>
        public ObservableCollection<Quaternion> CirclePoints
        {
            // Each Quaternion is read as a point (X, Y, Z) plus a direction angle W in radians.
            // Adding to or removing from the collection does not raise the change callback; only
            // assigning a new collection does.
            get => (ObservableCollection<Quaternion>)GetValue(CirclePointsProperty);
            set => SetValue(CirclePointsProperty, value);
        }

        /// <summary>
        /// 近心端占比
        /// </summary>
        public double ProximalRatio
        {
            get => (double)GetValue(ProximalRatioProperty);
            set => SetValue(ProximalRatioProperty, value);
        }

        /// <summary>
        /// 记录略虚线位置(默认)
        /// </summary>
        public int OneIndex
        {
            // Exclusive end index of the dashed range when Mode is false.
            get => (int)GetValue(OneIndexProperty);
            set => SetValue(OneIndexProperty, value);
        }

        /// <summary>
        /// 记录略虚线位置 (侧放时)
        /// </summary>
        public int TwoIndex
        {
            // Start index of the dashed range when Mode is false.
            get => (int)GetValue(TwoIndexProperty);
            set => SetValue(TwoIndexProperty, value);
        }

        /// <summary>
        /// 半径
        /// </summary>
        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        /// <summary>
        /// 虚线长度
        /// </summary>
        public double LineLength
        {
            get => (double)GetValue(LineLengthProperty);
            set => SetValue(LineLengthProperty, value);
        }

        /// <summary>
        /// 虚线状态
        /// </summary>
        public bool DottedStatus
        {
            get => (bool)GetValue(DottedStatusProperty);
            set => SetValue(DottedStatusProperty, value);
        }

        /// <summary>
        /// 模式
        /// </summary>
        public bool Mode
        {
            get => (bool)GetValue(ModeProperty);
            set => SetValue(ModeProperty, value);
        }

        /// <summary>
        /// 热点模式
        /// </summary>
        public bool Hotspot
        {
            get => (bool)GetValue(HotspotProperty);
            set => SetValue(HotspotProperty, value);
        }

        /// <summary>
        /// 类型
        /// </summary>
        /// <remarks>第三个为特殊灰的虚线</remarks>
        public int Type
        {
            get => (int)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        /// <summary>
        /// 画刷（特殊灰的虚线为半透明）
        /// </summary>
        public override Brush MainBrush
        {
            get => (Brush)GetValue(MainBrushProperty);
            set
            {
                // The opacity is applied before the value is stored, so the stored brush, and the
                // material built from it, is already half transparent.
                if (Type == 3)
                {
                    value = BrushUtil.GetBrushInOpacity(value, 0.5f);
                }

                SetValue(MainBrushProperty, value);
            }
        }

        /// <summary>
        /// Second model in the group. It receives geometry only when Hotspot is on, and its
        /// transparent material keeps it invisible while it still adds geometry to the element.
        /// </summary>
        private readonly GeometryModel3D HotspotBands = new GeometryModel3D();

        public AnnulusVisual3D()
        {
            // Builds the materials and meshes from the current property values. Both models go
            // into one group because Visual3DModel holds a single model.
            BrushChange();
            GeometryChanged();

            var group = new Model3DGroup();
            group.Children.Add(MainBands);
            group.Children.Add(HotspotBands);
            Visual3DModel = group;
        }


        /// <inheritdoc />
        public override void BrushChanged()
        {
            // The back material matches the front, so the segments look the same from inside and
            // outside the ring.
            MainBands.Material = MaterialHelper.CreateMaterial(MainBrush, null,null, 1, 0);
            MainBands.BackMaterial = MainBands.Material;
            HotspotBands.Material = MaterialHelper.CreateMaterial(Brushes.Transparent.Color,0);
            HotspotBands.BackMaterial = HotspotBands.Material;
        }

        /// <summary>
        /// 几何改变
        /// </summary>
        public override void GeometryChanged()
        {
            MeshBuilder meshBuilder = new MeshBuilder();
            MeshBuilder hotspotMeshBuilder = new MeshBuilder();

            // With no points, both meshes are rebuilt empty, which clears any previous ring.
            if (CirclePoints != null && CirclePoints.Any())
            {
                int count = CirclePoints.Count;
                
                int inde0;
                int inde1;
                
                if (Mode)
                {
                    // Example: 64 points and ProximalRatio 0.1 give 64 × 0.35 = 22.4, which is
                    // rounded to two decimals and then truncated by the cast to 22. The end is 64
                    // × 0.85 = 54.4, which gives 54, so points 22 to 53 are dashed, half the ring.
                    inde0 = (int)Math.Round(CirclePoints.Count * (ProximalRatio+ 0.25), 2);
                    //索引越界特殊处理
                    inde0 = inde0 >= count ? inde0 - count : inde0;

                    // With ProximalRatio 0.5 and 64 points, the start is 48 and the end 80 wraps
                    // to 16. The end is then below the start, so the dashed range runs past index
                    // 0.
                    inde1 = (int)Math.Round(CirclePoints.Count * (ProximalRatio + 0.75), 2);
                    inde1 = inde1 >= count ? inde1 - count : inde1;
                }
                else{
                    // Outside Mode the range is given directly: TwoIndex is its start and OneIndex
                    // its exclusive end.
                    inde0 = TwoIndex;
                    inde1 = OneIndex;
                }

                // flag counts the dashed points met so far, and mutiple sets the dash spacing.
                // (flag - 1) % 2 == 0 picks the 1st, 3rd and 5th dashed point, so every other
                // segment in the dashed range is drawn.
                int flag = 0;
                int mutiple = 2;

                for (int i = 0; i < count; i++)
                {
                    Vector3D tempPoint = new Vector3D(CirclePoints[i].X, CirclePoints[i].Y, CirclePoints[i].Z);

                    double tempLength = LineLength;
                    // A point is dashed when DottedStatus is on and its index lies in [inde0,
                    // inde1). When the end is below the start, it is dashed if it lies in [inde0,
                    // count) or [0, inde1). Equal indices give no dashed points.
                    bool isDotted = DottedStatus && ((inde1 > inde0 && i >= inde0 && i < inde1)
                                                     || (inde1 < inde0 && ((i >= inde0 && i < count) || (i >= 0 && i < inde1))));
                    if (isDotted)
                    {
                        flag += 1;
                    }

                    // Type 1 draws the solid part plus every other dashed segment, Type 2 draws
                    // only the solid part, and any other Type draws only the alternate dashed
                    // segments.
                    if (Type == 1 ? !isDotted || (flag -1) % mutiple == 0 : Type == 2 ? !isDotted: isDotted && (flag-1) % mutiple == 0)
                    {
                        // The segment runs LineLength from the point along (cos W, 0, sin W), so
                        // it lies flat in the XZ plane. The tube has 8 divisions around it.
                        Vector3D v = new Vector3D(tempLength * Math.Cos(CirclePoints[i].W), 0, tempLength * Math.Sin(CirclePoints[i].W));
                        meshBuilder.AddCylinder(tempPoint.ToPoint3D(), (tempPoint + v).ToPoint3D(), Radius, 8);
                        if (Hotspot)
                        {
                            // The hotspot tube is four times as thick and has only 4 sides.
                            hotspotMeshBuilder.AddCylinder(tempPoint.ToPoint3D(), (tempPoint + v).ToPoint3D(), Radius * 4, 4);
                        }
                    }
                    
                }

            }

            // ToMesh(true) freezes the meshes, so each rebuild replaces them instead of editing
            // them.
            MainBands.Geometry = meshBuilder.ToMesh(true);
            HotspotBands.Geometry = hotspotMeshBuilder.ToMesh(true);
        }

        /// <summary>
        /// 线条状态发生改变
        /// </summary>
        private void TypeChanged()
        {
            // Switching to Type 3 applies the half opacity to the current brush before the mesh is
            // rebuilt for the new dash pattern.
            if (Type == 3)
            {
                BrushChange();
            }

            GeometryChanged();
        }

        /// <summary>
        /// 颜色改变
        /// </summary>
        private void BrushChange()
        {
            if (Type == 3)
            {
                // SetValue is called directly instead of through the MainBrush setter, so the
                // opacity is reduced once here and not twice.
                SetValue(MainBrushProperty, BrushUtil.GetBrushInOpacity(MainBrush,0.5f));
            }
         
            BrushChanged();
        }

        /// <summary>
        /// Every geometry property except LineLength and Type rebuilds the mesh on change through
        /// OnGeometryDataChanged. Type goes through TypeChanged instead.
        /// </summary>
        public static readonly DependencyProperty CirclePointsProperty = DependencyPropertyEx.Register
            <ObservableCollection<Quaternion>, AnnulusVisual3D>("CirclePoints", new ObservableCollection<Quaternion>(), OnGeometryDataChanged);

        public static readonly DependencyProperty ProximalRatioProperty = DependencyPropertyEx.Register
            <double, AnnulusVisual3D>("ProximalRatio", 0d, OnGeometryDataChanged);

        public static readonly DependencyProperty OneIndexProperty = DependencyPropertyEx.Register
            <int, AnnulusVisual3D>("OneIndex", 0, OnGeometryDataChanged);

        public static readonly DependencyProperty TwoIndexProperty = DependencyPropertyEx.Register
            <int, AnnulusVisual3D>("TwoIndex", 0, OnGeometryDataChanged);

        public static readonly DependencyProperty RadiusProperty = DependencyPropertyEx.Register
            <double, AnnulusVisual3D>("Radius", 0.01, OnGeometryDataChanged);

        /// <summary>
        /// There is no change callback, so a new LineLength takes effect at the next rebuild that
        /// another property triggers.
        /// </summary>
        public static readonly DependencyProperty LineLengthProperty = DependencyPropertyEx.Register
            <double, AnnulusVisual3D>("LineLength", Math.PI / 16);

        public static readonly DependencyProperty DottedStatusProperty = DependencyPropertyEx.Register
            <bool, AnnulusVisual3D>("DottedStatus", true, OnGeometryDataChanged);

        public static readonly DependencyProperty ModeProperty = DependencyPropertyEx.Register
            <bool, AnnulusVisual3D>("Mode", true, OnGeometryDataChanged);

        public static readonly DependencyProperty HotspotProperty = DependencyPropertyEx.Register
            <bool, AnnulusVisual3D>("Hotspot", false, OnGeometryDataChanged);

        public static readonly DependencyProperty TypeProperty = DependencyPropertyEx.Register
            <int, AnnulusVisual3D>("Type", 1, (visual, e) => visual.TypeChanged());
    }
}
