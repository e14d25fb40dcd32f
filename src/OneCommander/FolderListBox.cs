using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Documents;
using System.IO;
using System.Windows.Data;
using System.Collections.ObjectModel;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using System.Collections.Concurrent;
using System.Media;
using OneCommander;
using System.ComponentModel;
using Microsoft.VisualBasic.FileIO;
using System.Diagnostics.Contracts;
using System.Security.Principal;
using Alphaleonis.Win32.Security;
using OneCommander.Properties;
using System.Threading.Tasks;

namespace OneCommander
{
    /// <summary>
    /// Folder list panel. PanelContains tells which kind of items the list holds ("filesystem",
    /// "networkshares" or "thiscomputer"); the watcher handlers only act when it is "filesystem",
    /// so any watcher event that arrives after switching to shares or computers is ignored.
    /// </summary>
    public class FolderListBox : ListBox
    {

        protected virtual void OnFolderListBoxChanged(FolderListBoxEventArgs e)
        {
            // Copy the delegate to a local first, so a subscriber removed on another thread
            // between the null check and the call cannot cause a null reference.
            EventHandler<FolderListBoxEventArgs> handler = FolderListBoxChanged;
            handler?.Invoke(this, e);
        }

        public event EventHandler<FolderListBoxEventArgs> FolderListBoxChanged;

        public static string SomeString = "SomeString";
        public bool testt = true;

        private string _Folder = "";
        public string FolderName = "";
        public string SelectedFolder = "";
        private double _TargetWidth = 230;

        /// <summary>
        /// Setting the width to exactly 0 tears down the file watcher for good. UninitializeWatcher
        /// disposes it and sets it to null, and nothing shown here creates it again.
        /// </summary>
        public double TargetWidth
        {
            get { return _TargetWidth; }
            set
            {
                _TargetWidth = value;
                if (_TargetWidth == 0) UninitializeWatcher();
            }
        }

        private ICollectionView _view;

        private string _PanelContains;

        public string PanelContains
        {
            get { return _PanelContains; }
            set { _PanelContains = value; }
        }



        private FileSystemWatcher watcher;

        /// <summary>
        /// Public, and never replaced: ListShares refills it, so the _view made in the constructor,
        /// with its filter and natural sort, stays on the collection that is shown.
        /// </summary>
        public ObservableCollection<object> _FolderCollection = new ObservableCollection<object>();
        public ObservableCollection<object> FolderCollection
        {
            get { return _FolderCollection; }
        }

        public ConcurrentDictionary<string, string> selection = new ConcurrentDictionary<string, string>();

        public FolderListBox()
        {
            // The filter is set on this default view. It only applies while ItemsSource is bound
            // to this same collection instance.
            _view = CollectionViewSource.GetDefaultView(this.FolderCollection);

            InitializeWatcher();
        }

        /// <summary>
        /// Guards UninitializeWatcher. It is set once and never cleared, so the teardown may run more
        /// than once, and the watcher null check is what stops a second dispose.
        /// </summary>
        private bool _isWatcherInitialized;
        private void InitializeWatcher()
        {
            this.Unloaded += new RoutedEventHandler(FolderListBox_Unloaded);
            watcher = new FileSystemWatcher();
            watcher.IncludeSubdirectories = false;
            // Only directory names are watched, so file changes in the folder raise no events.
            watcher.NotifyFilter = NotifyFilters.DirectoryName;
            watcher.Created += new FileSystemEventHandler(OnNewDirectoryInCurrentFolder);
            watcher.Deleted += new FileSystemEventHandler(OnDeletedFromCurrentFolder);
            watcher.Renamed += new RenamedEventHandler(OnDirectoryNameChangeInCurrentFolder);
            watcher.Error += new ErrorEventHandler(OnErrorEvent);

            _isWatcherInitialized = true;
            // Natural name sort is the default. It is set here, before any folder is listed.
            SortFolders(new cSorting("FolderName", System.ComponentModel.ListSortDirection.Ascending));
        }

        private void FolderListBox_Unloaded(object sender, RoutedEventArgs e)
        {
            UninitializeWatcher();
        }



        private void UninitializeWatcher()
        {
            if (!_isWatcherInitialized)
            {
                return;
            }
            
            // Unhook the Unloaded handler before disposing, so that unloading the panel again does
            // not repeat the teardown.
            this.Unloaded -= new RoutedEventHandler(FolderListBox_Unloaded);
            if (watcher == null)
            {
                return;
            }

            // Events are turned off and handlers removed before Dispose, so no callback can run
            // against a disposed watcher.
            watcher.EnableRaisingEvents = false;
            watcher.Created -= new FileSystemEventHandler(OnNewDirectoryInCurrentFolder);
            watcher.Deleted -= new FileSystemEventHandler(OnDeletedFromCurrentFolder);
            watcher.Renamed -= new RenamedEventHandler(OnDirectoryNameChangeInCurrentFolder);
            watcher.Error -= new ErrorEventHandler(OnErrorEvent);
            watcher.Dispose();
            watcher = null;
        }

        private void OnNewDirectoryInCurrentFolder(object source, FileSystemEventArgs e)
        {
            if (this.PanelContains != "filesystem")
            { return; } // don't do anything

            // Watcher events arrive on a thread-pool thread. The collection is bound to the UI, so
            // it may only change on the dispatcher thread.
            this.Dispatcher.BeginInvoke((Action)delegate ()
            {           // this is the code for the operation that will occur in another thread
                // Duplicate check, case-insensitive, because a folder created by this program may
                // already have been added. The foreach cast assumes that only FolderData items are
                // present.
                foreach (FolderData _searchFolder in this._FolderCollection)
                {
                    if (_searchFolder.FolderName.ToLower().Equals(e.Name.ToLower()))
                    { return; }
                }
                this._FolderCollection.Add(new FolderData(new Alphaleonis.Win32.Filesystem.DirectoryInfo(e.FullPath)));
            });
        }

        private void OnDeletedFromCurrentFolder(object source, FileSystemEventArgs e)
        {
            if (this.PanelContains != "filesystem")
            { return; } // don't do anything

            this.Dispatcher.BeginInvoke((Action)delegate ()
            {           // this is the code for the operation that will occur in another thread
                foreach (FolderData _searchFolder in this._FolderCollection)
                {
                    if (_searchFolder.FullPath == e.FullPath)
                    {
                        // The removed folder was the selected one in a panel that is not current,
                        // so it was probably opened in the next panel. Raise Refresh so the owner
                        // can react.
                        if ((this.SelectedItem == _searchFolder) && (this.IsNotCurrent))
                        {
                            ReportCurrentFolderRemoved();
                        };
                        // Removing while iterating is only valid because of the break right after
                        // it.
                        this._FolderCollection.Remove(_searchFolder);
                        break;
                    }
                }
            });
        }

        private void OnDirectoryNameChangeInCurrentFolder(object source, RenamedEventArgs e)
        {
            if (this.PanelContains != "filesystem")
            { return; } // don't do anything

            this.Dispatcher.BeginInvoke((Action)delegate ()
            {                                       // this is the code 
                foreach (FolderData _searchFolder in this._FolderCollection)  // find the folder
                {
                    // Compares the name only, and case-sensitively, unlike the create handler.
                    if (_searchFolder.FolderName == e.OldName)                // in collection
                    {
                        if ((this.SelectedItem == _searchFolder) && (this.IsNotCurrent))
                        {                               // that matches renamed folder
                            ReportCurrentFolderRemoved();   // report remove, if need be
                        };
                        // The item is updated in place rather than removed and re-added, so its
                        // selection and position survive.
                        _searchFolder.FolderNameUpdate(e.FullPath);             // and update it
                        break;
                    }
                }
            });

            Console.WriteLine("FileSystemWatcher Renamed: " + e.FullPath + ", " + e.ChangeType);
        }

        private void OnErrorEvent(object source, ErrorEventArgs e)               // error event  raised              
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
            }));
        }

        public void ReportCurrentFolderRemoved()                                //share code to report folder removed
        {
            FolderListBoxEventArgs args = new FolderListBoxEventArgs();
            args.Message = null;
            // Tag must hold a boxed int panel index, or this unboxing throws.
            args.Panel = (int)this.Tag;
            args.Refresh = true;
            OnFolderListBoxChanged(args);
        }


        protected void ReturnMessage(string message)
        {
            FolderListBoxEventArgs args = new FolderListBoxEventArgs();
            args.Message = message;
            args.Panel = (int)this.Tag;
            args.Refresh = false;
            OnFolderListBoxChanged(args);
        }

        public bool isUNCPath(String mypath)
        {
            // Throws on an empty string. Callers must pass a path with at least one character.
            if (mypath.Substring(0, 1) == @"\")
                return true;
            return false;
        }

        /// <summary>
        /// Passing false turns the watcher off, so events from the previous folder stop arriving
        /// while another folder or a network list is shown; a folder that cannot be watched is then
        /// listed with the watcher left off.
        /// </summary>
        public void SetRaisingEvents(bool b)
        {
            if (b)          // if we are enabling the Watcher
            {
                if (watcher != null)
                {
                    // FileSystemWatcher cannot watch paths of 260 characters or more, so longer
                    // folders are listed without live updates.
                    if (_Folder.Length > 260) { return; }
                    // Setting Path on a folder that has vanished or is not accessible throws. The
                    // panel then simply has no live updates.
                    try
                    {
                        watcher.Path = _Folder;
                        watcher.EnableRaisingEvents = b;
 
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (watcher != null) watcher.EnableRaisingEvents = false;
        }


        /// <summary>
        /// Dependency SFolderListBox Title
        /// </summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(FolderListBox),
            new FrameworkPropertyMetadata(string.Empty));

        /// <summary>
        /// Setting the path also sets the Title to the last segment. For a root such as "C:\",
        /// GetFileName returns "", so the full path is shown instead.
        /// </summary>
        public string mPath
        {
            get { return _Folder; }
            private set
            {
                _Folder = value;
                string title = Path.GetFileName(_Folder);
                if (title == "") { title = _Folder; }
                SetValue(TitleProperty, title);         // don't show path until requested
            }
        }

        public static readonly DependencyProperty IsNotCurrentProperty =
            DependencyProperty.Register("IsNotCurrent", typeof(bool), typeof(FolderListBox),
            new FrameworkPropertyMetadata(false));

        public bool IsNotCurrent
        {
            get { return (bool)GetValue(IsNotCurrentProperty); }
            set
            {
                SetValue(IsNotCurrentProperty, value);
                // A non-current panel allows only single selection. The current panel allows
                // extended selection, so marked items can be restored.
                if (value)
                {
                    SelectionMode = System.Windows.Controls.SelectionMode.Single;
                }
                else
                {
                    SelectionMode = System.Windows.Controls.SelectionMode.Extended;
                }
            }
        }


        public static readonly DependencyProperty IsScrolledProperty =
            DependencyProperty.Register("IsScrolled", typeof(bool), typeof(FolderListBox),
            new FrameworkPropertyMetadata(false));

        public bool IsScrolled
        {
            get { return (bool)GetValue(IsScrolledProperty); }
            set { SetValue(IsScrolledProperty, value); }
        }

        public void Open(string mypath, string filter, string FolderToSelect = null)
        {
            // A UNC path with two segments (server and share) lists that server's shares. With one
            // segment it shows a single computer entry.
            List<string> pathParts = Formatting.AncestorFinder.SplitPath(mypath);
            if (Alphaleonis.Win32.Filesystem.Directory.Exists(mypath))
            {
                ListSubfolders(mypath, filter, FolderToSelect);
            }
            else
            if (mypath.Length >= 2 && mypath.Substring(0, 2) == @"\\")
            {

                if (pathParts.Count() == 2)
                {
                    ListShares(mypath, FolderToSelect);
                }
                else
                if (pathParts.Count() == 1)
                {
                    ListOneComputer(FolderToSelect);
                }
            }
            else
            {
                // Any other missing path empties the panel and clears its header.
                this._FolderCollection.Clear(); // clear the list of subfolders
                mPath = ""; // clear the path in the FolderListBox header
                return;
            }
        }

        /// <summary>
        /// async void with no await, so it runs entirely on the calling thread. An exception other
        /// than UnauthorizedAccessException goes to the dispatcher unhandled.
        /// </summary>
        public async void ListSubfolders(string folderpath, string Filter, string FolderToSelect = null)
        {           
            ReturnMessage("");      // no message -just in case

            if (folderpath != "") // this panel has been used before
            {
                PanelContains = "filesystem";       // this panel will contain the filesystem
                IsEnabled = true;
                SetRaisingEvents(false);     // turn off watcher for now
                mPath = folderpath; // update the FolderListBox
                try
                {   // if a UAccesssException happens, we'll have an empty folderlistbox
                    // Enabling the Backup privilege lets enumeration get past some ACL denials
                    // when the process holds that privilege.
                    using (new PrivilegeEnabler(Privilege.Backup))
                    {
                        var info = new Alphaleonis.Win32.Filesystem.DirectoryInfo(folderpath);        // Gets the directory
                            
                        // Enumerate the directories in this location.
                        var dirs = info.EnumerateDirectories(Filter + "*",   // Directory to look in, filter on wildcard text.

                           // Optional parameter: enumerate options.
                           Alphaleonis.Win32.Filesystem.DirectoryEnumerationOptions.ContinueOnException);

                        if (dirs != null)
                        {
                            _FolderCollection.Clear(); // clear the list of subfolders
                            // Filtering is now done by the enumeration itself, so any view filter
                            // left over from before must not hide the new entries.
                            this.FilterClear();     // clear any filter
                            bool isRoot = Formatting.AncestorFinder.IsRootFolder(folderpath);
                            foreach (var dir in dirs)                   // for each subfolders
                            {
                                try
                                {
                                    string isType = "folder";
                                    // In a drive root, every entry is shown, whatever its hidden,
                                    // system or reparse attributes.
                                    if (!isRoot)
                                    {
                                        if (dir.Attributes.HasFlag(FileAttributes.ReparsePoint))
                                        {
                                            // Reparse points that are also System are skipped.
                                            // Other reparse points are shown and tagged as
                                            // "junction".
                                            if (dir.Attributes.HasFlag(FileAttributes.System))
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                isType = "junction";
                                            }
                                        }
                                        if (!Settings.Default.ShowHiddenFiles && dir.Attributes.HasFlag(FileAttributes.Hidden))
                                            continue;
                                        if (!Settings.Default.ShowSystemFiles && dir.Attributes.HasFlag(FileAttributes.System))
                                            continue;
                                    }
                                    var thisitem = new FolderData(dir);     // create a folderData object with it
                                    thisitem.FolderType = isType;
                                    _FolderCollection.Add(thisitem);        // add it to the folderCollection object
                                }
                                catch (Exception)
                                {}
                            }
                            // The watcher is turned on only after the list is filled, so events
                            // cannot race the initial fill and create duplicates.
                            if (folderpath.Length < 260)
                            {
                                SetRaisingEvents(true);                              // can't watch more than 260 characters, forget about it
                            }
                        }
                        else
                        {
                            this._FolderCollection.Clear(); // clear the list of subfolders
                            IsEnabled = false;
                        }
                        // The binding is set again on every listing, as ListShares and the
                        // computer lists set it too.
                        SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = FolderCollection });
                        if (FolderToSelect != null)
                        {
                            var items = this.Items;
                            int ii = 0;
                            // Searches Items, which is the view after sorting, so ii is the index
                            // in display order. The comparison ignores case.
                            foreach (FolderData value in items)
                            {
                                if (value.FolderName.ToLower().Equals(FolderToSelect.ToLower()))
                                {
                                    this.SelectedIndex = ii;
                                    break;
                                }
                                ii++;
                            }
                        }
                        // Runs after FolderToSelect is applied, so previously marked items are
                        // added to the selection alongside it.
                        SelectMarkedItems();           // select any marked items again
                    }
                }
                catch (UnauthorizedAccessException)       // we don't have access to this drive
                {

                    SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = FolderCollection });
                    IsEnabled = false;
                }
            }
        }

        private void SelectMarkedItems()
        {
            // Single-selection panels keep just the one item. Restoring several marked paths needs
            // Extended mode.
            if (IsNotCurrent) { return; }
            this.SelectionMode = System.Windows.Controls.SelectionMode.Extended;
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i].GetType() == typeof(FolderData))
                {                                   // only select folders
                    FolderData thisItem = (FolderData)this.Items[i];
                    // The selection dictionary is keyed by full path, so marks survive a
                    // re-listing of the same folder.
                    if (selection.ContainsKey(thisItem.FullPath))                      // contains key 
                    {
                        SelectedItems.Add(this.Items[i]);
                    }
                }
            }
        }

        public object SelectByPath(string mypath)
        {
            // Only the last segment is compared, case-sensitively, so a folder with the same name
            // under a different parent would also match.
            string folderName = Alphaleonis.Win32.Filesystem.Path.GetFileName(mypath);
            for (int i = 0; i < this.Items.Count; i++)
            {
                if (this.Items[i].GetType() == typeof(FolderData))
                {                                   // only select folders
                    FolderData thisItem = (FolderData)this.Items[i];
                    if (thisItem.FolderName == folderName)
                    {
                        this.SelectedItem = this.Items[i];
                        return this.Items[i];
                    }
                }
            }
            return null;
        }

        public bool LoginPrompt
        {
            get
            {
                return _LoginPrompt;
            }
            set
            {
                _LoginPrompt = value;
            }
        }

        private bool _LoginPrompt = false;

        public void ListShares(string comp, string shareToSelect = null)
        {
            FilterClear();          // not for any computers
            ReturnMessage("Getting Shares, please wait...");
            PanelContains = "networkshares";
            SetRaisingEvents(false);
            // tempstring keeps the "\\" prefix and is used as a token. The async result is applied
            // only if Title still equals it.
            string tempstring = @"\\" + comp;
            // Strips every backslash, so "\\server" becomes "server" before it is passed to
            // GetShares.
            comp = comp.Replace(@"\", "");
            mPath = @"\\" + comp;
            Title = tempstring;
            _FolderCollection.Clear();          // clear the list of shares
            var n = new NetworkScan.HostBrowser();
            Task.Factory.StartNew(() => n.GetShares(comp, _LoginPrompt))
               .ContinueWith(tsk =>
               {
                   this.Dispatcher.BeginInvoke((Action)delegate ()
                   {                   // this is the code for the operation that will occur in another thread
                       // Ignores the result if the user has navigated elsewhere while the share
                       // enumeration was running.
                       if (this.Title == tempstring)   // just for stale searches, if you've changed your mind
                       {
                           // The collection is refilled rather than replaced, so the filter and
                           // the sort of its view keep working on the shares.
                           foreach (var share in tsk.Result) _FolderCollection.Add(share);  // copy the result
                           SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = FolderCollection });

                           this.Title = comp;              // now we want to see the name of the target

                           if ((_FolderCollection.Count() > 0) && (!String.IsNullOrWhiteSpace(shareToSelect)))
                           {
                               var items = this.Items;
                               int ii = 0;
                               // No break here, so when names repeat, the last match is the one
                               // selected. The cast assumes that only ShareData items are present.
                               foreach (ShareData value in items)
                               {
                                   if (value.FolderName.ToLower().Equals(shareToSelect.ToLower()))
                                   {
                                       this.SelectedIndex = ii;
                                   }
                                   ii++;
                               }
                           }

                           KeyboardFocusFirstItem();
                           ReturnMessage("");
                       }
                   });
               });

        }

        public void ListOneComputer(string compname)
        {
            FilterClear();
            SetRaisingEvents(false);
            // "\\" is the marker Title that OnProbeCompleted checks before it accepts results.
            mPath = @"\\";
            PanelContains = "thiscomputer";
            FolderCollection.Clear();           // clear the folder collection
            FolderCollection.Add(new ComputerData("", compname));       // insert our only choice
            this.SelectedIndex = 0;             // select the single entry that we have
            this.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = FolderCollection });
        }

        public void ListComputers()
        {
            FilterClear();
            ReturnMessage("Searching for Computers, please wait");
            SetRaisingEvents(false);
            mPath = @"\\";
            // The probe runs on a pool thread, and its completion is marshalled back in
            // OnProbeCompleted.
            var ps = new PortScanner();
            ps.ProbeCompleted += OnProbeCompleted;
            ThreadPool.QueueUserWorkItem(delegate
            {
                ps.run_ping_probe();
            });

        }

        void OnProbeCompleted(object sender, PingProbeCompletedArguments e)
        {
            this.Dispatcher.BeginInvoke((Action)delegate ()
            {
                ReturnMessage("");
                // The probe results are dropped if the panel has left the network root while the
                // scan was running.
                if (this.Title != @"\\")
                { return; }
                PanelContains = "thiscomputer";
                // mPath is cleared, so the header Title becomes "" and later probe callbacks are
                // ignored too.
                mPath = @"";
                _FolderCollection.Clear();                  // clear the list of shares
                foreach (String s in e.ip_adresses_list_of_host)
                {
                    FolderCollection.Add(new ComputerData(s));
                }
                SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = FolderCollection });
                if (this.Items.Count != 0)
                {
                    var container = this.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                    if (container != null) container.Focus();
                }
                // Under "thiscomputer", SortFolders only clears sort descriptions, so this call
                // leaves computers in the order the probe returned them.
                SortFolders(new cSorting("ComputerName", System.ComponentModel.ListSortDirection.Ascending));
            });
            return;
        }

        public void FilterByString(string mystring)
        {
            bool focusOnMe = false;                         // at first, we don't have focus
            // Focus is read before the filter changes, because refiltering can remove the focused
            // container.
            IInputElement focusedControl = System.Windows.Input.FocusManager.GetFocusedElement(Application.Current.MainWindow);

            FolderListBox p = Formatting.AncestorFinder.FindAncestor<FolderListBox>(focusedControl as DependencyObject);   // figure out who has the focus while filtering
            if (p == this)                    // if we are the one with focus..
            {
                focusOnMe = true;       // then remember that in the panel where we are filtering
            }
            _view.Filter = o =>
            {
                if (o is FolderData)            // just filtering the items of FolderData type
                {
                    FolderData f = o as FolderData;
                    // A single typed character is matched as a prefix. Longer text is matched
                    // anywhere in the name. For example, "d" matches "Docs" but not "Old", while
                    // "ol" matches both "Old" and "Tools".
                    if (mystring.Length == 1)
                    {
                        return f.FolderName.StartsWith(mystring, StringComparison.InvariantCultureIgnoreCase);
                    }
                    else
                    {
                        return f.FolderName.ToLower().Contains(mystring.ToLower());
                    }
                }

                if (o is ComputerData)            // just filtering the items of ComputerData type
                {
                    ComputerData f = o as ComputerData;
                    if (mystring.Length == 1)
                    {
                        return f.ComputerName.StartsWith(mystring, StringComparison.InvariantCultureIgnoreCase);
                    }
                    else
                    {
                        return f.ComputerName.ToLower().Contains(mystring.ToLower());
                    }
                }
                // Share entries and any other types are never hidden by the filter.
                return true;                    // leave other types in the listbox
            };

            if (focusOnMe)                // if the the user was in this Panel, re-position the
            {
                KeyboardFocusFirstItem();
            }
        }

        public void FilterClear()
        {
            // Assigning Filter refreshes the view, so it is skipped when there is no filter to
            // clear.
            if (_view.Filter != null)
            {
                _view.Filter = null;
            }
        }


        public void SortFolders(cSorting sort)                          // sort the Folders, complicated, for folders over ListCollection
        {
            ICollectionView dataView =
              CollectionViewSource.GetDefaultView(_FolderCollection);

            // DeferRefresh makes clearing and adding sort settings cause a single refresh instead
            // of one per change.
            using (dataView.DeferRefresh())
            {
                dataView.SortDescriptions.Clear();
                if (PanelContains != "thiscomputer")
                {
                    if (sort.SortBy == "FolderName")
                    {
                        // The cast is valid because the default view of an ObservableCollection is
                        // a ListCollectionView. CustomSort replaces the SortDescriptions.
                        ListCollectionView lcv = (ListCollectionView)CollectionViewSource.GetDefaultView(_FolderCollection);
                        lcv.CustomSort = new NaturalStringComparerFolders(sort.SortDirection == ListSortDirection.Descending);
                    }
                    else
                    {
                        dataView.SortDescriptions.Add(new SortDescription(sort.SortBy, sort.SortDirection));
                    }
                }
            }
        }

        public void KeyboardFocusFirstItem()
        {
            // if an item is selected, give that one the focus
            var Selectedcontainer = this.ItemContainerGenerator.ContainerFromItem(this.SelectedItem) as ListBoxItem;

            if (Selectedcontainer != null)
            {
                Selectedcontainer.Focus();
            }
            else                            // otherwise, give the first one the focus  
            {
                // Containers may not exist yet just after a rebind. UpdateLayout generates them so
                // ContainerFromIndex(0) can return one.
                this.UpdateLayout();            // this is optional if you're sure the list has >1 items

                var container = this.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;

                if (container != null)
                {
                    // With nothing selected, focusing the first item also selects it, which can
                    // raise a selection change.
                    container.IsSelected = true;

                    container.Focus();
                }
            }

        }
    }
}
