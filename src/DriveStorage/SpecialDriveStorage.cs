using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Collections.ObjectModel;
using System.Reflection;
using OneCommander;

namespace DriveStorage {

    /// <summary>
    /// Keeps user-added drives in a text file next to the executable, one folder path per line.
    /// </summary>
    internal class SpecialDriveStorage {
        String driveFileName;
        public SpecialDriveStorage() {
            driveFileName="WindowsDrives";            //File containing custom drives data
        }

        /// <summary>
        /// Read special drives from file
        /// </summary>
        /// <param name="__DriveCollection">Pass the collection from main window (needs to be observable even when empty)</param>
        public bool LoadSpecialDrives(ObservableCollection<object> __DriveCollection) {
            int lineCount=0;
            String appFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);                             //Store current location in order to find custom drives file
            // The file name is driveFileName plus ".txt" ("WindowsDrives.txt"), in the executing
            // assembly's folder; saving uses the same path.
            String drivesFile = Path.Combine(appFolder, this.driveFileName + ".txt");                                             //Create full path for possible custom drives file
            if (File.Exists(drivesFile)) {                                                                                    //If drives are found, attempt to add them to the collection
                foreach (String line in File.ReadAllLines(drivesFile)) {
                    // ReadAllLines has already removed line breaks, so this split returns the
                    // whole line and each line becomes exactly one drive.
                    String[] paths = line.Split(new String[] { Environment.NewLine }, StringSplitOptions.None);
                    foreach (String path in paths) {
                        SpecialDrive drive = new SpecialDrive();
                        // Loaded drives are non-permanent, so SaveSpecialDrives writes them back
                        // on the next save.
                        drive.IsPermanent = false;
                        drive.FolderName = Formatting.AncestorFinder.GetFolderName(path);
                        drive.FolderPath = path;
                        drive.DriveType = this.driveFileName;
                        __DriveCollection.Add(drive);
                    }
                    lineCount++;
                }
                // True whenever the file exists, even if it is empty; false only when there is no
                // file.
                return true;
            } else {
                return false;
            }

        }

        /// <summary>
        /// Save special drives to file
        /// </summary>
        /// <param name="__DriveCollection">Pass the collection from main window</param>
        public bool SaveSpecialDrives(ObservableCollection<object> __DriveCollection) {
            List<String> drivePaths = new List<string>();                                              //List to collect drives for saving to file
            foreach (Object item in __DriveCollection) {
                // Only an exact SpecialDrive type passes this check; subclasses are not saved.
                if (item.GetType() == typeof(SpecialDrive)) {
                    SpecialDrive drive = (SpecialDrive)item;
                    // Permanent drives and tabs are left out, so only user-added drives persist.
                    if (!drive.IsPermanent && drive.IsTab == false) {
                        drivePaths.Add(drive.FolderPath);
                    }
                }
            }




            {
                String appFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);     //Save data to currect location
                String drivesFile;
                {
                    {
                        try {
                            drivesFile = Path.Combine(appFolder, this.driveFileName + ".txt");
                            // The whole file is overwritten; an empty list leaves an empty file,
                            // and the next load then adds nothing but still returns true.
                            File.WriteAllLines(drivesFile, drivePaths);
                        } catch {
                            MessageBox.Show("Failed to save drives file. Please make sure the folder " + appFolder + " is not write protected.");
                            return false;
                        }
                        return true;
                    }
                }
            }
        }
    }
}
