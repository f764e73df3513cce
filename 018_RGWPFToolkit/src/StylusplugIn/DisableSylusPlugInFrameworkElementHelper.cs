using Com.Zenvelin.Utils;
using RG.WPF.Toolkit.Controls;
using System;
using System.Windows;

namespace RG.WPF.Toolkit.StylusplugIn
{
    public static class DisableSylusPlugInFrameworkElementHelper
    {
        /// <summary>
        /// Turns off the ink pass-through of every stylus plug-in button in the content (the
        /// content itself included), so that outside an ink surface a pen press on them is an
        /// ordinary click. May be called from any thread: the work runs on the content's
        /// dispatcher.
        /// </summary>
        public static void DisableAllSylusPlugInFrameworkElementInContent(DependencyObject content)
        {
            if (content == null)
            {
                return;
            }
            if (!content.Dispatcher.CheckAccess())
            {
                content.Dispatcher.BeginInvoke(new Action(() => DisableAllSylusPlugInFrameworkElementInContent(content)));
                return;
            }
            Disable(content);
            foreach (DependencyObject child in TreeHelper.FindChildren<DependencyObject>(content))
            {
                Disable(child);
            }
        }

        private static void Disable(DependencyObject element)
        {
            if (element is StylusPlugInButton button)
            {
                button.PassThrough.Enabled = false;
            }
            else if (element is StylusPlugInToggleButton toggleButton)
            {
                toggleButton.PassThrough.Enabled = false;
            }
        }
    }
}
