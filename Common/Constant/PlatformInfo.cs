using System;
using System.Management;
using Microsoft.Win32;

namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// The computer's processor: its name as Windows lists it ("" where it cannot be read) and
    /// the number of its cores as text (Win32_Processor's NumberOfCores; the logical processors
    /// where that cannot be read).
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
            int cores = 0;
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT NumberOfCores FROM Win32_Processor"))
                {
                    foreach (ManagementBaseObject processor in searcher.Get())
                    {
                        cores += Convert.ToInt32(processor["NumberOfCores"]);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.LogUtil.Log.Error("PlatformInfo", ex);
            }
            return new PlatformInfo { ProcessorName = name.Trim(), NumberOfCores = (cores > 0 ? cores : Environment.ProcessorCount).ToString() };
        }
    }
}
