/*
 * Wraps a RightTriangle geometry in a whiteboard card. It can be built from the page scale width
 * or from saved info at a location; there is no hot-point constructor.
 */
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using System.Windows;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 直角三角形工具的卡片类
    /// <para>此类集成自<see cref="RG.WPF.PlainGeometry.Controls.BasePlainGeometry"/>,提供实现直角三角形所需的逻辑</para>
    /// </summary>
    public class RightTriangleCard:BasePlainGeometryCard
    {
        public RightTriangleCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter) : base(new RightTriangle(parameter.Scal.Width), owner, parameter)
        {
        }

        /// <summary>
        /// The saved info goes to the base together with a RightTriangle built with 1.
        /// </summary>
        public RightTriangleCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location) : base(new RightTriangle(1), info, owner, parameter, location)
        { }

    }
}
