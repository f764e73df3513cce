using RG.WPF.Toolkit.Controls.Helper;
using System.Windows.Controls.Primitives;

namespace Com.Zenvelin.Extensions
{
    internal static class ButtonExtension
    {
        /// <summary>
        /// Clicks the button as a user would (AutomationPeerHelper.InvokeIt).
        /// </summary>
        public static void InvokeIt(this ButtonBase button)
        {
            AutomationPeerHelper.InvokeIt(button);
        }
    }
}
