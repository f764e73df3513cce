using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.WhiteBoard.Tools
{
    /// <summary>
    /// 工具类型
    /// </summary>
    public enum InkType
    {
        /// <summary>
        /// 空
        /// </summary>
        pointer,
        /// <summary>
        /// 画笔
        /// </summary>
        pen,
        /// <summary>
        /// 橡皮
        /// </summary>
        eraser,
        /// <summary>
        /// 文本
        /// </summary>
        text,
        /// <summary>
        /// 套索
        /// </summary>
        lasso
    }
    /// <summary>
    /// The first two states are for lasso editing. The remaining states track loading results in
    /// whiteboard mode.
    /// </summary>
    public enum LassoEditMode
    {
        /// <summary>
        /// 正常状态
        /// </summary>
        Default,
        /// <summary>
        /// 查询数据状态
        /// </summary>
        Editing,
        /// <summary>
        /// 加载状态(白板状态)
        /// </summary>
        Loading,
        /// <summary>
        /// 加载成功状态(白板状态)
        /// </summary>
        Success,
        /// <summary>
        /// 加载失败状态(白板状态)
        /// </summary>
        Fail,
        /// <summary>
        /// 网络错误(白板状态)
        /// </summary>
        NetError
    }
    /// <summary>
    /// 套索工具栏状态
    /// </summary>
    public enum LassoToolMode
    {
        /// <summary>
        ///圆锥
        /// </summary>
        Cone,
        /// <summary>
        /// 圆锥展开
        /// </summary>
        ConeUnfold,
        /// <summary>
        /// 正方体
        /// </summary>
        Cube,
        /// <summary>
        /// 正方体展开
        /// </summary>
        CubeUnfold,
        /// <summary>
        /// 圆柱
        /// </summary>
        Cylinder,
        /// <summary>
        /// 圆柱展开
        /// </summary>
        CylinderUnfold,
        /// <summary>
        /// 汉字卡片
        /// </summary>
        HanziCard,
        /// <summary>
        /// 英汉词典
        /// </summary>
        ECDict,
        /// <summary>
        /// 造句
        /// </summary>
        Sentence,
        /// <summary>
        /// 加载
        /// </summary>
        Loading,
        /// <summary>
        /// 默认
        /// </summary>
        Default,
    }

    /// <summary>
    /// 定义绘制工具的接口
    /// </summary>
    public interface IDrawTool
    {
        #region Property

        /// <summary>
        /// 工具的类型
        /// </summary>
        InkType InkType
        {
            // Fixed per tool, so it has no setter.
            get;
        }
        /// <summary>
        /// 坐标系转换矩阵
        /// </summary>
        Matrix Matrix { get; }
        /// <summary>
        /// 当前数据
        /// </summary>
        IAtom Data
        {
            // The item the tool is drawing or editing right now.
            get;
            set;
        }

        /// <summary>
        /// 外部设置的画笔/橡皮/文本属性
        /// </summary>
        IAtomAttribute OptionSettings
        {
            // Settings from the toolbar that are applied to new items made by this tool.
            get;
            set;
        }

        /// <summary>
        /// 工具所在的画布
        /// </summary>
        WhiteBoardCanvas OwnerCanvas { get; }

        /// <summary>
        /// 穿透操作
        /// </summary>
        bool WindowMousePenetration { get; }
        #endregion
        /// <summary>
        /// 开始工具
        /// </summary>
        /// <param name="c">工具所在的画布</param>
        void Start(WhiteBoardCanvas c);

        /// <summary>
        /// 放弃工具
        /// </summary>
        void Stop();
        /// <summary>
        /// 鼠标按下
        /// </summary>
        /// <param name="pt">按下时的面板坐标</param>
        /// <param name="isDouble">是否双击</param>
        bool MouseDown(Point pt, bool isDouble = false);

        /// <summary>
        /// 鼠标移动
        /// </summary>
        /// <param name="pt">移动到的点</param>
        void MouseMove(Point pt);

        /// <summary>
        /// 鼠标抬起
        /// </summary>
        /// <param name="pt">鼠标抬起的点</param>
        void MouseUp(Point pt);


        /// <summary>
        /// 资源释放
        /// </summary>
        void Release();
    }
}
