/*
 * Fetches a product's serial number as a string by calling GetSN from an elConnect.dll found
 * through the relative path ..\common, and reads the returned pointer as UTF-16 text.
 */
using ElConnectNet;
using System;
using System.Runtime.InteropServices;



namespace ELLocalization
{
    public static class GetElBrailleSNHelper
    {

        [DllImport(@"..\common\elConnect.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern System.IntPtr GetSN(string ProductID);

        public static string GetSN_S(string ProductID)
        {
            IntPtr ptr = GetSN(ProductID);
            string ret = System.Runtime.InteropServices.Marshal.PtrToStringUni(ptr);

            return ret;
        }
    }
}
