using System;
using System.Linq;
using System.Runtime.InteropServices;
using Com.Zenvelin.Utils;
using DirectShowLib;

namespace Com.Zenvelin.AppInteraction.Helpers
{
    /// <summary>
    /// The camera's picture settings and focus, set through DirectShow on the capture device of
    /// the given name (the name Windows lists it under). A device that is not there, or lacks the
    /// control, is left as it is.
    /// </summary>
    public class DirectShowHelper
    {
        /// <summary>
        /// Puts brightness, contrast, white balance and the other picture settings back to the
        /// device's defaults, automatic where the device offers it.
        /// </summary>
        public void SetDefaultCamPrams(string deviceName)
        {
            UseDevice(deviceName, filter =>
            {
                IAMVideoProcAmp procAmp = filter as IAMVideoProcAmp;
                if (procAmp == null)
                {
                    return;
                }
                foreach (VideoProcAmpProperty property in Enum.GetValues(typeof(VideoProcAmpProperty)))
                {
                    int min, max, step, defaultValue;
                    VideoProcAmpFlags flags;
                    if (procAmp.GetRange(property, out min, out max, out step, out defaultValue, out flags) == 0)
                    {
                        procAmp.Set(property, defaultValue, flags.HasFlag(VideoProcAmpFlags.Auto) ? VideoProcAmpFlags.Auto : VideoProcAmpFlags.Manual);
                    }
                }
            });
        }

        /// <summary>
        /// Turns auto-focus on, or off with the focus held at value.
        /// </summary>
        public void SetFocus(string deviceName, bool auto, int value)
        {
            UseDevice(deviceName, filter =>
            {
                IAMCameraControl control = filter as IAMCameraControl;
                if (control != null)
                {
                    control.Set(CameraControlProperty.Focus, value, auto ? CameraControlFlags.Auto : CameraControlFlags.Manual);
                }
            });
        }

        /// <summary>
        /// Whether the device can focus by itself.
        /// </summary>
        public bool IsFocusSupport(string deviceName)
        {
            bool support = false;
            UseDevice(deviceName, filter =>
            {
                IAMCameraControl control = filter as IAMCameraControl;
                int min, max, step, defaultValue;
                CameraControlFlags flags;
                support = control != null
                    && control.GetRange(CameraControlProperty.Focus, out min, out max, out step, out defaultValue, out flags) == 0
                    && flags.HasFlag(CameraControlFlags.Auto);
            });
            return support;
        }

        private void UseDevice(string deviceName, Action<object> action)
        {
            try
            {
                DsDevice device = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).FirstOrDefault(d => d.Name == deviceName);
                if (device == null)
                {
                    return;
                }
                // IUnknown: the capture filter itself, asked for its controls by cast
                Guid unknown = new Guid("00000000-0000-0000-C000-000000000046");
                object filter;
                device.Mon.BindToObject(null, null, ref unknown, out filter);
                try
                {
                    action(filter);
                }
                finally
                {
                    Marshal.ReleaseComObject(filter);
                }
            }
            catch (Exception e)
            {
                LogUtil.Log.Error("DirectShowHelper " + deviceName, e);
            }
        }
    }
}
