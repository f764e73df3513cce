/*
 * Wraps a Pentagon geometry in a whiteboard card. It can be built from the page scale width, from
 * saved info at a location, or from five hot points with a brush.
 */
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Controls.Geometry;
using RG.WPF.PlainGeometry.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 五边形工具的卡片类
    /// <para>此类集成自<see cref="RG.WPF.PlainGeometry.Controls.BasePlainGeometry"/>,提供实现五边形所需的逻辑</para>
    /// </summary>
    public class PentagonCard : BasePlainGeometryCard
    {
        public PentagonCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter) : base(new Pentagon(parameter.Scal.Width), owner, parameter)
        {
        }

        /// <summary>
        /// The saved info goes to the base together with a Pentagon built with 1.
        /// </summary>
        public PentagonCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location) : base(new Pentagon(1), info, owner, parameter, location)
        { }

        /// <summary>
        /// hotPoints must hold at least five points; indices 0 to 4 are read in order, and a
        /// shorter list throws ArgumentOutOfRangeException.
        /// </summary>
        public PentagonCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new Pentagon(hotPoints[0], hotPoints[1], hotPoints[2], hotPoints[3], hotPoints[4]), owner, parameter, location, brush)
        {
        }

    }
}
