// Stands in for HelixToolkit.Wpf (HelixViewport3D, CameraController), written from the callers in
// 017_RGWPFSolidGeometry: BaseViewport3D.xaml(.cs), Viewport3dUtil.cs and the Cube/Cone/Cylinder views.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;

[assembly: XmlnsDefinition("http://helix-toolkit.org/wpf", "HelixToolkit.Wpf")]

namespace HelixToolkit.Wpf
{
    /// <summary>
    /// A Viewport3D inside a CameraController, lit by a grey ambient light and a headlight that
    /// follows the camera. XAML content goes to Items, the Viewport3D's children.
    /// </summary>
    [ContentProperty("Items")]
    public class HelixViewport3D : Decorator
    {
        private const double DefaultSize = 300;

        private readonly DirectionalLight headlight = new DirectionalLight(Color.FromRgb(0x99, 0x99, 0x99), new Vector3D(0, 0, -1));

        public HelixViewport3D()
        {
            Viewport = new Viewport3D();
            CameraController = new CameraController(Viewport);
            Child = CameraController;
            var lights = new Model3DGroup();
            lights.Children.Add(new AmbientLight(Color.FromRgb(0x80, 0x80, 0x80)));
            lights.Children.Add(headlight);
            Viewport.Children.Add(new ModelVisual3D { Content = lights });
        }

        /// <summary>
        /// Raised when the camera is replaced or any of its properties (position, directions,
        /// width) changes.
        /// </summary>
        public event RoutedEventHandler CameraChanged;

        public Viewport3D Viewport { get; }

        public CameraController CameraController { get; }

        public Visual3DCollection Items => Viewport.Children;

        public Camera Camera
        {
            get => Viewport.Camera;
            set
            {
                if (Viewport.Camera != null && !Viewport.Camera.IsFrozen)
                {
                    Viewport.Camera.Changed -= OnCameraChanged;
                }
                Viewport.Camera = value;
                if (value != null && !value.IsFrozen)
                {
                    value.Changed += OnCameraChanged;
                }
                OnCameraChanged(value, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Unsized and unconstrained (017 puts the view in a Viewbox and sizes it only once it has
        /// been laid out), the view takes DefaultSize instead of nothing.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var size = base.MeasureOverride(constraint);
            return new Size(double.IsInfinity(constraint.Width) && size.Width == 0 ? DefaultSize : size.Width,
                double.IsInfinity(constraint.Height) && size.Height == 0 ? DefaultSize : size.Height);
        }

        private void OnCameraChanged(object sender, EventArgs e)
        {
            if (Viewport.Camera is ProjectionCamera camera)
            {
                headlight.Direction = camera.LookDirection;
            }
            CameraChanged?.Invoke(this, new RoutedEventArgs());
        }
    }

    /// <summary>
    /// The input surface of a HelixViewport3D: a transparent Grid whose one child is the
    /// Viewport3D, so it receives the mouse and stylus events over the whole view as well as
    /// those bubbling up from the 3D elements (017 hangs its RotateHandler on MouseMove).
    /// </summary>
    public class CameraController : Grid
    {
        public CameraController(Viewport3D viewport)
        {
            Background = Brushes.Transparent;
            Children.Add(viewport);
        }
    }
}
