/*
 * Draws one stroke of a character as a WPF shape and reveals it by animating a dash length along
 * its geometry. Setting Strokes builds a storyboard that drives StrokeValue from 0 to a length
 * derived from Medians, and each StrokeValue change rewrites StrokeDashArray so a longer dash
 * becomes visible. StartAnimation plays that storyboard, ResetAnimation hides the stroke again,
 * and HoldEndAnimation jumps straight to the fully drawn state. The AnimationInfo passed in is
 * shared with the caller, and IsCompleted on it tracks whether the stroke is fully shown. When
 * Continue is set, a finished storyboard calls NextStroke with Order + 1 so a sequence of strokes
 * can chain.
 */
using RG.WPF.Chinese.Controls;
using RG.WPF.Chinese.Model;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Point = System.Windows.Point;

namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// 笔画控件
    /// </summary>
    public class CharacterStrokeAnimation : Shape
    {
        /// <summary>
        /// Continue依赖项属性
        /// </summary>
        public static readonly DependencyProperty ContinueProperty =
            DependencyProperty.Register("Continue", typeof(bool), typeof(CharacterStrokeAnimation),
                new PropertyMetadata(false));

        /// <summary>
        /// 速度
        /// </summary>
        public static readonly DependencyProperty SpeedProperty =
            DependencyProperty.Register("Speed", typeof(double), typeof(CharacterStrokeAnimation),
                new PropertyMetadata(1.0, OnSpeedChanged));

        /// <summary>
        /// 笔画长度
        /// </summary>
        public static readonly DependencyProperty MediansProperty =
            DependencyProperty.Register("Medians", typeof(int), typeof(CharacterStrokeAnimation),
                new PropertyMetadata(0));

        /// <summary>
        /// 下一笔
        /// </summary>
        public static readonly DependencyProperty NextStrokeProperty =
            DependencyProperty.Register("NextStroke", typeof(Action<int>), typeof(CharacterStrokeAnimation),
                new PropertyMetadata(null));

        /// <summary>
        /// 笔画图形
        /// </summary>
        public static readonly DependencyProperty StrokesProperty =
            DependencyProperty.Register("Strokes", typeof(Geometry), typeof(CharacterStrokeAnimation),
                new PropertyMetadata(null, OnDataChanged));

        /// <summary>
        /// 笔画进度值
        /// </summary>
        public static readonly DependencyProperty StrokeValueProperty =
            DependencyProperty.Register("StrokeValue", typeof(double), typeof(CharacterStrokeAnimation),
                new PropertyMetadata(0.0, OnStrokeValueChanged));

        /// <summary>
        /// 控件构建方法
        /// </summary>
        static CharacterStrokeAnimation()
        {
            // Points the default style key at this type so a theme style keyed by
            // CharacterStrokeAnimation is applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CharacterStrokeAnimation),
                new FrameworkPropertyMetadata(typeof(CharacterStrokeAnimation)));
        }

        /// <summary>
        /// 动画信息
        /// </summary>
        public AnimationInfo AnimationInfo;

        /// <summary>
        /// 动画信息
        /// </summary>
        /// <param name="animationInfo"></param>
        /// <param name="order"></param>
        public CharacterStrokeAnimation(AnimationInfo animationInfo, int order)
        {
            AnimationInfo = animationInfo;
            Order = order;
            // Copies the order into the shared AnimationInfo so the caller can see which stroke it
            // describes.
            AnimationInfo.Order = order;
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Created by OnDataChanged or, if Strokes was never set, lazily by StartAnimation; it
        /// targets StrokeValue on this control.
        /// </summary>
        private Storyboard storyboard;

        /// <summary>
        /// Kept separately so OnSpeedChanged can change its Duration after the storyboard exists.
        /// </summary>
        private DoubleAnimation animation;

        /// <summary>
        /// 笔画次序
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// 完成后继续下一笔
        /// </summary>
        public bool Continue
        {
            get => (bool)GetValue(ContinueProperty);
            set => SetValue(ContinueProperty, value);
        }

        /// <summary>
        /// 速度
        /// </summary>
        public double Speed
        {
            get => (double)GetValue(SpeedProperty);
            set => SetValue(SpeedProperty, value);
        }

        /// <summary>
        /// 速度
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnSpeedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CharacterStrokeAnimation path && path.animation != null)
            {
                // Speed is the duration in seconds of one stroke, so a larger value draws more
                // slowly; before the animation exists, the new Speed is only read when the
                // animation is built.
                path.animation.Duration = new Duration(TimeSpan.FromSeconds((double)e.NewValue));
            }
        }

        /// <summary>
        /// 笔画长度
        /// </summary>
        public int Medians
        {
            get => (int)GetValue(MediansProperty);
            set => SetValue(MediansProperty, value);
        }

        /// <summary>
        /// 下一笔
        /// </summary>
        public Action<int> NextStroke
        {
            get => (Action<int>)GetValue(NextStrokeProperty);
            set => SetValue(NextStrokeProperty, value);
        }

        /// <summary>
        /// 笔画图形
        /// </summary>
        public Geometry Strokes
        {
            get => (Geometry)GetValue(StrokesProperty);
            set => SetValue(StrokesProperty, value);
        }

        /// <summary>
        /// 笔画图形变更
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnDataChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is CharacterStrokeAnimation stroke)) return;
            stroke.storyboard = new Storyboard();
            // The end value is half of Medians + 1, rounded up: Medians 7 gives 4, and Medians 8
            // gives ceil(4.5) = 5. Medians is read here, so it must be set before Strokes for the
            // value to take effect.
            stroke.animation = new DoubleAnimation(0, Math.Ceiling((stroke.Medians + 1) / 2.0),
                new Duration(TimeSpan.FromSeconds(stroke.Speed)));
            stroke.storyboard.Children.Add(stroke.animation);
            Storyboard.SetTarget(stroke.animation, stroke);
            Storyboard.SetTargetProperty(stroke.animation, new PropertyPath(StrokeValueProperty));
            // A zero-length dash with flat caps draws nothing, so the stroke starts out invisible.
            stroke.StrokeDashArray = new DoubleCollection { 0, stroke.Medians };
            stroke.storyboard.Completed += (sender, p) =>
            {
                if (stroke.Continue)
                {
                    // Continue is cleared after the callback, so the chain moves on once per
                    // request.
                    stroke.NextStroke?.Invoke(stroke.Order + 1);
                    stroke.Continue = false;
                }
            };
            stroke.storyboard.Stop();
            // A newly assigned geometry stays hidden until StartAnimation or HoldEndAnimation
            // shows it.
            stroke.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 笔画进度值
        /// </summary>
        public double StrokeValue
        {
            get => (double)GetValue(StrokeValueProperty);
            set => SetValue(StrokeValueProperty, value);
        }

        /// <summary>
        /// The shape renders whatever geometry Strokes holds; it has nothing to render while
        /// Strokes is null.
        /// </summary>
        protected override Geometry DefiningGeometry => Strokes;

        /// <summary>
        /// 笔画进度值变更
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void OnStrokeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CharacterStrokeAnimation path)
            {
                // The dash length follows the animated value and the gap is fixed at 10. Both are
                // measured in multiples of StrokeThickness, so the visible part grows along the
                // path as the value rises.
                path.StrokeDashArray = new DoubleCollection { (double)e.NewValue, 10 };
            }
        }

        /// <summary>
        /// 动画标识
        /// </summary>
        private bool Animating { get; set; }

        /// <summary>
        /// 动画
        /// </summary>
        public void StartAnimation()
        {
            if (storyboard == null)
            {
                storyboard = new Storyboard();
                // This fallback builds the end value without rounding up, so Medians 8 ends at 4.5
                // here.
                animation = new DoubleAnimation(0, (Medians + 1) / 2.0, new Duration(TimeSpan.FromSeconds(Speed)));
                storyboard.Children.Add(animation);
                Storyboard.SetTarget(animation, this);
                Storyboard.SetTargetProperty(animation, new PropertyPath(StrokeValueProperty));
            }
            // Round caps make the growing dash look like a brush tip; ResetAnimation switches back
            // to flat caps so the zero-length dash stays invisible.
            StrokeStartLineCap = PenLineCap.Round;
            StrokeEndLineCap = PenLineCap.Round;
            BringToFront();
            // Each call attaches another Completed handler; each one clears Animating and marks
            // the shared info completed.
            storyboard.Completed += (sender, p) =>
            {
                Animating = false;
                AnimationInfo.IsCompleted = true;
            };
            Visibility = Visibility.Visible;
            // The stroke counts as unfinished until the storyboard completes.
            AnimationInfo.IsCompleted = false;
            storyboard.Begin();
            Animating = true;
        }

        /// <summary>
        /// 置前笔顺画
        /// </summary>
        public void BringToFront()
        {
            var canvas = Parent as Canvas;
            if (canvas == null) return;
            // Only sibling stroke controls on the same Canvas are compared. If there are none, or
            // the parent is not a Canvas, the Z-index is left unchanged.
            var other = canvas.Children.OfType<CharacterStrokeAnimation>().Where(x => x != this);
            if (other.Count() > 0)
            {
                var i = other.Select(x => Panel.GetZIndex(x)).Max();
                // One above the highest sibling, so the stroke being drawn paints over the strokes
                // already shown.
                Panel.SetZIndex(this, i + 1);
            }
        }

        /// <summary>
        /// Reset
        /// </summary>
        public void ResetAnimation()
        {
            if (Animating && storyboard != null)
            {
                // Stopping the storyboard removes the animated value, so the local values set
                // below take effect.
                storyboard.Stop();
            }
            AnimationInfo.IsCompleted = false;
            StrokeStartLineCap = PenLineCap.Flat;
            StrokeEndLineCap = PenLineCap.Flat;
            // A zero dash length together with flat caps, plus Hidden, leaves nothing drawn.
            StrokeValue = 0;
            Visibility = Visibility.Hidden;
            Animating = false;
            // Clearing Continue stops a pending chain from advancing to the next stroke.
            Continue = false;
        }

        /// <summary>
        /// Hold
        /// </summary>
        public void HoldEndAnimation(bool force = false)
        {
            if (Animating && storyboard != null)
            {
                storyboard.Stop();
            }
            // The stroke is completed only if it was playing, queued to continue, or forced;
            // otherwise its current state is kept.
            if (Animating || Continue || force)
            {
                AnimationInfo.IsCompleted = true;
                StrokeStartLineCap = PenLineCap.Round;
                StrokeEndLineCap = PenLineCap.Round;
                // Uses the same rounded-up end value that OnDataChanged animates to, for example 5
                // when Medians is 8, so the whole stroke is shown.
                StrokeValue = Math.Ceiling((Medians + 1) / 2.0);
                Visibility = Visibility.Visible;
            }
            Animating = false;
            // Both flags are cleared in every case, so a later Completed event does not chain to
            // the next stroke.
            Continue = false;
        }

        /// <summary>
        /// 重载方法
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
