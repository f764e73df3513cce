/*
 * Builds the gesture hint: a translucent dot in a canvas, moved sideways by an animation on a
 * shared TranslateTransform.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// The hint that shows the whiteboard gestures: a finger mark swiping across, repeated
    /// while the hint is shown, until StopPlay.
    /// </summary>
    public class ThumbsPointWindow : PointWindow
    {
        private readonly TranslateTransform move;
        private readonly DoubleAnimation swipe;

        public ThumbsPointWindow() : this(new TranslateTransform())
        {
        }

        /// <summary>
        /// The transform comes in as a parameter so the same instance can be placed in the picture
        /// passed to the base constructor and also kept in a field, which a base-constructor
        /// argument cannot reach.
        /// </summary>
        private ThumbsPointWindow(TranslateTransform move)
            : base("在白板上用多根手指滑动，可以翻页和移动画布", new System.Windows.Controls.Canvas
            {
                Width = 240,
                Height = 60,
                Margin = new Thickness(0, 0, 0, 16),
                Children = { new Ellipse { Width = 40, Height = 40, Margin = new Thickness(0, 10, 0, 0), Fill = new SolidColorBrush(Color.FromArgb(0x99, 0x18, 0x90, 0xFF)), RenderTransform = move } }
            })
        {
            this.move = move;
            // Moves 0 to 200 pixels in 1.2 seconds; without AutoReverse each repeat jumps back to
            // 0.
            swipe = new DoubleAnimation(0, 200, TimeSpan.FromSeconds(1.2)) { RepeatBehavior = RepeatBehavior.Forever };
            IsVisibleChanged += (s, e) =>
            {
                if (IsVisible)
                {
                    // Restarts the animation each time the window becomes visible; hiding the
                    // window does not stop it.
                    this.move.BeginAnimation(TranslateTransform.XProperty, swipe);
                }
            };
        }

        /// <summary>
        /// Stops the gesture animation.
        /// </summary>
        public void StopPlay()
        {
            // A null animation removes the running one, and X returns to its base value of 0.
            move.BeginAnimation(TranslateTransform.XProperty, null);
        }
    }
}
