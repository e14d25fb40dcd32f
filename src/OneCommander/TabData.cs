/*
 * Keeps the state of one file-manager tab: its current directory, a back/forward history, sort
 * settings, a set of selected paths and an observable list of FileData for the files in that
 * directory. The list is rebuilt from disk only when the UseRichTabs setting is on, either when
 * TabPath changes on a tab that is not selected or when IsSelected turns false. Between rebuilds,
 * a FileSystemWatcher on the same directory feeds create, delete, change and rename events back
 * through the dispatcher. The rebuild and every watcher handler change _FCollection only while
 * holding mylock. Dispose stops the watcher and detaches its handlers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace OneCommander
{
    public class TabData : DependencyObject, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// 
        /// </summary>
        /// <param name="tabPath">Path of Tab.</param>
        /// <param name="tabID">ID of Tab.</param>
        public TabData(string tabPath, string tabID)
        {
            // The history code treats entry 0 of this collection as the newest path, and
            // historyIndex counts back from it.
            RecentlyOpened = new cPath("", false);
            _FCollection = new ObservableCollection<object>();
            SortFiles = new cSorting(Properties.Settings.Default.SortFilesBy, Properties.Settings.Default.SortFilesDirection);
            SortDirs = new cSorting(Properties.Settings.Default.SortDirsBy, Properties.Settings.Default.SortDirsDirection);
            // Keys are lower-cased full paths, and the rebuild matches each file's
            // FullName.ToLower() against them. The values are never read in this class.
            selection = new ConcurrentDictionary<string, string>();
            TabPath = tabPath;
            TabID = tabID;

            // The watcher is created before the explicit refresh because the rebuild switches it
            // off and then points it at the listed directory.
            setupWatcher();
            updateFileList();
        }

        private bool _IsExpanded = false;
        private string _TabPath = "";
        private string _TabID = "";
        public cPath RecentlyOpened;
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Holds the position in RecentlyOpened. 0 is the newest entry, PathGetPrevious raises it
        /// and PathGetNext lowers it.
        /// </summary>
        private int historyIndex = 0;
        
        private cSorting _SortFiles;
        private cSorting _SortDirs;
        public ObservableCollection<object> _FCollection;
        public ConcurrentDictionary<string, string> selection { get; set; }
        /// <summary>
        /// The change callback fires on every change of IsSelected, but it only acts when the value
        /// becomes false.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(TabData), new PropertyMetadata(false, OnSelectedChanged));

        /// <summary>
        /// Serialises the full rebuild against the watcher handlers so that they never add or
        /// remove items while the list is being cleared and refilled.
        /// </summary>
        private object mylock = new object();

        private void OnPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        public bool IsExpanded
        {
            get
            {
                return this._IsExpanded;
            }
            set
            {
                this._IsExpanded = value;
            }
        }

        private bool _IsTempTab = false;
        public bool IsTempTab
        {
            get
            {
                return this._IsTempTab;
            }
            set
            {
                this._IsTempTab = value;
            }
        }
        public string TabPath
        {
            get
            {
                return this._TabPath;
            }
            set
            {
                // Assigning the same path again does nothing, so no event is raised and no rebuild
                // runs. Selected tabs are not rebuilt here; they refresh when they are deselected.
                if (_TabPath != value)
                {
                    _TabPath = value;
                    OnPropertyChanged("TabPath");
                    if (!IsSelected && Properties.Settings.Default.UseRichTabs)
                    {
                        updateFileList(_TabPath, "");
                    }
                }
            }
        }
        public string TabID
        {
            get
            {
                return this._TabID;
            }
            set
            {
                this._TabID = value;
            }
        }
        /// <summary>
        /// Records the current _TabPath in the history. At the newest position it adds the path
        /// only when it differs from entry 0. After stepping back it drops the entries newer than
        /// the current position and then adds the path.
        /// </summary>
        public void PathStore()
        {
            if (historyIndex == 0)
            {
                //the requirement when adding a new path to cCollection is to check if the path is a different one
                if (RecentlyOpened._PathCollection.Count() == 0)
                {
                    RecentlyOpened.AddPath(_TabPath);
                    return;
                }
                // Stops a duplicate when the same directory is stored twice in a row, for example
                // by a refresh.
                if (_TabPath != RecentlyOpened.PathCollection[0].FullPath)
                {
                    RecentlyOpened.AddPath(_TabPath);
                }
            }
            else
            {
                //this will remove all the content after the current "index" position
                if (RecentlyOpened._PathCollection.Count() - 1 >= historyIndex)
                {
                    //last added are nothing to delete
                    if (RecentlyOpened._PathCollection[historyIndex].FullPath.Equals(_TabPath))
                    {
                        return;
                    }
                    //now delete all entries newer than the current position
                    for (int a = 0; a < historyIndex; a++)
                    {
                        RecentlyOpened.PathCollection.RemoveAt(0);
                    }
                    //now reset position index
                    historyIndex = 0;
                    RecentlyOpened.AddPath(_TabPath);
                }
            }
        }

        /// <summary>
        /// Returns the previous visited directory in this tab.
        ///
        /// Remark: If we have no dir browser history, or the previous directory was denied, use the current directory.
        /// </summary>
        /// <returns>Full path of previous visited directory - or current directory if nothing was found</returns>
        public string PathGetPrevious()
        {
            // Example: with 3 entries and index 0 the index becomes 1 and entry 1 is returned. At
            // index 2, 2 > 2 is false, so the current path comes back unchanged.
            if (RecentlyOpened._PathCollection.Count() - 1 > historyIndex)
            {
                historyIndex++;
                //if the needed path contains access denied, stay on the current path
                if (RecentlyOpened._PathCollection[historyIndex].FullPath.Contains("[!Access Denied!] "))
                {
                    historyIndex--;
                    return _TabPath;
                }
                return RecentlyOpened._PathCollection[historyIndex].FullPath;
            }
            else
            { 
                return _TabPath;
            }
        }

        /// <summary>
        /// Returns the next visited directory in this tab. Remark: If we have no more directories in the stack, use the current directory.
        /// </summary>
        /// <returns>Full path of next visited directory - or current directory if nothing was found</returns>
        public string PathGetNext()
        {
            // The upper bound check keeps the index from going past the end of a collection that
            // has shrunk. Example: index 1 becomes 0 and the newest entry is returned.
            if (historyIndex > 0 && RecentlyOpened._PathCollection.Count() - 1 >= historyIndex)
            {
                historyIndex--;
                return RecentlyOpened._PathCollection[historyIndex].FullPath;
            }
            else
            { 
                return _TabPath;
            }
        }

        public cSorting SortFiles
        {
            get { return _SortFiles; }
            set { _SortFiles = value; }
        }

        public cSorting SortDirs
        {
            get { return _SortDirs; }
            set { _SortDirs = value; }
        }

        public ObservableCollection<object> FCollection
        {
            get
            {
                return _FCollection;
            }
        }

        //does the heavy lifting when updateFileList is called
        private async Task updateFileList(string fullpath, string Filter)
        {
            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(fullpath))
            {
                // A missing directory gives an empty list. The watcher is left as it was in this
                // case.
                lock (mylock)
                {
                    FCollection.Clear();
                }
                return;
            }
            
            List<FileData> selectedFiles = new List<FileData>();
            // The watcher is switched off so that its events do not queue changes against a list
            // that is being cleared and refilled.
            watcher.EnableRaisingEvents = false;
            
            lock (mylock) //lock - do not remove do not add new file/remove while updating whole collection
            {
                _FCollection.Clear();
                try {
                    // Enables the backup privilege for the process only inside this using block,
                    // so files that need it can be listed as well.
                    using (new Alphaleonis.Win32.Security.PrivilegeEnabler(Alphaleonis.Win32.Security.Privilege.Backup)) //privileges - we want to be able to see whatever we can - since explorer has this powers this must be granted
                    {
                        Alphaleonis.Win32.Filesystem.DirectoryInfo di = new Alphaleonis.Win32.Filesystem.DirectoryInfo(fullpath);
                        Array items = null;
                        
                        // Any direction other than Ascending falls through to the descending
                        // branch.
                        switch(this.SortFiles.SortDirection)
                        {
                            case ListSortDirection.Ascending:
                                switch(this.SortFiles.SortBy) // asc
                                {
                                    case "Name":
                                        // Only files in the top directory are listed, not
                                        // subdirectories. Filter is a name prefix: "rep" gives the
                                        // pattern "rep*", and an empty filter gives "*", which
                                        // lists every file.
                                        items = di.EnumerateFiles(Filter + "*", SearchOption.TopDirectoryOnly).OrderBy(fi => fi.Name).ToArray();
                                        break;
                                    case "Date":
                                        items = di.EnumerateFiles(Filter + "*", SearchOption.TopDirectoryOnly).OrderBy(fi => fi.LastWriteTime).ToArray();
                                        break;
                                    case "Size":
                                        items = di.EnumerateFiles(Filter + "*", SearchOption.TopDirectoryOnly).OrderBy(fi => fi.Length).ToArray();
                                        break;
                                    case "Ext":
                                        items = di.EnumerateFiles(Filter + "*", SearchOption.TopDirectoryOnly).OrderBy(fi => fi.Extension).ToArray();
                                        break;
                                }
                                break;
                            default:
                            case ListSortDirection.Descending:
                                switch (this.SortFiles.SortBy) // desc
                                {
                                    case "Name":
                                        items = di.EnumerateFiles(Filter + "*", SearchOption.TopDirectoryOnly).OrderByDescending(fi => fi.Name).ToArray();
                                        break;
                                    case "Date":
                                        items = di.EnumerateFiles(Filter + "*", SearchOption.TopDirectoryOnly).OrderByDescending(fi => fi.LastWriteTime).ToArray();
                                        break;
                                    case "Size":
                                        items = di.EnumerateFiles(Filter + "*", SearchOption.TopDirectoryOnly).OrderByDescending(fi => fi.Length).ToArray();
                                        break;
                                    case "Ext":
                                        items = di.EnumerateFiles(Filter + "*", SearchOption.TopDirectoryOnly).OrderByDescending(fi => fi.Extension).ToArray();
                                        break;
                                }
                                break;
                        }

                        bool isFileSelected = false;
                        
                        foreach (Alphaleonis.Win32.Filesystem.FileInfo fi in items)
                        {
                            try
                            {
                                // Hidden and system files are skipped here unless the matching
                                // setting allows them. Files added later by OnCreated do not go
                                // through this check.
                                if (Properties.Settings.Default.ShowHiddenFiles == false && fi.Attributes.HasFlag(FileAttributes.Hidden))
                                {
                                    continue;
                                }
                                if (Properties.Settings.Default.ShowSystemFiles == false && fi.Attributes.HasFlag(FileAttributes.System))
                                {
                                    continue;
                                }

                                // The lookup is lower-cased to match how keys in selection are
                                // stored.
                                isFileSelected = selection.ContainsKey(fi.FullName.ToLower());

                                var FileObj = new FileData(fi);
                                if (isFileSelected == true)
                                {
                                    selectedFiles.Add(FileObj);
                                }
                                _FCollection.Add(FileObj);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                
            } // end lock (mylock) => only need to lock while adding directories and filesinfo

            // The watcher is re-pointed to the directory just listed. If setting Path fails, the
            // exception is swallowed and the watcher stays disabled.
            try
            {
                watcher.Path = fullpath;
                watcher.EnableRaisingEvents = true;
            }
            catch { };
        }
        
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Moving to selected needs no refresh. The tab's list is brought up to date when it
            // stops being the selected tab.
            if ((bool)(e.NewValue) == true)
            {
                //was not selected before - no need to update anything - we update on deselected only
                return;
            }
            
            TabData tab = (TabData)d;
            tab.updateFileList();
        }
        
        public void updateFileList()
        {
            
            // With rich tabs off, the list is never filled, and the watcher is not re-pointed or
            // re-enabled by a rebuild.
            if (Properties.Settings.Default.UseRichTabs)
            {
                #pragma warning disable CS4014 //fire and forget - should not fire but not not check for completion
                // The Task is not awaited, but since the inner method has no await, the rebuild
                // has already finished when this call returns.
                updateFileList(TabPath, ""); // we do not run this on non-rich tabs!
                #pragma warning restore CS4014
            }
        }

        System.IO.FileSystemWatcher watcher;

        private void setupWatcher()
        {
            // Path is not set here. It is assigned by the rebuild after each successful listing.
            watcher = new FileSystemWatcher();
            
            // Watch for changes in LastWrite times and file names.
            watcher.IncludeSubdirectories = false;
            // FileName covers file creation, deletion and renames, and LastWrite covers content
            // changes. Directory name changes are not in this filter.
            watcher.NotifyFilter = NotifyFilters.LastWrite
                                 | NotifyFilters.FileName;

            // Add event handlers.
            watcher.Changed += new FileSystemEventHandler(OnChanged);
            watcher.Created += new FileSystemEventHandler(OnCreated);
            watcher.Deleted += new FileSystemEventHandler(OnDeleted);
            watcher.Renamed += new RenamedEventHandler(OnRenamed);
            watcher.Error += new ErrorEventHandler(OnError);
        }

        /// <summary>
        /// Disables the watcher and unhooks its events.
        /// </summary>
        public void Dispose()
        {
            // A second call to Dispose repeats the same steps. Removing handlers that were already
            // removed has no effect.
            if (watcher == null) return;
            this.watcher.EnableRaisingEvents = false;
            // A new delegate instance still removes the handler, because delegates with the same
            // target and method compare equal.
            watcher.Changed -= new FileSystemEventHandler(OnChanged);
            watcher.Created -= new FileSystemEventHandler(OnCreated);
            watcher.Deleted -= new FileSystemEventHandler(OnDeleted);
            watcher.Renamed -= new RenamedEventHandler(OnRenamed);
            watcher.Error -= new ErrorEventHandler(OnError);
        }

        private void OnChanged(object source, FileSystemEventArgs e)
        {
            // Adapt content and update UI
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                lock (mylock)
                {
                    // Paths are compared as exact, case-sensitive strings, so a path that differs
                    // only in letter case finds no entry.
                    object changedfile = this._FCollection.FirstOrDefault(o => (o as FileData).FullPath == e.FullPath);
                    if (changedfile != null)
                    {
                        // The file may be gone by the time the queued action runs. Such an entry
                        // is left for the delete event to remove.
                        if (Alphaleonis.Win32.Filesystem.File.Exists(e.FullPath) == false)
                        {
                            // dissapeared during update
                            return;
                        }
                        if (changedfile.GetType() != typeof(FileData))
                        {
                            return;
                        }
                        else
                        {
                            FileData fd = (FileData)changedfile;
                            // The existing FileData is refreshed in place, so its position in the
                            // sorted list stays the same.
                            fd.FileSizeUpdate();
                            fd.FileDateUpdate();
                        }
                    }
                }
            }), DispatcherPriority.ApplicationIdle);
        }

        private void OnCreated(object source, FileSystemEventArgs e)
        {
            //just simple add new
            this.Dispatcher.BeginInvoke(new Action(() => {
                // The FileInfo is built outside the lock, so the lock is not held while the file
                // is read.
                Alphaleonis.Win32.Filesystem.FileInfo fi = new Alphaleonis.Win32.Filesystem.FileInfo(e.FullPath);
                var FileObj = new FileData(fi);

                lock (mylock)
                {
                    // only add the file if it is not listed yet
                    var exists = this._FCollection.Any(o => (o as FileData).FullPath == e.FullPath);
                    if (!exists)
                    {
                        // New files are appended at the end, not placed in sorted order.
                        this._FCollection.Add(FileObj);
                    }
                }
            }), DispatcherPriority.ApplicationIdle);
            
        }

        private void OnDeleted(object source, FileSystemEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => { 
                lock (mylock)
                {
                    // Only an entry with the exact path is removed, and a path that is not listed
                    // is ignored.
                    var obj = this._FCollection.FirstOrDefault(o => (o as FileData).FullPath == e.FullPath);
                    if (obj != null)
                    {
                        this._FCollection.Remove(obj);
                    }
                }
            }), DispatcherPriority.ApplicationIdle);
        }

        private void OnRenamed(object source, RenamedEventArgs e)
        {
            this.Dispatcher.BeginInvoke(new Action(() => {
                lock (mylock)
                {
                    try
                    {
                        // The entry is found by its old path and renamed in place to the new one.
                        // A rename into this directory from a name that was never listed has no
                        // effect here.
                        var changedfile = this._FCollection.FirstOrDefault(o => (o as FileData).FullPath == e.OldFullPath);
                        if (changedfile != null)
                        {
                            // If the new name no longer exists when the queued action runs, the
                            // entry keeps its old name.
                            if (Alphaleonis.Win32.Filesystem.File.Exists(e.FullPath) == false)
                            {
                                // dissapeared during update
                                return;
                            }
                            if (changedfile.GetType() != typeof(FileData))
                            {
                                return;
                            }
                            else {
                                FileData fd = (FileData)changedfile;
                                fd?.FileNameUpdate(e.FullPath);
                            }
                        }
                    }
                    catch { }
                }
            }), DispatcherPriority.ApplicationIdle);
            
        }

        private void OnError(object source, ErrorEventArgs e)
        {
            // Fired if directory to be observed dissapeared
            this.Dispatcher.BeginInvoke(new Action(() => { }), DispatcherPriority.ApplicationIdle);
            
        }
    }
}
