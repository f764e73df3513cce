/*
 * Wraps a PlainPolygon in a whiteboard card, built either from saved info or from a vertex array
 * with a brush.
 */
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// Polygon工具的卡片类
    /// </summary>
    public class PolygonCard : BasePlainGeometryCard
    {
        public PolygonCard( BasePlainSaveInfo info, WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location) : base(new PlainPolygon(), info, owner, parameter, location)
        { }

        /// <summary>
        /// The whole array goes to PlainPolygon, so the vertex count is not fixed here, unlike the
        /// fixed-count shape cards.
        /// </summary>
        public PolygonCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location, Point[] hotPoints, Brush brush) : base(new PlainPolygon(hotPoints), owner, parameter, location, brush)
        {
        }
    }
}
