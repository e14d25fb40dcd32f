using System.Collections.ObjectModel;
using System.Linq;
using Cryptography.Utilities;
using Formatting;
using OneCommander.Properties;
using Presenters;

namespace OneCommander
{
    /// <summary>
    /// Pins the current folder to the drive list, or unpins it, and saves the pins at once.
    /// </summary>
    internal static class DriveListActions
    {
        /// <summary>
        /// A folder that is already pinned is not pinned twice.
        /// </summary>
        public static void NewQuickAccessPin(ObservableCollection<object> driveItems)
        {
            string path = Settings.Default.CurrentPath;
            if (string.IsNullOrEmpty(path) || FindPin(driveItems, path) != null)
            {
                return;
            }
            SpecialDrive drive = new SpecialDrive();
            drive.IsPermanent = false;
            drive.FolderName = AncestorFinder.GetFolderName(path);
            drive.FolderPath = path;
            // The pin type DrivePresenter gives the pins it loads.
            drive.DriveType = CryptoHelper.LookupString(1334);
            driveItems.Add(drive);
            new DrivePresenter().SaveDrives(driveItems);
        }

        public static void RemoveQuickAccessPin(ObservableCollection<object> driveItems)
        {
            SpecialDrive pin = FindPin(driveItems, Settings.Default.CurrentPath);
            if (pin == null)
            {
                return;
            }
            driveItems.Remove(pin);
            new DrivePresenter().SaveDrives(driveItems);
        }

        /// <summary>
        /// Pins are the entries that DrivePresenter saves: neither permanent nor tab entries.
        /// </summary>
        private static SpecialDrive FindPin(ObservableCollection<object> driveItems, string path)
        {
            return driveItems.OfType<SpecialDrive>().FirstOrDefault(d => !d.IsPermanent && !d.IsTab && d.FolderPath == path);
        }
    }
}
