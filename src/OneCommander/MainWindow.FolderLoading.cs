/*
 * Loads a folder into the main window's file list: it validates the path, points the folder
 * watcher at it, lists the files and then updates scrolling, selection, the cover image and the
 * navigation buttons. LoadFolderAsync drives this and awaits LoadPathAsync, which enumerates and
 * sorts the files and fills the bound collections under _fileCollectionLock. The IsListingFiles
 * flag is shared by both methods: LoadFolderAsync sets it before awaiting, and LoadPathAsync
 * clears it when listing ends. With the AnimateFirst setting on, the list is detached, built
 * off-screen and re-bound in one batch; otherwise items are added one by one with periodic yields
 * so the UI can render.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Alphaleonis.Win32.Filesystem;
using OneCommander.Properties;

namespace OneCommander
{
    /// <summary>
    /// Lógica de interacción para MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Filter is applied as a name prefix, and the sort order comes from the selected tab's
        /// SortFiles settings. Errors on single files are reported and skipped. An error in the
        /// listing as a whole ends it with one message.
        /// </summary>
        private async Task LoadPathAsync(string fullpath, string Filter)
        {
            this.IsListingFiles = true;
            var FilesStep = OneCommander.Properties.Settings.Default.FilesStep;
            List<FileData> files2 = new List<FileData>();
            // In animated mode the list is unbound first, so items added during the loop are not
            // rendered one at a time; the binding is restored at the end.
            if (OneCommander.Properties.Settings.Default.AnimateFirst)
            {
                this.Files1.ItemsSource = null;
            }
            // The collection is cleared under the same lock that guards every add below, so a
            // reader holding the lock never sees a half-cleared list.
            lock (_fileCollectionLock)
            {
                this.fileItems.Clear();
                this.ClearFolderFilter();
                this.ResumeScrolling();
                this.Files1TotalMB = 0;
            }
            TabData tabd = (TabData)TabList2.SelectedItem;
            try
            {
                // Enables the Backup privilege for the duration of the listing; the privilege is
                // released when the using block is disposed.
                using (var ps = new Alphaleonis.Win32.Security.PrivilegeEnabler(Alphaleonis.Win32.Security.Privilege.Backup))
                {
                    var info = new Alphaleonis.Win32.Filesystem.DirectoryInfo(fullpath);
                    IEnumerable<Alphaleonis.Win32.Filesystem.FileInfo> files;
                    var wex = new Stopwatch();
                    // A SortDirection of 0 sorts ascending, and any other value sorts descending.
                    // SortBy selects the key: Name, LastWriteTime, Length or Extension.
                    if (tabd.SortFiles.SortDirection == 0)
                    {
                        switch (tabd.SortFiles.SortBy)
                        {
                            case "Name":
                                // Filter is a name prefix: "rep" lists "rep*", and an empty Filter
                                // every file. ToArray completes the enumeration here, before the
                                // loop below starts awaiting.
                                files = info.EnumerateFiles(Filter + "*", System.IO.SearchOption.TopDirectoryOnly).OrderBy(x => x.Name).ToArray();
                                break;
                            case "Date":
                                files = info.EnumerateFiles(Filter + "*", System.IO.SearchOption.TopDirectoryOnly).OrderBy(x => x.LastWriteTime).ToArray();
                                break;
                            case "Size":
                                files = info.EnumerateFiles(Filter + "*", System.IO.SearchOption.TopDirectoryOnly).OrderBy(x => x.Length).ToArray();
                                break;
                            case "Ext":
                                files = info.EnumerateFiles(Filter + "*", System.IO.SearchOption.TopDirectoryOnly).OrderBy(x => x.Extension).ToArray();
                                break;
                            default:
                                files = null;
                                break;
                        }
                    }
                    else
                    {
                        switch (tabd.SortFiles.SortBy)
                        {
                            case "Name":
                                files = info.EnumerateFiles(Filter + "*", System.IO.SearchOption.TopDirectoryOnly).OrderByDescending(x => x.Name).ToArray();
                                break;
                            case "Date":
                                files = info.EnumerateFiles(Filter + "*", System.IO.SearchOption.TopDirectoryOnly).OrderByDescending(x => x.LastWriteTime).ToArray();
                                break;
                            case "Size":
                                files = info.EnumerateFiles(Filter + "*", System.IO.SearchOption.TopDirectoryOnly).OrderByDescending(x => x.Length).ToArray();
                                break;
                            case "Ext":
                                files = info.EnumerateFiles(Filter + "*", System.IO.SearchOption.TopDirectoryOnly).OrderByDescending(x => x.Extension).ToArray();
                                break;
                            default:
                                files = null;
                                break;
                        }
                    }
                    // Counts every enumerated file, hidden ones included, because it only paces
                    // the UI yields below.
                    int count = 0;

                    // Seleccionados
                    tabd = (TabData)TabList2.SelectedItem;
                    bool wasSelected = false;
                    List<FileData> selectionInFolder = new List<FileData>();

                    // GroupSize
                    Stopwatch SWgroup = new Stopwatch();
                    SWgroup.Start();
                    // GroupIndex advances once every five shown files. GroupCount goes 1..5 under
                    // index 0, and the sixth file finds GroupCount 5 > 4, resets it and gets index
                    // 1.
                    var GroupIndex = 0;
                    var GroupCount = 0;

                    foreach (Alphaleonis.Win32.Filesystem.FileInfo fileInfo in files)
                    {
                        count++;
                        // Without animation, the loop yields at every FilesStep-th file for as
                        // long as the stopwatch reads under 500 ms. The watch starts at the first
                        // yield and keeps running. Once it passes 500 ms it stays stopped, so
                        // later files are added without pausing. For example, with FilesStep 100
                        // it yields at files 100, 200, … until half a second has gone by.
                        if (!OneCommander.Properties.Settings.Default.AnimateFirst && count % FilesStep == 0)
                        {
                            wex.Stop();
                            if (wex.Elapsed.TotalMilliseconds < 500)
                            {
                                wex.Start();
                                // Task.Delay(1) hands control back to the dispatcher so the items
                                // added so far can be laid out and drawn.
                                await Task.Delay(1);
                            }
                        }
                        try
                        {
                            // A file is skipped when it is hidden and hidden files are off, or
                            // when it is a system file and system files are off.
                            if (!(!Settings.Default.ShowHiddenFiles && fileInfo.Attributes.HasFlag(System.IO.FileAttributes.Hidden)) &&
                                !(!Settings.Default.ShowSystemFiles && fileInfo.Attributes.HasFlag(System.IO.FileAttributes.System)))
                            {
                                // Selection keys are lowercased full paths, so the match ignores
                                // case.
                                wasSelected = tabd.selection.ContainsKey(fileInfo.FullName.ToLower());
                                FileData myFile = new FileData(fileInfo);
                                // Grouping
                                if (GroupCount > 4)
                                {
                                    GroupCount = 0;
                                    GroupIndex++;
                                }
                                GroupCount++;
                                myFile.GroupIndex = GroupIndex;

                                if (wasSelected)
                                {
                                    selectionInFolder.Add(myFile);
                                }
                                if (OneCommander.Properties.Settings.Default.AnimateFirst)
                                {
                                    // In animated mode files are collected in files2 and only
                                    // reach FileCollection after the loop, in a single locked
                                    // batch.
                                    files2.Add(myFile);
                                }
                                else
                                {
                                    lock (_fileCollectionLock)
                                    {
                                        this.fileItems.Add(myFile);
                                    }
                                }
                            }
                        }
                        catch (Exception fileError)
                        {
                            // A failure on one file is reported and the loop goes on to the next
                            // file.
                            this.TwoMessages(false, "", fileError.Message);
                        }
                    }
                    // Animation
                    if (OneCommander.Properties.Settings.Default.AnimateFirst)
                    {
                        lock (_fileCollectionLock)
                        {
                            foreach (FileData f in files2)
                            {
                                this.FileCollection.Add(f);
                            }
                        }
                        // Re-binds the list to the default view of FileView, so the whole batch
                        // appears at once.
                        this.Files1.ItemsSource = CollectionViewSource.GetDefaultView(this.FileView);
                    }
                    // Reselects the files that were selected in this tab before the reload.
                    this.RestoreFileSelection(selectionInFolder);
                    SWgroup.Stop();
                }
            }
            catch (Exception ex)
            {
                // The loading indicator is hidden here as well, because a failed listing never
                // reaches the step that hides it.
                this.txtLoading.Visibility = Visibility.Collapsed;
                this.TwoMessages(false, "", (string)(Application.Current.FindResource("8738")) + ex.Message);
            }
            // Runs on both success and failure, so a later LoadFolderAsync call is not blocked by
            // its re-entry check.
            this.IsListingFiles = false;
        }



        /// <summary>
        /// An empty fullpath does nothing. selection holds file names to select after loading.
        /// resizeFast skips waiting for the resize animation.
        /// </summary>
        private async Task LoadFolderAsync(string fullpath, string Filter, List<string> selection = null, bool resizeFast = false)
        {
            // Drops queued icon jobs so icons for the previous folder are not still loading.
            FactorySTA.IconScheduler.ClearTasks();
            this.WatermarkTXT.Text = "";
            if (fullpath != "")
            {
                // For a missing folder it shows an error, empties the list and returns before the
                // busy flag is set.
                if (!Alphaleonis.Win32.Filesystem.Directory.Exists(fullpath))
                {
                    string error = String.Format((string)Application.Current.FindResource("39572"), fullpath);
                    TwoMessages(false, "", error);
                    this.ClearFileCollection();
                    this.AnimateResize(false, -1);
                    return;
                }
                // Returns while a listing is already in progress. The flag stays set from the line
                // below until LoadPathAsync finishes.
                if (IsListingFiles)
                {
                    return;
                }

                this.IsListingFiles = true;
                this.SetCurrentPath(fullpath);
                this.txtLoading.Visibility = Visibility.Visible;
                // The watcher is paused so changes made during the reload do not raise events
                // against the old path.
                if (this.folderWatcher != null)
                {
                    this.folderWatcher.EnableRaisingEvents = false;
                }
                cover.Visibility = Visibility.Collapsed;
                cover.Source = null;
                AnimateResize(resizeFast, -1);
                // Polls every 10 ms until the resize animation ends, then waits 20 ms more before
                // listing, so the animated fill does not overlap the resize.
                if (OneCommander.Properties.Settings.Default.AnimateFirst && !resizeFast)
                {
                    while (this.isResizing)
                    {
                        await Task.Delay(10);
                    }
                    await Task.Delay(20);
                }
                // Paths of 260 characters or more are listed but not watched.
                if (fullpath.Length < 260)
                {
                    // Watch changes in the main folder
                    if (Alphaleonis.Win32.Filesystem.Directory.Exists(fullpath))
                    {
                        try
                        {
                            this.folderWatcher.Path = fullpath;
                            this.folderWatcher.EnableRaisingEvents = true;
                        }
                        catch
                        {
                            // The watch error also becomes the watermark, and a non-empty
                            // watermark stops the empty-folder text below from replacing it.
                            var watchError = Application.Current.FindResource("40055");
                            TwoMessages(false, "", (string)watchError);
                            this.WatermarkTXT.Text = (string)watchError;
                        }
                    }
                }
                await this.LoadPathAsync(fullpath, Filter);
                #region helpers
                // Scrolls back to the first item; an empty list shows the empty-folder watermark
                // instead.
                if (this.Files1.Items.Count > 0)
                {
                    this.Files1.ScrollIntoView(this.Files1.Items[0]);
                }
                else
                {
                    if (this.WatermarkTXT.Text == "")
                    {
                        this.WatermarkTXT.Text = (string)Application.Current.FindResource("40117");
                    }
                }
                if (selection != null)
                {
                    this.SelectFilesByNames(selection);
                }
                // Brings the current selection into view, which may be a selection restored from
                // the tab or one made by name.
                this.Files1.ScrollIntoView(this.Files1.SelectedItem);

                this.ClearButtonStates();

                // Each of folder.jpg, folder.jpeg and folder.png that exists gets its own
                // background load. With more than one present, all of them start and finish in no
                // set order.
                if (Alphaleonis.Win32.Filesystem.File.Exists(Alphaleonis.Win32.Filesystem.Path.Combine(fullpath, "folder.jpg")))
                {
                    Task.Factory.StartNew(
                    () =>
                    {
                        this.LoadThumbnail(Alphaleonis.Win32.Filesystem.Path.Combine(fullpath, "folder.jpg"));
                    });
                }
                if (Alphaleonis.Win32.Filesystem.File.Exists(Alphaleonis.Win32.Filesystem.Path.Combine(fullpath, "folder.jpeg")))
                {
                    Task.Factory.StartNew(
                    () =>
                    {
                        this.LoadThumbnail(Alphaleonis.Win32.Filesystem.Path.Combine(fullpath, "folder.jpeg"));
                    });
                }
                if (Alphaleonis.Win32.Filesystem.File.Exists(Alphaleonis.Win32.Filesystem.Path.Combine(fullpath, "folder.png")))
                {
                    Task.Factory.StartNew(
                    () =>
                    {
                        this.LoadThumbnail(Alphaleonis.Win32.Filesystem.Path.Combine(fullpath, "folder.png"));
                    });
                }
                this.BtnNewFolder.Visibility = Visibility.Visible;
                this.BtnFolderUp.Visibility = Visibility.Visible;
                this.btnCMDHere.Visibility = Visibility.Visible;
                // Records the folder in the visited-path history once it has loaded.
                this.AddVisitedPath(fullpath, false);
                this.txtLoading.Visibility = Visibility.Collapsed;
                return;
                #endregion
            }
        }

        public void SwitchCurrent(string res, bool resizeFast)
        {
            // Dispatcher.Invoke runs the message on the UI thread and blocks the caller until it
            // has been shown.
            this.Dispatcher.Invoke(() =>
            {
                this.ShowNeutralMessage(res, false);
            });
        }
    }
}
