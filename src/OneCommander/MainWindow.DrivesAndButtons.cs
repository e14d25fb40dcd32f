/*
 * Keeps the main window's drive strip and file-operation buttons in step with what is shown and
 * selected. RefreshDrives rebuilds the shared driveItems list from the system's drives, a computer
 * entry, special folders and an add button, then passes it to drivePresenter and Tabs;
 * SelectDriveForPath later picks which of those entries to highlight for a folder path.
 * UpdateButtonVisibility reads the selection in Files1 and in the last column of folderListBoxes,
 * and RestoreFileSelection calls it once after re-adding selected items with the selection handler
 * detached. HandleWindowMessage toggles the window on a focus request and rebuilds the drive list
 * when media is inserted or removed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Alphaleonis.Win32.Filesystem;
using System.Management;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using OneCommander.Properties;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Threading.Tasks;
using System.Runtime;
using System.Windows.Shapes;
using System.Security.Cryptography;
using System.Security.AccessControl;
using Path = Alphaleonis.Win32.Filesystem.Path;
using MessageBox=System.Windows.Forms.MessageBox;
using System.Windows.Forms;
using WinAPI;

namespace OneCommander
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged only when the new total differs from the stored one, so assigning
        /// the same value again does not refresh bindings.
        /// </summary>
        public double Files1TotalMB
        {
            get { return this._Files1TotalMB; }
            set
            {
                if (this._Files1TotalMB != value)
                {
                    this._Files1TotalMB = value;
                    OnPropertyChanged("Files1TotalMB");
                }
            }
        }
        /// <summary>
        /// The explicit add and remove accessors store subscribers in propertyChangedHandler, which
        /// OnPropertyChanged invokes directly.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChangedHandler += value; }
            remove { propertyChangedHandler -= value; }
        }
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the handler field is null, so raising is skipped.
            if (propertyChangedHandler != null)
            {
                propertyChangedHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// True only when the first character is a backslash: "\\server\share" gives true and
        /// "C:\Data" gives false. An empty string makes Substring throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        public bool isUNCPath(String mypath)
        {
            if (mypath.Substring(0, 1) == @"\") { return true; } else { return false; }

        }
        #region Drop Fonctions
        private void SubscribeToFiles(IObservable<FileData> sequence)
        {
            // Each FileData the sequence pushes is passed to AddFileItem as it arrives.
            sequence.Subscribe(AddFileItem);
        }

        #endregion


        private void ClearTabSelection()
        {
            TabData seletedtab = (TabData)TabList2.SelectedItem;
            // When no tab is selected in TabList2 there is nothing to clear.
            if (seletedtab != null){
                seletedtab.selection.Clear(); }
            }
        private void RestoreFileSelection(List<FileData> sel)
        {
            // The handler is detached so that adding each item does not run OnSelectionChanged
            // once per item. It is reattached afterwards, and UpdateButtonVisibility is then
            // called once to make up for the skipped events.
            Files1.SelectionChanged -= new SelectionChangedEventHandler(OnSelectionChanged);

            _ = (TabData)TabList2.SelectedItem;
            for (int i = 0; i < sel.Count; i++)
            {
                Files1.SelectedItems.Add(sel[i]);
            }
            Files1.SelectionChanged += new SelectionChangedEventHandler(OnSelectionChanged);

            UpdateButtonVisibility();
        }
        private void DoNothing2()
        {
        }

        /// <summary>
        /// Returns true at the first entry whose Operation is "file" and whose Message is null,
        /// empty or whitespace. An empty list gives false.
        /// </summary>
        bool HasOperationWithoutMessage(List<cListEntry> LE)
        {
            if (LE.Count > 0)
            {
                foreach (cListEntry entry in LE)
                {
                    if (entry.Operation == "file" && string.IsNullOrWhiteSpace(entry.Message))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private void LoadThumbnail(string mypath)
        {
            var img = new System.Windows.Media.Imaging.BitmapImage();
            try
            {
                img.BeginInit();
                // OnLoad reads the whole image during EndInit, so the file is not kept open
                // afterwards. Freeze then makes the bitmap usable from other threads.
                img.CacheOption = BitmapCacheOption.OnLoad;
                // new Uri needs an absolute path. A bad path, like an unreadable image, ends in
                // the empty catch, and no thumbnail is produced.
                img.UriSource = new Uri(mypath);
                img.EndInit();
                img.Freeze();
                Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)(() =>
                {

                }));
            }
            catch (Exception)
            {
            }
        }

        #region Order Fonctions
        private void ApplyFileGrouping(object sender, RoutedEventArgs e)
        {
            ICollectionView cv = System.Windows.Data.CollectionViewSource.GetDefaultView(Files1.ItemsSource);
            if (cv != null && cv.CanGroup == true)
            {
                // Grouping is applied only to lists under 1000 items. Larger lists keep whatever
                // grouping they already had.
                if (Files1.Items.Count < 1000)
                {
                    // Clearing first stops repeated calls from stacking duplicate FileType group
                    // levels.
                    cv.GroupDescriptions.Clear();
                    cv.GroupDescriptions.Add(new PropertyGroupDescription("FileType"));
                }
            }
        }
        private void ClearFileGrouping(object sender, RoutedEventArgs e)
        {
            // Stores the default view in fileCollectionView before removing every group. The cast
            // assumes the view is a CollectionView.
            fileCollectionView = (CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(Files1.ItemsSource);
            fileCollectionView.GroupDescriptions.Clear();
        }
        #endregion

        #region Drives tree
        public void RefreshDrives()
        {

            // The list is rebuilt from scratch in this order: real drives, the computer entry,
            // special folders, the presenter load, then the add button. Tabs.ResetList receives
            // the final list.
            driveItems.Clear();

            foreach (Alphaleonis.Win32.Filesystem.DriveInfo drive in Alphaleonis.Win32.Filesystem.DriveInfo.GetDrives())
            {
                try
                {
                    // Converts bytes to GiB by dividing by 1024 three times: 536870912000 bytes
                    // becomes 500.
                    double total = drive.TotalSize / 1024d / 1024d / 1024d;
                    double free = drive.TotalFreeSpace / 1024d / 1024d / 1024d;
                    string letter = drive.RootDirectory.Name[0].ToString();
                    // Used percentage. With total 500 and free 125 this is 75. With total 0 and
                    // free above 0 it is negative infinity, which the next line clamps to 0.
                    double percentperc = ((total - free) / total) * 100d;
                    if (percentperc < 0) { percentperc = 0; }
                    string percent;
                    string driveName;
                    // Network drives are named by the last segment of their DOS device name, plus
                    // the UNC path when one is resolved. Other drives use their volume label.
                    if (drive.DriveType == System.IO.DriveType.Network)
                    {
                        driveName = Path.GetFileName(drive.DosDeviceName);
                        var name = cNetworkHelper.GetUNCPath(drive.RootDirectory.FullName);
                        if (name != null)
                        {
                            driveName = driveName + " - " + name;
                        }
                    } else
                    {
                        driveName = drive.VolumeLabel;
                    }
                    // A value over 100 shows the localized status text instead of a percentage.
                    if (percentperc > 100) { percent = Exts.LangXML("Status_bar", "script2", "status_na", this); } else { percent = (percentperc).ToString("0") + "%"; }
                    // Drives that report zero for both total and free are left out of the list.
                    if (total > 0 || free > 0)
                    {
                        DriveData item = new DriveData()
                        {
                            DriveType = drive.DriveType.ToString(),
                            DriveLetter = letter,
                            DriveName = driveName,
                            DriveSize = total.ToString("0.##"),
                            DriveFree = free.ToString("0.##"),
                            PercentFree = percent
                        };
                        item.TryGetAutorunName();
                        driveItems.Add(item);
                    }
                }
                catch { } // Some readiness Error
            }

            // Add Some MagicBox
            AddComputerEntry();
            AddSpecialFolders();
            drivePresenter.LoadDrives(driveItems);
            // Runs after drivePresenter.LoadDrives has been given the list, so the button is
            // appended only after that load.
            AddCurrentFolderButton();
            Tabs.ResetList(driveItems);
        }
        private void AddCurrentFolderButton()
        {
            // The same AddCurrentButton instance is appended on every refresh, because driveItems
            // is cleared first.
            AddCurrentButton.ButtonType = @"fulllist";
            AddCurrentButton.DriveType = @"bitmap";
            driveItems.Add(AddCurrentButton);
        } // Add Drive Choice Button
        private void AddComputerEntry()
        {
            // SelectDriveForPath finds this entry by its "filesystem" FolderName and highlights it
            // for network paths and for the "comp" view.
            SpecialDrive sysplaceholder = new SpecialDrive();
            sysplaceholder.FolderName = "filesystem";
            sysplaceholder.FolderPath = "comp";
            sysplaceholder.IsPermanent = true;
            sysplaceholder.DriveType = "comp";
            driveItems.Add(sysplaceholder);
        } // Add Computer MagicBox
        private void AddSpecialFolders()
        {
            // The start menu, desktop and user profile entries are always added. The cloud and
            // to-do entries are added only when their setting is not an empty string.
            SpecialDrive startMenu = new SpecialDrive();
            startMenu.FolderName = Exts.LangXML("MenuCategory", "script2", "special_folders", this);
            // No trailing backslash, so SelectDriveForPath matches the folder itself exactly and
            // its subfolders by the backslash after this path.
            startMenu.FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu);
            startMenu.IsPermanent = true;
            startMenu.DriveType = "meta";
            driveItems.Add(startMenu);
            // 
            SpecialDrive desktop = new SpecialDrive();
            desktop.FolderName = Exts.LangXML("MenuCategory", "script2", "special_desktop", this);
            desktop.FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            desktop.IsPermanent = true;
            desktop.DriveType = "meta";
            driveItems.Add(desktop);
            // 
            SpecialDrive userProfile = new SpecialDrive();
            userProfile.FolderName = Exts.LangXML("MenuCategory", "script2", "special_userprofile", this);
            userProfile.FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            userProfile.IsPermanent = true;
            userProfile.DriveType = "meta";
            driveItems.Add(userProfile);
            // 
            SpecialDrive dropbox = new SpecialDrive();
            dropbox.FolderName = Exts.LangXML("MenuCategory", "script2", "special_dropbox", this);
            var dropdir = Settings.Default.LocationDropbox;
            // An empty Dropbox setting drops this entry. The same rule applies to the OneDrive,
            // Google Drive, Box and to-do entries below.
            if (dropdir != "")
            {
                dropbox.FolderPath = dropdir;
                dropbox.IsPermanent = true;
                dropbox.DriveType = "meta";
                driveItems.Add(dropbox);
            }
            // 
            SpecialDrive onelink = new SpecialDrive();
            onelink.FolderName = Exts.LangXML("MenuCategory", "script2", "special_onedrive", this);
            var oneldir = Settings.Default.LocationOneDrive;
            if (oneldir != "")
            {
                onelink.FolderPath = oneldir;
                onelink.IsPermanent = true;
                onelink.DriveType = "meta";
                driveItems.Add(onelink);
            }
            // 
            SpecialDrive gdlink = new SpecialDrive();
            gdlink.FolderName = Exts.LangXML("MenuCategory", "script2", "special_gdrive", this);
            var gldir = Settings.Default.LocationGoogleDrive;
            if (gldir != "")
            {
                gdlink.FolderPath = gldir;
                gdlink.IsPermanent = true;
                gdlink.DriveType = "meta";
                driveItems.Add(gdlink);
            }
            // 
            SpecialDrive bolink = new SpecialDrive();
            bolink.FolderName = Exts.LangXML("MenuCategory", "script2", "special_boxdrive", this);
            var boldir = Settings.Default.LocationBoxDrive;
            if (boldir != "")
            {
                bolink.FolderPath = boldir;
                bolink.IsPermanent = true;
                bolink.DriveType = "meta";
                driveItems.Add(bolink);
            }
            SpecialDrive todlink = new SpecialDrive();
            todlink.FolderName = Exts.LangXML("MenuCategory", "script2", "special_todo", this);
            var tododir = Settings.Default.LocationToDo;
            if (tododir != "")
            {
                todlink.FolderPath = tododir;
                todlink.IsPermanent = true;
                todlink.DriveType = "meta";
                driveItems.Add(todlink);
            }
        } // Add Links
        private void RemoveSpecialDrive(object sender, RoutedEventArgs e)
        {
            // Marking the click handled keeps the routed event from bubbling up to handlers on the
            // drive item that contains the button.
            e.Handled = true;
            System.Windows.Controls.Button button = (System.Windows.Controls.Button)sender;
            // The button's Tag carries the pinned entry to remove. The reduced list is then saved
            // through drivePresenter.
            SpecialDrive tag = (SpecialDrive)button.Tag;
            driveItems.Remove(tag);
            drivePresenter.SaveDrives(driveItems);
        } //Remove Pin
        /// <summary>
        /// Pins the current folder; the caller then rebuilds the drive list from the saved pins.
        /// </summary>
        private void AddSpecialDrive()
        {
            DriveListActions.NewQuickAccessPin(driveItems);
        } //Add Pin
        /// <summary>
        /// Highlights the drive entry that best fits the path and returns that entry's FolderPath,
        /// or null when only a drive letter, the computer entry or nothing matched. When
        /// folderListBoxes is empty it does nothing and returns null. An empty path means the first
        /// column's path.
        /// </summary>
        private string SelectDriveForPath(string path = "")
        {
            string selectedPath = null;
            bool found = false;
            if (folderListBoxes.Count() > 0)
            {
                if (path == "")
                {
                    path = folderListBoxes[0].mPath;
                }
                System.Windows.Controls.ItemCollection items = Drives.Items;
                bool selectFirst = true;
                List<SpecialDrive> matches = new List<SpecialDrive>();

                // Exact folder match
                foreach (object item in items)
                {
                    if (item.GetType() == typeof(SpecialDrive))
                    {
                        SpecialDrive special = (SpecialDrive)item;
                        // Tab entries are skipped. The loop stops at the first entry whose
                        // FolderPath equals the path exactly.
                        if (!special.IsTab && special.FolderPath == path)
                        {
                            matches.Add(special);
                            found = true;
                            selectFirst = false;
                            break;
                        }
                    }
                }

                // Parent folder match
                if (!found)
                {
                    foreach (object item in items)
                    {
                        if (item.GetType() == typeof(SpecialDrive))
                        {
                            SpecialDrive special = (SpecialDrive)item;
                            // An entry counts as a parent only if a backslash follows its
                            // FolderPath in the path. With "C:\Data\Work", the path
                            // "C:\Data\Work\Docs" has a backslash at index 12 and matches, while
                            // "C:\Data\Workshop" has 's' there and is rejected.
                            if (!special.IsTab && path.Contains(special.FolderPath))
                            {
                                if (path.Length <= special.FolderPath.Length || path.Substring(special.FolderPath.Length, 1) == @"\")
                                {
                                    matches.Add(special);
                                    found = true;
                                    selectFirst = false;
                                }
                            }
                        }
                    }
                }

                if (found)
                {
                    // The longest FolderPath wins, so a nested pin beats its parent. For
                    // "C:\Data\Work\Docs", the pins "C:\Data" and "C:\Data\Work" both match, and
                    // "C:\Data\Work" is selected. On a tie the earliest entry is kept.
                    SpecialDrive best = matches[0];
                    foreach (SpecialDrive special in matches)
                    {
                        if (special.FolderPath.Length > best.FolderPath.Length)
                        {
                            best = special;
                        }
                    }
                    Drives.SelectedItem = best;
                    selectedPath = best.FolderPath;
                }

                if (!found)
                {
                    // Network path or computer view
                    if (path.Length > 0)
                    {
                        // A path starting with a backslash, or the "comp" view, selects the
                        // computer entry and returns null without trying drive letters.
                        if (path.Substring(0, 1) == @"\" || path == "comp")
                        {
                            foreach (object item in Drives.Items)
                            {
                                if (item.GetType() == typeof(SpecialDrive))
                                {
                                    SpecialDrive special = (SpecialDrive)item;
                                    if (special.FolderName == "filesystem")
                                    {
                                        Drives.SelectedItem = special;
                                        break;
                                    }
                                }
                            }
                            return null;
                        }
                    }

                    // Drive letter match
                    string[] parts = path.Split(new char[] { System.IO.Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                    // A path made only of separators has no segments, so nothing is selected and
                    // null is returned.
                    if (parts.Length < 1)
                    {
                        return null;
                    }
                    // The first segment, such as "d:" from "D:\Games", is compared by its first
                    // character with each DriveLetter. There is no break, so the last matching
                    // drive wins.
                    string root = parts[0].ToString().ToLower();
                    foreach (object item in items)
                    {
                        if (item.GetType() == typeof(DriveData))
                        {
                            DriveData drive = (DriveData)item;
                            if (drive.DriveLetter.ToLower() == root.Substring(0, 1).ToLower())
                            {
                                Drives.SelectedItem = item;
                                selectFirst = false;
                            }
                        }
                    }
                }

                // Only when nothing matched at all is the first entry in Drives selected.
                if (selectFirst)
                {
                    Drives.SelectedIndex = 0;
                }
            }
            return selectedPath;
        }
        #endregion

        #region Front page GRID

        private void OnColumnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Fixes the column's MaxWidth at its current ActualWidth. A no-op is then queued at
            // Render priority, and isResizing is cleared before the layout is recalculated.
            ColumnFiles.MaxWidth = ColumnFiles.ActualWidth;
            holdergrid.Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(DoNothing));
            isResizing = false;
            UpdateColumnLayout(0);
        }

        #endregion

        #region Super Buttons Control

        private void ClearButtonStates()
        {
        }
        private void HideFileOperationButtons()
        {
            // Collapses the seven file buttons. BtnNewFolder and BtnComputerLogin are handled
            // separately by the caller.
            BtnRename.Visibility = Visibility.Collapsed;
            BtnDelete.Visibility = Visibility.Collapsed;
            BtnCopyTo.Visibility = Visibility.Collapsed;
            BtnMoveTo.Visibility = Visibility.Collapsed;
            BtnDuplicate.Visibility = Visibility.Collapsed;
            BtnPreview.Visibility = Visibility.Collapsed;
            BtnFileProcessor.Visibility = Visibility.Collapsed;
        }
        private void UpdateButtonVisibility()
        {

            int FileSelection = Files1.SelectedItems.Count;
            int TileSelection = 0;
            // Only the last column's selection counts as the tile selection.
            if (folderListBoxes.Count > 0) { TileSelection = folderListBoxes[folderListBoxes.Count - 1].SelectedItems.Count; }
            ClearButtonStates();
            HideFileOperationButtons();

            BtnNewFolder.Visibility = Visibility.Collapsed;
            BtnComputerLogin.Visibility = Visibility.Collapsed;

            // A last column holding a computer's shares shows only the login button; any panel
            // other than the file system shows no file buttons at all.
            if (folderListBoxes.Count > 0 && folderListBoxes[folderListBoxes.Count - 1].PanelContains == "networkshares")
            {
                BtnComputerLogin.Visibility = Visibility.Visible;
                return;
            }
            else if (folderListBoxes.Count > 0 && folderListBoxes[folderListBoxes.Count - 1].PanelContains != "filesystem") { return; }

            //Sort only inside Files and not Drives
            BtnNewFolder.Visibility = Visibility.Visible;

            // Delete, copy and move appear for any selection, whether it is in Files1, in the last
            // column, or in both.
            if (FileSelection > 0 || TileSelection > 0)
            {
                BtnDelete.Visibility = Visibility.Visible;
                BtnCopyTo.Visibility = Visibility.Visible;
                BtnMoveTo.Visibility = Visibility.Visible;
            }

            // The file processor appears only when the selection is entirely in Files1. Rename,
            // duplicate and preview need exactly one file, and preview also needs that file's
            // thumbnail to be visible. A lone tile selection shows only rename.
            if (FileSelection > 0 && TileSelection == 0)
            {
                BtnFileProcessor.Visibility = Visibility.Visible;
                if (FileSelection == 1)
                {
                    BtnRename.Visibility = Visibility.Visible;
                    BtnDuplicate.Visibility = Visibility.Visible;
                    var itemin = Files1.SelectedItem as FileData;
                    if (itemin.ThumbnailVisible == Visibility.Visible) { BtnPreview.Visibility = Visibility.Visible; }
                }
            }
            else if (FileSelection == 0 && TileSelection > 0)
            {
                if (TileSelection == 1)
                {
                    BtnRename.Visibility = Visibility.Visible;
                }
            }
        } //Manage Button Visualizations

        private void RenameSelectedFiles(object sender, EventArgs e)
        {
            // Only selected files whose FileType is "png" are renamed. Each target is FileName
            // plus "_decoder" with no extension, placed in the last column's folder.
            for (int i = 0; i < Files1.SelectedItems.Count; i++)
            {
                FileData dataitem = (FileData)Files1.SelectedItems[i];
                if (dataitem.FileType == "png")
                {
                    string oldPath = Path.Combine(folderListBoxes[folderListBoxes.Count() - 1].mPath, dataitem.FileName + "." + dataitem.FileType);
                    string newPath = Path.Combine(folderListBoxes[folderListBoxes.Count() - 1].mPath, dataitem.FileName + "_decoder");
                    Rename(oldPath, newPath);
                }
            }
        }

        /// <summary>
        /// Window hook that always returns IntPtr.Zero. handled is set only in the focus branch, so
        /// shell notifications stay unhandled for other hooks.
        /// </summary>
        private IntPtr HandleWindowMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            NotifyInfos myNotify;
            switch (msg)
            {
                // Application focus request
                case 786:
                    // Toggles visibility: an active window is minimised, a minimised inactive one
                    // is restored to Normal, and any other inactive window is activated.
                    bool isActivated = thiswindow.IsActive;

                    if (isActivated)
                    {
                        thiswindow.WindowState = WindowState.Minimized;
                    }
                    else
                    {
                        if (WindowState == WindowState.Minimized)
                        {
                            WindowState = WindowState.Normal;
                        }
                        else
                        {
                            thiswindow.Activate();
                        }
                    }
                    handled = true;
                    break;
                
                
                // Shell change notification
                case 1025:

                    try
                    {
                        // The most recent entry in NotificationsReceived is read after a
                        // successful receipt. Only media insertion or removal triggers a drive
                        // rebuild, and any exception is swallowed so the hook still returns.
                        if (shellNotifications.NotificationReceipt(wParam, lParam))
                        {
                            myNotify = (NotifyInfos)shellNotifications.NotificationsReceived[shellNotifications.NotificationsReceived.Count - 1];
                            if (myNotify.Notification == ShellNotifications.SHCNE.SHCNE_MEDIAINSERTED || myNotify.Notification == ShellNotifications.SHCNE.SHCNE_MEDIAREMOVED)
                            {
                                RefreshDrives();
                            }

                        }

                    }
                    catch
                    {

                    }
                    break;
            }

            return IntPtr.Zero;
        }
        #endregion

        private void UnregisterHotKeyOnClose(object sender, EventArgs e)
        {
            // An id of 0 means no hotkey was registered. Otherwise the hotkey is released by its
            // id on hwndSource's handle.
            if (registeredHotKeyId != 0)
            {
                HotKeyApi.UnregisterHotKey(hwndSource.Handle, registeredHotKeyId);
            }
        }

    }
}
