/*
 * Opens keys under HKEY_LOCAL_MACHINE and reads single values from them, using the 64-bit registry
 * view on a 64-bit OS and the 32-bit view otherwise. OpenKey returns the base key for a null or
 * empty path and returns null when opening throws. ReadValue builds on OpenKey.
 */
using System;

using Microsoft.Win32;



namespace RegistryAccess
{
    static class RegistryHelper
    {
        internal static Microsoft.Win32.RegistryKey OpenRootKey()
        {
            return OpenKey(null);
        }

        internal static Microsoft.Win32.RegistryKey OpenKey(string subKeyPath)
        {
            try
            {
                RegistryKey hk = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Environment.Is64BitOperatingSystem ? RegistryView.Registry64 : RegistryView.Registry32);

                // OpenSubKey opens the key read-only and gives null when the subkey does not
                // exist.
                return string.IsNullOrEmpty(subKeyPath) ? hk : hk.OpenSubKey(subKeyPath);
            }
            catch (Exception ex)
            {

                return null;
            }
        }

        internal static object ReadValue(string subKeyPath, string valueName)
        {
            using (RegistryKey key = RegistryHelper.OpenKey(subKeyPath))
            {
                // A missing key and a missing value both give null, and using disposes the opened
                // key.
                return key == null ? null : key.GetValue(valueName);
            }
        }
    }
}
