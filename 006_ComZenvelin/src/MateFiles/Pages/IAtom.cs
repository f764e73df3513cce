using Com.Zenvelin.Plugin;
using Com.Zenvelin.WhiteBoard.Enums;
using System;

namespace Com.Zenvelin.MateFiles.Pages
{
    //构件的接口
    public interface IAtom : IBaseAtom, IDisposable
    {
        /// <summary>
        /// 该构件所在页面的参数属性
        /// </summary>
        PageParameter PagePara { get; set; }
        /// <summary>
        /// 该构件所在页面的变换
        /// </summary>
        System.Windows.Media.Transform PageTransform { get; }
        /// <summary>
        /// 该构件是否第一次绘制
        /// </summary>
        bool IsFirstDraw { get; set; }
        /// <summary>
        /// 该构件独有的属性
        /// </summary>
        Com.Zenvelin.MateFiles.Attributes.AtomAttribute AtomAttr { get; set; }
        /// <summary>
        /// 构件的图形
        /// </summary>
        Com.Zenvelin.MateFiles.Shapes.Shape Shape { get; set; }
        /// <summary>
        /// 可见性
        /// </summary>
        System.Windows.Visibility Visibility { get; set; }
        /// <summary>
        /// 菜单类型
        /// </summary>
        MenuType MenuType { get; }

        /// <summary>
        /// 请求更新UI
        /// </summary>
        void InvalidateVisual();
        /// <summary>
        /// Compares this atom with another drawn item.
        /// </summary>
        bool EqualAtom(IAtom atom);
        /// <summary>
        /// Returns whether the color change took effect.
        /// </summary>
        bool ChangeColor(System.Windows.Media.Color color);
    }
}
