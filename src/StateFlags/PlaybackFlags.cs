using System.Windows;

namespace StateFlags
{
    internal class PlaybackFlags
    {
        public static bool FlagOne;
        public static bool FlagTwo;
        public static bool FlagThree;
        public PlaybackFlags() { }

        static PlaybackFlags() { }
    }
}
