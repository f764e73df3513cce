/*
 * Writes and removes named values under subkeys of HKEY_CURRENT_USER. Any exception is logged and
 * swallowed, so callers get no sign of failure.
 */
using System;
using Com.Zenvelin.Utils;
using Microsoft.Win32;

namespace Com.Zenvelin.Login.Utils
{
    /// <summary>
    /// Values under the current user's registry keys.
    /// </summary>
    public static class RegistryKeyUtil
    {
        /// <summary>
        /// The programs started when the user signs in to Windows.
        /// </summary>
        public const string PRODUCT_AUTORUN_KEY = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// CreateSubKey opens the key for writing, creating it and any missing parents first.
        /// </summary>
        public static void AddValue(string key, string name, object value, RegistryValueKind kind)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
                {
                    rk.SetValue(name, value, kind);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("RegistryKeyUtil.AddValue " + key + "\\" + name, ex);
            }
        }

        /// <summary>
        /// A missing key makes OpenSubKey return null, which the ?. skips; passing false means a
        /// missing value name is no error either.
        /// </summary>
        public static void DeleteValue(string key, string name)
        {
            try
            {
                using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(key, true))
                {
                    rk?.DeleteValue(name, false);
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("RegistryKeyUtil.DeleteValue " + key + "\\" + name, ex);
            }
        }
    }
}
