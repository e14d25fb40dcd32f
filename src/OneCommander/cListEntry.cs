/*
 * Represents one file job for data binding. It wraps an AlphaFS FileSystemInfo for the source and
 * holds the target folder, new name, operation, size, progress and status, raising PropertyChanged
 * from most setters so bindings refresh. Path properties are derived from the wrapped entry each
 * time they are read, and FolderTo falls back to the source folder when unset. ProcessRename moves
 * the file to FolderTo under FileNameNew, writes the outcome into Message and IsOK, and repoints
 * the entry at its new location.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.ComponentModel;

namespace OneCommander
{
    public class cListEntry : INotifyPropertyChanged
    {
        // implement property changed event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when there are no
        /// subscribers. The setters that call it do so only after a real change.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        string _scriptToRun;
        FileSystemInfo _fsi;
        string _message;
        public string isOkFlag;

        #region Properties

        public string ScriptToRun
        {
            get { return _scriptToRun; }
            set { _scriptToRun = value; }
        }

        public DateTime dateTime
        {
            // Builds a fresh FileInfo from FullPath on every read, so the time reflects the file
            // on disk at that moment.
            get
            {
                var fi = new FileInfo(FullPath);
                return fi.LastWriteTime;
            }
        }

        public FileSystemInfo SystemEntry
        {
            get
            {
                return _fsi;
            }
            // Replacing the entry raises events for IsFile and FileSizeMB by name. Other derived
            // properties, such as FullPath and FileName, raise nothing here.
            set
            {
                if(_fsi != value)
                {
                    _fsi = value;
                    OnPropertyChanged("IsFile");
                    OnPropertyChanged("FileSizeMB");
                }
            }
        }


        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                if (_message != value)
                {
                    _message = value;
                    OnPropertyChanged("Message");                    
                }
            }
        }

        public string IsOK
        {
            get
            {
                return isOkFlag;
            }
            set
            {
                if (isOkFlag != value)
                {
                    isOkFlag = value;
                    OnPropertyChanged("IsOK");
                }
            }
        }

        public string FullPath
        {
            get
            {
                // Reads through _fsi, which both constructors set, so the path properties always
                // follow SystemEntry.
                return _fsi.FullName;
            }            
        }

        public string FileName
        {
            get
            {
                return _fsi.Name;
            }
        }

        public string Extension
        {
            get
            {
                return Path.GetExtension(_fsi.Name);
            }
        }

        public string FileNameWithoutExtension
        {
            get
            {
                return Path.GetFileNameWithoutExtension(_fsi.Name);
            }
        }

        public string FolderFrom
        {
            get
            {
                return Path.GetDirectoryName(_fsi.FullName);
            }
        }

        private string _folderTo;
        public string FolderTo
        {
            // A null, empty or whitespace-only target falls back to the source folder. For
            // example, C:\a\b.txt with no target gives C:\a.
            get
            {
                if (string.IsNullOrWhiteSpace(_folderTo)) return FolderFrom;
                return _folderTo;
            }
            set
            {
                if (_folderTo != value)
                {
                    _folderTo = value;
                    OnPropertyChanged("FolderTo");
                }
            }
        }

        /// <summary>
        /// Checks the value after the fallback has been applied, so it is false only when the
        /// stored target is blank and FolderFrom is also null or empty.
        /// </summary>
        public bool IsFolderToValid()
        {
            return !System.String.IsNullOrEmpty(FolderTo);
        }


        public bool IsFileNameNewValid()
        {
            return !String.IsNullOrEmpty(FileNameNew);
        }


        private string _operation;
        public string Operation
        {
            get
            {
                return _operation;
            }
            set
            {
                if (_operation != value)
                {
                    _operation = value;
                    OnPropertyChanged("Operation");
                }
            }
        }

        private long _size;
        public long FileSize
        {
            get
            {
                return _size;
            }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    OnPropertyChanged("FileSize");
                }
            }
        }


        public string FileSizeMB
        {
            get
            {
                // Uses the stored FileSize, not the wrapped entry, and shows it in mebibytes with
                // two decimals. For example, 1572864 / 1048576 = 1.5, shown as "1.50" with
                // current-culture separators.
                return (this.FileSize / (1024.0 * 1024.0)).ToString("N2");
            }
        }

        public bool IsFile
        {
            get
            {
                return (_fsi.EntryInfo.IsDirectory == false);
            }
        }

        private int _filesTotal = 0;
        public int FilesTotal
        {
            get
            {
                return _filesTotal;
            }
            set
            {
                _filesTotal = value;
            }
        }

        private int _filesFinished = 0;
        public int FilesFinished
        {
            get
            {
                return _filesFinished;
            }
            set
            {
                _filesFinished = value;
            }
        }

        private long _bytesTransfered = 0;

        public long BytesTransfered
        {
            get { return _bytesTransfered; }
            set
            {
                if (_bytesTransfered != value)
                {
                    _bytesTransfered = value;
                    OnPropertyChanged("BytesTransfered");
                }
            }
        }




        private bool _isReady;
        public bool IsReady
        {
            get
            {
                return _isReady;
            }
            set
            {
                if (_isReady != value)
                {
                    _isReady = value;
                    OnPropertyChanged("IsReady");
                }
            }
        }

        private bool _isLocked;

        /// <summary>
        /// Unlike most setters here, the setters of IsLocked, FilesTotal, FilesFinished and TaskID
        /// raise no PropertyChanged.
        /// </summary>
        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {                
                _isLocked = value;
            }
        }


        int _taskID;

        public int TaskID
        {
            get { return _taskID; }
            set { _taskID = value; }
        }

        #endregion

        #region Constructor
        public cListEntry(string fullpath, string folderTo, string operation, int ID)
        {
            // FileNameNew starts empty, so IsFileNameNewValid is false and FullPathNew equals
            // FolderTo until a name is set. FolderTo and Operation go through their setters, but
            // nothing can have subscribed yet.
            _fileNameNew = string.Empty;
            _fsi = new FileInfo(fullpath);
            FolderTo = folderTo;
            Operation = operation;
            TaskID = ID;
        }

        public cListEntry(string fullpath)
        {
            // Leaves FolderTo unset, so it resolves to the source folder, and leaves Operation
            // null.
            _fileNameNew = string.Empty;
            _fsi = new FileInfo(fullpath);
        }
        #endregion

        string _fileNameNew;
        public string FileNameNew
        {
            get
            {
                return _fileNameNew;
            }
            set {
                if (_fileNameNew != value)
                {
                    _fileNameNew = value;
                    OnPropertyChanged("FileNameNew");
                }
            }
        }


        public string FullPathNew
        {
            get
            {
                // Joins the resolved target folder with the new name. For example, C:\dst and
                // b.txt give C:\dst\b.txt.
                return Path.Combine(FolderTo, _fileNameNew);
            }
        }

        public bool FileNameNewExists
        {
            get
            {
                return Alphaleonis.Win32.Filesystem.File.Exists(FullPathNew);
            }
        }

        public void ProcessRename()
        {
            // Same folder and same name means there is nothing to do. This is reported as an error
            // with the NoChange message, and the file is left untouched.
            if (FolderFrom == FolderTo && this.FileName == this.FileNameNew)
            {
                Message = (string)System.Windows.Application.Current.FindResource("NoChange"); ;
                // IsOK holds the enum name as text, "OK" or "Error", not the copyResult value
                // itself.
                IsOK = copyResult.Error.ToString();
                return;
            }

            // The names are compared case-insensitively, so a case-only change such as b.txt to
            // B.TXT is not blocked by this test.
            if (this.FileNameNewExists && this.FileName.ToLower() != this.FileNameNew.ToLower())
            {
                Message = (string)System.Windows.Application.Current.FindResource("FilenameAlreadyExists"); ;
                IsOK = copyResult.Error.ToString();
                return;
            }

            try
            {
                // The target folder is created first if it is missing, because the move needs it
                // to exist.
                if (!Alphaleonis.Win32.Filesystem.Directory.Exists(this.FolderTo))
                {
                    Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(this.FolderTo);
                }
                Alphaleonis.Win32.Filesystem.File.Move(this.FullPath, this.FullPathNew);
                Message = (string)System.Windows.Application.Current.FindResource("MOVED");
                // Repointing SystemEntry at the new path keeps FullPath, FileName and FolderFrom
                // correct for later reads.
                this.SystemEntry = new FileInfo(this.FullPathNew);
                IsOK = copyResult.OK.ToString();
            }
            catch (Exception e)
            {
                // Any failure, including one from creating the folder, lands here. The exception
                // text is kept without trailing CR/LF characters so it shows as a single line.
                string msg = e.Message.ToString().TrimEnd(new char[] { '\r', '\n' });
                IsOK = copyResult.Error.ToString();
                Message = msg;
            }
        }
    }

    /// <summary>
    /// The outcome of one job.
    /// </summary>
    public enum copyResult { OK, Error }
}
