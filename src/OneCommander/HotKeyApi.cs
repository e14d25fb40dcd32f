using System;
using System.Runtime.InteropServices;

namespace WinAPI
{
    /// <summary>
    /// The system-wide hot key of the main window and the keyboard state it checks.
    /// </summary>
    public static class HotKeyApi
    {
        public enum VirtualKeys
        {
            NumLock = 0x90
        }

        /// <summary>
        /// Adds the string to the global atom table and gives its atom, a hot key id no other
        /// program picks; 0 when it fails.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GlobalAddAtomW", CharSet = CharSet.Unicode)]
        public static extern short AddGlobalAtom(string name);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool RegisterHotKey(IntPtr hWnd, int id, uint modifiers, uint virtualKey);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// The low bit is set while the key is toggled on, the high bit while it is held down.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern short GetKeyState(VirtualKeys key);
    }
}
