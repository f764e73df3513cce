/*
 * Puts a cylinder on the whiteboard. Both constructors pass a fresh CylinderViewport3D to
 * BaseSolidGeometryCard: one restores a saved shape from JSON, a save wrapper and its bounds, and
 * the other creates an empty shape for the given canvas and page parameters.
 */
using System.Windows;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.MateFiles.Pages;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Controls;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 圆柱
    /// </summary>
    public class CylinderCard : BaseSolidGeometryCard
    {
        /// <summary>
        /// 构建一个白板上的圆柱对象
        /// </summary>
        /// <param name="json">反序列化用的数据</param>
        /// <param name="saveInfo">数据包装器</param>
        /// <param name="owner">所有者</param>
        /// <param name="parameter">页面参数</param>
        /// <param name="rect">大小及位置</param>
        public CylinderCard(string json, ISaveInfo saveInfo, WhiteBoardCanvas owner, PageParameter parameter, Rect rect)
            : base(new CylinderViewport3D(), owner, parameter, json, saveInfo, rect)
        {

        }

        /// <summary>
        /// 构建一个白板上的圆柱对象
        /// </summary>
        /// <param name="owner">所有者</param>
        /// <param name="parameter">页面参数</param>
        public CylinderCard(WhiteBoardCanvas owner, PageParameter parameter)
            : base(new CylinderViewport3D(), owner, parameter)
        {

        }

        /// <summary>
        /// Returns the solid-geometry and animation flags OR-ed together, so the card's expand menu
        /// carries both items.
        /// </summary>
        protected override MenuType GetExpandMenuType()
        {
            return MenuType.AI_SOLIDGEOMETRY | MenuType.ANIMATION;
        }
    }
}
