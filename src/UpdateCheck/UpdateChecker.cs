/*
 * Compares the entry assembly's version with the newest entry in a remote XML feed. If the feed is
 * newer and the user accepts the WindowUpdater dialog, it downloads a file next to the running
 * assembly, extracts every .exe entry from it as a zip, and starts the updater.
 * CheckIfUpdaterIsBusy runs first and skips the whole check when the updater file is locked.
 * LatestVersion and CurrentVersion are static, so all instances share them. The method returns an
 * empty string on skip, on failure or after an install attempt, "false" when the dialog is
 * declined, an error text for a short download, and "Newest version available" otherwise.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Reflection;
using System.Windows;
using System.Xml;
using OneCommander;
using Properties = OneCommander.Properties;

namespace UpdateCheck
{
  internal class UpdateChecker
  {
    /// <summary>
    /// Holds the version of the last feed entry read. When it stays null, the comparison with
    /// CurrentVersion is false, so no update is offered.
    /// </summary>
    internal static Version LatestVersion;
    internal static Version CurrentVersion;

    /// <summary>
    /// Opening with FileShare.None throws IOException while another process holds the file, and
    /// that counts as busy. A missing file counts as not busy. The finally block closes the stream,
    /// so the check itself never leaves the file locked.
    /// </summary>
    private bool CheckIfUpdaterIsBusy()
    {
      string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string path = Path.Combine(directoryName, "OneCommanderUpdate.exe");
      FileInfo fileInfo = new FileInfo(path);
      if (!fileInfo.Exists)
        return false;
      FileStream fileStream = null;
      try
      {
        fileStream = fileInfo.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
      }
      catch (IOException ex)
      {
        return true;
      }
      finally
      {
        fileStream?.Close();
      }
      return false;
    }

    public string CheckForUpdate()
    {
      if (this.CheckIfUpdaterIsBusy())
        return string.Empty;
      Assembly entryAssembly = Assembly.GetEntryAssembly();
      UpdateChecker.CurrentVersion = entryAssembly.GetName().Version;
      WebRequest webRequest = WebRequest.Create("https://updates.example/update.xml");
      // NoCacheNoStore makes every check fetch the feed from the server instead of from a cache.
      webRequest.CachePolicy = new HttpRequestCachePolicy(HttpRequestCacheLevel.NoCacheNoStore);
      try
      {
        // WebProxy throws on a malformed proxy string; the empty catch then keeps the default
        // proxy.
        if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.Proxy))
          webRequest.Proxy = new WebProxy(Properties.Settings.Default.Proxy);
      }
      catch
      {
      }
      WebResponse response = null;
      try
      {
        response = webRequest.GetResponse();
      }
      catch (Exception ex)
      {
        return string.Empty;
      }
      XmlDocument xmlDocument = new XmlDocument();
      // With a null XmlResolver, the parser fetches no external resources that the feed
      // references.
      xmlDocument.XmlResolver = null;
      try
      {
        Stream responseStream = response.GetResponseStream();
        if (responseStream != null)
          xmlDocument.Load(responseStream);
        else
          return string.Empty;
      }
      catch (Exception ex)
      {
        return string.Empty;
      }
      string address = null;
      // Each version element overwrites LatestVersion and address, so the last element with a
      // versionnumber wins. For example, entries 1.2 then 1.1 leave 1.1. A malformed number makes
      // new Version throw to the caller.
      XmlNodeList xmlNodeList = xmlDocument.SelectNodes("/versions/version");
      if (xmlNodeList != null)
      {
        foreach (XmlNode xmlNode in xmlNodeList)
        {
          XmlNode versionNode = xmlNode.SelectSingleNode("versionnumber");
          if (versionNode != null)
          {
            string str = versionNode.InnerText;
            UpdateChecker.LatestVersion = new Version(str);
            XmlNode shortDescNode = xmlNode.SelectSingleNode("versionshortdesc");
            if (shortDescNode != null)
            {
              string innerText = shortDescNode.InnerText;
            }
            XmlNode longDescNode = xmlNode.SelectSingleNode("versionlongdesc");
            if (longDescNode != null)
            {
              string innerText = longDescNode.InnerText;
            }
            XmlNode urlNode = xmlNode.SelectSingleNode("url");
            // When url is missing, address is empty, and new Uri in the download step rejects it
            // with an exception.
            address = urlNode != null ? urlNode.InnerText : "";
          }
        }
      }
      if (UpdateChecker.LatestVersion > UpdateChecker.CurrentVersion)
      {
        // ShowDialog's nullable result is cast to bool, and true starts the download. A declined
        // dialog returns "false" without downloading.
        if ((bool) new WindowUpdater().ShowDialog())
        {
          WebClient webClient = new WebClient();
          try
          {
            if (!string.IsNullOrWhiteSpace(Properties.Settings.Default.Proxy))
              webClient.Proxy = new WebProxy(Properties.Settings.Default.Proxy);
          }
          catch
          {
          }
          Uri downloadUri = new Uri(address);
          try
          {
            string directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string str = Path.Combine(directoryName, "OneCommanderUpdate.exe");
            webClient.DownloadFile(downloadUri, str);
            FileInfo fileInfo = new FileInfo(str);
            // A download under 300000 bytes counts as failed: the error is shown and returned
            // before anything is extracted or started.
            if (fileInfo.Length < 300000L)
            {
              MessageBox.Show("Error while downloading update");
              return "Error while downloading update";
            }
            try
            {
              // Kills processes with this name before extraction and ignores any failure to list
              // or kill them.
              foreach (Process processesByName in Process.GetProcessesByName("WinExplorerNG.UPDATE"))
                processesByName.Kill();
            }
            catch (Exception ex)
            {
            }
            try
            {
              // Every entry whose path contains ".exe" in any case is extracted beside the running
              // assembly, overwriting existing files. A failed entry shows a message and the loop
              // continues, while a failure to open the archive is ignored and the updater is still
              // started.
              using (ZipArchive zipArchive = ZipFile.OpenRead(str))
              {
                foreach (ZipArchiveEntry entry in zipArchive.Entries)
                {
                  if (entry.FullName.ToLower().Contains(".exe"))
                  {
                    try
                    {
                      entry.ExtractToFile(Path.Combine(directoryName, entry.FullName), true);
                    }
                    catch (Exception ex)
                    {
                      MessageBox.Show("Error while updating " + ex + "Oherwise, run update manually");
                    }
                  }
                }
              }
            }
            catch (Exception ex)
            {
            }
            string path2 = Path.Combine(directoryName, "OneCommanderUpdate.exe");
            try
            {
              // A failed start shows a manual-run hint; either way, the method returns an empty
              // string.
              Process.Start(path2);
            }
            catch
            {
              MessageBox.Show("Could not start updater. Please run updater manually from OneCommander.exe directory");
            }
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.ToString());
          }
        }
        else
          return "false";
        return string.Empty;
      }
      // Stores today's day of the month (1–31), and only on the path where no update was found.
      Properties.Settings.Default.DayUpdateChecked = DateTime.Today.Day;
      return "Newest version available";
    }
  }
}
