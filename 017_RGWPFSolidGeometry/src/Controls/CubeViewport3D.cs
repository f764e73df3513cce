/*
 * Shows a box made of face visuals and two sets of edge lines in a HelixToolkit viewport, and
 * animates the faces folding open about their hinges. The base viewport calls the overrides here
 * for content setup, bounds, visibility modes, colouring and save/load, and every one of them
 * reads or writes the collections of the shared CubeViewModel. RotaiondTemp picks one of eleven
 * unfold sequences. Each sequence rebuilds the transforms of the moving faces from scratch for a
 * progress value, so repeated calls with rising values animate the fold instead of stacking turns.
 * Colours are saved into and restored from a CubeSaveInfo keyed by list index and read back
 * through Json.NET.
 */
using RG.WPF.SolidGeometry.Constans;
using RG.WPF.SolidGeometry.Model;
using RG.WPF.SolidGeometry.Utils;
using System;
using System.Windows.Media.Media3D;
using System.Windows.Media;
using System.Windows;
using System.Windows.Data;
using HelixToolkit.Wpf;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace RG.WPF.SolidGeometry.Controls
{
    public class CubeViewport3D : BaseViewport3D
    {
        /// <summary>
        /// The constructor hands the base a new CubeViewModel and reads ViewModel back with an
        /// as-cast, which gives null if ViewModel is not a CubeViewModel; nearly every override
        /// below dereferences this field without a check.
        /// </summary>
        private readonly CubeViewModel CubeViewModel;

        /// <summary>
        /// Containers for the view model's line and face collections; AddContent binds them and
        /// adds them to the viewport.
        /// </summary>
        private readonly ItemsVisual3D Lines = new ItemsVisual3D();

        private readonly ItemsVisual3D Animations = new ItemsVisual3D();

        /// <summary>
        /// Named InnervalLines but bound to the IntervalLines path in AddContent.
        /// </summary>
        private readonly ItemsVisual3D InnervalLines = new ItemsVisual3D();

        /// <summary>
        /// These are settings consumed by BaseViewport3D; apart from the typed view-model field,
        /// none of them is read in this class.
        /// </summary>
        public CubeViewport3D() : base(new CubeViewModel())
        {
            this.CubeViewModel = this.ViewModel as CubeViewModel;
            this.UnfoldList = 1;
            this.Title = "立方体";
            this.DefaultAppend = 5;
            this.ExpandAppend = 50;
            this.EndLookDirection = new Vector3D(0, -10, 0);
            this.EndUpDirection = new Vector3D(-1, 0, 0);
        }

        protected override void AddContent()
        {
            // The paths resolve against each container's binding source, which is not set here. If
            // a name does not match a view-model property, the container stays empty and WPF
            // reports nothing beyond trace output.
            BindingOperations.SetBinding(InnervalLines, ItemsVisual3D.ItemsSourceProperty, new Binding("IntervalLines"));
            BindingOperations.SetBinding(Animations, ItemsVisual3D.ItemsSourceProperty, new Binding("Animations"));
            BindingOperations.SetBinding(Lines, ItemsVisual3D.ItemsSourceProperty, new Binding("Lines"));
            
            // In WPF 3D, children draw in insertion order, which matters when face brushes are
            // transparent: the edge lines are added last, after the faces.
            this.viewport.Items.Add(InnervalLines);
            this.viewport.Items.Add(Animations);
            this.viewport.Items.Add(Lines);
        }

        /// <summary>
        /// Walks every peak using inclusive lower and upper bounds, so arrays that don't start at
        /// index 0 are covered too, and an empty array makes no calls. The same range array is
        /// passed for every point, so whatever CompareLocationRange writes into it carries over
        /// from one point to the next.
        /// </summary>
        protected override void CalculateRange(double[] range)
        {
            Point3D[,] pointArray = CubeViewModel.Peaks;
            int i1 = pointArray.GetUpperBound(0);
            int i2 = pointArray.GetUpperBound(1);
            for (int i=pointArray.GetLowerBound(0); i <= i1; i++)
            {
                for (int j = pointArray.GetLowerBound(1); j <= i2; j++)
                {
                    Point3D value = pointArray[i,j];
                    Viewport3DUtil.CompareLocationRange(this.MainViewport,range, value);
                }
            }
        }

        protected override Rect3D GetRect3D()
        {
            // Bounds come only from the face visuals in the Animations container; the two line
            // containers are not included.
            return Visual3DHelper.FindBounds(this.Animations.Children);
        }

        protected override void CalculateRect3D(ref Rect3D rect,double[] range)
        {
            // Sizing is left entirely to Viewport3DUtil, which gets the main viewport and the
            // range array.
            Viewport3DUtil.UpdateRectSize(this.MainViewport,range, rect);
        }

        /// <summary>
        /// isExpand true hides both line sets and turns on each face's own border, so the faces
        /// then draw the edges themselves; false does the reverse. The foreach casts every element
        /// to QuadVisual3D, so a non-null element of another type throws InvalidCastException,
        /// while null elements pass the cast and are skipped by the check.
        /// </summary>
        protected override void GetReadyFor_VisibleObject(bool isExpand = true)
        {
            Visual3DUtil.UpdateVisible(CubeViewModel.Lines, isExpand ? Visibility.Collapsed : Visibility.Visible);
            Visual3DUtil.UpdateVisible(CubeViewModel.IntervalLines, isExpand ? Visibility.Collapsed : Visibility.Visible);
            foreach (QuadVisual3D item in CubeViewModel.Animations)
            {
                if(item != null)
                {
                    item.BorderVisibility = isExpand;
                }
            }
        }

        /// <summary>
        /// Only hides the two line sets; unlike GetReadyFor_VisibleObject, it leaves face borders
        /// as they are.
        /// </summary>
        protected override void OnModeSetToUnfold()
        {
            Visual3DUtil.UpdateVisible(CubeViewModel.Lines, Visibility.Collapsed);
            Visual3DUtil.UpdateVisible(CubeViewModel.IntervalLines, Visibility.Collapsed);

        }

        /// <summary>
        /// Turns every face's border off. UpdateGeometryVisiblity runs once per face inside the
        /// loop, so with no faces it is never called.
        /// </summary>
        protected override void OnModeSetToFill()
        {
            foreach (var qvx in CubeViewModel.Animations)
            {
                CubeViewModel.UpdateGeometryVisiblity();
                (qvx as QuadVisual3D).BorderVisibility = false;
            }
        }

        /// <summary>
        /// Without limitBrush, every line whose current brush is not transparent is recoloured, so
        /// lines hidden by a transparent brush stay hidden. With limitBrush, only lines whose brush
        /// prints the same string are changed. For a SolidColorBrush that string is the colour
        /// text, such as #FFFF0000, so two separate brush instances of one colour match.
        /// </summary>
        protected override void SetDefaultBrush_Line(Brush brush, Brush halfBrush, Brush limitBrush = null)
        {
            if (limitBrush == null)
            {

                foreach (var item in CubeViewModel.Lines)
                {
                    if (item != null && ((BaseVisual3D)item).MainBrush.IsNotTransparent())
                    {
                        // UpdateLineBrush takes a position; IndexOf supplies the first slot
                        // holding this visual.
                        CubeViewModel.UpdateLineBrush(CubeViewModel.Lines.IndexOf(item), brush);
                    }
                }

            }
            else
            {
                foreach (var item in CubeViewModel.Lines)
                {
                    if (item != null && ((BaseVisual3D)item).MainBrush.ToString() == limitBrush.ToString())
                    {
                        CubeViewModel.UpdateLineBrush(CubeViewModel.Lines.IndexOf(item), brush);
                    }
                }
            }
        }

        /// <summary>
        /// Every line and interval line goes back to black, and every face goes back to
        /// BrushUtil.DefaultBrush with all four of its LineBrush entries set to black.
        /// </summary>
        protected override void ResetGeometryColor()
        {
            // IntervalLines is indexed with the Lines counter, so it needs at least as many
            // entries as Lines; any interval lines past that count are left untouched.
            for (var i = 0; i < CubeViewModel.Lines.Count; i++)
            {
                var line = CubeViewModel.Lines[i] as BaseVisual3D;
                if (line != null)
                {
                    line.MainBrush = line.DefaultFill = Brushes.Black;
                }

                var inner = CubeViewModel.IntervalLines[i] as BaseVisual3D;
                if (inner != null)
                {
                    inner.MainBrush = inner.DefaultFill = Brushes.Black;
                }
            }
            // The loop length comes from CacheAnimations, but the faces are read from Animations,
            // so the two lists are expected to line up index for index.
            for (var i = 0; i < CubeViewModel.CacheAnimations.Count; i++)
            {
                var animation = CubeViewModel.Animations[i] as QuadVisual3D;

                Brush brush = Brushes.Black;
                if (animation != null)
                {
                    animation.MainBrush = animation.DefaultFill = BrushUtil.DefaultBrush;
                    animation.LineBrush[0] = animation.LineBrush[1] = animation.LineBrush[2] = animation.LineBrush[3] = brush;
                }
            }
        }

        #region Normal
        /// <summary>
        /// isAll selects what is restored: null restores lines and faces, true restores only lines,
        /// false restores only faces. An info of any other type is ignored. Line entries go through
        /// UpdateLineBrush by their saved index. Face entries write the brush straight into
        /// CacheAnimations at the saved key, skipping entries that are not BaseVisual3D. Saved keys
        /// must be valid indices into the current lists.
        /// </summary>
        public override void InitGeometryColor(ISaveInfo info, bool? isAll = null)
        {
            if (info is CubeSaveInfo cubeInfo)
            {

                if (isAll == null || isAll == true)
                {
                    foreach (var d in cubeInfo.Lines)
                    {
                        CubeViewModel.UpdateLineBrush(d.Key, d.Value);
                    }
                }
                if (isAll == null || isAll == false)
                {
                    foreach (var d in cubeInfo.Pages)
                    {
                        if (CubeViewModel.CacheAnimations[d.Key] is BaseVisual3D baseVisual3D)
                        {
                            baseVisual3D.MainBrush = baseVisual3D.DefaultFill = d.Value;
                        }
                    }
                }
            }
        }

        protected override ISaveInfo DeserializeJson(string json)
        {
            // Deserializes into the concrete CubeSaveInfo, the only ISaveInfo type that the colour
            // methods in this class act on.
            return JsonConvert.DeserializeObject<CubeSaveInfo>(json);
        }

        protected override ISaveInfo CreateInfo()
        {
            // A fresh CubeSaveInfo; AppendInfo is the method here that fills one.
            return new CubeSaveInfo();
        }

        /// <summary>
        /// Records each line's colour and each cached face's colour under its list index. Every
        /// MainBrush must be a SolidColorBrush: for any other brush type the as-cast yields null
        /// and reading Color throws. A new brush is built from the colour, so the info holds its
        /// own instance rather than the one still attached to the visual.
        /// </summary>
        protected override void AppendInfo(ISaveInfo info)
        {
            if (info is CubeSaveInfo cubeInfo)
            {
                foreach (var d in CubeViewModel.Lines)
                {
                    var color = (((BaseVisual3D)d).MainBrush as SolidColorBrush).Color;
                    // IndexOf gives the first position holding this visual, which matches the
                    // index InitGeometryColor hands back to UpdateLineBrush on restore.
                    cubeInfo.Lines[CubeViewModel.Lines.IndexOf(d)] = new SolidColorBrush(color);
                }
                foreach (var d in CubeViewModel.CacheAnimations)
                {
                    var color = (((BaseVisual3D)d).MainBrush as SolidColorBrush).Color;
                    cubeInfo.Pages[CubeViewModel.CacheAnimations.IndexOf(d)] = new SolidColorBrush(color);
                }
            }
        }
        #endregion

        #region 动画 
        /// <summary>
        /// Stores value as the view model's Duration, then runs the chosen sequence for that
        /// progress; numbers outside 1 to 11 store the Duration and move nothing. value scales
        /// every angle: 0 gives no turn, and 1 gives the full 90, 180 or 270 degrees.
        /// </summary>
        protected override void RotaiondTemp(double value, int animation)
        {
            this.ViewModel.Duration = value;

            switch (animation)
            {
                case 1:
                    Rotaiond1(value);
                    break;
                case 2:
                    Rotaiond2(value);
                    break;
                case 3:
                    Rotaiond3(value);
                    break;
                case 4:
                    Rotaiond4(value);
                    break;
                case 5:
                    Rotaiond5(value);
                    break;
                case 6:
                    Rotaiond6(value);
                    break;
                case 7:
                    Rotaiond7(value);
                    break;
                case 8:
                    Rotaiond8(value);
                    break;
                case 9:
                    Rotaiond9(value);
                    break;
                case 10:
                    Rotaiond10(value);
                    break;
                case 11:
                    Rotaiond11(value);
                    break;
            }
        }

        /// <summary>
        /// Gives how far the far edge of a face 2*YHeight long moves when the face turns value*90
        /// degrees about an axis along -X, which swings +Y toward -Z. A point 2Y along Y from the
        /// hinge ends at (2Y cos, -2Y sin), so the shift is (0, 2Y cos - 2Y, -2Y sin). With YHeight
        /// 1: value 0 gives (0, 0, 0), value 0.5 gives (0, -0.586, -1.414), and value 1 gives (0,
        /// -2, -2).
        /// </summary>
        private Vector3D GetTranslate_FlwP3_Rotate(double value)
        {
            var childLength = 2 * ViewModel.YHeight;
            double childCosValue = (double)((decimal)childLength * (decimal)Math.Cos(Math.PI / 2 * value));
            double chilSinValue = (double)((decimal)childLength * (decimal)Math.Sin(Math.PI / 2 * value));
            return new Vector3D(0, childCosValue - childLength, -chilSinValue);
        }

        /// <summary>
        /// Mirror of the FlwP3 shift for a turn about +X, so +Y swings toward +Z; with YHeight 1
        /// and value 1 the result is (0, -2, 2). Rotaiond11 uses it for face 0 riding on face 5.
        /// </summary>
        private Vector3D GetTranslate_FlwP5_Rotate(double value)
        {
            var childLength = 2 * ViewModel.YHeight;
            double childCosValue = (double)((decimal)childLength * (decimal)Math.Cos(Math.PI / 2 * value));
            double childSinValue = (double)((decimal)childLength * (decimal)Math.Sin(Math.PI / 2 * value));
            return new Vector3D(0, childCosValue - childLength, childSinValue);
        }

        /// <summary>
        /// Gives the shift of a point 2*ZHeight along +Z from a hinge when the turn is value*180
        /// degrees about -X, which maps (0, 2Z) to (2Z sin, 2Z cos). With ZHeight 1: value 0.5
        /// gives (0, 2, -2) and value 1 gives (0, about 0, -4).
        /// </summary>
        private Vector3D GetTranslate_FlwP1_Rotate(double value)
        {
            var childLength = 2 * ViewModel.ZHeight;
            double childCosValue = (double)((decimal)childLength * (decimal)Math.Cos(Math.PI * value));
            double childSinValue = (double)((decimal)childLength * (decimal)Math.Sin(Math.PI * value));
            return new Vector3D(0, childSinValue, childCosValue - childLength);

        }

        /// <summary>
        /// The rotation centres sit at plus or minus XHeight, YHeight and ZHeight, so the three
        /// values act as half-extents of a box centred on the origin. In every sequence a face's
        /// first rotation clears its group, later rotations append, and any translate comes last. A
        /// Transform3DGroup applies its children in order, so a face first turns about its own
        /// hinge and then follows each face it hangs from, about that face's hinge in its cube
        /// position. CacheAnimations[1] is never transformed in any sequence, and indices 0 to 5
        /// must exist.
        /// </summary>
        public void Rotaiond1(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            var translate_FlwP3_Rotate = GetTranslate_FlwP3_Rotate(value);

            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(0, -y, -z), new Vector3D(-1, 0, 0), value * 90));

            // Face 0 hangs from face 3's far edge. Its own 90° turn and face 3's 90° turn are both
            // about X-parallel axes, so together they equal one 180° turn about face 0's hinge
            // followed by moving that hinge to where face 3 carries it, which is the FlwP3 shift.
            // The equivalence is exact: both sides share the same rotation and send the hinge
            // point to the same place.
            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(0, y, -z), new Vector3D(-1, 0, 0), value * 180));
            SetPageTranslate(CubeViewModel.CacheAnimations[0], translate_FlwP3_Rotate);

            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(0, -y, z), new Vector3D(1, 0, 0), value * 90));

            // The appended turn is about the X-parallel line through (-XHeight, -YHeight,
            // ZHeight), the same line face 5 turns about, so face 4 stays attached to face 5.
            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, 0, z), new Vector3D(0, 1, 0), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, z), new Vector3D(1, 0, 0), value * 90), false);

            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, y, 0), new Vector3D(0, 0, 1), value * 90));
            // The 180° turn about face 0's hinge line, followed by the FlwP3 shift, copies face
            // 0's whole motion, so face 2 rides on face 0.
            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, y, -z), new Vector3D(-1, 0, 0), value * 180), false);
            SetPageTranslate(CubeViewModel.CacheAnimations[2], translate_FlwP3_Rotate);
        }

        public void Rotaiond2(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            // Same as sequence 1, except that face 2 turns alone about its own Z-parallel edge at
            // y = -YHeight instead of riding on face 0.
            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, -y, 0), new Vector3D(0, 0, -1), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(0, -y, -z), new Vector3D(-1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(0, y, -z), new Vector3D(-1, 0, 0), value * 180));
            SetPageTranslate(CubeViewModel.CacheAnimations[0], GetTranslate_FlwP3_Rotate(value));

            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(0, -y, z), new Vector3D(1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, 0, z), new Vector3D(0, 1, 0), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, z), new Vector3D(1, 0, 0), value * 90), false);

        }

        public void Rotaiond3(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(0, -y, -z), new Vector3D(-1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(0, y, -z), new Vector3D(-1, 0, 0), value * 180));
            SetPageTranslate(CubeViewModel.CacheAnimations[0], GetTranslate_FlwP3_Rotate(value));

            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(0, -y, z), new Vector3D(1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, 0, z), new Vector3D(0, 1, 0), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, z), new Vector3D(1, 0, 0), value * 90), false);


            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, 0, -z), new Vector3D(0, 1, 0), value * 90));
            // The second turn is about face 3's hinge line, so in this sequence face 2 rides on
            // face 3.
            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, -y, -z), new Vector3D(-1, 0, 0), value * 90), false);

        }

        public void Rotaiond4(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            var translate_FlwP3_Rotate = GetTranslate_FlwP3_Rotate(value);
            var translate_FlwP1_Rotate = GetTranslate_FlwP1_Rotate(value);

            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, -y, 0), new Vector3D(0, 0, -1), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(0, -y, -z), new Vector3D(-1, 0, 0), value * 90));

            // Face 4 turns alone here, about its Z-parallel edge at (-XHeight, -YHeight).
            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, 0), new Vector3D(0, 0, 1), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(0, y, -z), new Vector3D(-1, 0, 0), value * 180));
            SetPageTranslate(CubeViewModel.CacheAnimations[0], translate_FlwP3_Rotate);

            // Face 5 hangs from face 0, which hangs from face 3, so its angle is 90+90+90 = 270°
            // about its own hinge. The shift adds where face 0 carries that hinge (FlwP1, over
            // face 0's 180° turn) to where face 3 carries face 0's hinge (FlwP3).
            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(0, y, z), new Vector3D(-1, 0, 0), value * 270));
            SetPageTranslate(CubeViewModel.CacheAnimations[5], translate_FlwP1_Rotate + translate_FlwP3_Rotate);
        }

        public void Rotaiond5(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(0, -y, -z), new Vector3D(-1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(0, y, -z), new Vector3D(-1, 0, 0), value * 180));
            SetPageTranslate(CubeViewModel.CacheAnimations[0], GetTranslate_FlwP3_Rotate(value));

            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(0, -y, z), new Vector3D(1, 0, 0), value * 90));

            // Same as sequence 3, except that face 4 turns alone about a Z-parallel edge instead
            // of riding on face 5.
            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, 0), new Vector3D(0, 0, 1), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, 0, -z), new Vector3D(0, 1, 0), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, -y, -z), new Vector3D(-1, 0, 0), value * 90), false);
        }

        public void Rotaiond6(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(0, -y, -z), new Vector3D(-1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(0, y, -z), new Vector3D(-1, 0, 0), value * 180));
            SetPageTranslate(CubeViewModel.CacheAnimations[0], GetTranslate_FlwP3_Rotate(value));

            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(0, -y, z), new Vector3D(1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, 0), new Vector3D(0, 0, 1), value * 90));

            // Here faces 4 and 2 each turn alone about their Z-parallel edges at y = -YHeight.
            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, -y, 0), new Vector3D(0, 0, -1), value * 90));
        }

        public void Rotaiond7(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(0, -y, -z), new Vector3D(-1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(0, y, -z), new Vector3D(-1, 0, 0), value * 180));
            SetPageTranslate(CubeViewModel.CacheAnimations[0], GetTranslate_FlwP3_Rotate(value));

            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, 0), new Vector3D(0, 0, 1), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, -y, 0), new Vector3D(0, 0, -1), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(-x, 0, z), new Vector3D(0, -1, 0), value * 90));
            // The appended turn matches face 4's hinge (axis +Z through (-XHeight, -YHeight)), so
            // face 5 rides on face 4.
            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(-x, -y, z), new Vector3D(0, 0, 1), value * 90), false);
        }

        public void Rotaiond8(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(0, -y, -z), new Vector3D(-1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(0, -y, z), new Vector3D(1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, -y, 0), new Vector3D(0, 0, -1), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, 0, -z), new Vector3D(0, -1, 0), value * 90));
            // Face 4 rides on face 3: the second turn is about face 3's hinge line.
            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, -z), new Vector3D(-1, 0, 0), value * 90), false);

            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(-x, y, 0), new Vector3D(0, 0, 1), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(-x, 0, -z), new Vector3D(0, -1, 0), value * 90), false);
            // Face 0 chains through face 4's own hinge, then face 3. The turn about the line at y
            // = +YHeight, followed by the FlwP3 shift, equals face 3's turn about its edge at y =
            // -YHeight, because turns about parallel lines differ only by how far the line moves.
            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(-x, y, -z), new Vector3D(-1, 0, 0), value * 90), false);
            SetPageTranslate(CubeViewModel.CacheAnimations[0], GetTranslate_FlwP3_Rotate(value));
        }

        public void Rotaiond9(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(0, -y, -z), new Vector3D(-1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(0, -y, z), new Vector3D(1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, 0, z), new Vector3D(0, -1, 0), value * 90));
            // The second turn is about face 5's hinge line, so face 2 rides on face 5.
            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, -y, z), new Vector3D(1, 0, 0), value * 90), false);

            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, 0, -z), new Vector3D(0, -1, 0), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, -z), new Vector3D(-1, 0, 0), value * 90), false);

            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(-x, y, 0), new Vector3D(0, 0, 1), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(-x, 0, -z), new Vector3D(0, -1, 0), value * 90), false);
            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(-x, y, -z), new Vector3D(-1, 0, 0), value * 90), false);
            SetPageTranslate(CubeViewModel.CacheAnimations[0], GetTranslate_FlwP3_Rotate(value));
        }

        public void Rotaiond10(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(0, -y, -z), new Vector3D(-1, 0, 0), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, -y, 0), new Vector3D(0, 0, -1), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(x, 0, z), new Vector3D(0, 1, 0), value * 90));
            // Face 5 rides on face 2: the second turn uses face 2's axis (0, 0, -1) through
            // (XHeight, -YHeight).
            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(x, -y, z), new Vector3D(0, 0, -1), value * 90), false);

            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, 0, -z), new Vector3D(0, -1, 0), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, -z), new Vector3D(-1, 0, 0), value * 90), false);

            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(-x, y, 0), new Vector3D(0, 0, 1), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(-x, 0, -z), new Vector3D(0, -1, 0), value * 90), false);
            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(-x, y, -z), new Vector3D(-1, 0, 0), value * 90), false);
            SetPageTranslate(CubeViewModel.CacheAnimations[0], GetTranslate_FlwP3_Rotate(value));
        }

        public void Rotaiond11(double value)
        {
            double x = ViewModel.XHeight;
            double y = ViewModel.YHeight;
            double z = ViewModel.ZHeight;

            SetPageRotation(CubeViewModel.CacheAnimations[5], AnimationDetail.Instance(new Vector3D(0, -y, z), new Vector3D(1, 0, 0), value * 90));

            // Face 0 hangs from face 5, which turns about +X, so the 180° combined turn is about
            // +X and the shift comes from the +Z variant, FlwP5.
            SetPageRotation(CubeViewModel.CacheAnimations[0], AnimationDetail.Instance(new Vector3D(0, y, z), new Vector3D(1, 0, 0), value * 180));
            SetPageTranslate(CubeViewModel.CacheAnimations[0], GetTranslate_FlwP5_Rotate(value));

            SetPageRotation(CubeViewModel.CacheAnimations[4], AnimationDetail.Instance(new Vector3D(-x, -y, 0), new Vector3D(0, 0, 1), value * 90));

            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(-x, 0, -z), new Vector3D(0, 1, 0), value * 90));
            // Face 3 rides on face 4, whose hinge is the +Z axis through (-XHeight, -YHeight).
            SetPageRotation(CubeViewModel.CacheAnimations[3], AnimationDetail.Instance(new Vector3D(-x, -y, -z), new Vector3D(0, 0, 1), value * 90), false);

            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(x, 0, -z), new Vector3D(0, 1, 0), value * 90));
            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(-x, 0, -z), new Vector3D(0, 1, 0), value * 90), false);
            // Face 2 chains through face 3's own hinge, then face 4's, so it hangs two faces away
            // from the fixed face.
            SetPageRotation(CubeViewModel.CacheAnimations[2], AnimationDetail.Instance(new Vector3D(-x, -y, -z), new Vector3D(0, 0, 1), value * 90), false);
        }

        /// <summary>
        /// Reuses the visual's Transform3DGroup if it has one; otherwise it replaces whatever
        /// Transform the visual had with a new group. clear=true empties the group first, which
        /// also drops any translate from an earlier call, so each face's first rotation in a pass
        /// must clear and must come before that face's other transforms. Angles are in degrees, as
        /// AxisAngleRotation3D expects, and Center becomes the pivot point.
        /// </summary>
        private void SetPageRotation(Visual3D visual, AnimationDetail detail, bool clear = true)
        {
            Transform3DGroup group;
            if (visual.Transform is Transform3DGroup)
            {
                group = (visual.Transform as Transform3DGroup);
                if (clear)
                {
                    group.Children.Clear();
                }
            }
            else
            {
                group = new Transform3DGroup();
                visual.Transform = group;
            }
            var matrix = new RotateTransform3D(new AxisAngleRotation3D(detail.Axis, detail.Angle), detail.Center.ToPoint3D());
            group.Children.Add(matrix);
        }

        /// <summary>
        /// Only appends and never clears, so it must follow a clearing SetPageRotation on the same
        /// visual in the same pass; otherwise shifts from earlier frames pile up. Because it is
        /// added last, the shift applies after all of the group's rotations.
        /// </summary>
        private void SetPageTranslate(Visual3D visual, Vector3D translate)
        {
            Transform3DGroup group;
            if (visual.Transform is Transform3DGroup)
            {
                group = (visual.Transform as Transform3DGroup);
            }
            else
            {
                group = new Transform3DGroup();
                visual.Transform = group;
            }
            var trans = new TranslateTransform3D(translate);
            group.Children.Add(trans);
        }

        /// <summary>
        /// Describes one hinge turn: Center is a point on the hinge line, Axis is its direction,
        /// whose sign sets the turn direction by the right-hand rule, and Angle is in degrees.
        /// </summary>
        private class AnimationDetail
        {
            public static AnimationDetail Instance(Vector3D center, Vector3D axis, double angle)
            {
                return new AnimationDetail()
                {
                    Center = center,
                    Axis = axis,
                    Angle = angle
                };
            }

            public Vector3D Center { get; set; }

            public Vector3D Axis { get; set; }

            public double Angle { get; set; }
        }
        #endregion

        public override ISaveInfo GetViewPortUnfold()
        {
            // Tags whatever the base builds as GeometryType.Cube.
            var viewport = base.GetViewPortUnfold();
            viewport.Type = GeometryType.Cube;
            return viewport;
        }
    }
}
