/*
 * Reports the progress of the batch copy worker and the delete worker on progress bars, labels and
 * the taskbar, and drives column-style folder browsing in the panels held in folderListBoxes,
 * whose last entry is the active column. Clicking a folder, share or computer in a panel locates
 * that panel by the number in its Tag. Depending on the panel's position, the code adds, reuses or
 * collapses the panels to its right, lists the subfolders or shares there, and loads the files of
 * the chosen folder. Settings.Default.DoubleClickToOpenFolder decides whether the button release
 * or the double click opens an item, and a middle click opens the item's path as a new tab. Small
 * helpers report hit testing, the expanded state of the selected tab and the usable content width
 * for layout.
 */
namespace OneCommander
{
    using Alphaleonis.Win32.Filesystem;
    using Microsoft.VisualBasic.FileIO;
    using Microsoft.Win32;
    using System;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Xml.Serialization;

    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// e.UserState must be a CopyProgressReport, or the cast throws. PBar takes the overall
        /// percentage and PBarSingle the percentage of the current item. A percentage outside
        /// 0..100 still goes to both bars and the taskbar, but the label shows "?" instead of a
        /// number.
        /// </summary>
        private void BatchProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CopyProgressReport da = (CopyProgressReport)e.UserState;

            this.PBarSingle.Value = da.PercentSingle;
            this.PBar.Value = e.ProgressPercentage;
            if (e.ProgressPercentage > 100)
            {
                this.PBarLBL.Text = "?";
            }
            else if (e.ProgressPercentage < 0)
            {
                this.PBarLBL.Text = "?";
            }
            else
            {
                // The "##0" format drops leading zeros but keeps one digit, so 7 gives "7%" and 0
                // gives "0%".
                this.PBarLBL.Text = e.ProgressPercentage.ToString("##0") + "%";
            }
            // The taskbar expects a fraction, so 45 becomes 0.45. The cast to double comes first,
            // because integer division would turn every value below 100 into 0.
            TaskbarItemInfo.ProgressValue = (double)e.ProgressPercentage / 100;
            // Rate, ETA and the speed graph are only refreshed while a positive rate is reported.
            // Otherwise the previous texts stay as they were.
            if (da.TransferRate > 0.0)
            {
                this.BatchTransferRate.Text = da.TransferRate.ToString("##0");
                // ETA above 60 is shown as ETA / 60 and ETA % 60 joined by a colon, with no zero
                // padding. For an integer ETA of 125 this gives "2:5 min".
                if (da.ETA > 60)
                {
                    this.BatchETA.Text = (da.ETA / 60).ToString() + ":" + (da.ETA % 60).ToString() + " min";
                }
                else
                {
                    this.BatchETA.Text = da.ETA + " min";
                }
                DrawSpeedGraph();
            }
            cListEntry ci;
            if (this.lstBatchWorker.ItemsSource != null)
            {
                // Follow mode keeps the list scrolled to the item being processed. batchCurrent is
                // only updated while following is on.
                if (BatchToggleFollow.IsChecked.Value == true)
                {
                    ci = da.CurrentItem;
                    if (ci != null)
                    {
                        // UpdateLayout forces the scroll to take effect now rather than at the
                        // next layout pass.
                        this.lstBatchWorker.ScrollIntoView(ci);
                        this.lstBatchWorker.UpdateLayout();
                    }
                    batchCurrent = da.Current;
                }
            }

            // The taskbar switches to the error state as soon as a report counts any error. It
            // goes back to Normal only if a later report shows zero.
            if (da.Errors > 0)
            {
                TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
            }
            else
            {
                TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Normal;
            }
        }

        /// <summary>
        /// Reads the final error count from BatchWorker and formats it into the errBatchFinished
        /// resource string. TwoMessages receives whether that count is zero.
        /// </summary>
        private void BatchCompleted(object sender, EventArgs e)
        {
            int totalErrors = BatchWorker.GetTotalErrors();
            string title = (string)System.Windows.Application.Current.FindResource("errCatBatchFinished");
            string text = string.Format((string)System.Windows.Application.Current.FindResource("errBatchFinished"), totalErrors);
            this.TwoMessages(totalErrors == 0, title, text);

            // With no errors the taskbar progress is cleared entirely; with errors it stays in the
            // error state after the batch ends.
            if (totalErrors == 0)
            {
                TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.None;
            }
            else
            {
                TaskbarItemInfo.ProgressState = System.Windows.Shell.TaskbarItemProgressState.Error;
            }
            // Rate and ETA are reset to "?" so values from the finished batch are not left on
            // screen.
            this.BatchTransferRate.Text = "?";
            this.BatchETA.Text = "?";
        }

        private void FileProgressChanged(object sender, FileProgressEventArgs e)
        {
            // This writes to the same PBarLBL as BatchProgressChanged, so whichever event fires
            // last decides what the label shows.
            this.PBarLBL.Text = e.percentage.ToString() + "% single file";
        }

        /// <summary>
        /// e.UserState must be an int array with at least three entries. Entry 0 goes to lblDelete
        /// and entry 2 is the running error count; entry 1 is not read here.
        /// </summary>
        private void DeleteProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            //Check UserState value
            int[] ss = (int[])e.UserState;

            //Single file progress
            int SingleFileProgress = ss[0];

            //Current file
            lblDelete.Text = SingleFileProgress.ToString();
            lblDeleteErrors.Text = ss[2].ToString();
        }

        private void DeleteCompleted(object sender, EventArgs e)
        {
            // The final count from DelWorker replaces whatever error count the last progress
            // report showed.
            int err = DelWorker.GetTotalErrors();
            lblDeleteErrors.Text = err.ToString();
            string title = (string)System.Windows.Application.Current.FindResource("errCatDeleteFinished");
            string txt = string.Format((string)System.Windows.Application.Current.FindResource("errDeleteFinished"), err);
            this.TwoMessages(err == 0, title, txt);
        }

        /// <summary>
        /// Del: the selected files and folders are queued on the delete worker to go to the recycle
        /// bin.
        /// </summary>
        private void RecycleSelected()
        {
            // The items are queued before Run is called, so the run picks them up.
            DelWorker.AddFiles(GetSelectedFilesFolders(""), false);
            DelWorker.Run();
        }

        /// <summary>
        /// Shift+Del: as RecycleSelected, but the items are deleted for good.
        /// </summary>
        private void DeleteSelectedPermanently()
        {
            DelWorker.AddFiles(GetSelectedFilesFolders(""), true);
            DelWorker.Run();
        }

        /// <summary>
        /// Clears the file view filter and the filter of the last folder panel, and hides the
        /// filter bar. folderListBoxes must not be empty, or index Count - 1 is out of range.
        /// </summary>
        private void ClearFolderFilter()
        {
            lblFilter.Text = "";
            FileView.Filter = null;
            folderListBoxes[folderListBoxes.Count - 1].FilterClear();
            StackFilter.Visibility = Visibility.Collapsed;
        }


        private void OnFolderSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every selection change in a folder panel re-evaluates which buttons are shown.
            UpdateButtonVisibility();
        }

        /// <summary>
        /// Takes the folder name from a FolderData or ShareData item and joins it to the panel's
        /// mPath. It stops if the result equals the current path or does not exist. Otherwise it
        /// fills the next panel with the subfolders and loads the folder's files. Example with
        /// panels 0 = C:\, 1 = C:\Users, 2 = C:\Users\Me: clicking Windows in panel 0 takes the
        /// last branch, collapses panel 2 and relists panel 1 with C:\Windows.
        /// </summary>
        private bool NavigateToFolderItem(int PanelIndex, ListBoxItem li)
        {
            // Returns true if navigated into a subfolder, false if current folder selected or an error occured

            if (li == null) return false;

            FolderData fx;
            ShareData sx;
            string fi = "";

            string fName = "";
            string filteredPath = "";
            bool isShare = false;

            // PanelIndex comes from a panel's Tag, so an index with no matching panel is rejected
            // before any list access.
            if (PanelIndex < 0 || PanelIndex > folderListBoxes.Count() - 1)
            {
                return false;
            }


            filteredPath = folderListBoxes[PanelIndex].mPath;
            // GetType() is compared exactly, so subclasses of FolderData or ShareData fall into
            // the final else branch. li.Content must not be null here, or GetType throws.
            if (li.Content.GetType() == typeof(FolderData))
            {
                fx = (FolderData)li.Content;
                if (fx == null) return false;
                fName = fx.FolderName;
            }
            else if (li.Content.GetType() == typeof(ShareData))
            {
                sx = (ShareData)li.Content;
                if (sx == null) return false;
                fName = sx.FolderName;
                isShare = true;
            }
            else
            {
                return false;
            }
            // The name is stored on the panel before the path checks, so it is kept even when
            // navigation then fails.
            folderListBoxes[PanelIndex].SelectedFolder = fName;
            if (String.IsNullOrWhiteSpace(filteredPath) || String.IsNullOrWhiteSpace(fName))
            {
                TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource("errEnterPath"));
                return false;
            }

            fi = Alphaleonis.Win32.Filesystem.Path.Combine(filteredPath, fName);
            if (fi == OneCommander.Properties.Settings.Default.CurrentPath)
            {
                return false;
            }

            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(fi))
            {
                if (isShare)
                {
                    TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource("errNoSharePath"));
                }
                else
                {
                    TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource("errNoFolderPath"));
                }
                return false;
            }
            li.IsSelected = true;

            // Records the full path against this panel index through FilePathHolder.SetLevel.
            new FilePathHolder { FullPath = fi }.SetLevel(PanelIndex);

            // When the click is in the last panel, AddListBox appends a new panel, so PanelIndex +
            // 1 exists before it is listed.
            if (PanelIndex == folderListBoxes.Count - 1)
            {
                // Last panel
                AddListBox(true);
                folderListBoxes[PanelIndex + 1].ListSubfolders(fi, "");
                this.isResizing = false;

                // The selected item is saved before FilterClear changes the panel's items, and the
                // panel then scrolls back to it.
                object lc = folderListBoxes[PanelIndex].SelectedItem;
                folderListBoxes[PanelIndex].FilterClear();
                if (lc != null)
                {
                    folderListBoxes[PanelIndex].ScrollIntoView(lc);
                }
            }
            else if (PanelIndex == folderListBoxes.Count - 2)
            {
                // 2nd last panel
                folderListBoxes[PanelIndex + 1].SelectedFolder = null;
                folderListBoxes[PanelIndex + 1].ListSubfolders(fi, "");
            }
            else
            {
                // For panels further left, PrepareFolderPanel collapses everything past PanelIndex
                // + 1 and relists that panel.
                PrepareFolderPanel(PanelIndex + 1, fi, false);
            }

            // File loading starts after the panels are set up, for the same combined path fi.
            LoadFolderAsync(fi, "", null, false);

            // These buttons become visible only after a successful navigation, since every failure
            // path has already returned false.
            BtnNewFolder.Visibility = Visibility.Visible;
            BtnFolderUp.Visibility = Visibility.Visible;
            btnCMDHere.Visibility = Visibility.Visible;
            return true;
        }

        private void UpdateCurrentPath(string s)
        {
            // The old file list is cleared before the new path is set, so no stale files remain
            // under the new path.
            ClearFileCollection();
            SetCurrentPath(s);
        }
        /// <summary>
        /// li.Content must be a ComputerData, or the cast throws. The next panel is chosen with the
        /// same three cases as in NavigateToFolderItem, but it lists the computer's shares instead
        /// of subfolders. LoginPrompt is reset only on reused panels. No files are loaded; the
        /// current path becomes the UNC root \\name, e.g. \\SERVER1.
        /// </summary>
        private void OpenComputer(int PanelIndex, ListBoxItem li)
        {
            ComputerData cx = (ComputerData)li.Content;
            li.IsSelected = true;
            if (PanelIndex == folderListBoxes.Count - 1)
            {
                AddListBox(true);
                folderListBoxes[PanelIndex + 1].ListShares(cx.ComputerName);
                this.isResizing = false;
                AnimateResize(false);
            }
            else if (PanelIndex == folderListBoxes.Count - 2)
            {
                // 2nd last panel
                folderListBoxes[PanelIndex + 1].SelectedFolder = null;
                folderListBoxes[PanelIndex + 1].LoginPrompt = false;
                folderListBoxes[PanelIndex + 1].ListShares(cx.ComputerName);
            }
            else
            {
                // An empty path makes PrepareFolderPanel only collapse later panels and mark this
                // one current; ListShares then fills it.
                PrepareFolderPanel(PanelIndex + 1, "", false);
                AnimateResize(false);
                folderListBoxes[PanelIndex + 1].LoginPrompt = false;
                folderListBoxes[PanelIndex + 1].ListShares(cx.ComputerName);
            }
            UpdateCurrentPath(@"\\" + cx.ComputerName);
        }

        private void ShowComputerLogin()
        {
            BtnComputerLogin.Visibility = Visibility.Visible;
        }

        #region Clicks

        /// <summary>
        /// A middle press on a folder, share, drive, special drive or path item adds a tab for its
        /// path; holding either Ctrl key does nothing. The tab's second argument is the tab count
        /// before adding, as text, so with 3 tabs the new one gets "3". When NewTabCurrent is set,
        /// the tab is selected only if its container already exists. ContainerFromItem returns null
        /// for a container that has not been generated yet, and the tab then stays unselected.
        /// </summary>
        public void Middle_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Returning early on Button content leaves the event unhandled, so the button still
            // receives the press.
            if (e.ChangedButton == MouseButton.Middle && e.ButtonState == MouseButtonState.Pressed)
            {
                ListBoxItem li = ItemsControl.ContainerFromElement((sender as ListBox), e.OriginalSource as DependencyObject) as ListBoxItem;
                if (li != null)
                {
                    var obj = li.Content;
                    if (obj is Button)
                    {
                        e.Handled = false;
                        return;
                    }
                    else if (obj is FolderData)
                    {
                        if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
                        {
                            if (Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                return;
                            }
                            FolderData fx = (FolderData)li.Content;
                            TabData t2 = new TabData(fx.FullPath, Tabs.GetTabList().Count().ToString());
                            Tabs.GetTabList().Add(t2);
                            ShowNeutralMessage((string)System.Windows.Application.Current.FindResource("msgOpenedNewTab"), false);
                            if (OneCommander.Properties.Settings.Default.NewTabCurrent == true)
                            {
                                ListBoxItem selectedTab = (ListBoxItem)TabList2.ItemContainerGenerator.ContainerFromItem(t2);
                                if (selectedTab != null)
                                {
                                    selectedTab.IsSelected = true;
                                    return;
                                }
                            }
                        }
                    }
                    else if (obj is ShareData)
                    {
                        if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
                        {
                            if (Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                return;
                            }
                            ShareData sx = (ShareData)li.Content;
                            TabData t2 = new TabData(sx.FolderFullPath, Tabs.GetTabList().Count().ToString());
                            Tabs.GetTabList().Add(t2);
                            ShowNeutralMessage((string)System.Windows.Application.Current.FindResource("msgOpenedNewTab"), false);
                            if (OneCommander.Properties.Settings.Default.NewTabCurrent == true)
                            {
                                ListBoxItem selectedTab = (ListBoxItem)TabList2.ItemContainerGenerator.ContainerFromItem(t2);
                                if (selectedTab != null)
                                {
                                    selectedTab.IsSelected = true;
                                    return;
                                }
                            }
                        }
                    }
                    else if (obj is DriveData)
                    {
                        if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
                        {
                            if (Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                return;
                            }
                            DriveData dx = (DriveData)li.Content;
                            // A drive path is built from the letter, so "D" becomes "D:\".
                            TabData t2 = new TabData(dx.DriveLetter + @":\", Tabs.GetTabList().Count().ToString());
                            Tabs.GetTabList().Add(t2);
                            ShowNeutralMessage((string)System.Windows.Application.Current.FindResource("msgOpenedNewTab"), false);
                            if (OneCommander.Properties.Settings.Default.NewTabCurrent == true)
                            {
                                ListBoxItem selectedTab = (ListBoxItem)TabList2.ItemContainerGenerator.ContainerFromItem(t2);
                                if (selectedTab != null)
                                {
                                    selectedTab.IsSelected = true;
                                    return;
                                }
                            }
                        }
                    }
                    else if (obj is SpecialDrive)
                    {
                        if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
                        {
                            if (Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                return;
                            }
                            SpecialDrive sx = (SpecialDrive)li.Content;
                            TabData t2 = new TabData(sx.FolderPath, Tabs.GetTabList().Count().ToString());
                            Tabs.GetTabList().Add(t2);
                            ShowNeutralMessage((string)System.Windows.Application.Current.FindResource("msgOpenedNewTab"), false);
                            if (OneCommander.Properties.Settings.Default.NewTabCurrent == true)
                            {
                                ListBoxItem selectedTab = (ListBoxItem)TabList2.ItemContainerGenerator.ContainerFromItem(t2);
                                if (selectedTab != null)
                                {
                                    selectedTab.IsSelected = true;
                                    return;
                                }
                            }
                        }
                    }
                    else if (obj is PathData)
                    {
                        if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
                        {
                            if (Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                return;
                            }
                            PathData pd = (PathData)li.Content;
                            TabData td = new TabData(pd.FullPath, Tabs.GetTabList().Count().ToString());
                            Tabs.GetTabList().Add(td);
                            ShowNeutralMessage((string)System.Windows.Application.Current.FindResource("msgOpenedNewTab"), false);
                            if (OneCommander.Properties.Settings.Default.NewTabCurrent == true)
                            {
                                ListBoxItem selectedTab = (ListBoxItem)TabList2.ItemContainerGenerator.ContainerFromItem(td);
                                if (selectedTab != null)
                                {
                                    selectedTab.IsSelected = true;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// sender must be a ListBox whose Tag holds its panel index as text, or Convert.ToInt32
        /// throws. With Ctrl held, a folder or share opens only in a FolderListBox whose
        /// IsNotCurrent is true. Without Ctrl it always tries to open. A failed navigation marks
        /// the event handled so the click is not processed further. A computer item lists its
        /// shares instead.
        /// </summary>
        public void Folders_OpenItem(object sender, MouseButtonEventArgs e)
        {
            // Any open action first clears the tab selection.
            ClearTabSelection();
            ListBoxItem li = ItemsControl.ContainerFromElement(sender as ListBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (li != null)
            {
                var obj = li.Content;
                if (obj is Button)
                {
                    e.Handled = false;
                    return;
                }
                else if (obj is FolderData || obj is ShareData)
                {
                    if ((Keyboard.IsKeyDown(Key.LeftCtrl)) || (Keyboard.IsKeyDown(Key.RightCtrl)))
                    {
                        FolderListBox fl = sender as FolderListBox;
                        if (fl == null) return;

                        if (fl.IsNotCurrent == false)
                        {
                            return;
                        }
                        int s = Convert.ToInt32(((ListBox)sender).Tag.ToString());

                        bool b = NavigateToFolderItem(s, li);
                        if (!b)
                        {
                            e.Handled = true;
                            return;
                        }

                        li.IsSelected = true;
                        return;
                    }

                    int s2 = Convert.ToInt32(((ListBox)sender).Tag.ToString());
                    bool b2 = NavigateToFolderItem(s2, li);
                    if (!b2)
                    {
                        e.Handled = true;
                        return;
                    }

                    li.IsSelected = true;
                }
                else if (obj is ComputerData)
                {
                    int s = Convert.ToInt32(((ListBox)sender).Tag.ToString());
                    OpenComputer(s, li);
                }
            }
        }

        /// <summary>
        /// If the last panel has no selected item but still remembers a folder name, the code
        /// navigates back into that folder first and waits for it. If no item matches, IndexOf
        /// returns -1, ContainerFromIndex gives null, and NavigateToFolderItem returns false.
        /// </summary>
        private async void ActivateCommandPromptAsync()
        {
            var activePanel = folderListBoxes[folderListBoxes.Count - 1];
            if (activePanel.SelectedItem == null && activePanel.SelectedFolder != "")
            {
                int ix = activePanel.Items.IndexOf(activePanel.Items.OfType<FolderData>().FirstOrDefault(f => f.FolderName == activePanel.SelectedFolder));
                // The item container is looked up by the index of the remembered folder, captured
                // before the task starts. The task runs on the window's thread, as navigation
                // changes the panels.
                Task t = new Task(() => this.NavigateToFolderItem(folderListBoxes.Count - 1, activePanel.ItemContainerGenerator.ContainerFromIndex(ix) as ListBoxItem));
                t.Start(TaskScheduler.FromCurrentSynchronizationContext());
                await t;
            }
            // The last panel is looked up again after the await, so after a successful navigation
            // the command prompt opens in the newly added panel's path.
            ShellInteractions.ActivateFirstCmdInstance(folderListBoxes[folderListBoxes.Count - 1].mPath);
        }

        /// <summary>
        /// With double-click mode on, the release does nothing in any panel, and opening is left to
        /// FolderPanel_PreviewMouseDoubleClick. With it off, releasing the button opens the item.
        /// </summary>
        public void Folders_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            int s = Convert.ToInt32(((ListBox)sender).Tag.ToString());
            if (OneCommander.Properties.Settings.Default.DoubleClickToOpenFolder == true)
            {
                if (s == folderListBoxes.Count - 1)
                {
                    return;
                }
            }
            else
            {
                Folders_OpenItem(sender, e);
            }
        }

        /// <summary>
        /// Both branches do the same: in double-click mode a double click opens the item in any
        /// panel and is marked handled. In single-click mode this handler does nothing.
        /// </summary>
        public void FolderPanel_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            int s = Convert.ToInt32(((ListBox)sender).Tag.ToString());
            if (OneCommander.Properties.Settings.Default.DoubleClickToOpenFolder == true)
            {
                if (s == folderListBoxes.Count - 1)
                {
                    Folders_OpenItem(sender, e);
                    e.Handled = true;
                }
                else
                {
                    Folders_OpenItem(sender, e);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Each press clears the quick-copy selection. In the last panel, without Ctrl, the
        /// following presses are marked handled so the ListBox does not act on them: in
        /// double-click mode, a press on an already selected item; in single-click mode, a press
        /// more than 30 units right of the item's left edge. Presses on items in earlier panels are
        /// always marked handled.
        /// </summary>
        private void OnFolderMouseDown(object sender, MouseEventArgs e)
        {
            void deselect()
            {
                lstQuickCopy.SelectedItem = null;
            }
            deselect();
            ListBoxItem li = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (li != null)
            {
                object obj = li.Content;
                if (obj is Button)
                {
                    e.Handled = false;
                    return;
                }
                else if (obj is ShareData)
                {
                    int s = Convert.ToInt32(((ListBox)sender).Tag.ToString());
                    if (s == folderListBoxes.Count - 1)
                    {
                        if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
                        {
                            if (Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                return;
                            }
                            if (OneCommander.Properties.Settings.Default.DoubleClickToOpenFolder == true)
                            {
                                if (li.IsSelected)
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                            else
                            {
                                var mm = Mouse.GetPosition(li);
                                if (mm.X > 30)
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        e.Handled = true;
                    }
                }
                else if (obj is FolderData)
                {
                    // The position is taken relative to the window (null). It is stored with the
                    // item so a later drag can compare against it.
                    Point mousePos = e.GetPosition(null);

                    // Store the mouse position
                    dragStartPoint = mousePos;
                    lastClickedItem = li;

                    int s = Convert.ToInt32(((ListBox)sender).Tag.ToString());
                    if (s == folderListBoxes.Count - 1)
                    {
                        if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
                        {
                            if (Keyboard.IsKeyDown(Key.RightCtrl))
                            {
                                return;
                            }

                            if (OneCommander.Properties.Settings.Default.DoubleClickToOpenFolder == true)
                            {
                                if (li.IsSelected)
                                {
                                    e.Handled = true;
                                    return;
                                }
                                else
                                {
                                    // Selecting a different folder in double-click mode clears the
                                    // file selection.
                                    Files1.UnselectAll();
                                }
                            }
                            else
                            {
                                var mm = Mouse.GetPosition(li);
                                if (mm.X > 30)
                                {
                                    e.Handled = true;
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
            else
            {
                // A press on the empty scroll area, without Ctrl, clears the file, tab and
                // last-panel selections.
                if (e.OriginalSource is ScrollViewer)
                {
                    if (!(Keyboard.IsKeyDown(Key.LeftCtrl)))
                    {
                        if (Keyboard.IsKeyDown(Key.RightCtrl))
                        {
                            return;
                        }
                        Files1.UnselectAll();
                        ClearTabSelection();
                        folderListBoxes[folderListBoxes.Count - 1].UnselectAll();
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// e.Argument must be a string path. DoWork runs off the UI thread, so Invoke hands
        /// LoadFolderAsync to the dispatcher and blocks the worker until that call returns. Any
        /// asynchronous part of LoadFolderAsync keeps running after the worker finishes.
        /// </summary>
        private void RefreshPathInBackground(object sender, DoWorkEventArgs e)
        {
            string Path = (string)e.Argument;
            if (this.Dispatcher.CheckAccess())
            {
                LoadFolderAsync(Path, "", null, false);
            }
            else
            {
                this.Dispatcher.Invoke(() => LoadFolderAsync(Path, "", null, false));
            }
        }
        /// <summary>
        /// Lists a folder's files from a background worker, through RefreshPathInBackground.
        /// </summary>
        private void StartBackgroundLoad(string path)
        {
            // A new worker is created for each call, and no completion handler is attached.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += RefreshPathInBackground;
            worker.RunWorkerAsync(path);
        }

        /// <summary>
        /// Panels to the right of PanelIndex are collapsed by setting TargetWidth to 0; they stay
        /// in folderListBoxes. The panel itself is marked current. A different non-empty path
        /// relists it, the same path only clears its selection, and an empty path leaves its items
        /// as they are.
        /// </summary>
        private void PrepareFolderPanel(int PanelIndex, string fi, bool FirstPanel = false)
        {
            for (int i = PanelIndex + 1; i < folderListBoxes.Count; i++)
            {
                folderListBoxes[i].TargetWidth = 0;
            }
            folderListBoxes[PanelIndex].IsNotCurrent = false;
            if (fi != "")
            {
                if (folderListBoxes[PanelIndex].mPath != fi)
                {
                    folderListBoxes[PanelIndex].ListSubfolders(fi, "");
                    return;
                }
                else
                {
                    folderListBoxes[PanelIndex].UnselectAll();
                    return;
                }
            }

        }
        /// <summary>
        /// Always false with fewer than 2 columns. The hit test uses the mouse position relative to
        /// the last column, as VisualTreeHelper.HitTest expects.
        /// </summary>
        private bool IsMouseOverLastPanel()
        {
            if (folderListBoxes.Count >= 2)
            {
                // HitTest returns null when the mouse point falls outside the panel's rendered
                // content.
                HitTestResult htr = VisualTreeHelper.HitTest(folderListBoxes[folderListBoxes.Count - 1], Mouse.GetPosition(folderListBoxes[folderListBoxes.Count - 1]));
                if (htr != null)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// False when no tab is selected.
        /// </summary>
        private bool IsExpanded()
        {
            TabData td = (TabData)TabList2.SelectedItem;
            if (td != null)
            {
                if (td.IsExpanded == true)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Clamps the window width to at least 768. Above 1218, and with a docked right panel wider
        /// than 400, it subtracts 450. Examples: 600 gives 768, 1000 gives 1000, and 1300 with a
        /// 500-wide docked panel gives 850. Exactly 1218, or a docked panel exactly 400 wide,
        /// subtracts nothing.
        /// </summary>
        private double GetContentWidth()
        {
            double winWidth = this.WholeWindow.ActualWidth - 0;

            if (winWidth < 0)
            {
                winWidth = 0;
            }
            if (winWidth < 768)
            {
                winWidth = 768;
            }
            if (winWidth > 1218)
            {
                if (OneCommander.Properties.Settings.Default.RightPanelDocked == true)
                {
                    if (this.PanelRight.ActualWidth > 400)
                    {
                        winWidth -= 450;
                    }
                }
            }
            return winWidth;
        }

    }
}
