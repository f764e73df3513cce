/*
 * Shows the upgrade dialog in a forced form, with the cancel and close buttons hidden so it cannot
 * be dismissed from those controls. Show moves onto the UI thread when needed and reuses the base
 * class's static myBox, creating a ForcedUpgrade centered on its owner only when myBox is null.
 */
using System;
using System.Threading;
using System.Windows;
using Com.Zenvelin.Login.DataModel;

namespace Com.Zenvelin.Login.Windows
{
    /// <summary>
    /// 强制升级弹窗
    /// </summary>
    internal class ForcedUpgrade : UpgradeWindow
    {
        /// <summary>
        /// 初始化
        /// </summary>
        public ForcedUpgrade()
        {
            btnCancel.Visibility = Visibility.Collapsed;
            btnClose.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <param name="msg"></param>
        public ForcedUpgrade(AppVersion msg)
            : this()
        {
            this.versionInfo = msg;
        }

        /// <summary>
        /// 弹框显示
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="info"></param>
        public static void Show(Window owner, AppVersion info)
        {
            if (Application.Current == null)
            {
                return;
            }

            //非ui线程
            if (Application.Current.Dispatcher.Thread != Thread.CurrentThread)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Show(owner, info);
                }));
                return;
            }

            // Any window already held in myBox is shown as it is, and info is not applied to it.
            if (null == myBox)
            {
                myBox = new ForcedUpgrade(info)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
            }

            myBox.Owner = owner;
            myBox.Show();
        }
    }
}
