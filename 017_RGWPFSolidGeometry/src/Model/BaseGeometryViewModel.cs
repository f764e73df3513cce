using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Controls;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Model
{
    /// <summary>
    /// The data of a solid's view: its half sizes along X, Y and Z (1 each to start), its faces
    /// (CacheAnimations in a fixed order, Animations in drawing order, coloured ones first), the
    /// mode and fill brush, the unfold progress (Duration, 0 folded to 1 unfolded) and the view's
    /// scale. Subclasses build and update the 3D parts.
    /// </summary>
    public abstract class BaseGeometryViewModel : INotifyPropertyChanged
    {
        private static readonly Color[] FillColors =
        {
            Colors.Red, Colors.Orange, Colors.Yellow, Colors.Blue, Colors.Purple, Colors.Green, Colors.DeepSkyBlue, Colors.Pink
        };

        private static readonly Random random = new Random();

        private double xHeight = 1;
        private double yHeight = 1;
        private double zHeight = 1;
        private double scale = 1;
        private double duration;
        private double rotate;
        private GeometryMode mode = GeometryMode.Default;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<Visual3D> Animations { get; } = new ObservableCollection<Visual3D>();

        public ObservableCollection<Visual3D> CacheAnimations { get; } = new ObservableCollection<Visual3D>();

        public IBaseGeometry IGeometry { get; set; }

        public Brush FillBrush { get; set; }

        public FillType FillType { get; set; } = FillType.None;

        public bool InRotating { get; set; }

        public bool InSphereRotate { get; set; }

        public Action<Brush, Brush> LineColorChangeAction { get; set; }

        public Action<Brush, Brush> PageColorChangeAction { get; set; }

        public Action OnCaptured { get; set; }

        public Action<bool> OnReleased { get; set; }

        /// <summary>
        /// Turns the view by an angle (degrees) about an axis.
        /// </summary>
        public Action<double, Vector3D> RotateAction { get; set; }

        /// <summary>
        /// Called after the sizes change.
        /// </summary>
        public Action SizeChangeAction { get; set; }

        public GeometryMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                UpdateMode();
                OnPropertyChanged(nameof(Mode));
            }
        }

        /// <summary>
        /// Unfold progress, from 0 (folded) to 1 (unfolded).
        /// </summary>
        public double Duration
        {
            get { return duration; }
            set
            {
                duration = value;
                OnDurationChanged();
            }
        }

        /// <summary>
        /// Whether the solid is (partly) unfolded.
        /// </summary>
        public bool IsExpand
        {
            get { return Duration > 0; }
        }

        /// <summary>
        /// The view's zoom (its page's and the card's); edges keep the same width on the screen.
        /// </summary>
        public double Scale
        {
            get { return scale; }
            set
            {
                if (value <= 0 || scale == value)
                {
                    return;
                }
                scale = value;
                UpdateGeometry();
                OnPropertyChanged(nameof(Scale));
            }
        }

        /// <summary>
        /// The turn (degrees) of the card the view sits on.
        /// </summary>
        public double Rotate
        {
            get { return rotate; }
            set
            {
                rotate = value;
                UpdateRotation();
            }
        }

        public double XHeight
        {
            get { return xHeight; }
            set { SetHeight(value, yHeight, zHeight); }
        }

        public double YHeight
        {
            get { return yHeight; }
            set { SetHeight(xHeight, value, zHeight); }
        }

        public double ZHeight
        {
            get { return zHeight; }
            set { SetHeight(xHeight, yHeight, value); }
        }

        /// <summary>
        /// The three half sizes.
        /// </summary>
        public Vector3D Vector
        {
            get { return new Vector3D(xHeight, yHeight, zHeight); }
            set { SetHeight(value.X, value.Y, value.Z); }
        }

        /// <summary>
        /// The sizes as the size boxes show them (hundredths).
        /// </summary>
        public Point3D Size3D
        {
            get { return new Point3D(xHeight * 100, yHeight * 100, zHeight * 100); }
        }

        /// <summary>
        /// The edges' radius: the same on the screen at any scale.
        /// </summary>
        protected double LineRadius
        {
            get { return 0.01 / scale; }
        }

        public void SetHeight(double x, double y, double z)
        {
            if (x <= 0 || y <= 0 || z <= 0 || (x == xHeight && y == yHeight && z == zHeight))
            {
                return;
            }
            xHeight = x;
            yHeight = y;
            zHeight = z;
            OnHeightChanged();
            SizeChangeAction?.Invoke();
            OnPropertyChanged(nameof(Vector));
        }

        public void ResetHeight()
        {
            SetHeight(1, 1, 1);
        }

        /// <summary>
        /// Gives every face a colour of its own, picked at random.
        /// </summary>
        public void RandomFill()
        {
            Color[] colors = FillColors.OrderBy(c => random.Next()).ToArray();
            int i = 0;
            foreach (BaseVisual3D face in CacheAnimations.OfType<BaseVisual3D>())
            {
                face.MainBrush = face.DefaultFill = new SolidColorBrush(colors[i++ % colors.Length]);
                Animations.Remove(face);
                Animations.Insert(0, face);
            }
        }

        /// <summary>
        /// Hides the parts the solid itself hides from the camera (drawn dashed instead).
        /// </summary>
        public abstract void UpdateGeometryVisiblity();

        /// <summary>
        /// Paints the named part (an undone or redone fill).
        /// </summary>
        internal void FillPart(Brush brush, string name)
        {
            UndoRedoFill(brush, name);
        }

        protected abstract void OnHeightChanged();

        protected abstract void UpdateGeometry();

        protected abstract void UndoRedoFill(Brush brush, string name);

        /// <summary>
        /// Fill and Copy keep the parts the camera cannot see hidden.
        /// </summary>
        protected virtual void UpdateMode()
        {
            if (IGeometry != null && (Mode == GeometryMode.Fill || Mode == GeometryMode.Copy))
            {
                UpdateGeometryVisiblity();
            }
        }

        /// <summary>
        /// Redraws the faces whose outline width follows the scale.
        /// </summary>
        protected void UpdateScale()
        {
            foreach (IDynamicVisual3D face in CacheAnimations.OfType<IDynamicVisual3D>())
            {
                face.GeometryChanged();
            }
        }

        protected void UpdateRotation()
        {
            OnPropertyChanged(nameof(Rotate));
        }

        protected virtual void OnDurationChanged()
        {
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
