/*
 * Wraps a Pie geometry in a whiteboard card that can only be built from saved info at a location.
 * CircleCard.SwitchToPie builds one this way from a circle's save info.
 */
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using System.Windows;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 扇形工具的卡片类
    /// <para>此类集成自<see cref="RG.WPF.PlainGeometry.Controls.BasePlainGeometry"/>,提供实现扇形所需的逻辑</para>
    /// </summary>
    public class PieCard:BasePlainGeometryCard
    {
        public PieCard( BasePlainSaveInfo info, WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location) : base(new Pie(), info, owner, parameter, location)
        { }
    }
}
