using System;
using System.Collections.Generic;
using Alphaleonis.Win32.Filesystem;
using System.Linq;
using System.Windows;
using Cryptography.Utilities;

namespace OneCommander
{
    /// <summary>
    /// Very basic internal logger. Adds messages to a List(string).
    /// When Log is requested to be shown, logs are saved into a file next to the executable and opened
    /// in the system default TXT viewer/editor.
    /// </summary>
    public static class MyLogger
    {
        /// <summary>
        /// Entries are only ever added, never trimmed, so the list grows for the whole process
        /// lifetime.
        /// </summary>
        static List<string> log = new List<string>();
        public static event EventHandler LogAdded;
        static string messagePrepend = "";

        /// <summary>
        /// Raises LogAdded with a null sender after every message.
        /// </summary>
        public static void Log(string message)
        {
            log.Add(messagePrepend + message);
            OnLogAdded(EventArgs.Empty);
        }
        public static void ShowLog()
        {
            // The text is built before the try so the failure dialog can still show it.
            string logText = String.Join(Environment.NewLine, log.ToArray());
            try
            {
                string assemblyFolder = System.IO.Path.GetDirectoryName(System.Reflection
                .Assembly.GetExecutingAssembly().Location);
                // The file sits in the executable's folder and is overwritten on every call; that
                // folder may not be writable.
                string logFile = Path.Combine(assemblyFolder, CryptoHelper.LookupString(11290));
                System.IO.File.WriteAllText(logFile, logText);
                System.Diagnostics.Process.Start(logFile);
            }
            catch (Exception e)
            {
                // On failure the whole log goes into the message box, which can be very large.
                MessageBox.Show(e.ToString() + Environment.NewLine + logText);
            }
        }
        static void OnLogAdded(EventArgs e)
        {
            if (LogAdded != null)
                LogAdded(null, e);
        }
    }
}
