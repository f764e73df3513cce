using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RG.WPF.PlainGeometry.Model
{
    /// <summary>
    /// A saved plane shape: its points (local to the shape), line colour ("#AARRGGBB") and style,
    /// rotation centre and which angles are shown.
    /// </summary>
    public class BasePlainSaveInfo
    {
        public string Id { get; set; }

        public PlainGeometryType Type { get; set; }

        public string LineBrush { get; set; }

        /// <summary>
        /// True for a dashed line.
        /// </summary>
        public bool LineStyle { get; set; }

        public Point RotateCenter { get; set; } = new Point(double.NaN, double.NaN);

        public bool IsRotatePointChanged { get; set; }

        public PointCollection Points { get; set; }

        /// <summary>
        /// One entry per vertex of a polygon, in point order.
        /// </summary>
        public List<bool> AngleVisibles { get; set; }

        public BasePlainSaveInfo Clone()
        {
            BasePlainSaveInfo clone = (BasePlainSaveInfo)MemberwiseClone();
            clone.Points = Points?.Clone();
            clone.AngleVisibles = AngleVisibles == null ? null : new List<bool>(AngleVisibles);
            return clone;
        }
    }
}
