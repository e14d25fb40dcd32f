/*
 * Partial main window logic that turns a path into the folder column view, selects items in the
 * file list, runs the shell context menu and controls window lifetime. OpenPath splits a path into
 * its ancestor levels and reuses or adds folder columns for each one, then loads the files for the
 * deepest level. Every read or write of fileItems takes _fileCollectionLock. Closing the window or
 * clicking Exit first asks CanShutdown whether the batch or delete workers are busy, then saves
 * the window bounds and tabs. The context menu adds app items to a WinForms menu, passes it to
 * ShellBrowser, and flashes the source element while the menu is built.
 */
namespace OneCommander
{
    #region Using Directives

    using System;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Reflection;
    using System.Threading;
    using System.Windows.Media;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Shell;
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Windows.Documents;
    using Microsoft.VisualBasic.FileIO;
    using Alphaleonis.Win32.Filesystem;
    using Jam.Shell;
    using MessageBox = System.Windows.MessageBox;
    using Clipboard = System.Windows.Clipboard;
    using CheckBox = System.Windows.Controls.CheckBox;
    using ListBox = System.Windows.Controls.ListBox;
    using Path = Alphaleonis.Win32.Filesystem.Path;
    using File = Alphaleonis.Win32.Filesystem.File;
    using Directory = Alphaleonis.Win32.Filesystem.Directory;
    using WinAPI;


    #endregion


    public partial class MainWindow : INotifyPropertyChanged
    {

        #region Public Fields

        /// <summary>
        /// Exposes the expanderStates list itself, so callers and UpdateExpanderState all change
        /// the same list of expanded group names.
        /// </summary>
        public List<string> ExpandersStates
        {
            get { return expanderStates; }
            set { expanderStates = value; }
        }

        #endregion


        #region Private File and Folder Methods

        // Clear out the list of files
        private void ClearFileCollection()
        {
            // Takes the lock that the selection methods also take while they walk fileItems, so
            // the list is not emptied during a scan.
            lock (_fileCollectionLock)
            {
                fileItems.Clear();
            }
            // The size total is reset outside the lock because it is a separate field and not part
            // of the guarded list.
            Files1TotalMB = 0;
        }


        /// <summary>
        /// Gives the folder column a fixed minimum and the file column a star width, then caps the
        /// file column so the splitter cannot squeeze the folder column below its minimum.
        /// </summary>
        private void ApplyColumnLayout(object sender, RoutedEventArgs e)
        {
            int _minRightPanelSize = 250;

            // This is the sum of the left two panels minimum widths - as in keep the sum from resizing below this
            ColumnDrivesFolders.MinWidth = _minRightPanelSize;

            // Lock the drive/folders panel widths
            ColumnDrivesFolders.Width = new GridLength(_minRightPanelSize, GridUnitType.Star);
            // Lock the track window size
            double _remainDraggableWidth = thiswindow.RenderSize.Width - 60;
            // Example: for a 1260 wide window, _remainDraggableWidth is 1200, so the file column
            // gets a star weight of 950 against the folder column's 250.
            ColumnFiles.Width = new GridLength(_remainDraggableWidth - _minRightPanelSize, GridUnitType.Star);

            // The second we get the window size and have set the left panes,
            // We know the max size for the file pane. Save it here so the user physically cannot move the
            // Separator any further to the right.
            double _maxSizeFilesColumn = _remainDraggableWidth - ColumnDrivesFolders.MinWidth - 10;
            // Continuing the example, the maximum is 1200 - 250 - 10 = 940, and the minimum of 400
            // still applies when the window is narrow.
            ColumnFiles.MaxWidth = _maxSizeFilesColumn;
            ColumnFiles.MinWidth = 400;

            // Assumes a tab is selected. The cast throws if SelectedItem is null.
            TabData OldSelectedTab = (TabData)TabList2.SelectedItem;
            OldSelectedTab.IsExpanded = true;

            AnimateResize(true, -1);
        }

        /// <summary>
        /// Marking the event handled stops WPF's window bounce feedback when a touch pan reaches
        /// the end of a scroll range.
        /// </summary>
        private void OnManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        #endregion


        #region Select a File in the File Pane and scroll (without opening) - happens via Jump Lists, Pinned Folders, Opening Files (A/V)
        // Highlight particular file inside Files1
        private void SelectFileByPath(string fullname)
        {
            // Clears the selection and adds every item whose FullPath matches exactly, so
            // duplicate entries would all be selected.
            Files1.SelectedItems.Clear();
            lock (MainWindow._fileCollectionLock)
            {
                for (int i = 0; i < fileItems.Count; i++)
                {
                    if (fileItems[i].FullPath == fullname)
                        Files1.SelectedItems.Add(fileItems[i]);
                }
            }

            // SelectedItem is the first selected item. Its container exists only if the list has
            // generated it, which ScrollIntoView makes likely, so the null check covers a
            // virtualized item that was not realized.
            object item = Files1.SelectedItem;
            Files1.ScrollIntoView(item);
            ListBoxItem container = Files1.ItemContainerGenerator.ContainerFromItem(item) as ListBoxItem;
            if (container != null)
            {
                container.Focus();
            }
        }
        #endregion


        #region Select files in File Pane (Used by Window Event After Running Batch Job)
        // Highlight particular files inside Files1
        private void SelectFilesByNames(List<string> files)
        {
            // We are within a selection change, so turn off the selection handler.
            Files1.SelectionChanged -= OnSelectionChanged;

            // A null list leaves the current selection as it is. Unlike SelectFileByPath, this
            // method adds to the existing selection and does not clear it first.
            if (files != null)
            {
                lock (MainWindow._fileCollectionLock)
                {
                    foreach (string fil in files)
                    {
                        // Items are matched by name and extension only, and the directory part of
                        // each path is ignored. Example: "D:\out\report.pdf" gives "report" and
                        // ".pdf", which matches an item with FileName "report" and FileType "pdf".
                        string _fileName = Path.GetFileNameWithoutExtension(fil);
                        string _fileType = Path.GetExtension(fil);
                        for (int i = 0; i < fileItems.Count; i++)
                        {
                            if (fileItems[i].FileName == _fileName && @"." + fileItems[i].FileType == _fileType)
                                Files1.SelectedItems.Add(fileItems[i]);
                        }
                    }
                }
            }

            // Remember to change the SelectionChange back to when the user clicks on items
            Files1.SelectionChanged += OnSelectionChanged;
            // The handler was detached while items were added, so the buttons are updated once
            // here and not once per added item.
            UpdateButtonVisibility();
        }
        #endregion


        /// <summary>
        /// The file list's selection changed: the action buttons follow it.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateButtonVisibility();
        }


        #region Remember and Restore Your Window Position

        /// <summary>
        /// Writes the window bounds to the settings. When maximized it stores RestoreBounds, so the
        /// next start restores the normal size and uses the Maximized flag to maximize it again.
        /// </summary>
        private void SaveWindowSettings()
        {

            // Top/Left etc doesn't update after a WindowState.Maximized is set, you have to 
            // write that out by hand.
            if (this.WindowState == WindowState.Maximized)
            {
                Properties.Settings.Default.Top = this.RestoreBounds.Top;
                Properties.Settings.Default.Left = this.RestoreBounds.Left;
                Properties.Settings.Default.Height = this.RestoreBounds.Height;
                Properties.Settings.Default.Width = this.RestoreBounds.Width;
                Properties.Settings.Default.Maximized = true;
            }
            else
            {
                Properties.Settings.Default.Top = this.Top;
                Properties.Settings.Default.Left = this.Left;
                Properties.Settings.Default.Height = this.Height;
                Properties.Settings.Default.Width = this.Width;
                Properties.Settings.Default.Maximized = false;
            }

            try
            {
                // A failed save is ignored so that closing can continue. Tabs.Save still runs
                // after it.
                Properties.Settings.Default.Save();
            }
            catch
            {
                // Catch "Disk Full" exception
            }

            // Save the last tab state
            Tabs.Save();
        }

        #endregion


        #region Application and Window Close Events

        private void OnExitClick(object sender, RoutedEventArgs e)
        {
            ShutdownApplication();
        }

        /// <summary>
        /// Shuts down only when no worker is busy. The volume watcher is stopped first, and if
        /// stopping it fails the user sees a message but shutdown goes ahead.
        /// </summary>
        private void ShutdownApplication()
        {
            if (CanShutdown())
            {
                if (volumeWatcher != null)
                {
                    try
                    {
                        volumeWatcher.Stop();
                    }
                    catch (Exception)
                    {
                        TwoMessages(false, "", (string)Application.Current.FindResource("Error_ClosingWatcher"));
                    }
                }                
                // Clearing CrashRecovered before SaveWindowSettings means the cleared flag is
                // written by that method's Settings.Default.Save call.
                Properties.Settings.Default.CrashRecovered = false;
                SaveWindowSettings();
                Application.Current.Shutdown();
            }
        }

        #endregion


        #region Batch Move

        private void OnBatchRerunClick(object sender, RoutedEventArgs e)
        {
            // The pause toggle is reset to unchecked so that it matches a worker that is running
            // again.
            toggleBatchRun.IsChecked = false;
            BatchWorker.ReRun();
        }

        private void OnDeleteButtonClick(object sender, RoutedEventArgs e)
        {
            Button B = (Button)sender;
            PopupDelWorker.PlacementTarget = UnderPanel;
            Point P = B.TransformToAncestor(thiswindow).Transform(new Point(0, 0));
            // The offset is 644 minus the panel width. For example, a 1000 wide UnderPanel gives
            // -356.
            PopupDelWorker.HorizontalOffset = -UnderPanel.ActualWidth + 600 + 24 + 10 + 10;
            PopupDelWorker.IsOpen = true;
        }

        private void OnDeleteClearClick(object sender, RoutedEventArgs e)
        {
            // Clearing is refused while the delete worker runs. The popup stays open and the
            // labels keep their values.
            if (DelWorker.isWorking)
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("Error_DeleteBeingUsed"));
                return;
            }

            // After clearing, both counters show "-" until the worker reports again.
            DelWorker.Clear();
            lblDelete.Text = "-";
            lblDeleteErrors.Text = "-";
            PopupDelWorker.IsOpen = false;
        }

        private void OnDeleteRerunClick(object sender, RoutedEventArgs e)
        {
            DelWorker.ReRun();
        }

        private void toggleBatchRun_Click(object sender, RoutedEventArgs e)
        {
            // A checked toggle means paused. The taskbar progress state follows, so the taskbar
            // shows the paused state too.
            if ((sender as ToggleButton).IsChecked.Value)
            {
                BatchWorker.Pause();
                TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Paused;
            }
            else
            {
                BatchWorker.Continue();
                TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
            }
        }


        private void OnBatchStopClick(object sender, RoutedEventArgs e)
        {
            BatchWorker.Stop();
        }
        #endregion


        #region Custom License Prompt

        /// <summary>
        /// The licence text shown for acceptance, a file beside the executable.
        /// </summary>
        private const string LocationOfLicense = "License.txt";

        public void LicenseDialogOpen()
        {

            // The licence file is looked up next to the executing assembly, not in the current
            // directory.
            string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string licpath = Path.Combine(path, LocationOfLicense);

            // We're already accepted, skip this
            if (OneCommander.Properties.Settings.Default.LicenseAccepted)
            {
                return;
            }

            // If the file is missing, nothing is shown and LicenseAccepted stays false, so the
            // check runs again on the next call.
            if (Alphaleonis.Win32.Filesystem.File.Exists(licpath))
            {
                try
                {
                    // A fake window so the MessageBox has something to center itself in
                    Window FakeWindow = new Window() { Visibility = System.Windows.Visibility.Hidden };
                    FakeWindow.Show();

                    // A MessageBox, popping in the center of a fake window
                    using (var Lic = new StreamReader(licpath))
                    {
                        string Text = Lic.ReadToEnd();
                        // The YesNo box blocks until the user answers. Closing it without choosing
                        // Yes falls into the default case.
                        MessageBoxResult AcceptLicense = MessageBox.Show(Text, "License_Title", MessageBoxButton.YesNo, MessageBoxImage.Question);

                        switch (AcceptLicense)
                        {
                            case MessageBoxResult.Yes:
                                {
                                    // The flag is only set in memory here. It is written to disk
                                    // when Settings.Default.Save runs, for example in
                                    // SaveWindowSettings.
                                    OneCommander.Properties.Settings.Default.LicenseAccepted = true;
                                    break;
                                }
                            default:
                                {
                                    // Any answer other than Yes shuts down the application.
                                    Application.Current.Shutdown();
                                    break;
                                }
                        }
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show("Error_LicenseNotFound");
                }
            }
        }


        #endregion


        #region Folder Expander States (which ones un/collapsed)

        private void OnExpanderExpanded(object sender, RoutedEventArgs e)
        {
            UpdateExpanderState(sender as Expander, e, true);
        }

        private void OnExpanderCollapsed(object sender, RoutedEventArgs e)
        {
            UpdateExpanderState(sender as Expander, e, false);
        }

        /// <summary>
        /// Keeps ExpandersStates as a set of group names: expanding adds a name only if it is
        /// absent, and collapsing removes it. Removing a name that is not in the list does nothing.
        /// </summary>
        private void UpdateExpanderState(Expander sender, RoutedEventArgs e, bool IsExpanded)
        {
            // The CollectionViewGroup is a data item stored in a property called Name.
            // You can save the Name property of the CollectionViewGroup 
            // on Collapsed and any expanders that come into view after the collapsed event

            CollectionViewGroup group = sender.DataContext as CollectionViewGroup;
            // Expanders that are not group headers have no CollectionViewGroup context and are
            // ignored.
            if (group == null) return;

            string Name = group.Name.ToString();

            if (IsExpanded)
            {
                if (!ExpandersStates.Contains(Name))
                {
                    ExpandersStates.Add(Name);
                }
            }
            else
            {
                ExpandersStates.Remove(Name);
            }

            // Expanded and Collapsed are bubbling routed events. Handling them here stops outer
            // expanders from recording the same change.
            e.Handled = true;
        }

        #endregion


        /// <summary>
        /// Reads a binary header at fixed offsets to find a text block, then returns that text with
        /// one "ZoneTransfer" segment cut out. Any exception, such as a missing or short file,
        /// returns an empty string.
        /// </summary>
        private string ReadDocumentText(string pathfile)
        {
            try
            {
                // The stream is not in its own using block, but the BinaryReader's using closes
                // it, because disposing a BinaryReader disposes its stream by default.
                FileStream fileStream = File.Open(pathfile, FileMode.Open, FileAccess.Read);

                using (BinaryReader binaryReader = new BinaryReader(fileStream))
                {
                    fileStream.Seek(0x14, SeekOrigin.Begin);

                    //get flags
                    uint flags = binaryReader.ReadUInt32();

                    // When the lowest flag bit is set, a 16-bit length is read at 0x4C and that
                    // many bytes are skipped after it. Otherwise reading continues straight from
                    // 0x18.
                    if ((flags & 0x0001) == 0x0001)
                    {
                        fileStream.Seek(0x4C, SeekOrigin.Begin);
                        uint bytesSkip = binaryReader.ReadUInt16();
                        fileStream.Seek(bytesSkip, SeekOrigin.Current);
                    }

                    // Every offset in the block is relative to this position, so it is saved
                    // before any more reads.
                    long headerPosition = fileStream.Position;

                    //get header size and skip 16 bytes
                    uint headerSize = binaryReader.ReadUInt32();
                    fileStream.Seek(12, SeekOrigin.Current);
                    // This value is read 16 bytes after headerPosition: 4 bytes for the size plus
                    // the 12 that were skipped.
                    uint fileOffset = binaryReader.ReadUInt32();

                    //go to actual ascii text and read it
                    fileStream.Seek(headerPosition + fileOffset, SeekOrigin.Begin);
                    // Example: with headerPosition 100, headerSize 60 and fileOffset 20, the
                    // stream is at 120, so 60 + 100 - 120 - 2 = 38 are read.
                    long numBytes = (headerSize + headerPosition - fileStream.Position - (0x02));
                    // ReadChars counts characters under BinaryReader's default UTF-8 decoding, so
                    // the count matches bytes only for single-byte content.
                    char[] adsChars = binaryReader.ReadChars((int)numBytes);
                    string adsString = new string(adsChars);

                    int zoneIdLocation = adsString.IndexOf("ZoneTransfer");
                    if (zoneIdLocation > -1)
                    {
                        // Finds "user-guid" after the match, then the first null character after
                        // it. The cut runs from "ZoneTransfer" up to and including that null.
                        int start_search_point = adsString.IndexOf("user-guid", zoneIdLocation + 2) + 2;
                        start_search_point = adsString.IndexOf('\0', start_search_point) + 1;

                        // Example: "abcZoneTransfer…user-guid…\0xyz" becomes "abcxyz".
                        string first_part = adsString.Substring(0, zoneIdLocation);
                        string last_part = adsString.Substring(start_search_point);
                        return first_part + last_part;

                    }
                    else
                    {
                        return adsString;
                    }
                }
            }
            catch
            {
                return "";
            }
        }


        #region Open a Path

        /// <summary>
        /// Shows a folder: one column per level from the root down to the folder itself, each
        /// with the next level selected, then its files in the file list, with the names in
        /// selection selected. Columns left over from a deeper path collapse. Returns false, and
        /// changes nothing, for an empty path or one that is not a folder, the network aside.
        /// </summary>
        public bool OpenPath(string path, List<string> selection = null)
        {
            // Blank input is rejected before any panel changes.
            if (string.IsNullOrWhiteSpace(path))
                return false;
            // "C:\Users\" is shown as "C:\Users", while a drive keeps its root: "C:" and "C:\" are
            // both "C:\".
            path = path.TrimEnd('\\');
            // Example: "C:\Users\" becomes "C:\Users", and both "C:" and "C:\" become "C:\".
            if (path.EndsWith(":"))
                path += @"\";
            // The drive list's computer entry and a computer's "\\name" are no folders: the first
            // pane lists the network, or that computer's shares, as ListNetworkComputers does.
            if (path == "comp" || (path.StartsWith(@"\\") && !Directory.Exists(path)))
            {
                // For these targets the panels are reset and only the first column is used.
                ClearPanels(path);
                SelectDriveForPath(path);
                if (path == "comp")
                    folderListBoxes[0].ListComputers();
                else
                    folderListBoxes[0].Open(path, "");
                return true;
            }
            // Checked after the network branch, so an existing UNC share path such as
            // "\\server\share" is opened as a normal folder.
            if (!Directory.Exists(path))
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("errNoFolderPath"));
                return false;
            }

            List<string> levels = new List<string>();
            // Walks up with GetDirectoryName until it reaches the root. For example,
            // "C:\Users\Bob" gives ["C:\", "C:\Users", "C:\Users\Bob"].
            for (string level = path; !string.IsNullOrEmpty(level); level = Path.GetDirectoryName(level))
            {
                levels.Insert(0, level);
            }

            // Columns still collapsing from an earlier navigation go first, so none is reused.
            RemoveCollapsedFolders();
            // Every ancestor column, that is all levels but the last, shows its level with the
            // next level selected. In the example, column 0 shows "C:\" with "Users" selected.
            int last = levels.Count - 1;
            for (int i = 0; i < last; i++)
            {
                // Columns are added one at a time as needed. Because i only grows by one, at most
                // one column is missing at each step.
                if (i == folderListBoxes.Count)
                    AddListBox(true);
                folderListBoxes[i].IsNotCurrent = true;
                // A column that already shows this level only changes its selection, so it is not
                // reloaded.
                if (folderListBoxes[i].mPath == levels[i])
                    folderListBoxes[i].SelectByPath(levels[i + 1]);
                else
                    folderListBoxes[i].Open(levels[i], "", Path.GetFileName(levels[i + 1]));
            }
            // The deepest level needs column index last, so one more column is added if the loop
            // left exactly that many.
            if (last == folderListBoxes.Count)
                AddListBox(true);
            PrepareFolderPanel(last, path, false);

            SelectDriveForPath(path);
            // The file list is loaded after the columns and drive selection are set. selection
            // names the files to select once loading finishes.
            LoadFolderAsync(path, "", selection, false);
            return true;
        }

        /// <summary>
        /// Opens the folder above path with path selected in the last column.
        /// </summary>
        private void OpenParentPath(string path)
        {
            // The select only runs when the parent opened. A drive root has no parent, so OpenPath
            // gets null and returns false.
            if (OpenPath(Path.GetDirectoryName(path)))
                folderListBoxes[folderListBoxes.Count - 1].SelectByPath(path);
        }

        #endregion


        #region Navigate Back/Forth for use by Events

        // Tab Navigation - Back
        private void GoToPreviousPath()
        {
            // The tab's history supplies the path. An empty result makes OpenPath return false
            // without changing anything.
            TabData _currTab = (TabData)TabList2.SelectedItem;

            // This catches an error on empty file lists
            if (_currTab != null)
                OpenPath(_currTab.PathGetPrevious(), null);
        }

        // Tab Navigation - Forth
        private void GoToNextPath()
        {
            TabData _currTab = (TabData)TabList2.SelectedItem;

            // This catches an error on empty file lists
            if (_currTab != null)
                OpenPath(_currTab.PathGetNext(), null);
        }

        #endregion

        // Events for mouse back/forth.
        private void OnMouseNavigate(object sender, MouseButtonEventArgs e)
        {
            // XButton1 and XButton2 are the usual side buttons on a mouse, mapped to back and
            // forward.
            if (e.ChangedButton == MouseButton.XButton1)
            {
                GoToPreviousPath();
            }
            else if (e.ChangedButton == MouseButton.XButton2)
            {
                GoToNextPath();
            }
        }


        #region Show Setting Screen

        private void OpenSettingsWindow()
        {
            //SettingsScreen should only be opened once.
            if (isSettingsOpen)
                return;

            WindowSettings optionsScreen = new WindowSettings();
            optionsScreen.mainwindowref = this;
            optionsScreen.Topmost = true;
            optionsScreen.Closed += OnSettingsWindowClosed;
            // The flag is set before Show and cleared in the Closed handler, so only one settings
            // window exists at a time.
            isSettingsOpen = true;
            optionsScreen.Show();
        }

        private void OnSettingsClick(object sender, RoutedEventArgs e)
        {
            OpenSettingsWindow();
        }

        private void OnSettingsWindowClosed(object sender, EventArgs e)
        {
            isSettingsOpen = false;

            //Refresh Files1 View to reflect possible change in Options
            string currPath = Properties.Settings.Default.CurrentPath;
            // Reopening the saved current path reloads the columns and the file list, so changed
            // options take effect.
            OpenPath(currPath, null);
        }

        #endregion


        #region File Copy/Move Worker - Check if already busy


        // Returns false if we are working, for use in cancelling
        private bool CanShutdown()
        {
            // The batch worker is checked first, so when both workers are busy only its message
            // appears.
            if (BatchWorker.IsWorking)
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("Error_BatchMoveBeingUsed"));
                return false;
            }
            if (DelWorker.IsWorking)
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("Error_DeleteBeingUsed"));
                return false;
            }
            return true;
        }
        #endregion


        #region Window Closing


        private void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            try
            {
                // Saving happens before the busy check, so the bounds are stored even when closing
                // is then cancelled.
                SaveWindowSettings();
            }
            catch
            {
                // Throws exception on restart, but closes fine.
            }

            if (!CanShutdown())
            {
                e.Cancel = true;
                return;
            }
                
            // With HideInsteadOfClose set, holding Ctrl performs a real shutdown. Otherwise the
            // NumLock state decides what happens.
            if (OneCommander.Properties.Settings.Default.HideInsteadOfClose)
            {
                if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
                {
                    ShutdownApplication();
                }
                else
                {
                    // Any nonzero GetKeyState value counts as NumLock on.
                    bool numLockOn = HotKeyApi.GetKeyState(HotKeyApi.VirtualKeys.NumLock) != 0;
                    // With NumLock off the window is minimized and the close is cancelled. With it
                    // on, nothing cancels the close, so the window closes without
                    // ShutdownApplication running.
                    if (numLockOn == false)
                    {
                        WindowState = WindowState.Minimized;
                        e.Cancel = true;
                    }
                }
            }
            else
            {
                ShutdownApplication();
            }
        }

        #endregion


        #region Fixes FPU Errors

        public static void FixFPU()
        {
        }


        #endregion


        #region Context Menu for Any Files/Folders

        private void ShowContextMenuForPath(string path, object source = null)
        {
            List<string> shellMenuList = new List<string>();

            shellMenuList.Add(path);

            // Control.MousePosition gives the cursor in screen coordinates, which is where the
            // menu opens.
            ShowContextMenu(shellMenuList, System.Windows.Forms.Control.MousePosition, source);
        }

        /// <summary>
        /// Only an existing file counts; folders, drives and missing paths do not.
        /// </summary>
        private static bool IsFile(string path)
        {
            return File.Exists(path);
        }

        private void ShowContextMenu(List<string> f, System.Drawing.Point p, object source = null)
        {

            // Resetting the drag start point means a click that opens the menu is not later read
            // as the start of a drag.
            dragStartPoint = new Point(0, 0);

            // An empty list returns before any flashing, so no adorner is left behind.
            if (f.Count() == 0)
                return;
            
            if (source != null)
                if ((UIElement)source != null)
                {
                    // For the file list, both its background and the last folder column flash,
                    // showing which folder the files belong to.
                    if (source == Files1)
                    {
                        FlashElements(this.Files1Background, folderListBoxes.Last());
                    }
                    else
                    {
                        FlashElements((UIElement)source);
                    }
                }
            


            try
            {
                using (ShellBrowser sb = new ShellBrowser())
                {
                    // Build a quick and dirty context menu. Make it look like the Windows context menu.
                    // What's the point in reinventing this wheel?
                    System.Windows.Forms.ContextMenuStrip contextmenu = new System.Windows.Forms.ContextMenuStrip();

                    // One path gets an Open item plus folder- or file-specific items. Several
                    // paths are handed to the shell as a group from one parent folder.
                    if (f.Count() == 1)
                    {
                        bool isFile = IsFile(f[0]);
                        sb.FullPath = f[0];
                        System.Windows.Forms.ToolStripMenuItem menustrip_open = contextmenu.Items.Add((string)Application.Current.FindResource("Open")) as System.Windows.Forms.ToolStripMenuItem;
                        menustrip_open.Click += delegate
                        {
                            // Open picks its action from the source: a file item opens the file,
                            // and a folder item or path control navigates. Navigating clears
                            // LastSelect so that no previous selection is restored.
                            if (source != null)
                                if (source.GetType() == typeof(ListBoxItem))
                                {
                                    ListBoxItem lbi = (ListBoxItem)source;
                                    if (lbi.Content.GetType() == typeof(FileData))
                                    {
                                        OpenFile((lbi.Content as FileData).FullPath);
                                    }
                                    else
                                    {
                                        Properties.Settings.Default.LastSelect = "";
                                        OpenPath(f[0]);
                                    }
                                }
                                else
                                {
                                    if (source.GetType() == typeof(PathTrimControl))
                                    {
                                        Properties.Settings.Default.LastSelect = "";
                                        OpenPath(f[0]);
                                    }
                                    else if (source == Files1)
                                    {
                                        OpenFile(f[0]);
                                    }

                                }
                        };

                        // IsFile is false for folders, drives and paths that do not exist, so all
                        // of these take this branch.
                        if (!isFile)
                        {
                            // The refresh and new-folder items appear only for the folder
                            // currently shown in the file list.
                            if (f[0] == Properties.Settings.Default.CurrentPath)
                            {
                                System.Windows.Forms.ToolStripMenuItem menustrip_gotolocation = contextmenu.Items.Add((string)Application.Current.FindResource("Context_Refresh")) as System.Windows.Forms.ToolStripMenuItem;
                                menustrip_gotolocation.Click += OnPopupNewFile;

                                // Create Folder disabled in small and recycle bin modes
                                if (BtnNewFolder.Visibility == Visibility.Visible)
                                {
                                    System.Windows.Forms.ToolStripMenuItem menustrip_newfolder = contextmenu.Items.Add((string)Application.Current.FindResource("Context_NewFolder")) as System.Windows.Forms.ToolStripMenuItem;
                                    menustrip_newfolder.Click += OnNewFolderMenuClick;
                                }
                            }
                            
                            if (source != null && source.GetType() == typeof(ListBoxItem))
                            {
                                ListBoxItem lbi = (ListBoxItem)source;
                                if (lbi.Content.GetType() == typeof(FileData))
                                {
                                    System.Windows.Forms.ToolStripMenuItem menustrip_copyright = contextmenu.Items.Add((string)Application.Current.FindResource("Context_CopyRight")) as System.Windows.Forms.ToolStripMenuItem;
                                    menustrip_copyright.Click += delegate
                                    {
                                        CopyBookmarked(true, false);
                                    };
                                }
                            }
                        }
                        else if (source == null)
                        {
                            System.Windows.Forms.ToolStripMenuItem menustrip_openall = contextmenu.Items.Add((string)Application.Current.FindResource("Context_OpenAll")) as System.Windows.Forms.ToolStripMenuItem;
                            menustrip_openall.Click += OnCopyToTemplatesMenuClick;

                            System.Windows.Forms.ToolStripMenuItem menustrip_copyright = contextmenu.Items.Add((string)Application.Current.FindResource("Context_CopyRight")) as System.Windows.Forms.ToolStripMenuItem;
                            menustrip_copyright.Click += OnDuplicateOpen;

                            System.Windows.Forms.ToolStripMenuItem menustrip_copyby = contextmenu.Items.Add((string)Application.Current.FindResource("Context_CopyRight")) as System.Windows.Forms.ToolStripMenuItem;
                            menustrip_copyby.Click += OnRenameMenuClick;
                        }
                    }
                    else
                    {
                        // The shell menu is built against the first path's parent folder.
                        sb.Folder = Path.GetDirectoryName(f[0]);

                        // CHECK if all the file objects are the same index window - if not, they are using the Left/right panes
                        bool SwitchToMultiFolder = true;
                        string LastParentDir = Path.GetDirectoryName(f[0]);
                        foreach (string FadataPath in f)
                        {
                            string ThisPath = Path.GetDirectoryName(FadataPath);
                            if (!ThisPath.Equals(LastParentDir))
                                SwitchToMultiFolder = false;
                        }

                        // When all paths share that parent, bare names are passed. Example:
                        // "C:\a\x.txt" and "C:\a\y.txt" give "x.txt" and "y.txt". Mixed parents,
                        // such as "C:\a\x" and "D:\b\y", are passed as full paths.
                        if (SwitchToMultiFolder == true)
                        {
                            foreach (string SelF1Item in f)
                                sb.MultiObjects.Add(Path.GetFileName(SelF1Item));
                        }
                        else
                        {
                            sb.MultiObjects.AddRange(f.ToArray());
                        }
                    }


                    // The batch submenu is offered only when none of the paths is an existing
                    // directory.
                    bool NoBatchForOneFile = true;
                    foreach (string SelectedPath in f)
                    {
                        if (Directory.Exists(SelectedPath))
                        {
                            NoBatchForOneFile = false;
                            break;
                        }
                    }

                    if (NoBatchForOneFile)
                    {

                        System.Windows.Forms.ToolStripMenuItem subMenu1 = new System.Windows.Forms.ToolStripMenuItem();
                        subMenu1.Text = "Context_CopyMove";

                        System.Windows.Forms.ToolStripMenuItem menustrip_CopyOneFileToBatch = contextmenu.Items.Add((string)Application.Current.FindResource("Context_CopyBatch")) as System.Windows.Forms.ToolStripMenuItem;
                        menustrip_CopyOneFileToBatch.Click += OnBatchCopyMenuClick;

                        System.Windows.Forms.ToolStripMenuItem menustrip_BatchDelete = contextmenu.Items.Add((string)Application.Current.FindResource("Context_DeleteBatch")) as System.Windows.Forms.ToolStripMenuItem;
                        menustrip_BatchDelete.Click += OnBatchDeleteMenuClick;

                        System.Windows.Forms.ToolStripMenuItem menustrip_BatchErase = contextmenu.Items.Add((string)Application.Current.FindResource("Context_EraseBatch")) as System.Windows.Forms.ToolStripMenuItem;
                        menustrip_BatchErase.Click += OnBatchEraseMenuClick;

                        // AddRange moves the three items from the top level into the submenu,
                        // because a ToolStripItem belongs to one owner at a time.
                        subMenu1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { menustrip_CopyOneFileToBatch, menustrip_BatchDelete, menustrip_BatchErase });
                        contextmenu.Items.Add(subMenu1);
                    }
                    // A "-" entry becomes a separator after the app's own items.
                    contextmenu.Items.Add("-");

                    sb.BeforeShellCommand += delegate
                    {
                    };
                    sb.ShowContextMenu(p, contextmenu);
                }
            }
            catch (Exception)
            {
            }

            FixFPU();
            // The flash started above is removed once ShellBrowser.ShowContextMenu returns or
            // throws.
            ClearFlashAdorner();
        }

        private void InvokeShellCommand(List<string> f, string cmdName)
        {
            try
            {
                // A single path is given to ShellBrowser directly. Several paths use the first
                // path's parent as the folder plus the full paths, and no common-parent check is
                // made here.
                if (f.Count == 1)
                {
                    using (ShellBrowser sb = new ShellBrowser(f[0]))
                    {
                        sb.InvokeContextMenuCommand(cmdName);
                    }
                }
                else
                {
                    string[] fa = new string[f.Count];
                    f.CopyTo(fa, 0);
                    using (ShellBrowser sb = new ShellBrowser())
                    {
                        sb.Folder = Path.GetDirectoryName(f[0]);
                        sb.MultiObjects.AddRange(fa);
                        sb.InvokeContextMenuCommand(cmdName);
                    }
                }
            }
            catch { }
        }

#endregion


        #region Flash Both in a Drag Drop Cancel/FileName Rename Cancel

        private void FlashElements(UIElement FadderHolder, UIElement FadderHolder2 = null)
        {
            // Only one flash adorner exists at a time: any earlier one is removed before the new
            // one is created.
            ClearFlashAdorner();

            List<UIElement> FaderHolders = new List<UIElement>();
            FrameworkElement adornedElement = (FrameworkElement)thiswindow.Content;
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);

            FaderHolders.Add(FadderHolder);
            if (FadderHolder2 != null)
            {
                FaderHolders.Add(FadderHolder2);
            }
            
            
            this.flashAdorner = null;

            // The adorner sits on the window's root content and receives the elements to
            // highlight, so it can cover elements in different panels.
            this.flashAdorner = new AdornerFlashBorder(adornedElement, FaderHolders);
            adornerLayer.Add(this.flashAdorner);
        }

        private void ClearFlashAdorner()
        {
            FrameworkElement adornedElement = (FrameworkElement)thiswindow.Content;
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);

            // The field is not reset to null here, so a second call would pass the same adorner to
            // Remove again.
            if (this.flashAdorner != null) adornerLayer.Remove(this.flashAdorner);
            FixFPU();
        }

        #endregion


    }
}
