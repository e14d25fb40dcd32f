/*
 * Process-wide static flags for a busy state, a global cancel request and scroll-thumb capture.
 */
using System.Windows;

namespace Flags
{
    internal class PlaybackFlags
    {
        public static bool Busy;
        public static bool GLOBALCANCEL;
        public static bool IsScrollThumbCaptured;
        public PlaybackFlags() { }

        static PlaybackFlags() { }
    }
}
