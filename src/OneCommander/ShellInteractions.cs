using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace OneCommander
{
    public static class ShellInteractions
    {
        private const int SW_RESTORE = 9;

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Brings the first command prompt window that is open to the front, restoring it if it is
        /// minimized; when none is open, opens one in the folder.
        /// </summary>
        public static void ActivateFirstCmdInstance(string folder)
        {
            Process cmd = Process.GetProcessesByName("cmd").FirstOrDefault(p => p.MainWindowHandle != IntPtr.Zero);
            if (cmd == null)
            {
                Process.Start(new ProcessStartInfo("cmd") { WorkingDirectory = folder });
                return;
            }
            if (IsIconic(cmd.MainWindowHandle))
            {
                ShowWindow(cmd.MainWindowHandle, SW_RESTORE);
            }
            SetForegroundWindow(cmd.MainWindowHandle);
        }
    }
}
