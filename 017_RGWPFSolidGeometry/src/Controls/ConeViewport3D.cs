/*
 * Shows a cone model in a 3D viewport as a subclass of BaseViewport3D. It fills the viewport from
 * the cone view model's annulus and animation collections, supplies the bounds and camera
 * direction the base uses, and switches which pieces show between the fill and unfold modes. It
 * also recolors lines and saves or restores brushes through ConeSaveInfo. In that save format,
 * Annulus and Animations are dictionaries keyed by each item's index in the view model's Annulus
 * and CacheAnimations lists. Every override reads and writes the same coneViewModel collections,
 * so a change to a list's order changes what saved indexes mean.
 */
using HelixToolkit.Wpf;
using Newtonsoft.Json;
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace RG.WPF.SolidGeometry.Controls
{
    /// <summary>
    /// 圆锥体3D模型展开图
    /// </summary>

    public class ConeViewport3D : BaseViewport3D
    {
        /// <summary>
        /// 数据
        /// </summary>
        private readonly ConeViewModel coneViewModel = null;

        /// <summary>
        /// 虚线圆环
        /// </summary>
        private readonly ItemsVisual3D dottedAnnulus = new ItemsVisual3D();

        /// <summary>
        /// 线圆环
        /// </summary>
        private readonly ItemsVisual3D lineAnnulus = new ItemsVisual3D();

        /// <summary>
        /// 展开动画
        /// </summary>
        private readonly ItemsVisual3D animations = new ItemsVisual3D();

        /// <summary>
        /// 圆环
        /// </summary>
        private readonly ItemsVisual3D annulus = new ItemsVisual3D();

        /// <summary>
        /// The base receives a new ConeViewModel, and the next line casts the base's ViewModel back
        /// to ConeViewModel. The numeric settings are handed to base properties unchanged.
        /// </summary>
        public ConeViewport3D() : base(new ConeViewModel())
        {
            coneViewModel = ViewModel as ConeViewModel;
            UnfoldList = 2;
            Title = "圆锥体";
            DefaultAppend = 5;
            ExpandAppend = 13;
            ExpandFinalAppend = 5;
        }

        /// <summary>
        /// Each ItemsVisual3D has its ItemsSource bound by property name to a view-model collection
        /// and is then added to the viewport. The add order here fixes the order of these four
        /// holders in viewport.Items.
        /// </summary>
        protected override void AddContent()
        {
            BindingOperations.SetBinding(dottedAnnulus, ItemsVisual3D.ItemsSourceProperty, new Binding("DottedAnnulus"));
            BindingOperations.SetBinding(lineAnnulus, ItemsVisual3D.ItemsSourceProperty, new Binding("LineAnnulus"));
            BindingOperations.SetBinding(animations, ItemsVisual3D.ItemsSourceProperty, new Binding("Animations"));
            BindingOperations.SetBinding(annulus, ItemsVisual3D.ItemsSourceProperty, new Binding("Annulus"));

            viewport.Items.Add(dottedAnnulus);
            viewport.Items.Add(lineAnnulus);
            viewport.Items.Add(animations);
            viewport.Items.Add(annulus);
        }

        /// <summary>
        /// Widens the caller's range array with the view model's edge points, so the cone's edges
        /// count toward the visible extent.
        /// </summary>
        protected override void CalculateRange(double[] range)
        {
            Viewport3DUtil.UpdateRangeWithPoints(MainViewport, range, coneViewModel.GetEdges());
        }

        /// <summary>
        /// Bounds come only from the animation children, so the annulus collections do not affect
        /// this rectangle.
        /// </summary>
        protected override Rect3D GetRect3D()
        {
            return Visual3DHelper.FindBounds(animations.Children);
        }

        protected override void CalculateRect3D(ref Rect3D rect, double[] range)
        {
            Viewport3DUtil.UpdateRectSize(Visual3DHelper.GetViewport(animations), range, rect);
        }

        /// <summary>
		/// 准备可视化对象
		/// </summary>
		/// <param name="isExpand"></param>
		protected override void GetReadyFor_VisibleObject(bool isExpand = true)
        {
            // Expanding hides every annulus piece. Collapsing shows only element 0 of Annulus and
            // DottedAnnulus, so both lists need at least one item; LineAnnulus stays as it was.
            if (isExpand)
            {
                Visual3DUtil.UpdateVisible(coneViewModel.Annulus, Visibility.Collapsed);
                Visual3DUtil.UpdateVisible(coneViewModel.LineAnnulus, Visibility.Collapsed);
                Visual3DUtil.UpdateVisible(coneViewModel.DottedAnnulus, Visibility.Collapsed);
            }
            else
            {
                ((BaseVisual3D)coneViewModel.Annulus[0]).Visibility = Visibility.Visible;
                ((BaseVisual3D)coneViewModel.DottedAnnulus[0]).Visibility = Visibility.Visible;
            }
            // Borders show only while expanded. Null cache entries are skipped here.
            foreach (IDynamicVisual3D animation in coneViewModel.CacheAnimations)
            {
                if (animation != null)
                {
                    animation.ShowBorder = isExpand;
                }
            }
        }

        /// <summary>
        /// 准备-调整视点
        /// </summary>
        protected override void GetReadyFor_AdjustCamera()
        {
            base.GetReadyFor_AdjustCamera();

            // Tilt angle in degrees taken from the height ratio. For example, XHeight equal to
            // YHeight gives atan(1) = 45 degrees, and YHeight of 0 gives atan(infinity) = 90
            // degrees.
            var degree = Math.Atan(ViewModel.XHeight / ViewModel.YHeight) / Math.PI * 180;

            // WPF's Quaternion(axis, angle) takes the angle in degrees, which is why the value
            // above was converted from radians.
            var q1 = new Quaternion(new Vector3D(1, 0, 0), degree);
            var matrix = new Matrix3D();
            matrix.Rotate(q1);

            // Rotating about X by θ maps up (0,1,0) to (0, cosθ, sinθ) and look (0,0,-10) to (0,
            // 10·sinθ, -10·cosθ). At 45 degrees that gives up ≈ (0, 0.707, 0.707) and look ≈ (0,
            // 7.07, -7.07).
            EndUpDirection = matrix.Transform(new Vector3D(0, 1, 0));
            EndLookDirection = matrix.Transform(new Vector3D(0, 0, -10));
        }

        /// <summary>
        /// The view model decides what is visible, then every cached animation loses its border.
        /// The cast assumes each entry is non-null and implements IDynamicVisual3D, unlike the null
        /// check in GetReadyFor_VisibleObject.
        /// </summary>
        protected override void OnModeSetToFill()
        {
            coneViewModel.UpdateGeometryVisiblity();
            foreach (Visual3D animation in coneViewModel.CacheAnimations)
            {
                ((IDynamicVisual3D)animation).ShowBorder = false;
            }
        }

        /// <summary>
        /// Unfold mode collapses all three annulus collections; the animations stay as they are.
        /// </summary>
        protected override void OnModeSetToUnfold()
        {
            Visual3DUtil.UpdateVisible(coneViewModel.Annulus, Visibility.Collapsed);
            Visual3DUtil.UpdateVisible(coneViewModel.LineAnnulus, Visibility.Collapsed);
            Visual3DUtil.UpdateVisible(coneViewModel.DottedAnnulus, Visibility.Collapsed);
        }


        /// <summary>
        /// 设置线的颜色 全设 none-全部 tran-半透明 limit-规定
        /// </summary>
        /// <param name="brush"></param>
        /// <param name="halfBrush"></param>
        /// <param name="limitBrush"></param>
		protected override void SetDefaultBrush_Line(Brush brush, Brush halfBrush, Brush limitBrush = null)
        {
            // With no limit brush, every non-transparent item is recolored. Line and solid annulus
            // pieces get brush, dotted pieces get halfBrush, and for animations only LineBrush
            // changes, chosen by whether MainBrush is transparent.
            if (limitBrush == null)
            {
                foreach (BaseVisual3D item in coneViewModel.LineAnnulus)
                {
                    if (item != null && BrushUtil.IsNotTransparent(item.MainBrush))
                    {
                        item.MainBrush = item.DefaultFill = brush;
                    }
                }

                foreach (BaseVisual3D item in coneViewModel.Annulus)
                {
                    if (item != null && BrushUtil.IsNotTransparent(item.MainBrush))
                    {
                        item.MainBrush = item.DefaultFill = brush;
                    }
                }

                foreach (BaseVisual3D item in coneViewModel.DottedAnnulus)
                {
                    if (!BrushUtil.IsTransparent(item.MainBrush))
                    {
                        item.MainBrush = item.DefaultFill = halfBrush;
                    }
                }

                foreach (IDynamicVisual3D item in coneViewModel.CacheAnimations)
                {
                    if (!BrushUtil.IsTransparent(item.MainBrush))
                    {
                        item.LineBrush = brush;
                    }
                }
            }
            else
            {
                // With a limit brush, only items whose brush string equals limitBrush.ToString()
                // are recolored. Because the match is by string, two separate brushes with the
                // same color text both match.
                foreach (BaseVisual3D item in coneViewModel.LineAnnulus)
                {
                    if (item != null && item.MainBrush.ToString() == limitBrush.ToString())
                    {
                        item.MainBrush = item.DefaultFill = brush;
                    }
                }

                foreach (var item in coneViewModel.Annulus)
                {
                    if (item != null && ((BaseVisual3D)item).MainBrush.ToString() == limitBrush.ToString())
                    {
                        ((BaseVisual3D)item).MainBrush = ((BaseVisual3D)item).DefaultFill = brush;
                    }
                }

                foreach (var item in coneViewModel.DottedAnnulus)
                {
                    if ((((BaseVisual3D)item).MainBrush.ToString() == limitBrush.ToString()))
                    {
                        ((BaseVisual3D)item).MainBrush = ((BaseVisual3D)item).DefaultFill = halfBrush;
                    }
                }
                // For animations the match tests LineBrush, not MainBrush as in the other three
                // loops.
                foreach (IDynamicVisual3D item in coneViewModel.CacheAnimations)
                {
                    if (item.LineBrush.ToString() == limitBrush.ToString())
                    {
                        item.LineBrush = brush;
                    }
                }

            }
        }

        /// <summary>
        /// 重置几何颜色
        /// </summary>
        protected override void ResetGeometryColor()
        {
            // Solid annulus pieces become black. Only the first dotted piece is reset, and
            // LineAnnulus is left unchanged.
            foreach (var item in coneViewModel.Annulus)
            {
                ((BaseVisual3D)item).MainBrush = Brushes.Black;
                ((BaseVisual3D)item).DefaultFill = Brushes.Black;
            }
            ((BaseVisual3D)coneViewModel.DottedAnnulus[0]).MainBrush = ((BaseVisual3D)coneViewModel.DottedAnnulus[0]).DefaultFill = Brushes.Black;
            // Each cached animation gets the default fill for its faces and black edges.
            foreach (var item in coneViewModel.CacheAnimations)
            {
                ((BaseVisual3D)item).MainBrush = Utils.BrushUtil.DefaultBrush;
                ((BaseVisual3D)item).DefaultFill = Utils.BrushUtil.DefaultBrush;
                ((IDynamicVisual3D)item).LineBrush = Brushes.Black;
            }
        }


        /// <summary>
        /// 反序列化json
        /// </summary>
        /// <param name="json"></param>
        protected override ISaveInfo DeserializeJson(string json)
        {
            // The JSON is read as ConeSaveInfo, which carries the index-keyed Annulus and
            // Animations brush maps.
            return JsonConvert.DeserializeObject<ConeSaveInfo>(json);
        }

        /// <summary>
        /// 初始化几何颜色
        /// </summary>
        /// <param name="info"></param>
        /// <param name="isAll"></param>
        public override void InitGeometryColor(ISaveInfo info, bool? isAll = default(bool?))
        {
            // isAll selects the part to restore: null restores both, true only annulus brushes,
            // and false only animation brushes. Dictionary keys are indexes into the view model
            // lists written by AppendInfo.
            if (info is ConeSaveInfo temp)
            {
                Brush edgesBrush = null;
                if (isAll == null || isAll == true)
                {
                    foreach (var item in temp.Annulus)
                    {
                        var geometry = coneViewModel.Annulus[item.Key] as BaseVisual3D;
                        geometry.MainBrush = geometry.DefaultFill = item.Value;

                        // The piece named "Annulus" also colors the first dotted piece and
                        // supplies the edge brush. The edge brush reaches animations only when
                        // isAll is null, because true skips animations and false skips this loop.
                        if (geometry.Name.Equals("Annulus"))
                        {
                            edgesBrush = item.Value;
                            var dotBottom = coneViewModel.DottedAnnulus[0] as BaseVisual3D;
                            dotBottom.MainBrush = dotBottom.DefaultFill = item.Value;
                        }
                    }
                }

                if (isAll == null || isAll == false)
                {
                    foreach (var item in temp.Animations)
                    {
                        var diglog = coneViewModel.CacheAnimations[item.Key] as IDynamicVisual3D;
                        diglog.MainBrush = diglog.DefaultFill = item.Value;
                        if (edgesBrush != null)
                        {
                            diglog.LineBrush = edgesBrush;
                        }

                        // Each animation is re-placed in Animations. Ones with the default brush
                        // go to the end and colored ones to the front, so colored faces come first
                        // in the list.
                        coneViewModel.Animations.Remove((Visual3D)diglog);
                        if (Utils.BrushUtil.IsDefaultBrush(item.Value))
                        {
                            coneViewModel.Animations.Add((Visual3D)diglog);
                        }
                        else
                        {
                            coneViewModel.Animations.Insert(0, (Visual3D)diglog);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        protected override ISaveInfo CreateInfo()
        {
            // Returns an empty ConeSaveInfo that AppendInfo fills afterwards.
            return new ConeSaveInfo();
        }

        /// <summary>
        /// 追加保存信息
        /// </summary>
        /// <param name="info"></param>
        protected override void AppendInfo(ISaveInfo info)
        {
            // Keys are list indexes, matching what InitGeometryColor looks up. For example, three
            // annulus items are stored under keys 0, 1 and 2. If the same item appears twice,
            // IndexOf returns its first index, so both entries write to one key.
            if (info is ConeSaveInfo temp)
            {
                foreach (var item in coneViewModel.Annulus)
                {
                    temp.Annulus[coneViewModel.Annulus.IndexOf(item)] = ((BaseVisual3D)item).MainBrush;
                }

                foreach (var item in coneViewModel.CacheAnimations)
                {
                    temp.Animations[coneViewModel.CacheAnimations.IndexOf(item)] = ((BaseVisual3D)item).MainBrush;
                }
            }
        }


        /// <summary>
        /// Takes the base's save info and tags it as GeometryType.Cone before returning it.
        /// </summary>
        public override ISaveInfo GetViewPortUnfold()
        {
            var saveInfo = base.GetViewPortUnfold();
            saveInfo.Type = GeometryType.Cone;
            return saveInfo;
        }
    }
}
