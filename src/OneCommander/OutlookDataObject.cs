using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Windows;
using IDataObject = System.Windows.IDataObject;
using IComDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;
using STATSTG = System.Runtime.InteropServices.ComTypes.STATSTG;

namespace OneCommander
{
    /// <summary>
    /// Reads the virtual files that a program such as Outlook drops (attachments, messages): their
    /// names from "FileGroupDescriptorW" and their contents from "FileContents", one stream per
    /// name, in the same order.
    /// </summary>
    public class OutlookDataObject
    {
        // FILEDESCRIPTORW: 72 bytes of flags, sizes and times, then the name as 260 UTF-16 chars.
        private const int DescriptorSize = 592;
        private const int NameOffset = 72;

        private readonly IDataObject data;

        public OutlookDataObject(IDataObject data)
        {
            this.data = data;
        }

        /// <summary>
        /// "FileGroupDescriptorW" gives the file names (string[]), "FileContents" the file
        /// contents (MemoryStream[]); any other format is read as the drop gives it.
        /// </summary>
        public object GetData(string format)
        {
            switch (format)
            {
                case "FileGroupDescriptorW":
                    return ReadFileNames((MemoryStream)data.GetData(format));
                case "FileContents":
                    int count = ReadFileNames((MemoryStream)data.GetData("FileGroupDescriptorW")).Length;
                    var contents = new MemoryStream[count];
                    for (int i = 0; i < count; i++)
                    {
                        contents[i] = ReadContents(i);
                    }
                    return contents;
                default:
                    return data.GetData(format);
            }
        }

        /// <summary>
        /// A FILEGROUPDESCRIPTORW: the count of files, then one descriptor per file, whose name
        /// ends at its first null character.
        /// </summary>
        internal static string[] ReadFileNames(MemoryStream descriptor)
        {
            byte[] bytes = descriptor.ToArray();
            var names = new string[BitConverter.ToInt32(bytes, 0)];
            for (int i = 0; i < names.Length; i++)
            {
                string name = Encoding.Unicode.GetString(bytes, 4 + i * DescriptorSize + NameOffset, DescriptorSize - NameOffset);
                names[i] = name.Split('\0')[0];
            }
            return names;
        }

        /// <summary>
        /// The contents of file number index. WPF's GetData gives only the first file, so this asks
        /// the drop's COM data object, which takes the index, for a stream, a storage (a message)
        /// or a memory block.
        /// </summary>
        private MemoryStream ReadContents(int index)
        {
            var format = new FORMATETC
            {
                cfFormat = (short)DataFormats.GetDataFormat("FileContents").Id,
                dwAspect = DVASPECT.DVASPECT_CONTENT,
                lindex = index,
                tymed = TYMED.TYMED_ISTREAM | TYMED.TYMED_ISTORAGE | TYMED.TYMED_HGLOBAL
            };
            STGMEDIUM medium;
            ((IComDataObject)data).GetData(ref format, out medium);
            try
            {
                switch (medium.tymed)
                {
                    case TYMED.TYMED_ISTREAM:
                        return ReadStream((IStream)Marshal.GetObjectForIUnknown(medium.unionmember));
                    case TYMED.TYMED_ISTORAGE:
                        return ReadStorage((IStorage)Marshal.GetObjectForIUnknown(medium.unionmember));
                    default:
                        return ReadGlobal(medium.unionmember);
                }
            }
            finally
            {
                ReleaseStgMedium(ref medium);
            }
        }

        private static MemoryStream ReadStream(IStream stream)
        {
            STATSTG stat;
            stream.Stat(out stat, 1);
            var bytes = new byte[stat.cbSize];
            stream.Read(bytes, bytes.Length, IntPtr.Zero);
            return new MemoryStream(bytes);
        }

        /// <summary>
        /// A storage is copied into a compound file held in memory, whose bytes are the .msg file.
        /// </summary>
        private static MemoryStream ReadStorage(IStorage source)
        {
            ILockBytes lockBytes;
            Marshal.ThrowExceptionForHR(CreateILockBytesOnHGlobal(IntPtr.Zero, true, out lockBytes));
            IStorage copy;
            // STGM_CREATE | STGM_SHARE_EXCLUSIVE | STGM_READWRITE
            Marshal.ThrowExceptionForHR(StgCreateDocfileOnILockBytes(lockBytes, 0x1012, 0, out copy));
            source.CopyTo(0, null, IntPtr.Zero, copy);
            copy.Commit(0);
            STATSTG stat;
            lockBytes.Stat(out stat, 1);
            var bytes = new byte[stat.cbSize];
            int read;
            lockBytes.ReadAt(0, bytes, bytes.Length, out read);
            return new MemoryStream(bytes, 0, read);
        }

        private static MemoryStream ReadGlobal(IntPtr hGlobal)
        {
            var bytes = new byte[(int)GlobalSize(hGlobal)];
            Marshal.Copy(GlobalLock(hGlobal), bytes, 0, bytes.Length);
            GlobalUnlock(hGlobal);
            return new MemoryStream(bytes);
        }

        [DllImport("ole32.dll")]
        private static extern void ReleaseStgMedium(ref STGMEDIUM medium);

        [DllImport("ole32.dll")]
        private static extern int CreateILockBytesOnHGlobal(IntPtr hGlobal, bool deleteOnRelease, out ILockBytes lockBytes);

        [DllImport("ole32.dll")]
        private static extern int StgCreateDocfileOnILockBytes(ILockBytes lockBytes, int mode, int reserved, out IStorage storage);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr hMem);

        // Only the methods called here are declared with their real parameters; the others hold
        // their places in the COM interface.
        [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IStorage
        {
            void CreateStream();
            void OpenStream();
            void CreateStorage();
            void OpenStorage();
            void CopyTo(int excludeCount, [MarshalAs(UnmanagedType.LPArray)] Guid[] exclude, IntPtr snbExclude, IStorage destination);
            void MoveElementTo();
            void Commit(int flags);
        }

        [ComImport, Guid("0000000A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface ILockBytes
        {
            void ReadAt(long offset, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 2)] byte[] buffer, int count, out int read);
            void WriteAt();
            void Flush();
            void SetSize();
            void LockRegion();
            void UnlockRegion();
            void Stat(out STATSTG stat, int flags);
        }
    }
}
