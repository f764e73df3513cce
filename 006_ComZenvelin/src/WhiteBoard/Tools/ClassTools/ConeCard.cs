/*
 * Places a cone on the whiteboard by handing a new ConeViewport3D to BaseSolidGeometryCard. One
 * constructor rebuilds a saved cone from JSON, its save wrapper and a rectangle. The other makes a
 * blank cone for a canvas and page. Each card gets its own viewport instance.
 */
using System.Windows;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.MateFiles.Pages;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Controls;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 圆锥
    /// </summary>
    public class ConeCard : BaseSolidGeometryCard
    {
        /// <summary>
        /// 构建一个白板上的圆锥对象
        /// </summary>
        /// <param name="json">反序列化用的数据</param>
        /// <param name="saveInfo">数据包装器</param>
        /// <param name="owner">所有者</param>
        /// <param name="parameter">页面参数</param>
        /// <param name="rect">大小及位置</param>
        public ConeCard(string json,ISaveInfo saveInfo, WhiteBoardCanvas owner, PageParameter parameter, Rect rect)
            : base(new ConeViewport3D(), owner, parameter, json, saveInfo, rect)
        {

        }

        /// <summary>
        /// 构建一个白板上的圆锥对象
        /// </summary>
        /// <param name="owner">所有者</param>
        /// <param name="parameter">页面参数</param>
        public ConeCard(WhiteBoardCanvas owner, PageParameter parameter)
            : base(new ConeViewport3D(), owner, parameter)
        {

        }
        /// <summary>
        /// Combines two menu flags with a bitwise OR, so the expand menu offers both.
        /// </summary>
        protected override MenuType GetExpandMenuType()
        {
            return MenuType.AI_SOLIDGEOMETRY | MenuType.ANIMATION;
        }
    }
}
