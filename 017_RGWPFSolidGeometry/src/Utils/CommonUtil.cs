using System;
using System.Windows.Media.Animation;
using Com.Zenvelin.Utils;

namespace RG.WPF.SolidGeometry.Utils
{
    public static class CommonUtil
    {
        /// <summary>
        /// Runs the action once, seconds from now, on the UI thread.
        /// </summary>
        public static void StartTimer(double seconds, Action action)
        {
            BasicUtil.SetDispatcherTimer(() => action?.Invoke(), (long)(seconds * 1000), true);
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
