/*
 * Wraps the native elConnect.dll functions for product registration, serial-number and key lookup,
 * posting data to a server, encryption and downloads, and turns raw pointers into managed strings
 * and byte arrays. Each _S method marshals its inputs, calls its native counterpart and converts
 * the result. Memory that PostData returns goes back through FreeMemory, while buffers the wrapper
 * allocates itself for Encript and Download are released with Marshal.FreeHGlobal. Before
 * encrypting in place, Encript_S puts the data's length from GetLengthBytes in front of it and
 * pads the whole to a multiple of 32 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace ElConnectNet
{
    public class ElConnect
    {

        [DllImport(@"elConnect.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern unsafe byte* PostRequest(string link, void* Buffer);


        [DllImport(@"elConnect.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool Register(string ProductId, string SN, string ILM_Code);

        [DllImport(@"elConnect.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static unsafe extern char* GetSN(string ProductID);

        [DllImport(@"elConnect.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static unsafe extern char* GetNewKey(string ProductID);

        [DllImport(@"elConnect.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]

        private static unsafe extern byte* PostData(string ProductId, string FileName, void* Buffer, int Size);

        [DllImport(@"elConnect.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern bool Encript(string ProductId, IntPtr Buffer, int Size, string Key);

        [DllImport(@"elConnect.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static unsafe extern bool Decript(string ProductId, byte* Buffer, int Size, string Key);

        [DllImport(@"elConnect.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static unsafe extern void FreeMemory(void* Buffer);

        [DllImport(@"elConnect.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        static private unsafe extern uint Download(string ProductId, string link, string FileName, void* Buffer, int Size);

        /// <summary>
        /// Calls Register, GetSN and GetNewKey with fixed sample arguments and joins their results
        /// into one string, each on a new line.
        /// </summary>
        public static unsafe string TestAllMethods()
        {
            string result = "";
            string str = "asdfsadfsadfkljadslfkj";

            char x = str.First();

            result += "\n" + Register("SomeProductIdString3", "SomeSN", "Some_ILM_Code");
            result += "\n" + new string(GetSN("SomeProductIdString4"));

            result += "\n" + new string(GetNewKey("SomeProductIdString5"));



            return result;

        }

        public static bool Register_S(string ProductId, string SN, string ILM_Code)
        {
            return Register(ProductId, SN, ILM_Code);
        }

        public static unsafe string GetSN_S(string ProductID)
        {
            char* ptr = GetSN(ProductID);
            // new string(char*) copies characters up to the first null char, so the native result
            // must be null-terminated.
            string retVal = new string(ptr);

            return retVal;
        }

        public static unsafe string GetNewKey_S(string ProductID)
        {
            char* ptr = GetNewKey(ProductID);
            string retVal = new string(ptr);

            return retVal;
        }

        /// <summary>
        /// Посылаем данные на сервер и получаем обратно делимитированный массив байтов
        /// </summary>
        public static unsafe string PostData_S(string ProductId, string FileName, byte[] Buffer, int Size)
        {
            byte* buf = null;

            if (Buffer != null && Buffer.Length > 0)
            {
                // Pinning stops the garbage collector from moving the array while native code
                // reads it. The handle is freed right after the call, so the pointer is valid only
                // during PostData.
                GCHandle handle = GCHandle.Alloc(Buffer, GCHandleType.Pinned);
                IntPtr pBuffer = handle.AddrOfPinnedObject();
                buf = PostData(ProductId, FileName, pBuffer.ToPointer(), Buffer.Length);
                handle.Free();
            }
            else
            {
                // With no data, a null pointer and a size of -1 are passed.
                buf = PostData(ProductId, FileName, null, -1);
            }

            try
            {
                List<byte> resultBytes = new List<byte>();

                int i = 0;

                // Reads the reply byte by byte up to the first zero byte, which marks its end; the
                // zero byte is not included.
                while (buf[i] != 0x00)
                {
                    resultBytes.Add(buf[i++]);

                }

                byte[] data = resultBytes.ToArray();

                FreeMemory(buf);

                return Encoding.UTF8.GetString(data);
            }
            catch (Exception ex)
            {
                // Any exception while reading the reply returns the string "ERROR" instead of
                // throwing, after the native buffer is released.
                FreeMemory(buf);
                return "ERROR";
            }
        }

        /// <summary>
        /// Шифруем данные
        /// </summary>
        public static byte[] Encript_S(string ProductId, byte[] buffer, string Key)
        {

            if (buffer != null && buffer.Length > 0)
            {
                // Worked example: a 10-byte buffer gets the prefix 0A 00 00 00, which makes 14
                // bytes, and then 18 zero bytes pad it to 32.
                byte[] s1 = GetLengthBytes(buffer.Length);
                List<byte> bytes = new List<byte>();
                bytes.AddRange(s1);
                bytes.AddRange(buffer);

                // A total that is already divisible by 32 gets no padding.
                int modOf32 = bytes.Count % 32;
                if (modOf32 != 0)
                {
                    while (bytes.Count % 32 != 0)
                    {
                        bytes.Add(0x00);
                    }
                }

                byte[] mbuf = bytes.ToArray();
                // Native Encript works on this unmanaged copy in place, so the result is read back
                // from the same memory.
                IntPtr unmanagedPointer = Marshal.AllocHGlobal(mbuf.Length);
                Marshal.Copy(mbuf, 0, unmanagedPointer, mbuf.Length);

                bool bRet = Encript(ProductId, unmanagedPointer, mbuf.Length, Key);
                // On failure the memory is freed and null is returned, as it is for a null or
                // empty input.
                if (bRet)
                {
                    byte[] stream = new byte[mbuf.Length];
                    Marshal.Copy(unmanagedPointer, stream, 0, mbuf.Length);
                    Marshal.FreeHGlobal(unmanagedPointer);

                    return stream;
                }

                Marshal.FreeHGlobal(unmanagedPointer);
            }

            return null;
        }

        /// <summary>
        /// Download file from the Internet and save to the local file
        /// Скачиваем файл из интернета и сохраняем на диск
        /// </summary>

        public static unsafe bool DownloadToFile_S(string ProductId, string link, string FileName)
        {
            // No buffer is supplied, so FileName is the only destination given. Only a return
            // value above 1 counts as success.
            if (Download(ProductId, link, FileName, null, 0) > 1)
                return true;
            return false;

        }

        /// <summary>
        ///  download file from the Internet and save data in a buffer
        ///  скачиваем файл из интернета и сохраняем данные в буфер
        /// </summary>
        /// <param name="ProductId">ID of the product</param>
        /// <param name="link">URL file path</param>
        /// <returns>Buffer with data or Null in cas of error</returns>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        public static unsafe byte[] DownloadToBuffer_S(string ProductId, string link)
        {
            // A fixed 50,000,000-byte unmanaged buffer receives the download, and 49,999,999 is
            // passed as its capacity. The HandleProcessCorruptedStateExceptions attribute lets the
            // catch below also see access violations from the native call on .NET Framework.
            IntPtr ptr = Marshal.AllocHGlobal(50000000);

            uint sz;

            try
            {
                sz = Download(ProductId, link, "", (void*)ptr, 49999999);

                // Download's return value is taken as the number of bytes written; zero gives
                // null.
                if (sz == 0)
                {
                    Marshal.FreeHGlobal(ptr);
                    return null;
                }


                byte[] bufRet = new byte[sz];

                // Only the sz bytes that were written are copied out before the unmanaged buffer
                // is freed.
                Marshal.Copy(ptr, bufRet, 0, bufRet.Length);
                Marshal.FreeHGlobal(ptr);


                return bufRet;
            }
            catch
            {
                Marshal.FreeHGlobal(ptr);
                return null;
            }

        }

        /// <summary>
        /// Splits val into four bytes, least significant first: 300 (0x12C) gives 2C 01 00 00. A
        /// negative value keeps its two's-complement bytes.
        /// </summary>
        private static byte[] GetLengthBytes(int val)
        {
            byte[] ret = new byte[4];

            for (int i = 0; i < ret.Length; i++)
            {
                ret[i] = (byte)(val >> (i * 8));
            }

            return ret;
        }


    }
}
