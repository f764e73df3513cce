/*
 * Short-lived notice that shows a courseware name and closes itself after three seconds, or sooner
 * if its close button is clicked.
 */
using Com.Zenvelin.Courseware.Dictionaries;
using Com.Zenvelin.Courseware.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Com.Zenvelin.Courseware.Windows
{
    /// <summary>
    /// WinCoursewareFileOpenBox.xaml 的交互逻辑
    /// </summary>
    public partial class WinCoursewareFileOpenBox : Window
    {
        CoursewareModel desmodel;

        public WinCoursewareFileOpenBox(Window owner, CoursewareModel model)
        {
            InitializeComponent();
            lb_msg.Text = model.Name;
            desmodel = model;
            StartCloseTimer();
        }
        private void Btn_Close(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void StartCloseTimer()
        {
            // Each constructor call starts its own timer, and the window closes on that timer's
            // first tick.
            DispatcherTimer timer = new DispatcherTimer()
            {
                Interval = TimeSpan.FromSeconds(3),
            };
            timer.Tick += TimerTick;
            timer.Start();
        }
        private void TimerTick(object sender, EventArgs e)
        {
            DispatcherTimer timer = (DispatcherTimer)sender;
            // Stopping the timer and unhooking the handler makes the tick fire only once, and the
            // timer no longer holds a reference back to this window.
            timer.Stop();
            timer.Tick -= TimerTick;
            this.Close();
        }
    }
}
