/*
 * Viewport for a cylinder that shows the solid rings, dashed rings and animated solids held by a
 * CylinderViewModel. AddContent binds three ItemsVisual3D containers to the Annulus, DottedAnnulus
 * and Animations paths. The overrides answer the base viewport's hooks: which rings show in each
 * mode, how line colors change, and how colors are saved to and restored from a CylinderSaveInfo.
 * Saved colors are keyed by index into Annulus and CacheAnimations, so those collections must keep
 * the same order between saving and loading. Rings named downAnnulu and upAnnulu pass their color
 * on to the matching dashed ring and circle animation.
 */
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 圆柱体控件
    /// </summary>
    public class CylinderViewport3D : BaseViewport3D
    {
        /// <summary>
        /// 数据源
        /// </summary>
        private readonly CylinderViewModel cylinderViewModel;


        /// <summary>
        /// 圆环数据封装
        /// </summary>
        private readonly ItemsVisual3D annulus = new ItemsVisual3D();

        /// <summary>
        /// 动画数据封装
        /// </summary>
        private readonly ItemsVisual3D animations = new ItemsVisual3D();

        /// <summary>
        /// 虚线圆环数据封装
        /// </summary>
        private readonly ItemsVisual3D dottedAnnulus = new ItemsVisual3D();
        /// <summary>
        /// The base constructor receives the view model and exposes it as ViewModel. It is cast
        /// back here once, so later code can use the cylinder-specific members.
        /// </summary>
        public CylinderViewport3D() : base(new CylinderViewModel())
        {
            cylinderViewModel = ViewModel as CylinderViewModel;
            UnfoldList = 3;
            Title = "圆柱体";
            DefaultAppend = 10;
            ExpandAppend = 20;
        }

        /// <summary>
        /// 添加元素
        /// </summary>
        protected override void AddContent()
        {
            // The binding paths resolve against the DataContext these containers inherit. Items
            // are added in this order: dashed rings first, then animations, then solid rings.
            BindingOperations.SetBinding(dottedAnnulus, ItemsVisual3D.ItemsSourceProperty, new Binding("DottedAnnulus"));
            BindingOperations.SetBinding(animations, ItemsVisual3D.ItemsSourceProperty, new Binding("Animations"));
            BindingOperations.SetBinding(annulus, ItemsVisual3D.ItemsSourceProperty, new Binding("Annulus"));
            viewport.Items.Add(dottedAnnulus);
            viewport.Items.Add(animations);
            viewport.Items.Add(annulus);
        }

        /// <summary>
        /// 计算坐标系范围
        /// </summary>
        /// <param name="range">范围</param>
        protected override void CalculateRange(double[] range)
        {
            // Widens the range using the cylinder's edges from the view model.
            Viewport3DUtil.UpdateRangeWithPoints(MainViewport,range,cylinderViewModel.GetEdges());
        }

        /// <summary>
        /// 获取位移范围
        /// </summary>
        /// <returns>位移范围</returns>
        protected override Rect3D GetRect3D()
        {
            // The bounds come only from the animated solids, not from the rings.
            return Visual3DHelper.FindBounds(animations.Children);
        }

        /// <summary>
        /// 计算位置
        /// </summary>
        /// <param name="rect">位移范围</param>
        /// <param name="range">缩放比例</param>
        protected override void CalculateRect3D(ref Rect3D rect,double[] range)
        {
            // Sizes the rect against the viewport that holds the animations.
            Viewport3DUtil.UpdateRectSize( animations.GetViewport(),range,rect);
        }

        /// <summary>
        /// 设置控件（收起常态）
        /// </summary>
        protected override void GetReadyFor_VisibleObject(bool isExpand = true)
        {
            // When expanded, every ring is hidden. Otherwise Annulus[2] and Annulus[3] and both
            // dashed rings are shown, so Annulus needs at least four items and DottedAnnulus two.
            // Any other rings keep their current visibility.
            if (isExpand)
            {
                cylinderViewModel.Annulus.UpdateVisible(Visibility.Collapsed);
                cylinderViewModel.DottedAnnulus.UpdateVisible(Visibility.Collapsed);
            }
            else
            {
                ((BaseVisual3D) cylinderViewModel.Annulus[2]).Visibility = Visibility.Visible;
                ((BaseVisual3D) cylinderViewModel.Annulus[3]).Visibility = Visibility.Visible;
                ((BaseVisual3D) cylinderViewModel.DottedAnnulus[0]).Visibility = Visibility.Visible;
                ((BaseVisual3D) cylinderViewModel.DottedAnnulus[1]).Visibility = Visibility.Visible;
            }

            // Borders of the cached solids follow the expand state, and null entries are skipped.
            foreach (IDynamicVisual3D dynamic in cylinderViewModel.CacheAnimations)
            {
                if (dynamic != null)
                {
                    dynamic.ShowBorder = isExpand;
                }
            }
        }

        /// <summary>
        /// 设置为面常态
        /// </summary>
        protected override void OnModeSetToFill()
        {
            // Resets which geometry is visible, then hides the border lines of every animation.
            // Each item must implement IDynamicVisual3D, or the cast throws.
            cylinderViewModel.UpdateGeometryVisiblity();
            //横截面去线
            foreach (Visual3D visual3D in cylinderViewModel.Animations)
            {
                ((IDynamicVisual3D)visual3D).ShowBorder = false;
            }
        }

        /// <summary>
        /// 设置为展开态
        /// </summary>
        protected override void OnModeSetToUnfold()
        {
            // The unfolded view hides all rings, both solid and dashed.
            cylinderViewModel.Annulus.UpdateVisible(Visibility.Collapsed);
            cylinderViewModel.DottedAnnulus.UpdateVisible(Visibility.Collapsed);
        }

        /// <summary>
        /// 改变线颜色
        /// </summary>
        /// <param name="brush">实线颜色</param>
        /// <param name="halfBrush">虚线颜色</param>
        /// <param name="limitBrush">限制查询的颜色</param>
        protected override void SetDefaultBrush_Line(Brush brush, Brush halfBrush, Brush limitBrush = null)
        {
            // Without a limit brush, every ring that is not transparent is recolored: solid rings
            // get brush and dashed rings get halfBrush. Transparent rings therefore stay hidden.
            // Every cached animation's line gets brush regardless.
            if (limitBrush == null)
            {
                foreach (BaseVisual3D visual in cylinderViewModel.Annulus)
                {
                    if (!visual.MainBrush.IsTransparent())
                    {
                        visual.MainBrush = visual.DefaultFill = brush;
                    }
                }
            
                foreach (BaseVisual3D visual in cylinderViewModel.DottedAnnulus)
                {
                    if (!visual.MainBrush.IsTransparent())
                    {
                        visual.MainBrush = visual.DefaultFill = halfBrush;
                    }
                }
            
                foreach (Visual3D visual in cylinderViewModel.CacheAnimations)
                {
                    ((IDynamicVisual3D)visual).LineBrush = brush;
                }
            }
            else
            {
                // With a limit brush, only elements whose current brush prints the same text as
                // limitBrush are recolored. For solid color brushes this compares the color, so
                // two separate black SolidColorBrush objects both give #FF000000 and match.
                foreach (BaseVisual3D visual in cylinderViewModel.Annulus)
                {
                    if (visual.MainBrush.ToString() == limitBrush.ToString())
                    {
                        visual.MainBrush = visual.DefaultFill = brush;
                    }
                }
            
                foreach (BaseVisual3D visual in cylinderViewModel.DottedAnnulus)
                {
                    if (visual.MainBrush.ToString() == limitBrush.ToString())
                    {
                        visual.MainBrush = visual.DefaultFill = halfBrush;
                    }
                }
            
                foreach (IDynamicVisual3D visual in cylinderViewModel.CacheAnimations)
                {
                    if (visual.LineBrush.ToString() == limitBrush.ToString())
                    {
                        visual.LineBrush = brush;
                    }
                }
            }
           
        }

        /// <summary>
        /// 重置物体线颜色
        /// </summary>
        protected override void ResetGeometryColor(){
              
            // Rings return to black, and the solids in Animations get BrushUtil.DefaultBrush as
            // fill with black lines. This loop goes over Animations, not CacheAnimations.
            foreach (Visual3D visual in cylinderViewModel.Annulus)
            {
                ((BaseVisual3D)visual).MainBrush = Brushes.Black;
                ((BaseVisual3D)visual).DefaultFill = Brushes.Black;
            }
                      
            foreach (Visual3D visual in cylinderViewModel.DottedAnnulus)
            {
                ((BaseVisual3D)visual).MainBrush = Brushes.Black;
                ((BaseVisual3D)visual).DefaultFill = Brushes.Black;
            }
                      
            foreach (Visual3D visual in cylinderViewModel.Animations)
            {
                ((BaseVisual3D)visual).MainBrush = BrushUtil.DefaultBrush;
                ((BaseVisual3D)visual).DefaultFill = BrushUtil.DefaultBrush;
                ((IDynamicVisual3D)visual).LineBrush = Brushes.Black;
            }
           
        }

        /// <summary>
        /// 解析json
        /// </summary>
        /// <param name="json">json文本</param>
        /// <returns>解析类</returns>
        protected override ISaveInfo DeserializeJson(string json)
        {
            // Parses the text with Newtonsoft.Json into the cylinder's save type.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<CylinderSaveInfo>(json);
        }

        /// <summary>
        /// 初始化物体颜色
        /// </summary>
        /// <param name="info">持久化对象</param>
        /// <param name="isAll">所有面</param>
        public override void InitGeometryColor(ISaveInfo info, bool? isAll = null)
        {
            // An info of any other type becomes null, and the method then does nothing.
            CylinderSaveInfo cylinderInfo = info as CylinderSaveInfo;
              
            if(cylinderInfo != null)
            {//不是null则替换颜色
                Brush downBrush = null;
                Brush upBrush = null;

                // isAll selects the parts: null restores both rings and animations, true only
                // rings, and false only animations.
                if (isAll == null || isAll == true)
                {
                    foreach (var pair in cylinderInfo.Annulus)
                    {
                        // Keys are indexes into Annulus as written by AppendInfo, so a key outside
                        // the list throws.
                        BaseVisual3D baseVisual3D = (BaseVisual3D)(cylinderViewModel.Annulus[pair.Key])  ;
                        baseVisual3D.MainBrush = baseVisual3D.DefaultFill = pair.Value;
            
                        // The lower and upper solid rings pass their color to DottedAnnulus[0] and
                        // DottedAnnulus[1]. They also keep it for the circle animations below.
                        if (baseVisual3D.Name.Equals("downAnnulu"))
                        {
                            downBrush = pair.Value;
                            BaseVisual3D dottedAnnulu = (BaseVisual3D)(cylinderViewModel.DottedAnnulus[0]);
                            dottedAnnulu.MainBrush = dottedAnnulu.DefaultFill = pair.Value;
                        }
                        else if(baseVisual3D.Name.Equals("upAnnulu"))
                        {
                            upBrush = pair.Value;
                            BaseVisual3D dottedAnnulu = (BaseVisual3D)(cylinderViewModel.DottedAnnulus[1]);
                            dottedAnnulu.MainBrush = dottedAnnulu.DefaultFill = pair.Value;
                        }
                    }
                }

                if (isAll == null || isAll == false)
                {
                    foreach (var pair in cylinderInfo.Animations)
                    {
                        // as returns null for an entry that is not IDynamicVisual3D, and that
                        // entry is skipped. The key must still be a valid index.
                        IDynamicVisual3D baseVisual3D = cylinderViewModel.CacheAnimations[pair.Key] as IDynamicVisual3D;
                        if (baseVisual3D != null)
                        {
                            baseVisual3D.MainBrush = baseVisual3D.DefaultFill = pair.Value;
                            if (baseVisual3D.Name.Equals("downCircleDynamic"))
                            {
                                // downBrush and upBrush are set only in the ring pass, so with
                                // isAll false the line colors stay as they are.
                                if (downBrush != null)
                                {
                                    baseVisual3D.LineBrush = downBrush;
                                }
                            }
                            else if (baseVisual3D.Name.Equals("upCircleDynamic"))
                            {
                                if (upBrush != null)
                                {
                                    baseVisual3D.LineBrush = upBrush;
                                }
                            }
                        }
                    }
                }
            }
        }
       
        /// <summary>
        /// 创建持久化对象
        /// </summary>
        /// <returns>持久化对象</returns>
        protected override ISaveInfo CreateInfo()
        {
            // Empty info that AppendInfo then fills.
            return new CylinderSaveInfo();
        }
        
        /// <summary>
        /// 获取修改的物体颜色
        /// </summary>
        /// <param name="info">持久化对象</param>
        protected override void AppendInfo(ISaveInfo info)
        {
            CylinderSaveInfo cylinderSaveInfo = info as CylinderSaveInfo;
              
            if(cylinderSaveInfo != null)
            {
                foreach (Visual3D visualAnnulus in cylinderViewModel.Annulus)
                {
                    // IndexOf gives the position of the first matching element, which becomes the
                    // key InitGeometryColor reads back.
                    cylinderSaveInfo.Annulus[cylinderViewModel.Annulus.IndexOf(visualAnnulus)] = ((BaseVisual3D) visualAnnulus).MainBrush;
                }
            
                foreach (Visual3D visualAnimation in cylinderViewModel.CacheAnimations)
                {
                    // Only the fill brushes of animations are saved. On load, the circle
                    // animations' line colors come from the matching ring colors.
                    cylinderSaveInfo.Animations[cylinderViewModel.CacheAnimations.IndexOf(visualAnimation)] = ((BaseVisual3D) visualAnimation).MainBrush;
                }
            }
           
        }

        /// <summary>
        /// 获取视图展开对象
        /// </summary>
        /// <returns>视图展开对象</returns>
        public override ISaveInfo GetViewPortUnfold()
        {
            // Takes the base unfold info and tags it as a cylinder.
            ISaveInfo temp = base.GetViewPortUnfold();
            temp.Type = GeometryType.Cylinder;
            
            return temp;
        }
    }
}
