/*
 * Presents a small picker for a cube, cylinder or cone. Choosing one fades this window out and
 * opens a GeometryWindow of that type. The GeometryWindow reports back through InsertAction or
 * CancelAction, which were passed into the constructor. The presentation handle given to the
 * constructor becomes that window's owner.
 */
using Com.Zenvelin.Utils;
using RG.WPF.SolidGeometry;
using RG.WPF.SolidGeometry.Constans;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Animation;

namespace Com.Zenvelin.MateAddin.Windows
{
    public partial class SolidGeometry : Window
    {
        Storyboard closeStory;
        Storyboard showStory;
        Action<string, string> InsertAction;
        Action CancelAction;
        IntPtr ParentOwner;
        public SolidGeometry(IntPtr presentationHandle,Action cancelAction=null, Action<string, string> insertAction = null)
        {
            InitializeComponent();
            // Design width 280 is multiplied by the DPI factor, e.g. 420 at a factor of 1.5.
            this.viewbox.Width = 280 * DpiUtil.ScalSize.Width;
            this.MouseLeftButtonDown += SolidGeometry_MouseLeftButtonDown;
            // The 0.3-second fade-out is built once and closes the window when it completes.
            closeStory = new Storyboard();
            DoubleAnimation doubleAnimation2 = new DoubleAnimation(1, 0, TimeSpan.FromSeconds(0.3));

            closeStory.Children.Add(doubleAnimation2);

            Storyboard.SetTarget(doubleAnimation2, this);

            Storyboard.SetTargetProperty(doubleAnimation2, new PropertyPath(Window.OpacityProperty));

            this.CancelAction = cancelAction;
            this.InsertAction = insertAction;
            this.ParentOwner = presentationHandle;
            closeStory.Completed += (sender, e) =>
            {
                Close();
            };
        }

        public void Show()
        {
            // Opacity is set to 0 before showing, and Top is read after showing, so the window
            // slides down 20 units to its shown position while fading in, e.g. from 180 to 200.
            this.Opacity = 0;
            base.Show();
            double top = this.Top;
            Storyboard showStory = new Storyboard();
            DoubleAnimation doubleAnimation = new DoubleAnimation(top - 20, top, TimeSpan.FromSeconds(0.3));
            DoubleAnimation doubleAnimation2 = new DoubleAnimation(0, 1, TimeSpan.FromSeconds(0.3));
            showStory.Children.Add(doubleAnimation);
            showStory.Children.Add(doubleAnimation2);
            Storyboard.SetTarget(doubleAnimation, this);
            Storyboard.SetTarget(doubleAnimation2, this);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(Window.TopProperty));
            Storyboard.SetTargetProperty(doubleAnimation2, new PropertyPath(Window.OpacityProperty));
            showStory.Begin(this, true);

        }
        private void SolidGeometry_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            this.DragMove();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            closeStory.Begin(this, true);
        }

        private void btnCube_Click(object sender, RoutedEventArgs e)
        {
            // The fade-out and the new GeometryWindow start together; this picker closes 0.3
            // seconds later, while the new window stays open.
            closeStory.Begin(this, true);
            ShowGeometryWindow("", GeometryType.Cube);
        }

        private void btnCylinder_Click(object sender, RoutedEventArgs e)
        {
            closeStory.Begin(this, true);
            ShowGeometryWindow("", GeometryType.Cylinder);
        }

        private void btnCone_Click(object sender, RoutedEventArgs e)
        {
            closeStory.Begin(this, true);
            ShowGeometryWindow("", GeometryType.Cone);
        }
        private void ShowGeometryWindow(string data, GeometryType type)
        {
            GeometryWindow _geometryWindow = new GeometryWindow(data, type);
            // Each GeometryWindow gets its own handlers, which close that window after passing its
            // result on.
            _geometryWindow.InsertClick += new InsertInfoEventHandler((object sender, InsertInfoEventArgs e) =>
            {

                // An empty Info is ignored and leaves the geometry window open.
                if (string.IsNullOrEmpty(e.Info)) return;
                // Info must be a JSON object with a Path key; a missing key throws from the
                // dictionary lookup.
                var dic = Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, object>>(e.Info);
                //新增插入内容
                InsertAction?.Invoke(e.Info, dic["Path"].ToString());
                _geometryWindow.Close();
            });
            _geometryWindow.CloseClick += new RoutedEventHandler((object sender, RoutedEventArgs e) =>
            {
                // Closing the geometry window reports a cancel to the caller.
                this.CancelAction?.Invoke();
                _geometryWindow.Close();
            });
            _geometryWindow.ShowInTaskbar = false;
            // Topmost is on only while the window first appears. It is cleared after
            // WindowUtil.SetOwnerHandle receives ParentOwner, so the window opens in front and
            // afterwards stays with the presentation window instead of above every other window.
            _geometryWindow.Topmost = true;
            _geometryWindow.Show();
            var handel = new System.Windows.Interop.WindowInteropHelper(_geometryWindow).Handle;
            WindowUtil.SetOwnerHandle(_geometryWindow, ParentOwner);
            _geometryWindow.Topmost = false;
        }
    }
}
