// Stand-in for Cryptography.Utilities.CryptoHelper, the lookup of the strings that the program hides
// from a reader. It decodes nothing and holds none of the hidden text: LookupString gives back a
// placeholder made from the number alone, so every job that needs one of those strings gets the
// placeholder instead of the real text.
namespace Cryptography.Utilities
{
    public static class CryptoHelper
    {
        public static string LookupString(int id)
        {
            return "#" + id;
        }
    }
}
