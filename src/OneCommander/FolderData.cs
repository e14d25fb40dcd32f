/*
 * Wraps one file-system entry as a bindable row with name, path, date and type values. Two costly
 * values are worked out off the UI thread. HasSubfolders starts true and, on its first read,
 * queues a check on the one-thread subfolder scheduler; the result goes back through the setter,
 * which raises PropertyChanged. Icon returns the default folder icon at once and queues a shell
 * icon load on the STA icon scheduler. The date color and relative-date text are computed on first
 * read and then cached. Handlers are attached and detached without a lock by compare-and-swap.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using System.Windows.Media;
using Formatting;
using ShellIcons;

namespace OneCommander
{
    public class FolderData : INotifyPropertyChanged
    {
        public FolderData(FileSystemInfo f)
        {
            // Starting at true reports the entry as having subfolders until the background check
            // says otherwise.
            hasSubfolders = true;
            this.folderType = "Folder";
            this.fileSystemEntry = f;
        }

        public FileSystemInfo FileSystemEntry
        {
            get { return this.fileSystemEntry; }
            set { this.fileSystemEntry = value; }
        }
        private FileSystemInfo fileSystemEntry;

        public string FolderName
        {
            get { return this.fileSystemEntry.Name; }
        }

        /// <summary>
        /// The entry is replaced rather than renamed, so FolderName, FullPath and the dates all
        /// read from the new object, but only FolderName is announced.
        /// </summary>
        public void FolderNameUpdate(string newpath)
        {
            fileSystemEntry = new FileInfo(newpath);
            this.OnPropertyChanged("FolderName");
        }

        public string FolderSize
        {
            get { return this.folderSize; }
            set { this.folderSize = value; }
        }
        private string folderSize;

        public DateTime FileDate
        {
            get { return this.fileSystemEntry.LastWriteTime; }
        }

        public string FolderDateModif
        {
            // The short date format follows the current culture.
            get { return fileSystemEntry.LastWriteTime.ToShortDateString(); }
        }

        public string FileDateColor
        {
            get
            {
                // A null field means not yet computed; after the first read the cached string is
                // returned even if the entry is later replaced.
                if (this.fileDateColor == null)
                    this.fileDateColor = AncestorFinder.GetColor(this.FileDate);
                return this.fileDateColor;
            }
        }
        private string fileDateColor;

        public string FileDateRelative
        {
            get
            {
                if (this.fileDateRelative == null)
                    this.fileDateRelative = AncestorFinder.RelativeDate(this.FileDate);
                return this.fileDateRelative;
            }
        }
        private string fileDateRelative;

        private bool hasSubfoldersRequested;
        public bool HasSubfolders
        {
            get
            {
                //Check if the task has been launched yet.   If not, launch it...
                if (!hasSubfoldersRequested)
                {
                    // The flag is set first, so repeated reads never queue a second check.
                    hasSubfoldersRequested = true;

                    // UNC paths return true with the flag already set, so they are never checked
                    // and stay reported as having subfolders.
                    if (Path.IsUncPath(this.FullPath))
                        return true;

                    // Load one by one
                    FactoryHasSubfolders.factory.StartNew(UpdateHasSubfolders);

                }

                //If the task is not launched or running, returns the default boolean value
                return hasSubfolders;
            }
            set
            {
                // Raising only on a real change keeps the background update from notifying when
                // the check agrees with the default true.
                if (this.hasSubfolders != value)
                {
                    this.hasSubfolders = value;
                    this.OnPropertyChanged("HasSubfolders");
                }
            }
        }
        private bool hasSubfolders;

        public string FullPath
        {
            get
            {
                return fileSystemEntry.FullName;
            }
        }

        public string ParentPath
        {
            get
            {
                return Path.GetDirectoryName(fileSystemEntry.FullName);
            }
        }

        public string FolderType
        {
            get { return this.folderType; }
            set { this.folderType = value; }
        }
        private string folderType;

        /// <summary>
        /// The result defaults to true and only Fixed and Removable drives are enumerated, so other
        /// drive types, or a failure reading drive info, leave it true.
        /// </summary>
        private bool CheckHasSubfolders()
        {
            bool r = true;
            try
            {
                var drive = new Alphaleonis.Win32.Filesystem.DriveInfo(Path.GetPathRoot(this.FullPath));
                if (drive.DriveType == System.IO.DriveType.Fixed || drive.DriveType == System.IO.DriveType.Removable)
                {
                    r = DirectoryHasSubdirectories(this.FullPath);
                }
            }
            catch { }
            return r;
        }

        /// <summary>
        /// Any stops at the first subdirectory, so a large folder is not fully listed; an
        /// enumeration error returns false, unlike the outer default.
        /// </summary>
        private static bool DirectoryHasSubdirectories(string path)
        {
            try
            {
                var enumerable = Directory.EnumerateDirectories(path);
                return enumerable != null && enumerable.Any();
            }
            catch (Exception)
            {
                return false;
            }
        }
        public ImageSource Icon
        {
            get
            {
               // The first read stores the default icon, so later reads see a non-null field and
               // never start a second load.
               if (this.icon == null)
                {
                    this.icon = MainWindow.FolderIconDefault;
                    if (!this.iconLoading)
                    {
                        this.StartIconLoad();
                    }
                }
                return this.icon;
            }
            set
            {
                if (this.icon != value)
                {
                    this.icon = value;
                    this.OnPropertyChanged("Icon");
                }
            }
        }
        private ImageSource icon;

        private bool iconLoading;
        private void StartIconLoad()
        {
            iconLoading = true;

            System.Threading.Tasks.Task.Factory.StartNew(LoadIcon, CancellationToken.None, TaskCreationOptions.None, FactorySTA.IconScheduler);
        }

        /// <summary>
        /// Runs on a thread of the STA icon scheduler; a null result leaves the default icon, and a
        /// loaded one raises PropertyChanged from that thread.
        /// </summary>
        private void LoadIcon()
        {
            var loadedIcon = ShellIconHelper.LoadFileIcon(FullPath);
            if (loadedIcon != null) Icon = loadedIcon;

            iconLoading = false;
        }

        private event PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Delegates are immutable, so each pass builds a new combined list and swaps it in
            // only if the field still holds the value read; if another thread changed it, the loop
            // retries with the newer value.
            add
            {
                PropertyChangedEventHandler expected;
                PropertyChangedEventHandler current = this.propertyChanged;
                do
                {
                    expected = current;
                    PropertyChangedEventHandler combined = (PropertyChangedEventHandler)System.Delegate.Combine(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, combined, expected);
                } while ((object)current != (object)expected);
            }
            remove
            {
                PropertyChangedEventHandler expected;
                PropertyChangedEventHandler current = this.propertyChanged;
                do
                {
                    expected = current;
                    PropertyChangedEventHandler reduced = (PropertyChangedEventHandler)System.Delegate.Remove(expected, value);
                    current = System.Threading.Interlocked.CompareExchange<PropertyChangedEventHandler>(ref this.propertyChanged, reduced, expected);
                } while ((object)current != (object)expected);
            }
        }

        /// <summary>
        /// Runs on the subfolder scheduler and feeds the result through the setter so bound views
        /// get notified.
        /// </summary>
        private void UpdateHasSubfolders() { HasSubfolders = this.CheckHasSubfolders(); }

        private void OnPropertyChanged(string propertyName)
        {
            // Read once, so a handler removed on another thread in between cannot leave null.
            this.propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
