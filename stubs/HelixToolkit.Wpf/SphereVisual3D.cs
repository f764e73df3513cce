// Stands in for HelixToolkit.Wpf (SphereVisual3D), written from its one caller in
// 017_RGWPFSolidGeometry: BaseViewport3D.xaml `<h:SphereVisual3D x:Name="Sphere" Visible="False" />`,
// the rotation handle found by hit testing and shown or hidden through Visible.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// The unit sphere at the origin (017 sets neither centre nor radius), faintly tinted so the
    /// solid in the viewport below stays visible through it. Visible=false removes the model, so
    /// it is neither drawn nor hit.
    /// </summary>
    public class SphereVisual3D : ModelVisual3D
    {
        public static readonly DependencyProperty VisibleProperty = DependencyPropertyEx.Register<bool, SphereVisual3D>(
            "Visible", true, (s, e) => s.Content = s.Visible ? s.model : null);

        private readonly GeometryModel3D model;

        public SphereVisual3D()
        {
            var builder = new MeshBuilder();
            builder.AddSphere(new Point3D(0, 0, 0), 1);
            var material = MaterialHelper.CreateMaterial(Color.FromArgb(0x30, 0x80, 0x80, 0x80), 1);
            model = new GeometryModel3D(builder.ToMesh(true), material) { BackMaterial = material };
            Content = model;
        }

        public bool Visible
        {
            get => (bool)GetValue(VisibleProperty);
            set => SetValue(VisibleProperty, value);
        }
    }
}
