// Stands in for DirectShowLib (not served): the video capture devices of a DirectShow category
// (DsDevice, FilterCategory) listed through Windows' system device enumerator, as the library
// does it. Only what 001's DirectShowHelper calls.
namespace DirectShowLib
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public class DsDevice
    {
        private static readonly Guid SystemDeviceEnum = new Guid("62BE5D10-60EB-11d0-BD3B-00A0C911CE86");

        private DsDevice(IMoniker mon)
        {
            Mon = mon;
        }

        public IMoniker Mon { get; private set; }

        /// <summary>
        /// The device's FriendlyName, as Windows lists it; null when it has none.
        /// </summary>
        public string Name
        {
            get
            {
                Guid bagId = typeof(IPropertyBag).GUID;
                object bag;
                Mon.BindToStorage(null, null, ref bagId, out bag);
                object value;
                int hr = ((IPropertyBag)bag).Read("FriendlyName", out value, IntPtr.Zero);
                Marshal.ReleaseComObject(bag);
                return hr == 0 ? value as string : null;
            }
        }

        /// <summary>
        /// The devices of the category; none when the category is empty.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            var devices = new List<DsDevice>();
            var devEnum = (ICreateDevEnum)Activator.CreateInstance(Type.GetTypeFromCLSID(SystemDeviceEnum));
            try
            {
                IEnumMoniker monikers;
                // S_FALSE (1) and no enumerator when the category has no device
                if (devEnum.CreateClassEnumerator(ref filterCategory, out monikers, 0) == 0 && monikers != null)
                {
                    var one = new IMoniker[1];
                    while (monikers.Next(1, one, IntPtr.Zero) == 0)
                    {
                        devices.Add(new DsDevice(one[0]));
                    }
                    Marshal.ReleaseComObject(monikers);
                }
            }
            finally
            {
                Marshal.ReleaseComObject(devEnum);
            }
            return devices.ToArray();
        }
    }

    [ComImport, Guid("29840822-5B84-11D0-BD3B-00A0C911CE86"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface ICreateDevEnum
    {
        [PreserveSig]
        int CreateClassEnumerator([In] ref Guid type, out IEnumMoniker enumMoniker, [In] int flags);
    }

    [ComImport, Guid("55272A00-42CB-11CE-8135-00AA004BB851"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IPropertyBag
    {
        [PreserveSig]
        int Read([In, MarshalAs(UnmanagedType.LPWStr)] string propName, [Out, MarshalAs(UnmanagedType.Struct)] out object value, [In] IntPtr errorLog);
    }
}
