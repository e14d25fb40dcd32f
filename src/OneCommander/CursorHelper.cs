using System;
using System.IO;
using System.Windows.Input;

namespace OneCommander
{
    public static class CursorHelper
    {
        /// <summary>
        /// Builds a cursor from the bytes of a .cur or .ani file; null when they hold no cursor.
        /// </summary>
        public static Cursor CreateCursor(byte[] cursorFile)
        {
            try
            {
                return new Cursor(new MemoryStream(cursorFile));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
