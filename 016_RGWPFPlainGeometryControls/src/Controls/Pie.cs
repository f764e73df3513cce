using RG.WPF.PlainGeometry.Model;
using System.Windows;

namespace RG.WPF.PlainGeometry.Controls
{
    /// <summary>
    /// A sector: its points are the centre, then the two ends of its arc (clockwise).
    /// </summary>
    public class Pie : PlainArcGeometry
    {
        static Pie()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Pie), new FrameworkPropertyMetadata(typeof(Pie)));
        }

        public Pie()
        {
            Type = PlainGeometryType.Pie;
        }

        protected override Point LocalCenter
        {
            get { return Points != null && Points.Count > 0 ? Points[0] : base.LocalCenter; }
        }
    }
}
