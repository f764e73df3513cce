using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using RG.WPF.PlainGeometry.Controls;

namespace RG.WPF.PlainGeometry.Model
{
    /// <summary>
    /// A shape's data as its points, angles and the shapes snapping to it use it. Local means
    /// the shape's coordinates, world its container's.
    /// </summary>
    public interface IPlainGeometryDataTool
    {
        PlainGeometryType Type { get; }

        Canvas Canvas { get; }

        Grid Grid { get; }

        int Index { get; }

        /// <summary>
        /// World positions of the shape's points, which other shapes snap to.
        /// </summary>
        List<Point> HitPoints { get; }

        List<PlainLine> PlainLines { get; }

        bool HitArea(RectangleGeometry geometry);

        void UpdateHitPoints();

        void UpdateLineSlope();

        Point LocalToScreen(Point localPoint);

        Point LocalToWorld(Point localPoint);

        Point ScreenToLocal(Point screenPoint);

        Point ScreenToWorld(Point screenPoint);

        Point WorldToLocal(Point worldPoint);

        Point WorldToScreen(Point worldPoint);
    }
}
