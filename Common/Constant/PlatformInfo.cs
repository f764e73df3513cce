using System;
using Microsoft.Win32;

namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// The computer's processor: its name as Windows lists it ("" where it cannot be read) and
    /// the number of its cores as text.
    /// </summary>
    public class PlatformInfo
    {
        public string ProcessorName { get; set; }

        public string NumberOfCores { get; set; }

        internal static PlatformInfo Read()
        {
            string name = "";
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
                {
                    name = key?.GetValue("ProcessorNameString") as string ?? "";
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log.Error("PlatformInfo", ex);
            }
            return new PlatformInfo { ProcessorName = name.Trim(), NumberOfCores = Environment.ProcessorCount.ToString() };
        }
    }
}
