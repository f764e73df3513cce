using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace RG.WPF.Toolkit.Controls.CommonTool
{
    /// <summary>
    /// Shows a time as mm:ss and counts it once a second while started. A meter whose
    /// CountSecond was last set to a positive number counts down and stops at zero; one set to
    /// zero counts up. SyncTimeEvent reports the count each time it is set and on every tick.
    /// </summary>
    public class TimeMeter : Viewbox
    {
        public delegate void SyncTime(int countSeconds);

        public event SyncTime SyncTimeEvent;

        private readonly TextBlock text;
        private readonly DispatcherTimer timer;
        private int countSecond;
        private bool isCountDown;
        private bool isStart;

        public TimeMeter()
        {
            StretchDirection = StretchDirection.DownOnly;
            text = new TextBlock
            {
                FontSize = 72,
                FontFamily = new FontFamily("Consolas, Arial"),
                FontWeight = FontWeights.Bold,
                Margin = new Thickness(8),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            Child = text;
            timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            timer.Tick += Timer_Tick;
            Show();
        }

        /// <summary>
        /// The seconds shown. Setting it also sets the direction: a positive number is a
        /// countdown from it, zero a count up from zero.
        /// </summary>
        public int CountSecond
        {
            get { return countSecond; }
            set
            {
                countSecond = Math.Max(0, value);
                isCountDown = countSecond > 0;
                Show();
                SyncTimeEvent?.Invoke(countSecond);
            }
        }

        /// <summary>
        /// Starts (true) or pauses (false) the count. A finished countdown does not start again
        /// until CountSecond is set.
        /// </summary>
        public bool IsStart
        {
            get { return isStart; }
            set
            {
                isStart = value && !(isCountDown && countSecond == 0);
                if (isStart)
                {
                    timer.Start();
                }
                else
                {
                    timer.Stop();
                }
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            countSecond += isCountDown ? -1 : 1;
            if (isCountDown && countSecond <= 0)
            {
                countSecond = 0;
                IsStart = false;
            }
            Show();
            SyncTimeEvent?.Invoke(countSecond);
        }

        private void Show()
        {
            text.Text = string.Format("{0:00}:{1:00}", countSecond / 60, countSecond % 60);
        }
    }
}
