/*
 * Wraps an Ellipse geometry in a whiteboard card. It is built either from saved info at a location
 * or from four hot points with a brush.
 */
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// Ellipse工具的卡片类
    /// <para>此类集成自<see cref="RG.WPF.PlainGeometry.Controls.BasePlainGeometry"/>,提供实现椭圆所需的逻辑</para>
    /// </summary>
    public class EllipseCard:BasePlainGeometryCard
    {
        public EllipseCard( BasePlainSaveInfo info, WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location) : base(new Ellipse(), info, owner, parameter, location)
        { }

        /// <summary>
        /// hotPoints needs at least four entries; indices 0 to 3 are read, extra points are
        /// ignored, and a shorter list throws ArgumentOutOfRangeException.
        /// </summary>
        public EllipseCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new Ellipse(hotPoints[0],hotPoints[1],hotPoints[2],hotPoints[3]), owner, parameter, location, brush)
        {
        }

    }
}
