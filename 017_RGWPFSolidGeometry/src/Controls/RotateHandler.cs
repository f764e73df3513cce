using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Utils;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// Turns a solid by dragging over its rotation sphere: once Execute is called, each move over
    /// the camera controller turns the solid's camera about the origin, a horizontal drag about
    /// the camera's up direction and a vertical one about its right, half a degree per pixel.
    /// The first DeltaCount moves only take the starting point. With StylusId set, only that pen
    /// turns it; a mouse turn ends when the button is released.
    /// </summary>
    public class RotateHandler
    {
        private const double DegreesPerPixel = 0.5;
        private readonly CameraController controller;
        private readonly bool changeLookAt;
        private BaseViewport3D owner;

        /// <param name="changeLookAt">True turns the camera where it stands (its look direction
        /// changes); false turns it round the solid.</param>
        public RotateHandler(CameraController controller, bool changeLookAt)
        {
            this.controller = controller;
            this.changeLookAt = changeLookAt;
        }

        /// <summary>
        /// Moves still to skip before turning.
        /// </summary>
        public int DeltaCount { get; set; }

        public Point LastPoint { get; set; } = new Point(double.NaN, double.NaN);

        /// <summary>
        /// The pen that turns the solid; -1 for none (mouse).
        /// </summary>
        public int StylusId { get; set; } = -1;

        public void Execute()
        {
            controller.MouseMove -= OnMouseMove;
            controller.MouseMove += OnMouseMove;
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                if (StylusId != -1 && e.StylusDevice.Id != StylusId)
                {
                    return;
                }
            }
            else if (e.LeftButton != MouseButtonState.Pressed)
            {
                controller.MouseMove -= OnMouseMove;
                return;
            }
            Point point = e.GetPosition(controller);
            if (DeltaCount > 0 || double.IsNaN(LastPoint.X))
            {
                DeltaCount = DeltaCount > 0 ? DeltaCount - 1 : 0;
                LastPoint = point;
                return;
            }
            Vector delta = point - LastPoint;
            LastPoint = point;
            if (delta.X == 0 && delta.Y == 0)
            {
                return;
            }
            owner = owner ?? Com.Zenvelin.Utils.TreeHelper.TryFindParent<BaseViewport3D>(controller);
            if (owner == null || !owner.MainViewport.TryGetOrthographicCamera(out OrthographicCamera camera))
            {
                return;
            }
            Vector3D up = camera.UpDirection;
            Vector3D right = Vector3D.CrossProduct(camera.LookDirection, up);
            if (changeLookAt)
            {
                Point3D position = camera.Position;
                CameraUtil.RotateTurntable(camera, -delta.X * DegreesPerPixel, up);
                CameraUtil.RotateTurntable(camera, -delta.Y * DegreesPerPixel, right);
                camera.Position = position;
                owner.ResetViewportState();
                owner.ViewModel.UpdateGeometryVisiblity();
            }
            else
            {
                owner.ViewModel.RotateAction?.Invoke(-delta.X * DegreesPerPixel, up);
                owner.ViewModel.RotateAction?.Invoke(-delta.Y * DegreesPerPixel, right);
            }
        }
    }
}
