/*
 * Immutable event data holding an input device ID, a touch count and a point. The constructor
 * takes them in ID, count, point order, which differs from the field order.
 */
using System;
using System.Windows;

namespace Com.Zenvelin.Internal.Event
{
    public class PPTModeDeviceUpEventArgs : EventArgs
    {
        private int _inputDeviceID;
        private Point _point;
        private int _touchOverCount;

        public PPTModeDeviceUpEventArgs(int deviceID, int touchOverCount, Point point)
        {
            _inputDeviceID = deviceID;
            _touchOverCount = touchOverCount;
            _point = point;
        }


        /// <summary>
        /// 展台输入设备ID
        /// </summary>
        public int DeviceID => _inputDeviceID;

        public int TouchOverCount => _touchOverCount;
        public Point Point => _point;
    }
}
