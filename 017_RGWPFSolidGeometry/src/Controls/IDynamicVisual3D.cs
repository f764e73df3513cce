/*
 * Base class for rotating 3D figures: it holds the shared display settings as dependency
 * properties and owns a model group of two parts, LineBands for edge tubes and MainBands for
 * faces. Subclasses supply UpdateGeometry. Changing Duration calls it with animation set, while
 * brush changes go through BrushChanged, which refreshes both materials and then rebuilds the
 * geometry. IsGeometryUpdate records whether the last rebuild came from GeometryChanged rather
 * than BrushChanged.
 */
using RG.WPF.SolidGeometry.Controls;
using RG.WPF.SolidGeometry.Model;
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 动态三维图的基类
    /// </summary>
    public abstract class IDynamicVisual3D : BaseVisual3D
    {
        public static readonly DependencyProperty ShowBorderProperty =
            DependencyPropertyEx.Register<bool, IDynamicVisual3D>(nameof(ShowBorder), false,
            OnGeometryDataChanged);

        public bool ShowBorder
        {
            get { return (bool)GetValue(ShowBorderProperty); }
            set { SetValue(ShowBorderProperty, value); }
        }

        public static readonly DependencyProperty LineBrushProperty = DependencyPropertyEx.Register<Brush, IDynamicVisual3D>(nameof(LineBrush), Brushes.Black, OnBrushChanged);

        public Brush LineBrush
        {
            get { return GetValue(LineBrushProperty) as Brush; }
            set { SetValue(LineBrushProperty, value); }
        }
        public static readonly DependencyProperty ShowInnerProperty = DependencyPropertyEx.Register<bool, IDynamicVisual3D>(nameof(ShowInner), false, OnGeometryDataChanged);

        public bool ShowInner
        {
            get { return (bool)GetValue(ShowInnerProperty); }
            set { SetValue(ShowInnerProperty, value); }
        }
        public static readonly DependencyProperty YHeightProperty = DependencyPropertyEx.Register<double, IDynamicVisual3D>(nameof(YHeight), 1.0, OnGeometryDataChanged);

        public double YHeight
        {
            get { return (double)GetValue(YHeightProperty); }
            set { SetValue(YHeightProperty, value); }
        }
        public static readonly DependencyProperty RadiusProperty =
             DependencyPropertyEx.Register<double, IDynamicVisual3D>(nameof(Radius), 1.0, OnGeometryDataChanged);
        public double Radius
        {
            get { return (double)GetValue(RadiusProperty); }
            set { SetValue(RadiusProperty, value); }
        }
        /// <summary>
        /// Unlike the other geometry settings, Duration skips OnGeometryDataChanged and rebuilds
        /// directly with animation set, as CircleDynamic2Visual3D does for Angle.
        /// </summary>
        public static readonly DependencyProperty DurationProperty =
             DependencyPropertyEx.Register<double, IDynamicVisual3D>(nameof(Duration), 0.0,
             (s, e) =>
             {
                 s.UpdateGeometry(true);
             });
        public double Duration
        {
            get { return (double)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }
        public BaseGeometryViewModel ViewModel { get; set; }
        public bool IsGeometryUpdate { get; set; }
        /// <summary>
        /// The field initializer creates this model, so it already exists when the constructor adds
        /// it to the group.
        /// </summary>
        protected readonly GeometryModel3D LineBands = new GeometryModel3D();
        public IDynamicVisual3D()
        {
            // BrushChanged runs here, before any subclass constructor body, so it already calls
            // the subclass's UpdateGeometry.
            DefaultFill = MainBrush = BrushUtil.DefaultBrush;
            BrushChanged();
            Model3DGroup group = new Model3DGroup();
            group.Children.Add(LineBands);
            group.Children.Add(MainBands);
            Visual3DModel = group;
        }
        /// <summary>
        /// Tube width for edge lines is 0.02 divided by the view model's Scale: Scale 2 gives 0.01,
        /// and with no view model the width stays 0.02.
        /// </summary>
        public double Diameter
        {
            get
            {
                return 0.02 / (ViewModel == null ? 1 : ViewModel.Scale);
            }
        }
        public override void BrushChanged()
        {
            MainBands.Material = MaterialHelper.CreateMaterial(MainBrush, null, null, 1, 0);
            // The same material is used on the back faces, so surfaces stay coloured when seen
            // from behind.
            MainBands.BackMaterial = MainBands.Material;
            LineBands.Material = MaterialHelper.CreateMaterial(LineBrush, null, null, 1, 0);
            LineBands.BackMaterial = LineBands.Material;
            GeometryChanged();
            // GeometryChanged sets IsGeometryUpdate to true, so this reset must come after it; a
            // rebuild driven by a brush change therefore leaves the flag false.
            IsGeometryUpdate = false;
        }
        public override void GeometryChanged()
        {
            UpdateGeometry();
            IsGeometryUpdate = true;
        }

        protected abstract void UpdateGeometry(bool animation = false);

    }
}
