using System;
using System.Windows;

namespace Com.Zenvelin.MyMessage
{
    /// <summary>
    /// What MateMessageBox shows: the message (and a second line), the icon, the buttons and
    /// their texts, and the window it belongs to.
    /// </summary>
    public class MsgInfo
    {
        public string FirstMsg { get; set; }

        public string SecMsg { get; set; }

        public string OkContent { get; set; }

        public string CancleContent { get; set; }

        public MessageBoxButton BtnType { get; set; } = MessageBoxButton.OK;

        public MessageBoxImage BIcon { get; set; } = MessageBoxImage.None;

        public Window Owner { get; set; }

        public TextAlignment TxtTextAlignment { get; set; } = TextAlignment.Center;

        public double TxtMaxWitth { get; set; } = 360;

        /// <summary>
        /// A press outside the box closes it (as Cancel), after MouseHookAction runs.
        /// </summary>
        public bool IsSetMouseHook { get; set; }

        public Action MouseHookAction { get; set; }
    }
}
