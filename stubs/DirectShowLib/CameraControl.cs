// Stands in for DirectShowLib (not served): the camera and picture controls of a capture device
// (IAMCameraControl, IAMVideoProcAmp and their property and flag enums), the COM interfaces
// Windows' capture filters implement, declared as the library declares them (the
// methods after Set, which nothing calls, left off). Only what 001's
// DirectShowHelper calls.
namespace DirectShowLib
{
    using System.Runtime.InteropServices;

    public enum CameraControlProperty
    {
        Pan = 0,
        Tilt,
        Roll,
        Zoom,
        Exposure,
        Iris,
        Focus
    }

    [System.Flags]
    public enum CameraControlFlags
    {
        None = 0x0,
        Auto = 0x0001,
        Manual = 0x0002
    }

    public enum VideoProcAmpProperty
    {
        Brightness = 0,
        Contrast,
        Hue,
        Saturation,
        Sharpness,
        Gamma,
        ColorEnable,
        WhiteBalance,
        BacklightCompensation,
        Gain
    }

    [System.Flags]
    public enum VideoProcAmpFlags
    {
        None = 0,
        Auto = 0x0001,
        Manual = 0x0002
    }

    [ComImport, Guid("C6E13370-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMCameraControl
    {
        [PreserveSig]
        int GetRange([In] CameraControlProperty property, [Out] out int min, [Out] out int max, [Out] out int steppingDelta, [Out] out int defaultValue, [Out] out CameraControlFlags flags);

        [PreserveSig]
        int Set([In] CameraControlProperty property, [In] int value, [In] CameraControlFlags flags);
    }

    [ComImport, Guid("C6E13360-30AC-11d0-A18C-00A0C9118956"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAMVideoProcAmp
    {
        [PreserveSig]
        int GetRange([In] VideoProcAmpProperty property, [Out] out int min, [Out] out int max, [Out] out int steppingDelta, [Out] out int defaultValue, [Out] out VideoProcAmpFlags flags);

        [PreserveSig]
        int Set([In] VideoProcAmpProperty property, [In] int value, [In] VideoProcAmpFlags flags);
    }
}
