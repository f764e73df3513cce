using System.Windows;
using Com.Zenvelin.WhiteBoard.Enums;
using Com.Zenvelin.MateFiles.Pages;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Controls;

namespace Com.Zenvelin.WhiteBoard.Tools.ClassTools
{
    /// <summary>
    /// 正方体
    /// </summary>
    public class CubeCard : BaseSolidGeometryCard
    {
        /// <summary>
        /// 构建一个白板上的正方体对象
        /// </summary>
        /// <param name="json">反序列化用的数据</param>
        /// <param name="saveInfo">数据包装器</param>
        /// <param name="owner">所有者</param>
        /// <param name="parameter">页面参数</param>
        /// <param name="rect">大小及位置</param>
        public CubeCard(string json, ISaveInfo saveInfo, WhiteBoardCanvas owner, PageParameter parameter, Rect rect)
            : base(new CubeViewport3D(), owner, parameter, json, saveInfo, rect)
        {
           
        }

        /// <summary>
        /// 构建一个白板上的正方体对象
        /// </summary>
        /// <param name="owner">所有者</param>
        /// <param name="parameter">页面参数</param>
        public CubeCard(WhiteBoardCanvas owner, PageParameter parameter)
            : base(new CubeViewport3D(), owner, parameter)
        {
          
        }
    }
}
