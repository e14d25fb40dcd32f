/*
 * A WPF ListBox that lists one folder's contents in an observable collection and keeps a folder
 * panel current through a file system watcher. FillCandidates clears the collection and refills it
 * with the files that match a filter, in the order set by the bound tab's sort settings. The
 * watcher reports only changes to directory names. Its handlers run off the UI thread and post
 * each change to the dispatcher, which adds, removes or renames FolderData items. The watcher is
 * made in the constructor, disposed on Unloaded and made again on the next Loaded, and it only
 * starts once SetRaisingEvents points it at the panel path.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;

namespace OneCommander
{
    public class TabFileListBox : ListBox
    {
        /// <summary>
        /// The watcher handlers compare this with "Folders" and do nothing for any other value.
        /// </summary>
        public string PanelContains { get; set; }
        public ObservableCollection<Object> FCollection { get { return _FCollection; } }
        /// <summary>
        /// Holds the tab whose SortFiles and selection FillCandidates reads. The default is null,
        /// so FillCandidates needs a tab set before it runs.
        /// </summary>
        public static readonly DependencyProperty DPTabProperty = DependencyProperty.Register("DPTab", typeof(TabData), typeof(TabFileListBox), new FrameworkPropertyMetadata((object)null));
        public static readonly DependencyProperty IsScrolledProperty = DependencyProperty.Register("IsScrolled", typeof(bool), typeof(TabFileListBox), new FrameworkPropertyMetadata(false));
        public bool IsScrolled {
            get { return (bool)GetValue(IsScrolledProperty); }
            set { SetValue(IsScrolledProperty, value); }
        }
        public TabData DPTab {
            get {
                return (TabData)GetValue(DPTabProperty);
            }
            set {
                SetValue(DPTabProperty, value);
            }
        }
        string _PanelPath = "";
        /// <summary>
        /// Taken around the Clear and Add calls in FillCandidates.
        /// </summary>
        private object collection_lock = new object();
        private ICollectionView _FCollectionView;
        public TabFileListBox()
        {
            // GetDefaultView returns the same view for the same collection, so this is the view
            // whose sort SortFolders later replaces.
            _FCollectionView = CollectionViewSource.GetDefaultView(FCollection);
            InitializeWatcher();
            this.Loaded += new RoutedEventHandler(TabFileListBox_Loaded);
        }
        private void InitializeWatcher()
        {
            this.Unloaded += new RoutedEventHandler(TabFileListBox_Unloaded);
            watcher = new FileSystemWatcher();
            watcher.IncludeSubdirectories = false;
            // With only DirectoryName in the filter, the watcher raises events for folders being
            // created, deleted or renamed, and not for file changes.
            watcher.NotifyFilter = NotifyFilters.DirectoryName;

            watcher.Created += new FileSystemEventHandler(OnCreated);
            watcher.Deleted += new FileSystemEventHandler(OnDeleted);
            watcher.Renamed += new RenamedEventHandler(OnRenamed);
            watcher.Error += new ErrorEventHandler(OnError);
            // Nothing clears this flag, so once the constructor has run it stays true.
            watcherInitialized = true;
        }
        /// <summary>
        /// Loading again after an unload, as on a tab switch, makes a new watcher in place of the
        /// disposed one and watches the panel's folder again.
        /// </summary>
        private void TabFileListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // On the first Loaded after construction the constructor's watcher still exists, so
            // this returns early and leaves starting it to SetRaisingEvents.
            if (watcher != null) return;
            InitializeWatcher();
            SetRaisingEvents(true);
        }
        private void TabFileListBox_Unloaded(object sender, RoutedEventArgs e)
        {
            UninitializeWatcher();
        }
        private void UninitializeWatcher()
        {
            if (!watcherInitialized) return;
            // Removing the Unloaded handler here, while InitializeWatcher adds it back, keeps at
            // most one subscription alive across repeated unload and load cycles.
            this.Unloaded -= new RoutedEventHandler(TabFileListBox_Unloaded);
            if(watcher == null) return;
            // Events are turned off before the handlers are detached and the watcher is disposed.
            // Setting the field to null afterwards is what tells the Loaded handler to build a new
            // watcher.
            watcher.EnableRaisingEvents = false;
            watcher.Created -= new FileSystemEventHandler(OnCreated);
            watcher.Deleted -= new FileSystemEventHandler(OnDeleted);
            watcher.Renamed -= new RenamedEventHandler(OnRenamed);
            watcher.Error -= new ErrorEventHandler(OnError);
            watcher.Dispose();
            watcher = null;
        }
        private bool watcherInitialized;
        public ObservableCollection<Object> _FCollection = new ObservableCollection<Object>();
        FileSystemWatcher watcher;
        private void OnCreated(object source, FileSystemEventArgs e)
        {
            // Creations are ignored unless the panel shows folders, so a file panel never runs the
            // FolderData cast below nor lists a folder among its files.
            if (PanelContains != "Folders") return;
            // Watcher events arrive on a thread-pool thread. The change is posted to the
            // dispatcher because the ObservableCollection feeds the ListBox and must be changed on
            // the UI thread.
            Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    foreach (FolderData item in _FCollection)
                    {
                        // This is a case-insensitive match on the bare name, so a new "Docs" is
                        // not added when "docs" is already listed. Returning from the lambda skips
                        // the Add.
                        if (item.FolderName.ToLower().Equals(e.Name.ToLower())) return;
                    }
                    _FCollection.Add(new FolderData(new DirectoryInfo(e.FullPath)));
                })
            );
        }

        private void OnDeleted(object source, FileSystemEventArgs e)
        {
            // Deletions are ignored unless the panel shows folders, so a file panel never runs the
            // FolderData cast below.
            if (PanelContains != "Folders") return;
            Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    foreach (FolderData item in _FCollection)
                    {
                        // This path comparison is exact and case-sensitive.
                        if (item.FullPath == e.FullPath)
                        {
                            _FCollection.Remove(item);
                            // The break stops the loop right after Remove. Carrying on would make
                            // the enumerator throw InvalidOperationException, because the
                            // collection changed during the loop.
                            break;
                        }
                    }
                })
            );
        }

        private void OnRenamed(object source, RenamedEventArgs e)
        {
            if (PanelContains != "Folders") return;
            Dispatcher.BeginInvoke(
                (Action)(() =>
                {
                    foreach (FolderData item in _FCollection)
                    {
                        // The old name is matched exactly, case included. Only the first
                        // FolderData that matches is renamed in place, so its position in the list
                        // stays the same.
                        if (item.FolderName == e.OldName)
                        {
                            item.FolderNameUpdate(e.FullPath);
                            break;
                        }
                    }
                })

            );
            Console.WriteLine("Old: " + e.FullPath + ", change: " + e.ChangeType);
        }

        private void OnError(object source, ErrorEventArgs e)
        {
            Dispatcher.BeginInvoke((Action)(() =>
            {
            }));
        }

        public bool isUNCPath(string mypath)
        {
            // Any path that starts with a backslash counts, so "\\server\share" and "\folder" both
            // return true. An empty string makes Substring throw ArgumentOutOfRangeException, and
            // null throws NullReferenceException.
            if (mypath.Substring(0, 1) == @"\")
            {
                return true;
            }
            return false;
        }

        public void SetRaisingEvents(bool b)
        {
            // Passing false, or calling this with no watcher, changes nothing. Only
            // UninitializeWatcher turns events off.
            if ((b) && (watcher != null))
            {
                // Paths longer than 260 characters are never watched, so those panels get no live
                // folder updates.
                if (_PanelPath.Length > 260)
                    return;
                try
                {
                    watcher.Path = _PanelPath;
                    watcher.EnableRaisingEvents = b;
                }
                catch (Exception)
                {
                    // If setting Path or enabling events throws, for example because the folder
                    // does not exist, the watcher simply stays off.
                    return;
                }
            }
        }

        public void Open(string mypath, string filter, string FolderToSelect = null)
        {
        }
        public void SortFolders(cSorting sort)
        {
            var itemsView = CollectionViewSource.GetDefaultView(_FCollection);
            // DeferRefresh holds back the refresh until the block ends. Clearing the sort and
            // adding the new one then re-sorts the view once, not twice. Any earlier sort is
            // replaced by this single key.
            using (itemsView.DeferRefresh())
            {
                itemsView.SortDescriptions.Clear();
                itemsView.SortDescriptions.Add(new SortDescription(sort.SortBy, sort.SortDirection));
            }
        }
        public void KeyboardFocusFirstItem()
		{
            ListBoxItem selectedListItem = this.ItemContainerGenerator.ContainerFromItem(SelectedItem) as ListBoxItem;
            if (selectedListItem != null)
            {
                selectedListItem.Focus();
                return;
            }
            // If the selected item has no container yet, UpdateLayout forces containers to be
            // generated so that index 0 can be fetched. With an empty list the item is null and
            // nothing gets focus.
            this.UpdateLayout();
            ListBoxItem item = this.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
            if (item != null)
            {
                item.IsSelected = true;
                item.Focus();
            }
        }

        private void FillCandidates(string spath, string filter)
        {
            IEnumerable<FileInfo> files = null;

            if (Properties.Settings.Default.AnimateFirst)
            {
                // When the AnimateFirst setting is on, the ListBox is detached from its items
                // before the collection is cleared and refilled.
                ItemsSource = null;
            }
            lock (collection_lock)
                _FCollection.Clear();
            // The tab is read once, here, and its sort settings decide the enumeration order
            // below.
            TabData orig_Tab = DPTab;
            try
            {
                // This enables the backup privilege for the length of the using block, when the
                // process holds it. That can let the enumeration read folders whose permissions
                // would otherwise refuse it.
                using (new Alphaleonis.Win32.Security.PrivilegeEnabler(Alphaleonis.Win32.Security.Privilege.Backup))
                {
                    DirectoryInfo di = new DirectoryInfo(spath);

                    switch (orig_Tab.SortFiles.SortDirection)
                    {
                        case ListSortDirection.Ascending:
                            switch (orig_Tab.SortFiles.SortBy)
                            {
                                case "FileName":
                                    {
                                        // The filter is appended to the path as it stands, so
                                        // "C:\Data\" and "*.txt" become "C:\Data\*.txt". ToArray
                                        // runs the enumeration and the sort while the privilege is
                                        // still enabled.
                                        files = di
                                        .EnumerateFiles(spath + filter, SearchOption.TopDirectoryOnly)
                                        .OrderBy(a => a.Name)
                                        .ToArray();
                                        break;
                                    }
                                case "FileTime":
                                    {
                                        files = di
                                        .EnumerateFiles(spath + filter, SearchOption.TopDirectoryOnly)
                                        .OrderBy(a => a.LastWriteTime)
                                        .ToArray();
                                        break;
                                    }
                                case "FileSize":
                                    {
                                        files = di
                                        .EnumerateFiles(spath + filter, SearchOption.TopDirectoryOnly)
                                        .OrderBy(a => a.Length)
                                        .ToArray();
                                        break;
                                    }
                                case "FileType":
                                    {
                                        files = di
                                        .EnumerateFiles(spath + filter, SearchOption.TopDirectoryOnly)
                                        .OrderBy(a => a.Extension)
                                        .ToArray();
                                        break;
                                    }
                            }
                            break;
                        // Any direction other than Ascending takes this branch, so it covers
                        // Descending.
                        default:
                            switch (orig_Tab.SortFiles.SortBy)
                            {
                                case "FileName":
                                    {
                                        files = di
                                        .EnumerateFiles(spath + filter, SearchOption.TopDirectoryOnly)
                                        .OrderByDescending(a => a.Name)
                                        .ToArray();
                                        break;
                                    }
                                case "FileTime":
                                    {
                                        files = di
                                        .EnumerateFiles(spath + filter, SearchOption.TopDirectoryOnly)
                                        .OrderByDescending(a => a.LastWriteTime)
                                        .ToArray();
                                        break;
                                    }
                                case "FileSize":
                                    {
                                        files = di
                                        .EnumerateFiles(spath + filter, SearchOption.TopDirectoryOnly)
                                        .OrderByDescending(a => a.Length)
                                        .ToArray();
                                        break;
                                    }
                                case "FileType":
                                    {
                                        files = di
                                        .EnumerateFiles(spath + filter, SearchOption.TopDirectoryOnly)
                                        .OrderByDescending(a => a.Extension)
                                        .ToArray();
                                        break;
                                    }
                            }
                            break;
                    }

                    TabData currentTab = DPTab;
                    bool is_selected = false;
                    List<FileData> selectedFiles = new List<FileData>();
                    // If SortBy is none of the four keys, files stays null. The foreach then
                    // throws, and the outer catch ends the refill with the collection left empty.
                    foreach (FileInfo itemi in files)
                    {
                        try
                        {
                            if (!Properties.Settings.Default.ShowSystemFiles)
                            {
                                // Only the Hidden attribute is tested here. A file marked System
                                // but not Hidden is still listed.
                                if (itemi.Attributes.HasFlag(FileAttributes.Hidden))
                                    continue;
                            }
                            // The lookup uses the lower-cased full path, so it finds only entries
                            // whose keys the selection stores in lower case.
                            is_selected = currentTab.selection.ContainsKey(itemi.FullName.ToLower());
                            FileData fitem = new FileData(itemi);
                            if (is_selected)
                                selectedFiles.Add(fitem);
                            // A file that throws here, for example when its attributes can't be
                            // read, is skipped by the inner catch, and the rest are still listed.
                            lock (collection_lock)
                                _FCollection.Add(fitem);
                        }
                        catch (Exception) { }

                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
