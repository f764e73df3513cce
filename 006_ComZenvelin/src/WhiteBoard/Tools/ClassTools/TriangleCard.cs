/*
 * Wraps a Triangle geometry in a whiteboard card. It can be built from the page scale width, from
 * saved info at a location, or from three hot points with a brush.
 */
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// Triangle工具的卡片类
    /// <para>此类集成自<see cref="RG.WPF.PlainGeometry.Controls.BasePlainGeometry"/>,提供实现三角形所需的逻辑</para>
    /// </summary>
    public class TriangleCard:BasePlainGeometryCard
    {
        /// <summary>
        /// The page scale's width is the only argument given to the new Triangle.
        /// </summary>
        public TriangleCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter) : base(new Triangle(parameter.Scal.Width), owner, parameter)
        {
        }

        public TriangleCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location) : base(new Triangle(1), info, owner, parameter, location)
        { }

        /// <summary>
        /// hotPoints needs at least three entries; indices 0 to 2 are read and later ones ignored,
        /// and a shorter list throws ArgumentOutOfRangeException.
        /// </summary>
        public TriangleCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new Triangle(hotPoints[0],hotPoints[1],hotPoints[2]), owner, parameter, location, brush)
        {
        }

    }
}
