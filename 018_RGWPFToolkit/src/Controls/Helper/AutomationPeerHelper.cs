using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls.Primitives;

namespace RG.WPF.Toolkit.Controls.Helper
{
    public static class AutomationPeerHelper
    {
        /// <summary>
        /// Clicks the button as a user would, through its automation peer: a toggle button
        /// toggles, any other button raises Click (and runs its Command).
        /// </summary>
        public static void InvokeIt(ButtonBase button)
        {
            if (button == null || !button.IsEnabled)
            {
                return;
            }
            AutomationPeer peer = UIElementAutomationPeer.CreatePeerForElement(button);
            if (peer?.GetPattern(PatternInterface.Toggle) is IToggleProvider toggle)
            {
                toggle.Toggle();
            }
            else if (peer?.GetPattern(PatternInterface.Invoke) is IInvokeProvider invoke)
            {
                invoke.Invoke();
            }
        }
    }
}
