using System;
using System.IO;
using System.Text;

namespace ShellBrowser
{
    /// <summary>
    /// A shortcut (.lnk) file, read as the Shell Link binary format lays it out. The target is
    /// taken from the LinkInfo structure: the local base path, or the share name for a target on a
    /// network share, followed by the common path suffix. A shortcut without LinkInfo (one to a
    /// shell object rather than a file) has an empty target.
    /// </summary>
    public class ShellLink : IDisposable
    {
        private const int HeaderSize = 0x4C;
        private const int HasLinkTargetIDList = 0x1;
        private const int HasLinkInfo = 0x2;
        private const int VolumeIDAndLocalBasePath = 0x1;
        private const int CommonNetworkRelativeLinkAndPathSuffix = 0x2;

        private readonly byte[] data;

        public ShellLink(string lnk)
        {
            data = File.ReadAllBytes(lnk);
        }

        public string TargetPath
        {
            get
            {
                if (data.Length < HeaderSize || BitConverter.ToInt32(data, 0) != HeaderSize)
                    return "";
                int linkFlags = BitConverter.ToInt32(data, 20);
                if ((linkFlags & HasLinkInfo) == 0)
                    return "";

                int info = HeaderSize;
                if ((linkFlags & HasLinkTargetIDList) != 0)
                    info += 2 + BitConverter.ToUInt16(data, HeaderSize);

                // A LinkInfo header of 0x24 bytes or more also gives the paths in UTF-16.
                bool unicode = BitConverter.ToInt32(data, info + 4) >= 0x24;
                int infoFlags = BitConverter.ToInt32(data, info + 8);
                string suffix = unicode ? Utf16At(info + BitConverter.ToInt32(data, info + 32)) : AnsiAt(info + BitConverter.ToInt32(data, info + 24));

                if ((infoFlags & VolumeIDAndLocalBasePath) != 0)
                    return (unicode ? Utf16At(info + BitConverter.ToInt32(data, info + 28)) : AnsiAt(info + BitConverter.ToInt32(data, info + 16))) + suffix;

                if ((infoFlags & CommonNetworkRelativeLinkAndPathSuffix) != 0)
                {
                    int net = info + BitConverter.ToInt32(data, info + 20);
                    int netNameOffset = BitConverter.ToInt32(data, net + 8);
                    string share = netNameOffset > 0x14 ? Utf16At(net + BitConverter.ToInt32(data, net + 20)) : AnsiAt(net + netNameOffset);
                    return suffix.Length == 0 ? share : share + "\\" + suffix;
                }

                return "";
            }
        }

        private string AnsiAt(int start)
        {
            int end = Array.IndexOf(data, (byte)0, start);
            return Encoding.Default.GetString(data, start, end - start);
        }

        private string Utf16At(int start)
        {
            int end = start;
            while (data[end] != 0 || data[end + 1] != 0)
                end += 2;
            return Encoding.Unicode.GetString(data, start, end - start);
        }

        public void Dispose()
        {
        }
    }
}
