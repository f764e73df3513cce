using System;
using System.ComponentModel;

namespace Com.Zenvelin.Utils
{
    /// <summary>
    /// Process-wide state the parts share and bind to; WPF listens to StaticPropertyChanged.
    /// </summary>
    public static class GlobalNotifyProperty
    {
        private static bool isEnableOneStroke;
        private static bool netError;
        private static double primaryScreenHeight;
        private static double primaryScreenWidth;

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        /// <summary>
        /// One-stroke mode of the whiteboard (the whole writing stays one stroke).
        /// </summary>
        public static bool IsEnableOneStroke
        {
            get { return isEnableOneStroke; }
            set { isEnableOneStroke = value; OnChanged(nameof(IsEnableOneStroke)); }
        }

        /// <summary>
        /// The network is down: the web calls fail at once.
        /// </summary>
        public static bool NetError
        {
            get { return netError; }
            set { netError = value; OnChanged(nameof(NetError)); }
        }

        public static double PrimaryScreenHeight
        {
            get { return primaryScreenHeight; }
            set { primaryScreenHeight = value; OnChanged(nameof(PrimaryScreenHeight)); }
        }

        public static double PrimaryScreenWidth
        {
            get { return primaryScreenWidth; }
            set { primaryScreenWidth = value; OnChanged(nameof(PrimaryScreenWidth)); }
        }

        private static void OnChanged(string name)
        {
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(name));
        }
    }
}
