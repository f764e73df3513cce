/*
 * Supplies WPF's animation system with Matrix values: the clock's progress, reshaped by
 * EasingFunction when one is set, blends From into To, and a clone is created through
 * CreateInstanceCore. From, To and EasingFunction are dependency properties, so they can be set in
 * code or bound.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Com.Zenvelin.WhiteBoard
{
    /// <summary>
    /// Animates a Matrix from From to To, each of its six values in a straight line along the
    /// eased progress (the toolbar slide of WhiteBoardControl).
    /// </summary>
    public class MatrixAnimation : AnimationTimeline
    {
        /// <summary>
        /// Both ends default to identity, and the animated property's own current value
        /// (defaultOriginValue) is never used, so an unset From starts at identity.
        /// </summary>
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(Matrix), typeof(MatrixAnimation), new PropertyMetadata(Matrix.Identity));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(Matrix), typeof(MatrixAnimation), new PropertyMetadata(Matrix.Identity));

        /// <summary>
        /// No default; null leaves the progress linear.
        /// </summary>
        public static readonly DependencyProperty EasingFunctionProperty =
            DependencyProperty.Register("EasingFunction", typeof(IEasingFunction), typeof(MatrixAnimation));

        public MatrixAnimation()
        {
        }

        public MatrixAnimation(Matrix from, Matrix to, Duration duration)
        {
            From = from;
            To = to;
            Duration = duration;
        }

        public Matrix From
        {
            get { return (Matrix)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public Matrix To
        {
            get { return (Matrix)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public IEasingFunction EasingFunction
        {
            get { return (IEasingFunction)GetValue(EasingFunctionProperty); }
            set { SetValue(EasingFunctionProperty, value); }
        }

        public override Type TargetPropertyType
        {
            get { return typeof(Matrix); }
        }

        /// <summary>
        /// Freezable needs this to make copies when the timeline is cloned or frozen.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new MatrixAnimation();
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            // Without a current progress, From is returned.
            if (animationClock.CurrentProgress == null)
            {
                return From;
            }
            double progress = animationClock.CurrentProgress.Value;
            if (EasingFunction != null)
            {
                // Easing output is not clamped, so a curve leaving the 0 to 1 range overshoots
                // past To or before From.
                progress = EasingFunction.Ease(progress);
            }
            Matrix from = From;
            Matrix to = To;
            // For example, OffsetY 0 to 60 at eased progress 0.5 gives 30.
            return new Matrix(
                from.M11 + (to.M11 - from.M11) * progress,
                from.M12 + (to.M12 - from.M12) * progress,
                from.M21 + (to.M21 - from.M21) * progress,
                from.M22 + (to.M22 - from.M22) * progress,
                from.OffsetX + (to.OffsetX - from.OffsetX) * progress,
                from.OffsetY + (to.OffsetY - from.OffsetY) * progress);
        }
    }
}
