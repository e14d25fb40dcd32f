using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace OneCommander
{
    /// <summary>
    /// Shell change notifications for a window: the shell posts message 1025 (WM_USER + 1) to it,
    /// and the window hands that message's parameters to NotificationReceipt.
    /// </summary>
    public class ShellNotifications
    {
        private const uint WM_SHNOTIFY = 0x0401;

        [Flags]
        public enum SHCNE : uint
        {
            SHCNE_MEDIAINSERTED = 0x00000020,
            SHCNE_MEDIAREMOVED = 0x00000040
        }

        public enum CSIDL
        {
            CSIDL_DESKTOP = 0x0000
        }

        [Flags]
        private enum SHCNRF
        {
            InterruptLevel = 0x0001,
            ShellLevel = 0x0002,
            NewDelivery = 0x8000
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SHChangeNotifyEntry
        {
            public IntPtr pidl;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fRecursive;
        }

        [DllImport("shell32.dll")]
        private static extern int SHGetSpecialFolderLocation(IntPtr hwnd, CSIDL csidl, out IntPtr pidl);

        [DllImport("shell32.dll")]
        private static extern uint SHChangeNotifyRegister(IntPtr hwnd, SHCNRF sources, SHCNE events, uint message, int entryCount, [In] SHChangeNotifyEntry[] entries);

        [DllImport("shell32.dll")]
        private static extern IntPtr SHChangeNotification_Lock(IntPtr change, uint processId, out IntPtr pidls, out SHCNE eventId);

        [DllImport("shell32.dll")]
        private static extern bool SHChangeNotification_Unlock(IntPtr hLock);

        [DllImport("shell32.dll")]
        private static extern void ILFree(IntPtr pidl);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetPathFromIDListW")]
        private static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder path);

        /// <summary>
        /// Every notification received so far, the newest last.
        /// </summary>
        public List<NotifyInfos> NotificationsReceived = new List<NotifyInfos>();

        /// <summary>
        /// Asks the shell to post media insertion and removal under the folder to the window.
        /// Gives the registration id, 0 when the shell refused.
        /// </summary>
        public uint RegisterChangeNotify(IntPtr hWnd, CSIDL folder, bool recursive)
        {
            IntPtr pidl;
            if (SHGetSpecialFolderLocation(hWnd, folder, out pidl) != 0)
            {
                return 0;
            }
            try
            {
                var entry = new SHChangeNotifyEntry { pidl = pidl, fRecursive = recursive };
                return SHChangeNotifyRegister(hWnd, SHCNRF.InterruptLevel | SHCNRF.ShellLevel | SHCNRF.NewDelivery,
                    SHCNE.SHCNE_MEDIAINSERTED | SHCNE.SHCNE_MEDIAREMOVED, WM_SHNOTIFY, 1, new[] { entry });
            }
            finally
            {
                ILFree(pidl);
            }
        }

        /// <summary>
        /// Reads the notification behind a posted message into NotificationsReceived; false when
        /// the shell no longer holds it.
        /// </summary>
        public bool NotificationReceipt(IntPtr wParam, IntPtr lParam)
        {
            IntPtr pidls;
            SHCNE eventId;
            IntPtr hLock = SHChangeNotification_Lock(wParam, (uint)lParam.ToInt64(), out pidls, out eventId);
            if (hLock == IntPtr.Zero)
            {
                return false;
            }
            try
            {
                // Interrupt-level events carry a flag bit beside the event; only the event is kept.
                NotificationsReceived.Add(new NotifyInfos(eventId & (SHCNE.SHCNE_MEDIAINSERTED | SHCNE.SHCNE_MEDIAREMOVED)));
                return true;
            }
            finally
            {
                SHChangeNotification_Unlock(hLock);
            }
        }

        /// <summary>
        /// The file system path of an item ID list; empty for none or for a shell object that has
        /// no path.
        /// </summary>
        internal static string PathOf(IntPtr pidl)
        {
            var path = new StringBuilder(260);
            return pidl != IntPtr.Zero && SHGetPathFromIDList(pidl, path) ? path.ToString() : "";
        }
    }
}
