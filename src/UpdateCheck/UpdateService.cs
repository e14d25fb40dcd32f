/*
 * Checks a remote XML feed for a newer build and, with the user's consent, downloads and installs
 * it beside the running program. CheckForUpdate fetches the feed, takes the version and patch file
 * from its update nodes, and compares that version with the entry assembly's. If newer, it shows
 * WindowUpdater, may switch to a 64-bit download, saves the zip next to the executable, ends
 * running OneCommander processes, extracts the executable entries in place and starts the new
 * executable. The returned string reports the outcome, with dashes marking fetch or parse
 * failures.
 */
using System;
using System.IO;
using System.Net;
using System.Xml;
using System.Reflection;
using System.Diagnostics;
using System.Windows;
using System.IO.Compression;
using OneCommander;
using OneCommander.Properties;

namespace UpdateCheck {
    internal class UpdateService {
        /// <summary>
        /// Static, so it keeps the value from an earlier call when a new feed has no appversion
        /// node.
        /// </summary>
        internal static Version LatestVersion;
        internal static Version CurrentVersion;


        public String CheckForUpdate() {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            CurrentVersion = entryAssembly.GetName().Version;
            // Caching is turned off so each check sees the current feed.
            WebRequest request = WebRequest.Create("https://updates.example/update.xml");
            request.CachePolicy = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
            WebResponse response = null;
            try {
                response = request.GetResponse();
            } catch (Exception) {
                // The number of dashes tells the failure stage: "-" for the request, "--" for a
                // missing response stream, "---" for the XML load.
                return "-";
            }
            XmlDocument updateXml = new XmlDocument();
            // With no resolver the parser does not fetch external DTDs or entities the feed may
            // reference.
            updateXml.XmlResolver = null;
            try {
                var stream = response.GetResponseStream();
                if (stream != null) updateXml.Load(stream);
                else return "--";
            } catch (Exception) {
                return "---";
            }
            String patchFile = null;
            var updateNodes = updateXml.SelectNodes("//update");
            if (updateNodes != null)
                foreach (XmlNode xnode in updateNodes) {
                    var versionNode = xnode.SelectSingleNode("appversion");
                    if (versionNode != null) {
                        String versionText = versionNode.InnerText;
                        // The text must parse as a version such as 1.2.3; otherwise the Version
                        // constructor throws, and no handler in this method catches it.
                        LatestVersion = new Version(versionText);
                        var nameNode = xnode.SelectSingleNode("appname");
                        if (nameNode != null) {
                            String appName = nameNode.InnerText;
                        }
                        var notesNode = xnode.SelectSingleNode("releasenotes");
                        if (notesNode != null) {
                            String releaseNotes = notesNode.InnerText;
                        }
                        var patchNode = xnode.SelectSingleNode("patchfile");
                        // A node without patchfile leaves an empty path unless the 64-bit branch
                        // below replaces it.
                        patchFile = patchNode != null ? patchNode.InnerText : "";
                    }
                }
            if (LatestVersion > CurrentVersion) {
                var updateAllowed = false;
                var updaterWindow = new WindowUpdater();
                updateAllowed = updaterWindow.ShowDialog().Value;
                if (updateAllowed) {
                    // A 32-bit process on a 64-bit OS asks before switching to the 64-bit
                    // download, a 64-bit process always takes it, and on a 32-bit OS the feed's
                    // patch file is kept.
                    if (!Environment.Is64BitProcess && Environment.Is64BitOperatingSystem) {
                        MessageBoxResult answer = MessageBox.Show("Press OK to download the 64-bit version for increased performance.", "Download 64-bit version?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                        if (answer == MessageBoxResult.Yes)
                            patchFile = @"https://updates.example/download/x64";
                    } else if (Environment.Is64BitProcess && Environment.Is64BitOperatingSystem) {
                        patchFile = @"https://updates.example/download/x64";
                    }
                    WebClient client = new WebClient();
                    Uri patchUri = new Uri(patchFile);

                    try {
                        String appFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        String zipPath = Path.Combine(appFolder, "update.zip");
                        client.DownloadFile(patchUri, zipPath);
                        FileInfo zipInfo = new FileInfo(zipPath);
                        // A file under 300,000 bytes is treated as a failed or partial download
                        // and nothing is installed.
                        if (zipInfo.Length < 300000) {
                            MessageBox.Show("Downloaded update file is too small. Please try again later.");
                            return "Downloaded update file is too small. Please try again later.";
                        }
                        try {
                            // Every process named OneCommander is ended, with errors ignored, so
                            // its executable can be overwritten.
                            foreach (Process process in Process.GetProcessesByName("OneCommander")) {
                                process.Kill();
                            }
                        } catch (Exception) {
                        }
                        try {
                            using (ZipArchive archive = ZipFile.OpenRead(zipPath)) {
                                foreach (ZipArchiveEntry entry in archive.Entries) {
                                    // Only entries whose path contains "onecommander.exe" in any
                                    // case are extracted; this also matches names such as
                                    // "OneCommander.exe.config".
                                    if (entry.FullName.ToLower().Contains("onecommander.exe")) {
                                        // The trailing separator keeps a sibling folder such as
                                        // "C:\AppX" from passing the prefix test for "C:\App";
                                        // entries that resolve outside the folder, e.g.
                                        // "..\OneCommander.exe", are skipped.
                                        String baseFolder = Path.GetFullPath(appFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                        String destinationPath = Path.GetFullPath(Path.Combine(appFolder, entry.FullName));
                                        if (!destinationPath.StartsWith(baseFolder, StringComparison.OrdinalIgnoreCase)) {
                                            continue;
                                        }
                                        try {
                                            // Existing files are overwritten; a failure on one
                                            // entry is reported and the loop goes on to the next.
                                            entry.ExtractToFile(destinationPath, true);
                                        } catch (Exception ex) {
                                            MessageBox.Show("Before you can update, please close all instances of OneCommander." + ex.ToString() + "TE000");
                                        }
                                    }
                                }
                            }
                        } catch (Exception) {
                        }
                        String exePath = Path.Combine(appFolder, "OneCommander.exe");
                        try {
                            // Starts whatever OneCommander.exe is in the app folder once
                            // extraction has run.
                            Process.Start(exePath);
                        } catch {
                            MessageBox.Show("An error occurred. Please try downloading the latest version again.");
                        }
                    } catch (Exception ex) {
                        MessageBox.Show(ex.ToString());
                    }
                } else {
                    return "Automatic update not allowed";
                }
                // An empty string means an install was attempted, whatever its outcome.
                return "";
            } else {
                // Only the day of the month is stored, e.g. 17, not a full date.
                Settings.Default.DayUpdateChecked = DateTime.Today.Day;
                return "No update available";
            }
        }
    }
}
