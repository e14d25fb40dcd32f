/*
 * Adds a FormatWith extension that hands a format string and arguments straight to string.Format.
 */
namespace StringExtensions
{
    internal static class StringFormatExtensions
    {
        public static string FormatWith(this string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
