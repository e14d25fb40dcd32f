/*
 * Loads and saves a user list of folder paths as SpecialDrive entries. The storage is a text file
 * beside the executable when SettingsSaveLocal is set, and otherwise the ListFavorites setting.
 * LoadDrives appends to the caller's collection without clearing it. SaveDrives writes back only
 * the non-permanent, non-tab SpecialDrive entries. The file name comes from driveType, which the
 * constructor sets.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.IO;
using System.Windows;
using OneCommander;
using OneCommander.Properties;
using Formatting;
using Cryptography.Utilities;

namespace Presenters
{
    internal class DrivePresenter
    {
        /// <summary>
        /// Prefix of the storage file name; it is also stamped onto every loaded drive.
        /// </summary>
        private string driveType;

        /// <summary>
        /// Returns false only when local saving is on and the file does not exist. Each line of the
        /// file becomes one entry.
        /// </summary>
        public bool LoadDrives(ObservableCollection<object> __DriveCollection)
        {
            string sAppFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string sFilePath = Path.Combine(sAppFolder, driveType + CryptoHelper.LookupString(1306));

            if (Settings.Default.SettingsSaveLocal)
            {
                if (File.Exists(sFilePath))
                {
                    foreach (string folder in File.ReadAllLines(sFilePath))
                    {
                        SpecialDrive drive = new SpecialDrive();
                        drive.IsPermanent = false;
                        drive.FolderName = AncestorFinder.GetFolderName(folder);
                        drive.FolderPath = folder;
                        drive.DriveType = driveType;
                        __DriveCollection.Add(drive);
                    }

                    return true;
                }
            }
            else
            {
                // Splits on '|' and drops blank pieces, so "C:\a||D:\b|" yields two entries.
                List<string> aFolderList = Settings.Default.ListFavorites.Split(new[] { '|' }).ToList();
                aFolderList.RemoveAll(string.IsNullOrWhiteSpace);
                foreach (string s in aFolderList)
                {
                    SpecialDrive drive = new SpecialDrive();
                    drive.IsPermanent = false;
                    drive.FolderName = AncestorFinder.GetFolderName(s);
                    drive.FolderPath = s;
                    drive.DriveType = driveType;
                    __DriveCollection.Add(drive);
                }

                return true;
            }

            return false;
        }
        
        /// <summary>
        /// Returns false only when the file write fails and the setting was written instead.
        /// </summary>
        public bool SaveDrives(ObservableCollection<object> __DriveCollection)
        {
            List<string> aList = new List<string>();

            foreach(object o in __DriveCollection)
            {
                // This is an exact type match, so subclasses of SpecialDrive and any other objects
                // in the collection are skipped.
                if (o.GetType() == typeof(SpecialDrive))
                {
                    SpecialDrive drive = (SpecialDrive)o;
                    if (!drive.IsPermanent)
                    {
                        if(!drive.IsTab) aList.Add(drive.FolderPath);
                    }
                }
            }
            
            string sAppFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            if (Settings.Default.SettingsSaveLocal)
            {
                try
                {
                    string sFilePath = Path.Combine(sAppFolder, driveType + CryptoHelper.LookupString(1306));

                    File.WriteAllLines(sFilePath, aList);
                }catch
                {
                    // If writing the file throws, the list is kept by storing it in ListFavorites,
                    // and the method still reports failure.
                    string savefolders = string.Join(CryptoHelper.LookupString(1328), aList.ToArray());

                    Settings.Default.ListFavorites = savefolders;
                    Settings.Default.Save();

                    return false;
                }
            }
            else
            {
                string savefolders = string.Join(CryptoHelper.LookupString(1328), aList.ToArray());

                Settings.Default.ListFavorites = savefolders;
                Settings.Default.Save();

                return true;
            }

            // Reached only after a successful file write.
            return true;
        }

        public DrivePresenter()
        {
            driveType = CryptoHelper.LookupString(1334);
        }
    }
}
