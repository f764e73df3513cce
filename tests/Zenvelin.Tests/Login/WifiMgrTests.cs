using System;
using System.Runtime.InteropServices;
using Com.Zenvelin.AppInteraction.Interaction.Net.NetMoniter;
using Xunit;

namespace Zenvelin.Tests.Login
{
    /// <summary>
    /// The WLAN interface list as WlanEnumInterfaces leaves it in native memory, read in a 64-bit
    /// process whose allocations lie above 4 GB.
    /// </summary>
    public class WifiMgrTests
    {
        [Fact]
        public void InterfaceListIsReadAtAHighAddress()
        {
            Guid second = Guid.NewGuid();
            // count and index, two 532-byte entries, and room for the struct's last 4 bytes
            byte[] native = new byte[8 + 2 * 532 + 4];
            BitConverter.GetBytes(2).CopyTo(native, 0);
            second.ToByteArray().CopyTo(native, 8 + 532);
            IntPtr list = Marshal.AllocHGlobal(native.Length);
            try
            {
                Marshal.Copy(native, 0, list, native.Length);
                Assert.True(list.ToInt64() > int.MaxValue, "the test needs an allocation above 2 GB");

                WifiMgr.WLAN_INTERFACE_INFO_LIST interfaces = new WifiMgr.WLAN_INTERFACE_INFO_LIST(list);

                Assert.Equal(2, interfaces.DwNumrerOfItems);
                Assert.Equal(second, interfaces.InterfaceInfo[1].InterfaceGuid);
            }
            finally
            {
                Marshal.FreeHGlobal(list);
            }
        }
    }
}
