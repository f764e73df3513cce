/*
 * Wraps a Rectangle geometry in a whiteboard card. It can be built from the page scale width, from
 * saved info at a location, or from four hot points with a brush.
 */
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// Rectangle工具的卡片类
    /// <para>此类集成自<see cref="RG.WPF.PlainGeometry.Controls.BasePlainGeometry"/>,提供实现矩形所需的逻辑</para>
    /// </summary>
    public class RectangleCard:BasePlainGeometryCard
    {
        /// <summary>
        /// The page scale's width is the only argument given to the new Rectangle.
        /// </summary>
        public RectangleCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter) : base(new Rectangle(parameter.Scal.Width), owner, parameter)
        {
        }

        public RectangleCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location) : base(new Rectangle(1), info, owner, parameter, location)
        { }

        /// <summary>
        /// hotPoints needs at least four entries; indices 0 to 3 are used in list order, and a
        /// shorter list throws ArgumentOutOfRangeException.
        /// </summary>
        public RectangleCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new Rectangle(hotPoints[0],hotPoints[1],hotPoints[2],hotPoints[3]), owner, parameter, location, brush)
        {
        }

    }
}
