/*
 * Handles the main window's popups and side panels: the recent-folders, new-folder and to-do
 * popups, the batch worker panel, the sliding right panel and opening files from lists. Popups
 * shown with ShowAdornerPopup are closed here by setting IsOpen to false and then calling
 * HideAdornerPopup. The batch list is bound to BatchWorker._ListCollection while the panel is
 * open, and the binding is dropped when it collapses. Right-panel animations come from two factory
 * methods. Each swaps the expand and contract buttons at once and hands completion to a context
 * object's ExpandPanel or CollapsePanel handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Windows.Threading;
using Alphaleonis.Win32.Filesystem;
using ShellBrowser;
using System.Windows.Media.Effects;
using System.Timers;
using Cryptography.Utilities;
using Formatting;
using TextFiles;

namespace OneCommander
{
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private void CloseRecentFoldersPopup(object sender, RoutedEventArgs e)
        {
            // The popup is closed before its adorner is hidden, the same order used by every other
            // close path in this file.
            PopupRecentFolders.IsOpen = false;
            HideAdornerPopup();
            return;
        }

        /// <summary>
        /// A null mypath means the path typed into btnPopupRecentTextbox is used; otherwise the
        /// given path wins and the textbox is ignored.
        /// </summary>
        private void OpenPathFromRecentPopup(string mypath = null)
        {
            bool myReturn = false;
            if (mypath == null)
                myReturn = OpenPath(btnPopupRecentTextbox.Text);
            else
                myReturn = OpenPath(mypath);

            // The popup closes only when OpenPath reports success, so a bad path leaves the popup
            // open with the text still there to correct.
            if (myReturn)
            {
                AnimateResize(true, -1);
                PopupRecentFolders.IsOpen = false;
                HideAdornerPopup();
            }
        }

        private void OnRecentPathOkClick(object sender, RoutedEventArgs e)
        {
            OpenPathFromRecentPopup();
            return;
        }

        private void OnRecentPathKeyDown(object sender, KeyEventArgs e)
        {
            // Every key except Return passes through untouched.
            if (e.Key != Key.Return)
                return;
            OpenPathFromRecentPopup();
            return;
        }

        private void OnFolderListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;

            // The sender is cast directly, so this handler must only be attached to a ListBox.
            OpenSelectedRecentFolder((ListBox)sender);
        }

        #region "Batch worker"

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            // The button is identified by the Name of e.Source. An unknown name clears nothing but
            // still runs the render flush and taskbar check below.
            FrameworkElement fe = e.Source as FrameworkElement;
            switch (fe.Name)
            {
                case "btnBatchClrOK":
                    BatchWorker.ClearOKs();
                    break;
                case "btnBatchClrAll":
                    BatchWorker.ClearAll();
                    break;
                case "btnBatchClrSel":
                    // The selection is copied into a list first, so the clear does not enumerate
                    // SelectedItems while removing those same items from the collection.
                    IEnumerable<cListEntry> ItemsToClear = lstBatchWorker.SelectedItems.Cast<cListEntry>().ToList();
                    BatchWorker.ClearSelection(ItemsToClear);
                    break;
                case "btnClrAll":
                    _myList.ClearAll();
                    break;
                case "btnClrSel":
                    // Same snapshot rule as the batch selection, applied to the second list
                    // (_myList).
                    _myList.ClearSelection(MyList.SelectedItems.Cast<cListEntry>().ToList());
                    break;
            }
            // Invoking an empty delegate at Render priority makes the dispatcher process pending
            // work down to that priority, so the cleared lists are laid out before the count
            // check.
            PanelOnConflict.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate { }));
            // Once the batch collection is empty, the taskbar progress indicator is switched off;
            // with items left, it keeps its current state.
            if (BatchWorker._ListCollection.Count() == 0)
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
        }

        private void OnQuickCopyMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // SelectedItem is null when nothing is selected; the cast assumes every item in
            // lstQuickCopy is a PathData.
            var selectedItem = (PathData)lstQuickCopy.SelectedItem;
            if (selectedItem != null)
                OpenPath(selectedItem.FullPath);
        }

        private void OnQuickCopyKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;
            // Double-click only navigates to the quick-copy target, while Return copies the
            // pending files into it, passing BtnQuickCopyOK.Tag as the first argument.
            var selectedItem = (PathData)lstQuickCopy.SelectedItem;
            if (selectedItem != null)
            {
                CopyPendingFiles(BtnQuickCopyOK.Tag.ToString(), selectedItem.FullPath);
            }
            return;
        }

        private void OnQuickCopyClearClick(object sender, RoutedEventArgs e)
        {
            // Setting SelectedIndex to -1 deselects every item.
            lstQuickCopy.SelectedIndex = -1;
        }

        private void OnBatchSplitterDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            // Binding the list when a drag starts means a panel dragged open from its collapsed
            // state shows its items during the drag.
            if (lstBatchWorker.ItemsSource == null)
                lstBatchWorker.ItemsSource = BatchWorker._ListCollection;
        }

        private void OnBatchSplitterDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            UpdateBatchPanelLayout();
        }

        private void UpdateBatchPanelLayout()
        {
            // Both rows are flushed at Render priority so their ActualHeight values reflect the
            // splitter's final position, not the pre-drag layout.
            BatchPanelRow.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate { }));
            FirstRow.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate { }));
            double BatchHeight = BatchPanelRow.ActualHeight;
            double TabHeight = FirstRow.ActualHeight;

            // Batch row height is checked first. Batch 80 collapses whatever the tab height; batch
            // 300 with tabs 200 expands fully; batch 300 with tabs 400 keeps the dragged size and
            // saves 300 as SavedBatchPanelHeight.
            if (BatchHeight < 100)
                CollapseBatchPanel();
            else if (TabHeight < 250)
                ExpandBatchPanel();
            else
            {
                btnBatchPanelOpen.Visibility = Visibility.Collapsed;
                btnBatchPanelClose.Visibility = Visibility.Visible;
                SavedBatchPanelHeight = BatchHeight;
                if (lstBatchWorker.ItemsSource == null)
                    lstBatchWorker.ItemsSource = BatchWorker._ListCollection;
            }
        }

        void CollapseBatchPanel()
        {
            // A 28-pixel row leaves only the header strip. Clearing ItemsSource stops the hidden
            // list from tracking collection changes.
            BatchPanelRow.Height = new GridLength(28);
            btnBatchPanelOpen.Visibility = Visibility.Visible;
            btnBatchPanelClose.Visibility = Visibility.Collapsed;
            lstBatchWorker.ItemsSource = null;
        }

        void ExpandBatchPanel()
        {
            // The panel takes all of the window's height except 50 pixels.
            BatchPanelRow.Height = new GridLength(WholeWindow.ActualHeight - 50);
            btnBatchPanelOpen.Visibility = Visibility.Collapsed;
            btnBatchPanelClose.Visibility = Visibility.Visible;
            SavedBatchPanelHeight = BatchPanelRow.ActualHeight;
            if (lstBatchWorker.ItemsSource == null)
                lstBatchWorker.ItemsSource = BatchWorker._ListCollection;
        }

        private void btnBatchPanelOpenClose_Click(object sender, MouseButtonEventArgs e)
        {
            // The visible button tells the current state: the open button shows only while
            // collapsed.
            if (btnBatchPanelOpen.Visibility == Visibility.Visible)
                ExpandBatchPanel();
            else
                CollapseBatchPanel();

        }

        private void OpenFileItem(FileData lvi)
        {
            //Check if it is a Symbolic link. If so, read target and check if it is an existing folder. If so, open the target folder
            var proc = new Process();
            // Shortcuts are detected by extension, compared in lower case. Every other file is
            // launched directly in the else branch.
            if (lvi.FileType.ToLower() == "lnk")
            {
                string location = "";
                // The ShellLink is disposed as soon as TargetPath has been read.
                using (var shortcut = new ShellLink(lvi.FullPath))
                    location = shortcut.TargetPath;

                // A shortcut with an empty or whitespace target only produces a message; nothing
                // is started.
                if (string.IsNullOrWhiteSpace(location))
                {
                    TwoMessages(false, "", (string)Application.Current.FindResource("local_emptyLink"));
                    return;
                }

                // Counts characters of the target that are invalid in a path; a nonzero count
                // means the target cannot be used as a file-system path.
                int numberInvalid = Alphaleonis.Win32.Filesystem.Path.GetInvalidPathChars().Where(i => location.Contains(i)).Count();

                if (numberInvalid > 0)
                {
                    try
                    {
                        // Such shortcuts are not resolved here; the .lnk file itself is handed to
                        // Process.Start.
                        Process.Start(lvi.FullPath);
                    }
                    catch (Exception ex)
                    { TwoMessages(false, "", (string)Application.Current.FindResource("local_starting_file_error") + ex.Message.ToString()); }
                    return;
                }

                // A target that is an existing folder is opened in the browser instead of being
                // launched.
                if (Alphaleonis.Win32.Filesystem.Directory.Exists(location))
                    OpenPath(location);
                else
                {
                    try
                    {
                        ShowNeutralMessage((string)Application.Current.FindResource("local_starting_file"), false);

                        // The working directory is the folder holding the shortcut, not the folder
                        // of its target.
                        proc.StartInfo.WorkingDirectory = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(lvi.FullPath);
                        proc.StartInfo.FileName = lvi.FullPath;
                        // Start runs on a task so the UI thread does not wait while the process
                        // launches.
                        Task.Factory.StartNew(() => proc.Start());
                    }
                    catch (Exception)
                    { TwoMessages(false, "", (string)Application.Current.FindResource("local_starting_file_error")); }
                }
            }
            else
            {
                try
                {
                    // Only the exact lower-case extension "bat" gets the batch-file message; every
                    // other extension gets the generic starting message.
                    if (lvi.FileType == "bat")
                        ShowNeutralMessage((string)Application.Current.FindResource("local_executing_batch"), false);
                    else
                        ShowNeutralMessage((string)Application.Current.FindResource("local_starting_file"), false);

                    ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
                    // Working directory is the file's own folder, so relative paths used by the
                    // launched program or batch file resolve there.
                    startInfo.WorkingDirectory = Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(lvi.FullPath);
                    startInfo.FileName = lvi.FullPath;
                    Task.Factory.StartNew(() => Process.Start(startInfo));
                }
                catch (Exception ex)
                { TwoMessages(false, "", (string)Application.Current.FindResource("local_starting_file_error") + ex.Message.ToString()); }
            }
        }

        /// <summary>
        /// Opens a path as a double-clicked file is opened.
        /// </summary>
        private void OpenFile(string path)
        {
            OpenFileItem(new FileData(new FileInfo(path)));
        }

        private void OnFileListMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // ContainerFromElement walks from the clicked element up to its ListBoxItem; clicks on
            // empty space or the scrollbar return null and are ignored.
            var ph = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (ph == null)
                return;
            var myFile = ph.Content;
            // Items whose content is not a FileData are ignored.
            if ((myFile as FileData) == null)
                return;
            OpenFileItem((FileData)myFile);
        }

        #endregion "Batch worker"

        /// <summary>
        /// The contract button runs the collapse animation here; the expand and search buttons run
        /// the expand animation in OnExpandRightPanelClick.
        /// </summary>
        private void OnCollapseRightPanelClick(object sender, RoutedEventArgs e)
        {
            Duration duration = new Duration(TimeSpan.FromMilliseconds(300));
            Storyboard storyboard = CreateCollapsePanelAnimation(PanelRight, duration);
            storyboard.Begin();
        }

        private void OnExpandRightPanelClick(object sender, RoutedEventArgs e)
        {
            // Uses the same 300 ms duration as the collapse click.
            Duration duration = new Duration(TimeSpan.FromMilliseconds(300));
            Storyboard storyboard = CreateExpandPanelAnimation(PanelRight, duration);
            storyboard.Begin();
        }

        private void OnStartBatchClick(object sender, RoutedEventArgs e)
        {
            StartBatchAsync();
        }

        /// <summary>
        /// Ctrl+F and the start button: the queued copy and move jobs start.
        /// </summary>
        private void StartBatchAsync()
        {
            BatchWorker.Run();
        }

        private void ToggleRightPanel(Grid panel)
        {
            Duration duration = new Duration(TimeSpan.FromMilliseconds(300));
            Storyboard storyboard;
            // Any width under 280 counts as collapsed. A panel at 0 or 279 animates to 450, while
            // one at 450 animates to 0.
            if (panel.ActualWidth < 280)
                storyboard = CreateExpandPanelAnimation(panel, duration);
            else
                storyboard = CreateCollapsePanelAnimation(panel, duration);
            storyboard.Begin();
        }

        private Storyboard CreateExpandPanelAnimation(Grid panel, Duration duration)
        {
            // The context carries the panel and this window to the Completed handler, which runs
            // after the storyboard has finished.
            var context = new ExpandAnimationContext();
            context.TargetPanel = panel;
            context.owner = this;
            int targetWidth = 450;
            SineEase ease = new SineEase();
            ease.EasingMode = EasingMode.EaseInOut;
            Storyboard storyboard = new Storyboard();
            // Starting from ActualWidth lets a half-open panel continue from where it is, without
            // jumping.
            double startWidth = context.TargetPanel.ActualWidth;
            DoubleAnimation widthAnimation = new DoubleAnimation(startWidth, targetWidth, duration);
            widthAnimation.EasingFunction = ease;
            Storyboard.SetTarget(widthAnimation, context.TargetPanel);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(FrameworkElement.WidthProperty));
            storyboard.Children.Add(widthAnimation);
            ThicknessAnimation marginAnimation = new ThicknessAnimation();
            marginAnimation.Duration = duration;
            marginAnimation.FillBehavior = FillBehavior.HoldEnd;
            // Only From is set, so the margin animates from zero back to the panel's own Margin
            // value.
            marginAnimation.From = new Thickness(0, 0, 0, 0);
            Storyboard.SetTarget(marginAnimation, context.TargetPanel);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            storyboard.Children.Add(marginAnimation);
            // Buttons switch when the animation is built, before it runs, so the contract button
            // is already visible during the expansion.
            btnPanelRigthExpandSearch.Visibility = Visibility.Collapsed;
            btnPanelRightExpand.Visibility = Visibility.Collapsed;
            btnPanelRightContract.Visibility = Visibility.Visible;
            // With Stop, the storyboard releases all its animated values when it ends, the HoldEnd
            // children included. The width the panel keeps afterwards is therefore whatever
            // context.ExpandPanel sets.
            storyboard.FillBehavior = FillBehavior.Stop;
            storyboard.Completed += context.ExpandPanel;
            return storyboard;
        }

        private Storyboard CreateCollapsePanelAnimation(Grid panel, Duration duration)
        {
            var context = new CollapsePanelHandler();
            context.TargetPanel = panel;
            context.owner = this;
            int targetWidth = 0;
            SineEase ease = new SineEase();
            ease.EasingMode = EasingMode.EaseInOut;
            Storyboard storyboard = new Storyboard();
            double startWidth = context.TargetPanel.ActualWidth;
            DoubleAnimation widthAnimation = new DoubleAnimation(startWidth, targetWidth, duration);
            widthAnimation.EasingFunction = ease;
            Storyboard.SetTarget(widthAnimation, context.TargetPanel);
            Storyboard.SetTargetProperty(widthAnimation, new PropertyPath(FrameworkElement.WidthProperty));
            storyboard.Children.Add(widthAnimation);
            ThicknessAnimation marginAnimation = new ThicknessAnimation();
            marginAnimation.Duration = duration;
            marginAnimation.FillBehavior = FillBehavior.HoldEnd;
            // Only To is set, so the margin animates from its current value down to zero.
            marginAnimation.To = new Thickness(0, 0, 0, 0);
            Storyboard.SetTarget(marginAnimation, context.TargetPanel);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(FrameworkElement.MarginProperty));
            storyboard.Children.Add(marginAnimation);
            btnPanelRigthExpandSearch.Visibility = Visibility.Visible;
            btnPanelRightExpand.Visibility = Visibility.Visible;
            btnPanelRightContract.Visibility = Visibility.Collapsed;
            storyboard.FillBehavior = FillBehavior.Stop;
            // As with expansion, the storyboard's values are released when it ends, and the
            // lasting state depends on context.CollapsePanel.
            storyboard.Completed += context.CollapsePanel;
            return storyboard;
        }

        private void OnClearFilterClick(object sender, RoutedEventArgs e)
        {
            ClearFolderFilter();
        }

        private void OnAddToDoClick(object sender, RoutedEventArgs e)
        {
            ToDoFilename.Text = "";
            Button button = (Button)sender;
            PopupAdd2Do.PlacementTarget = button;
            // Custom placement makes the popup use its CustomPopupPlacementCallback for
            // positioning.
            PopupAdd2Do.Placement = PlacementMode.Custom;
            PopupAdd2Do.IsOpen = true;
            ShowAdornerPopup(PopupAdd2Do, null);
            btnAdd2DoText.Focus();
        }

        private void OnAddToDoCancelClick(object sender, RoutedEventArgs e)
        {
            btnAdd2DoText.Text = "";
            btnAdd2DoText.Focus();
            PopupAdd2Do.IsOpen = false;
            HideAdornerPopup();
        }

        private void OnAddToDoTextKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Return)
                return;
            // Return is marked handled in both branches, so the textbox never receives it itself.
            e.Handled = true;
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
            {
                // Ctrl+Return inserts a line break at the caret, then moves the caret to the end.
                // With "ab|cd" and the caret at 2, the text becomes "ab", a two-character newline,
                // then "cd", with the caret at 6.
                btnAdd2DoText.Text = btnAdd2DoText.Text.Insert(btnAdd2DoText.CaretIndex, Environment.NewLine);
                btnAdd2DoText.CaretIndex = btnAdd2DoText.Text.Length;
                return;
            }
            // Plain Return saves the note.
            SaveToDo();
        }

        private void SaveToDo()
        {
            bool deleteFailed = false;
            FileTextHelper textHelper = new FileTextHelper();
            // Empty text is rejected before the delete attempt, so the old note stays when this
            // message appears.
            if (btnAdd2DoText.Text == "")
            {
                TwoMessages(false, "", (string)Application.Current.FindResource(CryptoHelper.LookupString(35684)));
                return;
            }
            if (ToDoFilename.Text != "")
            {
                try
                {
                    File.Delete(ToDoFilename.Text);
                }
                catch
                {
                    TwoMessages(false, "", (string)Application.Current.FindResource(CryptoHelper.LookupString(35636)));
                    // A failed delete does not stop the save; the flag only picks the message
                    // shown afterwards.
                    deleteFailed = true;
                }
            }
            // The note is written into the path of the last entry in folderListBoxes.
            string result = textHelper.WriteTextToFolder(folderListBoxes[folderListBoxes.Count - 1].mPath, btnAdd2DoText.Text);
            bool savedOk;
            // Success is recognised only when the returned text equals the string from
            // CryptoHelper.LookupString(26258). Any other result is shown to the user as the
            // message text.
            if (result == CryptoHelper.LookupString(26258))
                savedOk = true;
            else
                savedOk = false;
            if (deleteFailed)
                TwoMessages(savedOk, (string)Application.Current.FindResource(CryptoHelper.LookupString(35718)), result);
            else
                TwoMessages(savedOk, (string)Application.Current.FindResource(CryptoHelper.LookupString(35790)), result);
            // On failure the popup stays open and the typed text is kept, so the user can retry.
            if (savedOk)
            {
                btnAdd2DoText.Text = "";
                PopupAdd2Do.IsOpen = false;
                HideAdornerPopup();
            }
        }

        private void OnSaveToDoClick(object sender, RoutedEventArgs e)
        {
            SaveToDo();
        }

        private void OnPopupMouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Placement of the new-folder and rename popups: bottom left corner at the mouse pointer,
        /// so the popup opens just above it.
        /// </summary>
        private CustomPopupPlacement[] PlacePopupAboveCursor(Size popupSize, Size targetSize, Point offset)
        {
            // When both popups are open, PopupRename's target is used.
            Point cursor = GetCursorOnTarget(PopupRename.IsOpen ? PopupRename : PopupNewFolder);
            // Subtracting the popup height puts its bottom edge at the cursor. With the cursor at
            // (100, 200), height 80 and the -2/-2 offsets set for the new-folder popup, the
            // popup's corner lands at (98, 118).
            return new[] { new CustomPopupPlacement(new Point(cursor.X + offset.X, cursor.Y - popupSize.Height + offset.Y), PopupPrimaryAxis.None) };
        }

        /// <summary>
        /// Placement of the recent-folders popup: top left corner at the mouse pointer.
        /// </summary>
        private CustomPopupPlacement[] PlacePopupAtCursor(Size popupSize, Size targetSize, Point offset)
        {
            Point cursor = GetCursorOnTarget(PopupRecentFolders);
            return new[] { new CustomPopupPlacement(new Point(cursor.X + offset.X, cursor.Y + offset.Y), PopupPrimaryAxis.None) };
        }

        /// <summary>
        /// Placement of the to-do and duplicate popups: right of the target, or below it when the
        /// screen has no room on the right.
        /// </summary>
        private CustomPopupPlacement[] PlacePopupNearTarget(Size popupSize, Size targetSize, Point offset)
        {
            // WPF tries these placements in order and uses the first that fits on screen. For a
            // target 120 wide, the first puts the popup's left edge at 120 plus the horizontal
            // offset.
            return new[]
            {
                new CustomPopupPlacement(new Point(targetSize.Width + offset.X, offset.Y), PopupPrimaryAxis.Horizontal),
                new CustomPopupPlacement(new Point(offset.X, targetSize.Height + offset.Y), PopupPrimaryAxis.Vertical)
            };
        }

        /// <summary>
        /// The mouse position relative to the popup's target, the space custom placements use.
        /// </summary>
        private Point GetCursorOnTarget(Popup popup)
        {
            // A popup with no PlacementTarget measures the cursor against the window itself.
            return Mouse.GetPosition(popup.PlacementTarget ?? this);
        }

        #region "Add new Folder"

        private void OnBatchSelectClick(object sender, EventArgs e)
        {
            // This popup is centred on its button and, unlike the others, opens without an
            // adorner.
            PopupBatchSelect.Placement = PlacementMode.Center;
            PopupBatchSelect.PlacementTarget = btnBatchSelect;
            PopupBatchSelect.IsOpen = true;
        }
        private void OnNewFolderClick(object sender, EventArgs e)
        {
            OpenNewFolderPopup();
        }
        private void OpenNewFolderPopup()
        {
            // Does nothing while BtnNewFolder is hidden, so every caller is bound by that button's
            // visibility.
            if (BtnNewFolder.Visibility != Visibility.Visible)
                return;

            // The -2 offsets are added to the cursor position by the above-cursor placement.
            PopupNewFolder.HorizontalOffset = -2;
            PopupNewFolder.VerticalOffset = -2;
            PopupNewFolder.PlacementTarget = BtnNewFolder;

            // The create-with-content option is offered only when files or folders are selected.
            StringCollection selectedFL = GetSelectedFilesFolders("");
            if (selectedFL.Count > 0)
                PopNewFolderCreateWithContent.Visibility = Visibility.Visible;
            else
                PopNewFolderCreateWithContent.Visibility = Visibility.Collapsed;

            PopupNewFolder.IsOpen = true;
            ShowAdornerPopup(PopupNewFolder, null);

            // The existing text is selected, so typing replaces it entirely.
            PopNewFolderTextbox.SelectAll();
            PopNewFolderTextbox.Focus();
        }

        private void OnNewFolderCancelClick(object sender, RoutedEventArgs e)
        {
            PopupNewFolder.IsOpen = false;
            HideAdornerPopup();
        }

        private bool CreateFolderFromPopup()
        {
            // The new folder goes into the last entry of folderListBoxes. With no entries the
            // index is -1, and the method returns false without touching the popup.
            int myTabIndex = folderListBoxes.Count - 1;
            if (myTabIndex == -1)
                return false;
            // Empty or invalid names return before the popup closes, so the user can edit the name
            // in place.
            if (PopNewFolderTextbox.Text == "")
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("local_new_folder_name_empty"));
                return false;
            }
            if (AncestorFinder.IsInvalidFolderName(PopNewFolderTextbox.Text))
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("local_newfolder_name_invalid"));
                return false;
            }
            bool createdOk;
            // An existing folder of the same name is reported as an error, never reused.
            if (!Directory.Exists(Path.Combine(folderListBoxes[myTabIndex].mPath, PopNewFolderTextbox.Text)))
            {
                try
                {
                    string newFolderPath = Path.Combine(folderListBoxes[myTabIndex].mPath, PopNewFolderTextbox.Text);
                    Directory.CreateDirectory(newFolderPath);
                    createdOk = true;
                }
                catch
                {
                    TwoMessages(false, "", (string)Application.Current.FindResource("local_new_folder_creation_error"));
                    createdOk = false;
                }
            }
            else
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("local_new_folder_error"));
                createdOk = false;
            }
            // Once a creation has been attempted, the popup closes whether or not it succeeded.
            PopupNewFolder.IsOpen = false;
            HideAdornerPopup();
            return createdOk;
        }

        private void OnCreateFolderClick(object sender, RoutedEventArgs e)
        {
            CreateFolderFromPopup();
        }

        private void OnCreateAndOpenFolderClick(object sender, RoutedEventArgs e)
        {
            OpenNewFolder();
        }

        #endregion "Add new Folder"

        private void OnCreateFolderWithContentClick(object sender, RoutedEventArgs e)
        {
            AddSelectionToBatch();
        }
    }
}
