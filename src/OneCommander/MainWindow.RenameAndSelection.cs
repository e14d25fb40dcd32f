/*
 * Handles the main window's rename popup, new-folder popup, quick-copy and batch commands,
 * drive-list clicks and a few layout and clipboard actions. Rename runs in two steps that share
 * the SelectedPaths list: RenameOpen fills it from one selected file or folder and opens
 * PopupRename, then ApplyRename reads it together with the popup's text boxes and calls Rename or
 * RenameFolder. Selection helpers read the file list Files1 and the last folder column, and they
 * feed EnterQuickCopy or BatchWorker. Most user-facing results go through TwoMessages, with
 * success text first and error text second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Cryptography.Utilities;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;
using Application = System.Windows.Application;

namespace OneCommander
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : INotifyPropertyChanged
    {
        #region -   NewFolder   -

        /// <summary>
        /// Only Enter acts. Ctrl+Enter creates the folder and opens it, Shift+Enter creates it and
        /// moves the selection into it (only while the create-with-content option is shown), and
        /// plain Enter just creates it.
        /// </summary>
        void OnNewFolderPopupKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                OpenNewFolder();
            }
            else if ((Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                && PopNewFolderCreateWithContent.Visibility == Visibility.Visible)
            {
                AddSelectionToBatch();
            }
            else
            {
                CreateFolderFromPopup();
            }
        }

        private void OpenNewFolder()
        {
            if (CreateFolderFromPopup())
            {
                // The new folder lives in the last column's path, so opening that path plus the
                // typed name enters it.
                OpenPath(Path.Combine(folderListBoxes[folderListBoxes.Count() - 1].mPath, PopNewFolderTextbox.Text));
            }
        }

        private void AddSelectionToBatch()
        {
            // The selection is read before the folder is created, so the moved paths are those
            // selected when Enter was pressed.
            StringCollection paths = GetSelectedFilesFolders("");

            if (!CreateFolderFromPopup()) return;

            string dest = Path.Combine(folderListBoxes[folderListBoxes.Count() - 1].mPath, PopNewFolderTextbox.Text);

            // Each selected path is queued as a Move into the new folder, then the batch is
            // started at once.
            BatchWorker.AddFiles(paths, dest, "Move");
            BatchWorker.Run();
        }
        #endregion

        #region -   PopupRename

        private void OnPathButtonClick(object sender, RoutedEventArgs routedEventArgs)
        {
            Button btn = (Button)sender;

            // The button's Tag carries the path to open.
            OpenPath(btn.Tag.ToString());
        }

        private void OnRenameConfirmClick(object sender, RoutedEventArgs e)
        {
            ApplyRename();
        }

        void OnRenameKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return) return;

            ApplyRename();
        }

        private void OnRenameCancelClick(object sender, RoutedEventArgs e)
        {
            PopRenameFilename.Text = "";
            PopupRename.IsOpen = false;

            HideAdornerPopup();
        }

        private void OnRenameTextChanged(object sender, EventArgs eventArgs)
        {
            // Any non-empty edit applies the rename at once, and cleared text is ignored here.
            if (PopRenameFilename.Text != "")
            {
                ApplyRename();
            }
        }

        /// <summary>
        /// Opens the rename popup only when exactly one item is selected across the last folder
        /// column and the file list together. Any other count does nothing, and the two conditions
        /// below cannot both hold.
        /// </summary>
        private void OpenRenameForSelection()
        {
            ListBox Folder0 = folderListBoxes[folderListBoxes.Count() - 1];

            #region - Verify if any item is selected -

            IList SelectedFolders = Folder0.SelectedItems;
            IList SelectedFiles = Files1.SelectedItems;

            if (SelectedFolders.Count == 0 && SelectedFiles.Count == 1)
            {
                // ContainerFromItem yields the ListBoxItem, so RenameOpen takes its item branch
                // and anchors the popup on that row.
                RenameOpen(Files1.ItemContainerGenerator.ContainerFromItem(SelectedFiles[0]));
            }
            if (SelectedFolders.Count == 1 && SelectedFiles.Count == 0)
            {
                RenameOpen(Folder0.ItemContainerGenerator.ContainerFromItem(SelectedFolders[0]));
            }

            #endregion	
        }


        /// <summary>
        /// Accepts either a ListBox, which takes its selections, or a ListBoxItem, which takes its
        /// bound FileData or FolderData. Any other sender, or an item with other content, returns
        /// before SelectedPaths is touched.
        /// </summary>
        public void RenameOpen(Object sender)
        {
            List<String> SelectedFiles = new List<String>();
            List<String> SelectedFolders = new List<String>();

            if (sender.GetType() == typeof(ListBox))
            {
                SelectedFiles = GetSelectedFiles();
                SelectedFolders = GetSelectedFolders();
                if (SelectedFiles.Count() == 0 && SelectedFolders.Count() == 0 == true) return;
            }
            else if (sender.GetType() == typeof(ListBoxItem))
            {
                ListBoxItem Item = (ListBoxItem)sender;
                Object Content = Item.Content;

                if (Content is FileData)
                {
                    FileData obj = (FileData)Content;
                    SelectedFiles.Add(obj.FullPath);
                }
                else if (Content is FolderData)
                {
                    FolderData obj = (FolderData)Content;
                    SelectedFolders.Add(obj.FullPath);
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }
            // SelectedPaths is the state ApplyRename later reads, so it is reset here before the
            // single chosen path is added.
            SelectedPaths.Clear();

            string fil, ext, fol;

            // If it is only one file.
            if (SelectedFiles.Count() == 1 && SelectedFolders.Count() == 0)
            {
                SelectedPaths.Add(SelectedFiles[0]);

                fil = Path.GetFileNameWithoutExtension(SelectedFiles[0]);

                ext = Path.GetExtension(SelectedFiles[0]);
                // Drops the leading dot, so ".txt" becomes "txt". A file with no extension gets an
                // empty extension box, which ApplyRename rejects while that box is visible.
                if (ext.Length > 1 && ext.Substring(0, 1) == ".") ext = ext.Substring(1);

                // A .lnk or .url file opens the Add2Do popup instead of the rename popup, and the
                // comparison is case-sensitive.
                if (ext == "lnk" || ext == "url") // if it's a shortcut, Add2Do!
                {
                    Add2DoOpen(SelectedFiles[0], sender);
                    return;
                }
                else
                {
                    PopRenameFilename.Text = fil;
                    PopRenameExtension.Text = ext;
                    PopRenameExtension.Visibility = System.Windows.Visibility.Visible;
                    PopRenameDot.Visibility = System.Windows.Visibility.Visible;
                }
            }
            else if (SelectedFolders.Count() == 1 && SelectedFiles.Count() == 0)
            {
                SelectedPaths.Add(SelectedFolders[0]);

                fol = Path.GetFileName(SelectedFolders[0]);
                PopRenameFilename.Text = fol;
                // Folders are renamed as a whole name, so the extension box and the dot are
                // hidden.
                PopRenameExtension.Visibility = System.Windows.Visibility.Collapsed;
                PopRenameDot.Visibility = System.Windows.Visibility.Collapsed;
            }

            UIElement element = (UIElement)sender;
            PopupRename.PlacementTarget = element;

            // The small negative offset places the popup slightly over the target element.
            PopupRename.HorizontalOffset = -3;
            PopupRename.VerticalOffset = -3;

            PopupRename.IsOpen = true;
            // Selecting all text lets typing replace the old name at once.
            PopRenameFilename.SelectAll();
            PopRenameFilename.Focus();

            ShowAdornerPopup(PopupRename, null);
        }


        public void btnRename_Click(object sender, EventArgs e)
        {
            OpenRenameForSelection();
        }


        /// <summary>
        /// Builds the target path from the popup and dispatches to Rename or RenameFolder depending
        /// on what the single selected path is on disk. The popup closes after every attempt that
        /// gets past the blank checks, and the name box is cleared only on success.
        /// </summary>
        void ApplyRename()
        {
            // Both boxes must hold text before any rename runs; the extension box only counts
            // while it is shown, which it is not for a folder.
            if (Formatting.AncestorFinder.IsNullOrBlank(PopRenameFilename.Text)) { TwoMessages(false, "", (string)Application.Current.FindResource("RenameEmpty")); return; }
            if (PopRenameExtension.Visibility == Visibility.Visible && Formatting.AncestorFinder.IsNullOrBlank(PopRenameExtension.Text)) { TwoMessages(false, "", (string)Application.Current.FindResource("RenameEmpty")); return; }

            bool successBool = false;
            if (SelectedPaths.Count == 0)
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("RenameBlank"));
            }
            else if (SelectedPaths.Count == 1) //Rename a file or directory
            {
                string source = SelectedPaths[0];

                if (File.Exists(source))
                {
                    // The file keeps the last column's folder as its location; for example,
                    // "report" and "txt" become "<column path>\report.txt".
                    string newFile = Path.Combine(folderListBoxes[folderListBoxes.Count() - 1].mPath, PopRenameFilename.Text + "." + PopRenameExtension.Text);

                    successBool = Rename(source, newFile);
                    if (successBool)
                    {
                        FocusFirstSelectedFile();
                    }
                }
                else if (Alphaleonis.Win32.Filesystem.Directory.Exists(SelectedPaths[0]))
                {
                    string parent = Path.GetDirectoryName(source);
                    // A root path has no parent, so the method returns here and leaves the popup
                    // open.
                    if (parent == null) return;
                    string newDir = Path.Combine(parent, PopRenameFilename.Text);

                    successBool = RenameFolder(source, newDir);
                }
            }

            if (successBool)
            {
                PopRenameFilename.Text = "";
            }
            PopupRename.IsOpen = false;

            HideAdornerPopup();
        }

        /// <summary>
        /// Returns true only when File.Move succeeds. An identical path or an existing different
        /// target is reported and refused before any move is tried.
        /// </summary>
        public bool Rename(String oldFile, String newFile)
        {
            if (oldFile == newFile)
            {
                // The names are the same!?
                TwoMessages(false, "", (string)Application.Current.FindResource("RenameDuseToSame"));
                return false;
            }
            // A case-only change such as "a.TXT" to "a.txt" finds the target existing but equal
            // when lowercased, so it still goes through to the move.
            if (File.Exists(newFile) && oldFile.ToLower() != newFile.ToLower()) /* Ignore lower/uppercase changes in the same file */
            {
                // There is currently a file or directory that already has the new path name.
                TwoMessages(false, "", (string)Application.Current.FindResource("RenameDuseToFileExists"));
                return false;
            }

            try
            {
                File.Move(oldFile, newFile);

                TwoMessages(true, (string)Application.Current.FindResource("RenameSuccess"), "");
                return true;
            }
            catch (Exception fileException)
            {
                // Exception messages can end with a line break, which is trimmed before display.
                string fileEx = fileException.Message.TrimEnd(new[] { '\r', '\n' });
                TwoMessages(false, "", fileEx);
                return false;
            }
        }

        /// <summary>
        /// Same contract as Rename, but for directories, with the same case-only exception to the
        /// existing-target check.
        /// </summary>
        public bool RenameFolder(String oldDir, String newDir)
        {
            if (oldDir == newDir)
            {
                // The names are the same!?
                TwoMessages(false, "", (string)Application.Current.FindResource("RenameDirDuseToSame"));
                return false;
            }
            if (Directory.Exists(newDir) && oldDir.ToLower() != newDir.ToLower()) /* Ignore lower/uppercase changes in the same file */
            {
                // There is currently a file or directory that already has the new path name.
                TwoMessages(false, "", (string)Application.Current.FindResource("RenameDirDuseToFileExists"));
                return false;
            }

            try
            {
                Alphaleonis.Win32.Filesystem.DirectoryInfo dir = new Alphaleonis.Win32.Filesystem.DirectoryInfo(oldDir);

                //Windows does not rename From DIR.name To Dir.Name but From City To city => no error here.
                dir.MoveTo(oldDir + "_");
                try
                {
                    dir.MoveTo(newDir);
                }
                catch
                {
                    // The folder gets its old name back before the error is shown.
                    dir.MoveTo(oldDir);
                    // Rethrowing lets the outer catch show the message and return false.
                    throw;
                }

                TwoMessages(true, (string)Application.Current.FindResource("RenameDirSuccess"), "");
                return true;
            }
            catch (Exception dirException)
            {
                string fileDirEx = dirException.Message.TrimEnd(new[] { '\r', '\n' });
                TwoMessages(false, "", fileDirEx);
                return false;
            }
        }

        #endregion

        #region - Add 2 Do

        /// <summary>
        /// Opens the popup for a shortcut file showing its text, which is read through
        /// FileTextHelper.
        /// </summary>
        void Add2DoOpen(String Filename, Object sender)
        {
            #region - Make sure popup opens where mouse was clicked

            // Closing first makes the popup reposition against the new target when it is reopened.
            PopupAdd2Do.IsOpen = false;
            HideAdornerPopup();

            UIElement element = (UIElement)sender;
            // When the sender is the whole list box a custom placement is used, and for a single
            // item the popup sits to its right.
            if (sender.GetType() == typeof(ListBox)) PopupAdd2Do.Placement = PlacementMode.Custom;
            else PopupAdd2Do.Placement = PlacementMode.Right;
            PopupAdd2Do.PlacementTarget = element;

            #endregion

            TextFiles.FileTextHelper a2do = new TextFiles.FileTextHelper();

            string text = a2do.ReadFileText(Filename);

            ToDoFilename.Text = Filename;
            btnAdd2DoText.Text = text;
            PopupAdd2Do.IsOpen = true;
            ShowAdornerPopup(PopupAdd2Do, null);
            btnAdd2DoText.Focus();
        }

        #endregion



        #region -   Navigation between GridSplitter and the Files   -

        /// <summary>
        /// Focuses the selected row only when exactly one file is selected. ContainerFromItem gives
        /// null for a row whose container has not been generated, and then nothing is focused.
        /// </summary>
        void FocusFirstSelectedFile()
        {
            IList lst = Files1.SelectedItems;
            if (lst == null) return;
            if (lst.Count == 1)
            {
                ListBoxItem myListBoxItem = Files1.ItemContainerGenerator.ContainerFromItem(lst[0]) as ListBoxItem;
                if (myListBoxItem != null) myListBoxItem.Focus();
            }
        }

        void OnSplitterDragStarted(object sender, DragStartedEventArgs e)
        {
            // Matches the splitter's height to the dividing line's rendered height when a drag
            // begins.
            GridSplitterFolders.Height = LineBetweenFoldersAndFiles.ActualHeight;
        }

        void OnFilesSplitterMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Pins the column to its current pixel width after the drag.
            ColumnFiles.Width = new GridLength(ColumnFiles.ActualWidth);
            double monitorwidth = thiswindow.RenderSize.Width - 70;
            // The limit works out to the window width minus 90 minus the drives column's minimum
            // width. For example, 1680 wide with a 200 minimum gives 1680-70-200-10-20+10 = 1390.
            double myval = monitorwidth - ColumnDrivesFolders.MinWidth - 10 - 20 + 10;
            // Limits are updated only when there is more than 400 pixels of room; otherwise the
            // previous MinWidth and MaxWidth stay.
            if (myval > 400)
            {
                ColumnFiles.MaxWidth = myval;
                ColumnFiles.MinWidth = 400;
            }
        }
        #endregion

        #region - Selection -

        /// <summary>
        /// Full paths of the files selected in the file list.
        /// </summary>
        private List<string> GetSelectedFiles()
        {
            // OfType skips selected items that are not FileData.
            return Files1.SelectedItems.OfType<FileData>().Select(f => f.FullPath).ToList();
        }

        /// <summary>
        /// Full paths of the folders selected in the current (last) column.
        /// </summary>
        private List<string> GetSelectedFolders()
        {
            // With no folder columns there is nothing to select, so an empty list is returned
            // instead of indexing at -1.
            if (folderListBoxes.Count == 0)
                return new List<string>();
            return folderListBoxes[folderListBoxes.Count - 1].SelectedItems.OfType<FolderData>().Select(f => f.FullPath).ToList();
        }

        /// <summary>
        /// What the file operations act on: the selected files, then the selected folders. The
        /// operation the caller is about to run does not change which items are taken.
        /// </summary>
        private StringCollection GetSelectedFilesFolders(string operation)
        {
            StringCollection paths = new StringCollection();
            // Files come before folders in the returned collection.
            paths.AddRange(GetSelectedFiles().ToArray());
            paths.AddRange(GetSelectedFolders().ToArray());
            return paths;
        }

        /// <summary>
        /// Alt+Enter: the selection is held for the operation while the user picks the destination
        /// folder (quick-copy mode).
        /// </summary>
        private void ProcessSelectedToFolder(string operation)
        {
            EnterQuickCopy(GetSelectedFilesFolders(operation), operation);
        }

        /// <summary>
        /// Copies the marked (selected) files and/or folders to a destination the user picks next
        /// (quick-copy mode). Ctrl+X holds the selection the same way for a move.
        /// </summary>
        private void CopyBookmarked(bool files, bool folders)
        {
            // The flags choose which of the two selections go in; with both false an empty
            // collection is passed on.
            StringCollection paths = new StringCollection();
            if (files)
                paths.AddRange(GetSelectedFiles().ToArray());
            if (folders)
                paths.AddRange(GetSelectedFolders().ToArray());
            EnterQuickCopy(paths, CryptoHelper.LookupString(28796));
        }

        #endregion

        #region - Batch Util Popup -

        void OnBatchCopyClick(object sender, RoutedEventArgs e)
        {
            StringCollection paths = GetSelectedFilesFolders(CryptoHelper.LookupString(29294));
            EnterQuickCopy(paths, CryptoHelper.LookupString(28796));
        }

        void OnBatchMoveClick(object sender, RoutedEventArgs e)
        {
            StringCollection paths = GetSelectedFilesFolders("Move");
            EnterQuickCopy(paths, CryptoHelper.LookupString(28808));
        }

        #endregion

        #region - Copy Paste Filename -

        void OnCopyCurrentPathClick(object sender, RoutedEventArgs e)
        {
            CopyPathToClipboard(folderListBoxes[folderListBoxes.Count - 1].mPath);
        }

        private void CopyPathToClipboard(String TextToCopy)
        {
            // Clipboard.SetText can throw while another process holds the clipboard, so it is
            // tried up to ten times, 10 ms apart. The success message shows on the first success,
            // and nothing is shown if every attempt fails.
            for (int i = 0; i < 10; i++)
            {
                try
                {
                    Clipboard.SetText(TextToCopy);
                    TwoMessages(true, (string)Application.Current.FindResource("CopiedToClipboard"), "");
                    break;
                }
                catch
                {
                    // ignored
                }
                Thread.Sleep(10);
            }
        }


        #endregion

        void OnResetSizeClick(object sender, RoutedEventArgs e)
        {
            // Resets the window to a fixed 1680 by 1050 size.
            Width = 1680;
            Height = 1050;
        }

        void OnRecentPathsMouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowRecentPopup(BtnRecentPaths);
        }

        #region - Batch Panel -

        void OnBatchPanelOpenClick(object sender, RoutedEventArgs e)
        {
            // A saved height of zero means none is stored, so the row takes half of the first
            // row's height plus its own. For example, (600 + 26) / 2 = 313.
            if (SavedBatchPanelHeight != 0)
            {
                BatchPanelRow.Height = new GridLength(SavedBatchPanelHeight);
            }
            else
            {
                BatchPanelRow.Height = new GridLength((FirstRow.ActualHeight + BatchPanelRow.ActualHeight) / 2);
            }
            btnBatchPanelOpen.Visibility = Visibility.Collapsed;
            btnBatchPanelClose.Visibility = Visibility.Visible;
            UpdateBatchPanelLayout();
        }

        void OnBatchPanelCloseClick(object sender, RoutedEventArgs e)
        {
            // Collapsing leaves a fixed 26-pixel row, and the open and close buttons swap
            // visibility.
            BatchPanelRow.Height = new GridLength(26);
            btnBatchPanelOpen.Visibility = Visibility.Visible;
            btnBatchPanelClose.Visibility = Visibility.Collapsed;
            UpdateBatchPanelLayout();
        }
        #endregion

        /// <summary>
        /// Toggles a file between two fixed extensions by moving it. If its current extension
        /// (lowercased) is the first one it moves to the second, and any other extension tries the
        /// reverse.
        /// </summary>
        void OnSwapFileNameExtensionClick(object sender, RoutedEventArgs e)
        {
            ToggleButton btn = (ToggleButton)sender;
            FileData fd = (FileData)btn.DataContext;
            if (fd == null)
            {
                TwoMessages(false, "", (string)Application.Current.FindResource(CryptoHelper.LookupString(36392)));
                return;
            }

            string fullPath = fd.FullPath;
            string folder = Path.GetDirectoryName(fullPath);
            string name = Path.GetFileNameWithoutExtension(fullPath);
            string basePath = Path.Combine(folder, name);
            string ext = Path.GetExtension(fullPath).ToLower();

            string from, to;
            if (ext == CryptoHelper.LookupString(8960))
            {
                from = basePath + CryptoHelper.LookupString(8960);
                to = basePath + CryptoHelper.LookupString(8972);
            }
            else
            {
                from = basePath + CryptoHelper.LookupString(8972);
                to = basePath + CryptoHelper.LookupString(8960);
            }

            try
            {
                Alphaleonis.Win32.Filesystem.FileInfo fi = new Alphaleonis.Win32.Filesystem.FileInfo(from);
                // The move happens only if the source name exists, so a missing file is skipped
                // without a message.
                if (fi.Exists)
                {
                    File.Move(from, to);
                }
            }
            catch (Exception fileException)
            {
                string fileEx = fileException.Message.TrimEnd(new[] { '\r', '\n' });
                TwoMessages(false, "", fileEx);
            }
        }

        #region -   Clicking Shortcuts and links   -

        void OnTagButtonClick(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            if (btn == null)
            {
                return;
            }

            if (btn.Tag == null)
            {
                return;
            }

            // A button without a Tag, or a sender that is not a Button, is ignored.
            OpenPath(btn.Tag.ToString());
        }

        void OnPathTextDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only the second click of a double click opens the path held in the text.
            if (e.ClickCount == 2)
            {
                TextBlock tb = sender as TextBlock;
                if (tb != null)
                {
                    OpenPath(tb.Text);
                }
            }
        }

        void OnBatchEntryDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                TextBlock tb = sender as TextBlock;
                if (tb != null)
                {
                    cListEntry cle = (cListEntry)tb.DataContext;

                    String folder;
                    // A finished move, marked "⇗", is shown in its destination folder; every other
                    // entry opens its source folder. In both cases the entry's file name is passed
                    // for preselection.
                    if (cle.Operation=="Move" && cle.IsOK == "⇗") folder = cle.FolderTo;
                    else folder = cle.FolderFrom;

                    OpenPath(folder, new List<String>() { Path.GetFileName(cle.FileName) });
                }
            }
        }

        void OnOpenContainingFolderClick(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;

            if (btn == null)
            {
                return;
            }
            if (btn.Tag == null)
            {
                return;
            }
            string folder;
            try
            {
                // GetDirectoryName can throw on a malformed path, and the catch ignores that case
                // so the click does nothing.
                folder = Path.GetDirectoryName(btn.Tag.ToString());
                // The full Tag path, not just the file name, is passed as the item to select.
                OpenPath(folder, new List<String>() { btn.Tag.ToString() });
            }
            catch
            {
                // ignored
            }
        }


        #endregion

        #region - Drives Folders and Files -

        /// <summary>
        /// The item's content type picks the action: FolderData is a server or drive, SpecialDrive
        /// is a known folder, DriveData a drive of this machine (OpenClickedDriveItem), and a plain
        /// string lists the computers. This method is async but
        /// awaits nothing, so it runs synchronously.
        /// </summary>
        private async void OpenClickedItemAsync(ListBoxItem itemClicked)
        {
            // This is so confusing (Drives are described in a Folder element because there is no difference between them) :
            // Different types of data in a list box item 
            if (itemClicked.Content.GetType() == typeof(FolderData))
            {
                // A Server
                FolderData fd = (FolderData)itemClicked.Content;
                // Opening a server restarts from the first folder panel.
                PrepareFolderPanel(0, "", false);
                OpenPath(fd.FullPath);
            }
            else if (itemClicked.Content.GetType() == typeof(SpecialDrive))
            {
                // Special folders like "Favorites", "Downloads", "Desktop" etc.
                SpecialDrive sf = (SpecialDrive)itemClicked.Content;
                OpenPath(sf.FolderPath);
            }
            else if (itemClicked.Content.GetType() == typeof(DriveData))
            {
                OpenClickedDriveItem(itemClicked);
            }
            else if (itemClicked.Content.GetType() == typeof(String))
            {
                // The string item shows the computer list, starting from cleared panels with no
                // drive selected.
                PrepareFolderPanel(0, "", false);
                ClearPanels("");
                SelectDriveForPath("");
                folderListBoxes[0].ListComputers();
            }
        }

        void Drives_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks are ignored while files are still being listed or the panels are resizing.
            if (IsListingFiles) return;
            if (isResizing) return;

            var itemClicked = ((ListBox)sender).ContainerFromElement(e.OriginalSource as DependencyObject) as ListBoxItem;
            if (itemClicked == null) return;

            // A single click opens only when the double-click setting is off;
            // Drives_PreviewMouseDoubleClick covers the other case, so each click style is handled
            // in one place.
            if (Properties.Settings.Default.DoubleClickToOpenFolder) return;
            // Drive clicked
            OpenClickedItemAsync(itemClicked);
        }

        void Drives_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var itemClicked = ((ListBox)sender).ContainerFromElement(e.OriginalSource as DependencyObject) as ListBoxItem;
            if (itemClicked == null) return;

            if (Properties.Settings.Default.DoubleClickToOpenFolder)
            {
                OpenClickedItemAsync(itemClicked);
            }
        }

        void ListNetworkComputers()
        {
            // Same reset as the string branch of OpenClickedItemAsync, but with a fixed path
            // string passed to ClearPanels and SelectDriveForPath.
            PrepareFolderPanel(0, "", false);
            ClearPanels(CryptoHelper.LookupString(26518));
            SelectDriveForPath(CryptoHelper.LookupString(26518));
            folderListBoxes[0].ListComputers();
        }

        void Drives_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the press handled stops the list box's own handling of it, and the menu is
            // shown on release in Drives_MouseRightButtonUp.
            e.Handled = true;
        }

        void Drives_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem itemClicked = ((ListBox)sender).ContainerFromElement(e.OriginalSource as DependencyObject) as ListBoxItem;
            if (itemClicked == null) return;

            if (itemClicked.Content.GetType() == typeof(SpecialDrive))
            {
                // Special folders like "Favorites", "Downloads", "Desktop" etc.
                SpecialDrive sf = (SpecialDrive)itemClicked.Content;
                ShowContextMenuForPath(sf.FolderPath, itemClicked);
            }
            if (itemClicked.Content.GetType() == typeof(DriveData))
            {
                // A drive
                DriveData Drivedata = (DriveData)itemClicked.Content;
                // The drive letter plus a colon, for example "C:", is the path the context menu
                // acts on.
                ShowContextMenuForPath(Drivedata.DriveLetter+":", itemClicked);
            }
        }
        #endregion

        #region - Search -

        void OnBreadcrumbMouseDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock title = (TextBlock)sender;
            if (title == null) return;

            // The breadcrumb title's enclosing list box is the folder panel it belongs to, and its
            // Tag holds that panel's index.
            FolderListBox panel = (FolderListBox)FindVisualAncestor<ListBox>(title);
            if (panel == null) return;

            String path = panel.mPath;
            
            PrepareFolderPanel(Convert.ToInt32(panel.Tag), path, false);
            // A Zip panel is reloaded through LoadFolderAsync, while a normal panel clears the
            // file list and becomes the current path.
            if (panel.PanelContains != "Zip")
            {
                txtStatus.Text = "";
                ClearFileCollection();
                SetCurrentPath(path);

                AnimateResize(false, -1);
            }
            else
            {
                LoadFolderAsync(path, "", null, false);
            }
        }

        #endregion
    }
}
