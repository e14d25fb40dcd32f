/*
 * Keeps the main window's file list and drive list in step with the file system and routes several
 * menu commands. Folder-watcher callbacks each build a small state object holding the window and
 * the event's arguments. That object then takes the shared static _fileCollectionLock and adds,
 * updates, renames or removes the matching entry in fileItems, with Files1TotalMB kept in step on
 * add and delete. WMI volume events and watcher errors are sent to the UI thread through the
 * dispatcher, where the drive list is refreshed and the last panel's folder is checked. The static
 * constructor must create the lock before any watcher callback can run.
 */
using Alphaleonis.Win32.Filesystem;
using Cryptography.Utilities;
using OneCommander.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UpdateCheck;



namespace OneCommander
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {

        #region Page Loading

        /// <summary>
        /// Runs once, before any static member is used, so the lock exists before the first watcher
        /// callback. DoubleItemHeight is taken from the setting at that moment and does not follow
        /// later changes; an ItemHeight of 24 gives 48.
        /// </summary>
        static MainWindow()
        {
            _fileCollectionLock = new object();
            DoubleItemHeight = Settings.Default.ItemHeight * 2;
            AppDocsPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal); 
        }

        /// <summary>
        /// Invoked at Render priority to let the queued layout work run before a size is read.
        /// </summary>
        private static void DoNothing()
        {
        }

        #endregion

        /// <summary>
        /// Exact, case-sensitive string comparison against a looked-up value. An entry can match
        /// neither this nor IsEntryFailed.
        /// </summary>
        private static bool IsEntryOk(cListEntry entry)
        {
            return entry.isOkFlag == CryptoHelper.LookupString(1050);
        }

        /// <summary>
        /// Uses the same exact comparison as IsEntryOk, against a different looked-up value.
        /// </summary>
        private static bool IsEntryFailed(cListEntry entry)
        {
            return entry.isOkFlag == CryptoHelper.LookupString(1102);
        }

        /// <summary>
        /// Collapsed folders are removed only once the resize animation reports completion.
        /// </summary>
        private void OnResizeAnimationCompleted(object sender, EventArgs e)
        {
            RemoveCollapsedFolders();
        }

        /// <summary>
        /// Adds without taking _fileCollectionLock and leaves Files1TotalMB unchanged.
        /// </summary>
        private void AddFileItem(FileData file)
        {
            fileItems.Add(file);
        }

        /// <summary>
        /// Each of these selectors returns one FileInfo property, so it can be passed wherever a
        /// key function over FileInfo is expected. Several of them return the same property.
        /// </summary>
        private static string FileNameSelector(FileInfo file)
        {
            return file.Name;
        }

        private static DateTime FileWriteTimeSelector(FileInfo file)
        {
            return file.LastWriteTime;
        }

        private static long FileSizeSelector(FileInfo file)
        {
            return file.Length;
        }

        private static string FileExtensionSelector(FileInfo file)
        {
            return file.Extension;
        }

        /// <summary>
        /// The sort selectors return the same properties as the ones above: name, write time,
        /// length and extension.
        /// </summary>
        private static string SortNameSelector(FileInfo file)
        {
            return file.Name;
        }

        private static DateTime SortDateSelector(FileInfo file)
        {
            return file.LastWriteTime;
        }

        private static long SortSizeSelector(FileInfo file)
        {
            return file.Length;
        }

        private static string SortExtensionSelector(FileInfo file)
        {
            return file.Extension;
        }

        /// <summary>
        /// The search selectors cover only the name and the extension.
        /// </summary>
        private static string SearchNameSelector(FileInfo file)
        {
            return file.Name;
        }

        private static string SearchExtensionSelector(FileInfo file)
        {
            return file.Extension;
        }

        /// <summary>
        /// The update check runs synchronously on the calling thread. An empty result means there
        /// is nothing to report. Any other result is shown through the dispatcher, so the status
        /// line is touched only on the UI thread.
        /// </summary>
        private void CheckForUpdates()
        {
            ResultContext context = new ResultContext();
            context.Owner = this;
            UpdateChecker checker = new UpdateChecker();
            context.res = checker.CheckForUpdate();
            if (context.res != "")
            {
                Dispatcher.BeginInvoke(new Action(context.ShowResult), new object[0]);
            }
        }

        /// <summary>
        /// WMI raises this on its own thread. Only the first character of the looked-up event
        /// property is examined: '2' goes to HandleVolumeArrival, '3' goes to HandleMissingFolder,
        /// and anything else is ignored. Both handlers are queued on the dispatcher because they
        /// change controls.
        /// </summary>
        private void OnVolumeEvent(object sender, EventArrivedEventArgs e)
        {
            switch (e.NewEvent[CryptoHelper.LookupString(39330)].ToString()[0])
            {
                case '2':
                    Dispatcher.BeginInvoke(new Action(HandleVolumeArrival), new object[0]);
                    return;
                case '3':
                    Dispatcher.BeginInvoke(new Action(HandleMissingFolder), new object[0]);
                    return;
                default:
                    return;
            }
        }

        private void HandleVolumeArrival()
        {
            // The Contains check keeps the entry from being added twice when several volumes
            // arrive in a row.
            if (!ExpandersStates.Contains(CryptoHelper.LookupString(39352)))
            {
                ExpandersStates.Add(CryptoHelper.LookupString(39352));
            }
            RefreshDrives();
            SelectDriveForPath("");
        }

        /// <summary>
        /// Refreshes the drives, then checks the path of the last entry in folderListBoxes. If
        /// there are no list boxes or that path is blank, nothing more happens. If the path no
        /// longer exists, for example because its drive was removed, the panels are cleared and a
        /// resource message is shown. Otherwise the drive selection is redone.
        /// </summary>
        private void HandleMissingFolder()
        {
            RefreshDrives();
            if (folderListBoxes.Count() > 0 && !string.IsNullOrWhiteSpace(folderListBoxes[folderListBoxes.Count() - 1].mPath))
            {
                if (!Directory.Exists(folderListBoxes[folderListBoxes.Count() - 1].mPath))
                {
                    ClearPanels(CryptoHelper.LookupString(29384));
                    string message = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(39374));
                    TwoMessages(false, "", message);
                    return;
                }
                SelectDriveForPath("");
            }
        }

        // The folder watcher's handlers run on the watcher's thread. fileItems may be changed there
        // under _fileCollectionLock; anything that touches controls goes through the dispatcher.
        private void OnFolderCreated(object sender, System.IO.FileSystemEventArgs e)
        {
            // A new state object per event keeps each event's arguments separate, so events
            // arriving together cannot overwrite each other's paths.
            new CreatedEventState { Owner = this, CreateArgs = e }.AddCreatedFile();
        }

        private void OnFolderChanged(object sender, System.IO.FileSystemEventArgs e)
        {
            new ChangedFileHandler { Owner = this, ChangeArgs = e }.RefreshChangedFile();
        }

        private void OnFolderDeleted(object sender, System.IO.FileSystemEventArgs e)
        {
            new DeletedEventState { Owner = this, DeleteArgs = e }.RemoveDeletedFile();
        }

        private void OnFolderRenamed(object sender, System.IO.RenamedEventArgs e)
        {
            new RenamedEventState { Owner = this, RenameArgs = e }.RenameFileEntry();
        }

        /// <summary>
        /// The watcher fails when the folder it watches goes away, which is what
        /// HandleMissingFolder checks for.
        /// </summary>
        private void OnFolderWatchError(object sender, System.IO.ErrorEventArgs e)
        {
            // Dispatched because HandleMissingFolder refreshes drives and clears panels, which
            // must happen on the UI thread.
            Dispatcher.BeginInvoke(new Action(HandleMissingFolder), new object[0]);
        }

        private static void OnFpuFixRequested(object sender, EventArgs e)
        {
            FixFPU();
        }

        /// <summary>
        /// Collects three drop-target panels and one rectangle per tab in TabList2, positioned in
        /// main-window coordinates. Each rectangle is the tab's actual width by the item height.
        /// The rectangles are computed on every call, but an overlay is created only while
        /// dragging.
        /// </summary>
        private void UpdateDragOverlay(object sender, EventArgs e)
        {
            List<UIElement> dropTargets = new List<UIElement>();
            FrameworkElement content = (FrameworkElement)thiswindow.Content;
            dropTargets.Add(DrivesFolders);
            dropTargets.Add(PanelMyList);
            dropTargets.Add(PanelQuickCopy);

            List<Rect> tabRects = new List<Rect>();
            double itemHeight = Settings.Default.ItemHeight;
            // With an ItemHeight of 18, the tab rectangles are still 21 high.
            if (itemHeight < 21)
                itemHeight = 21;

            for (int i = 0; i < TabList2.Items.Count; i++)
            {
                ListBoxItem tab = (ListBoxItem)TabList2.ItemContainerGenerator.ContainerFromIndex(i);
                // Transforming to the main window puts the rectangles in the same coordinate space
                // as the window content the overlay is built on.
                Point topLeft = tab.TransformToAncestor(System.Windows.Application.Current.MainWindow).Transform(new Point(0, 0));
                Point bottomRight = new Point(topLeft.X + tab.ActualWidth, topLeft.Y + itemHeight);
                tabRects.Add(new Rect(topLeft, bottomRight));
            }

            if (isDragging)
            {
                // Each call while dragging replaces dragOverlay with a new instance.
                dragOverlay = new OverlayAdorner(content, dropTargets, tabRects);
            }
        }

        private void OnPopupNewFile(object sender, EventArgs e)
        {
            // The popup is opened for the last entry in folderListBoxes.
            PopupNewFileOpen(folderListBoxes[folderListBoxes.Count() - 1]);
        }

        private void OnNewFolderMenuClick(object sender, EventArgs e)
        {
            //run command
            OpenNewFolderPopup();
        }

        private void OnCopyToTemplatesMenuClick(object sender, EventArgs e)
        {
            // Only the first selected item is copied.
            CopyFileToExecutableFolder(Files1.SelectedItems[0]);
        }

        private void OnDuplicateOpen(object sender, EventArgs e)
        {
            // Passes the container of the first selected item, with null as the second argument.
            DuplicateOpen(Files1.ItemContainerGenerator.ContainerFromItem(Files1.SelectedItems[0]), null);
        }

        private void OnRenameMenuClick(object sender, EventArgs e)
        {
            //run command
            OpenRenameForSelection();

        }

        private void OnBatchCopyMenuClick(object sender, EventArgs e)
        {
            // The three batch handlers differ only in the looked-up mode string passed to
            // ShowFileProcessor.
            ShowFileProcessor(CryptoHelper.LookupString(16824));
        }

        private void OnBatchDeleteMenuClick(object sender, EventArgs e)
        {
            ShowFileProcessor(CryptoHelper.LookupString(16856));
        }

        private void OnBatchEraseMenuClick(object sender, EventArgs e)
        {
            ShowFileProcessor(CryptoHelper.LookupString(16902));
        }

        /// <summary>
        /// Plain holder for a level and a path. The setters accept any value.
        /// </summary>
        internal class FilePathHolder
        {
            private int levelValue;
            private string fullPath;

            internal int GetLevel()
            {
                return levelValue;
            }

            internal void SetLevel(int level)
            {
                levelValue = level;
            }

            internal string FullPath
            {
                get { return fullPath; }
                set { fullPath = value; }
            }
        }

        /// <summary>
        /// Runs on the watcher thread. Under the lock it finds the first entry whose path matches
        /// exactly, case-sensitively, and refreshes its size and date. Any exception is swallowed,
        /// so one bad file does not end the callback.
        /// </summary>
        private sealed class ChangedFileHandler
        {
            public MainWindow Owner;
            public System.IO.FileSystemEventArgs ChangeArgs;

            public void RefreshChangedFile()
            {
                lock (_fileCollectionLock)
                {
                    FileData f = Owner.fileItems.FirstOrDefault(MatchesChangedPath);
                    try
                    {
                        if (f != null)
                        {
                            // A change can be reported for a file that has already been deleted.
                            // The entry is then left for the delete event to remove, and returning
                            // inside the lock still releases it.
                            if (!File.Exists(ChangeArgs.FullPath))
                                return;

                            f.FileSizeUpdate();
                            f.FileDateUpdate();
                        }
                    }
                    catch
                    {}
                }
            }

            public bool MatchesChangedPath(FileData p)
            {
                return p.FullPath == ChangeArgs.FullPath;
            }
        }

        /// <summary>
        /// Builds the FileInfo and FileData before taking the lock, so the lock is held only for
        /// the check and the add.
        /// </summary>
        private sealed class CreatedEventState
        {
            public MainWindow Owner;
            public System.IO.FileSystemEventArgs CreateArgs;

            public void AddCreatedFile()
            {
                var f = new FileInfo(CreateArgs.FullPath);
                var fd = new FileData(f);

                lock (_fileCollectionLock)
                {
                    // Repeated create events for one exact path add it only once, and its size is
                    // counted only once.
                    if (!Owner.fileItems.Any(MatchesCreatedPath))
                    {
                        Owner.fileItems.Add(fd);
                        // Counted only with the entry it belongs to, under the same lock as the
                        // delete event's subtraction.
                        Owner.Files1TotalMB += fd.FileSize;
                    }
                }
            }

            public bool MatchesCreatedPath(FileData p)
            {
                return p.FullPath == CreateArgs.FullPath;
            }
        }

        /// <summary>
        /// Under the lock, subtracts the entry's size and then removes it. With no match, neither
        /// the list nor the total changes. Only the first match is removed.
        /// </summary>
        private sealed class DeletedEventState
        {
            public MainWindow Owner;
            public System.IO.FileSystemEventArgs DeleteArgs;

            public void RemoveDeletedFile()
            {
                lock (_fileCollectionLock)
                {
                    var f = Owner.fileItems.FirstOrDefault(MatchesDeletedPath);
                    if (f != null)
                    {
                        Owner.Files1TotalMB -= f.FileSize;
                        Owner.fileItems.Remove(f);
                    }
                }
            }

            public bool MatchesDeletedPath(FileData p)
            {
                return p.FullPath == DeleteArgs.FullPath;
            }
        }

        /// <summary>
        /// Matches the old path without regard to case, unlike the other handlers, and gives the
        /// first match the new full path. A failure shows a generic error resource instead of
        /// propagating.
        /// </summary>
        private sealed class RenamedEventState
        {
            public MainWindow Owner;
            public System.IO.RenamedEventArgs RenameArgs;

            public void RenameFileEntry()
            {
                lock (_fileCollectionLock)
                {
                    try
                    {
                        var fl = Owner.fileItems.FirstOrDefault(MatchesOldPath);
                        if (fl != null)
                        {
                            fl.FileNameUpdate(RenameArgs.FullPath);
                        }
                    }
                    catch (Exception)
                    {
                        Owner.ShowNeutralMessage((string)System.Windows.Application.Current.FindResource("errorglb"), false);
                    }
                }
            }

            public bool MatchesOldPath(FileData p)
            {
                // For example, an entry at C:\A\File.TXT matches an old path of c:\a\file.txt.
                return p.FullPath.ToLower() == RenameArgs.OldFullPath.ToLower();
            }
        }

        /// <summary>
        /// Carries the window and the result into the parameterless Action that the dispatcher
        /// invokes.
        /// </summary>
        private sealed class ResultContext
        {
            public MainWindow Owner;
            public string res;

            /// <summary>
            /// Shows the update check's outcome in the status line.
            /// </summary>
            public void ShowResult()
            {
                Owner.ShowNeutralMessage(res, false);
            }
        }

        /// <summary>
        /// Holds the width and left position to apply when the event fires. Both values must be set
        /// before the handler runs.
        /// </summary>
        private sealed class SlideInState
        {
            public double screenWidth;
            public double screenX1;
            public MainWindow Owner;

            public void ApplyWindowSize(object sender, EventArgs e)
            {
                Owner.thiswindow.Width = screenWidth;
                Owner.thiswindow.Left = screenX1;
            }
        }

    }

}
