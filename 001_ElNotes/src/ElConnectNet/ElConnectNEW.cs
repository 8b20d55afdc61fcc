/*
 * Wraps the exports of elConnect.dll in managed methods that handle the marshalling. Strings go in
 * as UTF-16, and pointers the DLL returns are copied into managed strings or arrays and then
 * released through its FreeMemory. Registration, serial and key queries, data posting,
 * block-padded encryption and downloads each map to one native call. Buffers passed to the DLL are
 * either pinned arrays or AllocHGlobal blocks, and the wrapper frees them after the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace ElConnectNet
{
    public class ElConnectNEW
    {

#region "private dll functions and methods"
        /// <summary>
        /// Every import uses Cdecl and Unicode marshalling, so each string argument reaches the DLL
        /// as a null-terminated UTF-16 pointer.
        /// </summary>
        [DllImport("elConnect.dll", EntryPoint = "PostRequest", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe byte* PostRequest(string p0, void* p1);
        [DllImport("elConnect.dll", EntryPoint = "Register", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool Register(string p0, string p1, string p2);
        [DllImport("elConnect.dll", EntryPoint = "GetSN", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe char* GetSN(string p0);
        [DllImport("elConnect.dll", EntryPoint = "GetNewKey", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe char* GetNewKey(string p0);
        [DllImport("elConnect.dll", EntryPoint = "PostData", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe byte* PostData(string p0, string p1, void* p2, int p3);
        [DllImport("elConnect.dll", EntryPoint = "Encript", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool Encript(string p0, IntPtr p1, int p2, string p3);
        [DllImport("elConnect.dll", EntryPoint = "Decript", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe bool Decript(string p0, byte* p1, int p2, string p3);
        [DllImport("elConnect.dll", EntryPoint = "FreeMemory", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void FreeMemory(void* p0);
        [DllImport("elConnect.dll", EntryPoint = "Download", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe uint Download(string p0, string p1, string p2, void* p3, int p4);

#endregion
        public bool Register_S(string ProductId, string SN, string ILM_Code)
        {
            return Register(ProductId, SN, ILM_Code);
        }

        /// <summary>
        /// new string(char*) copies up to the first null char, so the native buffer can be released
        /// right after the copy.
        /// </summary>
        public unsafe string GetSN_S(string ProductID)
        {
            char* ss = GetSN(ProductID);
            string o = new string(ss);
            FreeMemory(ss);
            return o;
        }

        public unsafe string GetNewKey_S(string ProductID)
        {
            char* ss = GetNewKey(ProductID);
            string o = new string(ss);
            return o;
        }

      
        /// <summary>
        /// The native reply is a null-terminated byte string decoded as UTF-8. Any exception while
        /// reading it frees the native memory and returns "ERROR".
        /// </summary>
        public unsafe string PostData_S(string ProductId, string FileName, byte[] Buffer, int Size)
        {
            byte* ptr;

           

            if (Buffer != null && Buffer.Length > 0)
            {
                // Pinning stops the garbage collector from moving the array while the DLL holds
                // its address. The handle is freed once PostData returns.
                GCHandle gc = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
                IntPtr ptrbuffer1 = gc.AddrOfPinnedObject();
                ptr = PostData(ProductId, FileName, ptrbuffer1.ToPointer(), Buffer.Length);
                gc.Free();
            }
            else
            {
                // With no data, a null pointer and length -1 are passed instead.
                ptr = PostData(ProductId, FileName, null, -1);
            }

            try
            {
                List<byte> list = new List<byte>();
                int pos = 0;
                // Scans byte by byte until the terminating zero, which is not included in the
                // decoded text.
                while (ptr[pos] != 0)
                {
                    list.Add(ptr[pos]);
                    pos++;
                }
                byte[] ssb = list.ToArray();
                FreeMemory(ptr);
                return UTF8Encoding.UTF8.GetString(ssb);
            }
            catch (Exception)
            {
                FreeMemory(ptr);
                return "ERROR";
            }

            

        }

        /// <summary>
        /// Returns null for a null or empty buffer, or when the native call reports failure.
        /// </summary>
        public byte[] Encript_S(string ProductId, byte[] buffer, string Key)
        {
            if (buffer != null && buffer.Length>0)
            {
                // The plaintext is framed as a 4-byte length followed by the data, then
                // zero-padded to a multiple of 32 bytes. For example, 10 data bytes give 14, which
                // are padded to 32, while 28 data bytes give exactly 32 and get no padding.
                byte[] lenbytes = GetLengthBytes(buffer.Length);
                List<byte> listbyte = new List<byte>();

                listbyte.AddRange(lenbytes);
                listbyte.AddRange(buffer);

                int li = listbyte.Count % 32;

                if (li != 0)
                {
                    while (listbyte.Count % 32 != 0)
                    {
                        listbyte.Add(0);
                    }

                }

                byte[] bbb = listbyte.ToArray();

                IntPtr ptr = Marshal.AllocHGlobal(bbb.Length);
                try
                {
                    Marshal.Copy(bbb, 0, ptr, bbb.Length);

                    // The result is read back from the same unmanaged block, so the DLL writes its
                    // output over the input in place and keeps the padded length.
                    if (Encript(ProductId, ptr, bbb.Length, Key))
                    {
                        byte[] outputbuffer = new byte[bbb.Length];
                        Marshal.Copy(ptr, outputbuffer, 0, bbb.Length);
                        return outputbuffer;
                    }
                    else
                    {
                        return null;
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(ptr);
                }
            }
            else
            {
                return null;
            }
        }

        public unsafe bool DownloadToFile_S(string ProductId, string link, string FileName)
        {
            // Only a native return value above 1 counts as success, so 0 and 1 both give false.
            if (Download(ProductId, link, FileName, null, 0) > 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// On .NET Framework this attribute lets the catch below handle corrupted-state exceptions,
        /// such as access violations raised inside the native download.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public unsafe byte[] DownloadToBuffer_S(string ProductId, string link)
        {
            // A fixed 50,000,000-byte unmanaged buffer receives the download, and the DLL is given
            // one byte less as its capacity.
            IntPtr p = Marshal.AllocHGlobal(50000000);

            uint ul = 0;
            try
            {
                ul = Download(ProductId, link, "", p.ToPointer(), 49999999);
                // A returned length of 0 means nothing was downloaded, so null is returned.
                if (ul == 0)
                {
                    Marshal.FreeHGlobal(p);
                    return null;
                }
                else
                {
                    // Only the reported number of bytes is copied out before the unmanaged block
                    // is freed.
                    byte[] buffer = new byte[(long)ul];
                    Marshal.Copy(p, buffer, 0, buffer.Length);
                    Marshal.FreeHGlobal(p);
                    return buffer;
                }
            }
            catch
            {
                Marshal.FreeHGlobal(p);
                return null;
            }

        }

        /// <summary>
        /// Encodes the int in little-endian order. Each step shifts by 0, 8, 16 or 24 bits and
        /// keeps the low byte, so 300 (0x12C) becomes 2C 01 00 00.
        /// </summary>
        private static byte[] GetLengthBytes(int c)
        {
            byte[] input = new byte[4];
            int i;
            for (i = 0; i < input.Length; i++)
            {
                input[i] = (byte)(c >> i * 8);
            }
            return input;
        }
    }

}
