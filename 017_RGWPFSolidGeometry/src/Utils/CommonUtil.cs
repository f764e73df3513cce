using System;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RG.WPF.SolidGeometry.Utils
{
    public static class CommonUtil
    {
        /// <summary>
        /// Runs the action once, seconds from now, on the UI thread.
        /// </summary>
        public static void StartTimer(double seconds, Action action)
        {
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(seconds) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                action?.Invoke();
            };
            timer.Start();
        }

        /// <summary>
        /// Stops the storyboard (its animations let go of their properties) and forgets it.
        /// </summary>
        public static void StopStoryboard(ref Storyboard storyboard)
        {
            if (storyboard == null)
            {
                return;
            }
            storyboard.Stop();
            storyboard = null;
        }
    }
}
