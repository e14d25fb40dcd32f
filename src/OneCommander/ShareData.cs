/*
 * Represents a named folder with its full path and a lazily loaded icon for data binding. The
 * first read of Icon returns the default folder icon and queues a shell icon load on the shared
 * icon scheduler; a loaded icon is stored through the Icon setter, whose change notification
 * refreshes bindings. FolderName notifies on change, but the full path follows a rename only after
 * UpdateFullPath.
 */
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Windows.Media;
using Alphaleonis.Win32.Filesystem;
using System.Threading;
using Cryptography.Utilities;
using ShellIcons;

namespace OneCommander
{
    #region ShareData
    public class ShareData : INotifyPropertyChanged
    {
        string _FolderName;
        public string FolderName
        {
            get { return _FolderName; }
            set
            {
                if (_FolderName!=value)
                {
                    _FolderName = value;
                    OnPropertyChanged(CryptoHelper.LookupString( 9354));
                }
            }
        }
 
        string _FolderFullPath;
        public string FolderFullPath
        {
            get { return _FolderFullPath; }
            set { _FolderFullPath = value; }
        }

        public ShareData(string folderName, string folderFullPath)
        {
            this.FolderName = folderName;
            this.FolderFullPath = folderFullPath;
        }
        
        /// <summary>
        /// Keeps the parent folder and swaps the last segment for the current name, so C:\Data\Old
        /// with name New becomes C:\Data\New.
        /// </summary>
        public void UpdateFullPath()
        {
            String parent = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(_FolderFullPath);
            _FolderFullPath = Alphaleonis.Win32.Filesystem.Path.Combine(parent, _FolderName);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        ImageSource icon;
        public ImageSource Icon
        {
            get
            {
                if (icon == null)
                {
                    // The default icon is stored before the load starts, so later reads return it
                    // at once and do not queue another load.
                    icon = MainWindow.FolderIconDefault;
                    
                    if (!_FlagIconWorking)
                    {
                        LoadIconAsync();
                    }    
                }
                return icon;
            }
            set
            {
                if (icon != value)
                {
                    icon = value;
                    OnPropertyChanged(CryptoHelper.LookupString( 8310));
                }
            }
        }

        bool _FlagIconWorking = false;
        void LoadIconAsync()
        {
            _FlagIconWorking = true;
            Task.Factory.StartNew(LoadIconAsyncRun, CancellationToken.None, TaskCreationOptions.None, FactorySTA.IconScheduler);
        }

        void LoadIconAsyncRun()
        {
            ImageSource img = ShellIconHelper.LoadFileIcon(this.FolderFullPath);

            // A null result keeps the default icon, and no retry follows because the field is no
            // longer null.
            if (img != null)
            {
                this.Icon = img;
            }
            _FlagIconWorking = false;

        }

    }
    #endregion

}
