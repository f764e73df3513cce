/*
 * Wraps a Circle geometry in a whiteboard card that can be built three ways: from the page scale
 * width, from saved info at a location, or from hot points with a brush. SwitchToPie replaces this
 * card, in both the page's shape list and the canvas children, with a PieCard made from the same
 * saved geometry.
 */
using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// Circle工具的卡片类
    /// <para>此类集成自<see cref="RG.WPF.PlainGeometry.Controls.BasePlainGeometry"/>,提供实现圆所需的逻辑</para>
    /// </summary>
    public class CircleCard:BasePlainGeometryCard
    {
        /// <summary>
        /// The page scale's width is the only argument given to the new Circle.
        /// </summary>
        public CircleCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter) : base(new Circle(parameter.Scal.Width), owner, parameter)
        {
        }

        public CircleCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location) : base(new Circle(1), info, owner, parameter, location)
        { }

        public CircleCard(WhiteBoardCanvas owner, Com.Zenvelin.MateFiles.Pages.PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new Circle(hotPoints), owner, parameter, location, brush)
        {
        }

        public void SwitchToPie()
        {
            // The pie gets the circle's save info and Location, so it starts where the circle
            // sits.
            PieCard card = new PieCard(geometry.GetSaveInfo(), Owner, PagePara, Location);
            // Both indices are read before removal; once this card is removed, IndexOf gives -1
            // and the inserts below would throw.
            int number = Owner.CurPage.IndexOf(this);
            int zIndex = Owner.Children.IndexOf(this);
            Owner.CurPage.RemoveShape(this);
            Owner.Children.Remove(this);
            Owner.CurPage.InsertShape(card, number);
            // Inserting at the old Children index keeps the shape's drawing order among its
            // siblings.
            Owner.Children.Insert(zIndex, card);
            Owner.SelectAtom = card;
        }
    }
}
