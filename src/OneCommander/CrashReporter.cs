using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;

namespace OneCommander
{
    public static class CrashReporter
    {
        /// <summary>
        /// What a feedback mail tells about the machine and the program: one "name: value" line
        /// each for the program's version, Windows, the .NET runtime, processors, memory in use
        /// and the language.
        /// </summary>
        public static string GetReport()
        {
            string nl = Environment.NewLine;
            return nl + "Version: " + Assembly.GetExecutingAssembly().GetName().Version
                + nl + "Windows: " + Environment.OSVersion + (Environment.Is64BitOperatingSystem ? " 64-bit" : " 32-bit")
                + nl + "Process: " + (Environment.Is64BitProcess ? "64-bit" : "32-bit")
                + nl + ".NET: " + Environment.Version
                + nl + "Processors: " + Environment.ProcessorCount
                + nl + "Memory in use: " + Process.GetCurrentProcess().WorkingSet64 / (1024 * 1024) + " MB"
                + nl + "Language: " + CultureInfo.CurrentUICulture.Name + nl;
        }
    }
}
