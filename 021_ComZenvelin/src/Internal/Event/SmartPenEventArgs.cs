/*
 * Event data pairing an input device with a StylusPointCollection. Both references are stored as
 * passed, so the collection stays shared with the caller and later changes to it show through.
 */
using System.Windows.Input;

namespace Com.Zenvelin.Internal.Event
{
    public class SmartPenEventArgs : System.EventArgs
    {
        private InputDevice _inputDevice;
        private StylusPointCollection _stylusPoints;
        
        /// <summary>
        /// 手写笔事件参数类型
        /// </summary>
        /// <param name="device">输入设备</param>
        /// <param name="points">手写点集合</param>
        public SmartPenEventArgs(InputDevice device,StylusPointCollection points)
        {
            _inputDevice = device;
            _stylusPoints = points;
        }
        public InputDevice Device => _inputDevice;

        public StylusPointCollection StylusPointCollection => _stylusPoints;
    }
}
