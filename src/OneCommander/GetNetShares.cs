/*
 * Enumerates a server's shares through the Win32 NetShareEnum API at info level 1 and copies each
 * native record into a managed SHARE_INFO_1. EnumNetShares makes one call that asks for every
 * entry and walks the returned unmanaged buffer record by record. It frees that buffer in finally,
 * whether or not reading succeeded. A nonzero API result is returned as a single placeholder entry
 * rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using Cryptography.Utilities;

namespace OneCommander
{
    public class GetNetShares
    {
        [DllImport("Netapi32.dll", EntryPoint = "NetApiBufferFree", SetLastError = true)]
        static extern int NetApiBufferFree(IntPtr buffer);

        /// <summary>
        /// Field order, types and the Unicode charset must match the native level-1 record, because
        /// PtrToStructure maps the fields by position and reads the two names from native string
        /// pointers.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct SHARE_INFO_1
        {
            public string shi1_netname;
            public uint shi1_type;
            public string shi1_remark;

            public SHARE_INFO_1(string sharename, uint sharetype, string remark)
            {
                this.shi1_netname = sharename;
                this.shi1_type = sharetype;
                this.shi1_remark = remark;
            }

            public override string ToString()
            {
                return shi1_netname;
            }
        }

        [DllImport("Netapi32.dll", EntryPoint = "NetShareEnum", CharSet = CharSet.Unicode)]
        static extern int NetShareEnum(
            System.Text.StringBuilder ServerName,
            int level,
            ref IntPtr bufPtr,
            uint prefmaxlen,
            ref int entriesread,
            ref int totalentries,
            ref int resume_handle);

        public SHARE_INFO_1[] EnumNetShares(string Server)
        {
            List<SHARE_INFO_1> list = new List<SHARE_INFO_1>();
            int entriesread = 0;
            int totalentries = 0;
            int resume_handle = 0;
            // This is the size of one native record, used as the stride between consecutive
            // records in the buffer.
            int nStructSize = Marshal.SizeOf(typeof(SHARE_INFO_1));
            IntPtr bufPtr = IntPtr.Zero;
            StringBuilder server = new StringBuilder(Server);
            try
            {
                // Passing the maximum preferred length lets the API allocate room for all entries,
                // so a single call is made and resume_handle is never passed back.
                uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF;
                int NERR_Success = 0;
                long ret = NetShareEnum(
                    server,
                    1,
                    ref bufPtr,
                    MAX_PREFERRED_LENGTH,
                    ref entriesread,
                    ref totalentries,
                    ref resume_handle);
                if (ret == NERR_Success)
                {
                    IntPtr currentPtr = bufPtr;
                    for (int i = 0; i < entriesread; i++)
                    {
                        // Record i starts at bufPtr plus i times nStructSize. For example, with a
                        // 24-byte record, i = 2 is read at offset 48.
                        currentPtr = IntPtr.Add(bufPtr, nStructSize * i);
                        SHARE_INFO_1 shi1 = (SHARE_INFO_1)Marshal.PtrToStructure(currentPtr, typeof(SHARE_INFO_1));
                        list.Add(shi1);
                    }
                }
                else
                {
                    // The placeholder's name is a looked-up prefix followed by the status code,
                    // with type 10 and an empty remark.
                    list.Add(new SHARE_INFO_1(CryptoHelper.LookupString(4892) + ret.ToString(), 10, string.Empty));
                }
            }
            catch (Exception) { }
            finally
            {
                // The API allocates the buffer and NetApiBufferFree releases it, even when
                // marshaling throws; the empty catch then returns whatever entries were read
                // before the exception.
                if (IntPtr.Zero != bufPtr)
                    NetApiBufferFree(bufPtr);
            }

            return list.ToArray();
        }
    }
}
