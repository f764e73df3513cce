using RG.WPF.PlainGeometry.Controls;
using RG.WPF.PlainGeometry.Model;
using LineSegment = RG.WPF.PlainGeometry.Controls.LineSegment;
using Com.Zenvelin.MateFiles.Pages;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;


namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 线段对象
    /// </summary>
    public class LineCard : BasePlainGeometryCard
    {
        /// <summary>
        /// 新建一个白板上的线段对象
        /// </summary>
        public LineCard(WhiteBoardCanvas owner, PageParameter parameter) : base(new LineSegment(parameter.Scal.Width), owner, parameter)
        {

        }

        /// <summary>
        /// 新建一个白板上的线段对象
        /// </summary>
        public LineCard(BasePlainSaveInfo info, WhiteBoardCanvas owner, PageParameter parameter, Point location) : base(new LineSegment(1), info, owner, parameter, location)
        {

        }

        /// <summary>
        /// 新建一个白板上的线段对象
        /// </summary>
        public LineCard(WhiteBoardCanvas owner, PageParameter parameter, Point location, List<Point> hotPoints, Brush brush) : base(new LineSegment(hotPoints[0], hotPoints[1]), owner, parameter, location, brush)
        {

        }
    }
}
