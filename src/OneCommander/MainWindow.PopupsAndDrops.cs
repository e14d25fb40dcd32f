/*
 * Runs the main window's popups, drag-and-drop and small file jobs: the duplicate dialog, the
 * new-file-from-template dialog, recent folders, preview toggling, the folder splitter, reordering
 * of the drive list and drops of files or shell items onto the file list. Each popup opens
 * together with ShowAdornerPopup and closes through a helper that sets IsOpen to false and calls
 * HideAdornerPopup. Duplicating and template copies check names on the UI thread and then run
 * DuplicateOperation on a background task, which brackets the file call with JobBegins and
 * JobFinishes. Both dropped files and shell items are handed to BatchWorker.AddFiles followed by
 * Run.
 */
using OneCommander.Properties;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using ClipboardOriginal = System.Windows.Forms.Clipboard;
using Color = System.Windows.Media.Color;
using DataFormats = System.Windows.DataFormats;
using DataObject = System.Windows.DataObject;
using DragDrop = System.Windows.DragDrop;
using DragEventArgs = System.Windows.DragEventArgs;
using Image = System.Windows.Controls.Image;
using Keyboard = System.Windows.Input.Keyboard;
using Keys = System.Windows.Forms.Keys;
using ListBox = System.Windows.Controls.ListBox;
using MessageBox = System.Windows.MessageBox;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Point = System.Windows.Point;
using Screen = System.Windows.Forms.Screen;
using TreeView = System.Windows.Forms.TreeView;
using Alphaleonis.Win32.Filesystem;
using System.Windows.Forms.Integration;
using System.IO.Compression;
using ListViewItem = System.Windows.Controls.ListViewItem;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;

namespace OneCommander
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Plays a two-second "fly to target" effect: obj, a throwaway visual, is placed on
        /// AnimationLayer and moved from the top-left corner of sourceObject to that of
        /// destinationObject. Both corners are taken in WholeWindow coordinates, so each animation
        /// starts and ends at points the window itself measures.
        /// </summary>
        private void AnimateElementToTarget(FrameworkElement obj, FrameworkElement sourceObject, FrameworkElement destinationObject)
        {
            var sourcePosition = sourceObject.TransformToAncestor(WholeWindow).Transform(new Point(0, 0));
            var destinationPosition = destinationObject.TransformToAncestor(WholeWindow).Transform(new Point(0, 0));

            AnimationLayer.Children.Add(obj);

            // The translate is added to the group before the scale, so the element is moved first
            // and then scaled about the scale's center.
            obj.RenderTransformOrigin = new Point(0, 0.5);
            TranslateTransform trans = new TranslateTransform();
            ScaleTransform scale = new ScaleTransform();
            TransformGroup transGroup = new TransformGroup();
            transGroup.Children.Add(trans);
            transGroup.Children.Add(scale);
            obj.RenderTransform = transGroup;

            // The move, the shrink and the fade below all use the same one-second duration; the
            // fade's BeginTime of one second makes it start only after the move and shrink have
            // ended.
            DoubleAnimation moveFromLeft = new DoubleAnimation();
            moveFromLeft.From = sourcePosition.X;
            moveFromLeft.To = destinationPosition.X;
            moveFromLeft.Duration = new Duration(TimeSpan.FromSeconds(1));
            moveFromLeft.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };

            DoubleAnimation moveFromTop = new DoubleAnimation();
            moveFromTop.From = sourcePosition.Y;
            moveFromTop.To = destinationPosition.Y;
            moveFromTop.Duration = new Duration(TimeSpan.FromSeconds(1));
            moveFromTop.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };

            var translation = (obj.RenderTransform as TransformGroup).Children[0] as TranslateTransform;

            translation.BeginAnimation(TranslateTransform.XProperty, moveFromLeft);
            translation.BeginAnimation(TranslateTransform.YProperty, moveFromTop);

            DoubleAnimation shrink = new DoubleAnimation();
            shrink.From = 1;
            // Scale runs from full size down to 2 percent, so at the end the copy is a dot near
            // the target instead of vanishing at once.
            shrink.To = 0.02;
            shrink.Duration = new Duration(TimeSpan.FromSeconds(1));
            shrink.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };

            var scaling = (obj.RenderTransform as TransformGroup).Children[1] as ScaleTransform;

            // The scale center is set to the destination corner, the same point the translation
            // ends at, so the shrinking closes in on the target.
            scaling.CenterX = destinationPosition.X;
            scaling.CenterY = destinationPosition.Y;

            scaling.BeginAnimation(ScaleTransform.ScaleXProperty, shrink);
            scaling.BeginAnimation(ScaleTransform.ScaleYProperty, shrink);

            DoubleAnimation fade = new DoubleAnimation();
            fade.From = 1;
            fade.To = 0;
            fade.BeginTime = TimeSpan.FromSeconds(1);
            fade.Duration = new Duration(TimeSpan.FromSeconds(1));
            // When the fade completes, the temporary copy is taken off the AnimationLayer. This is
            // the only place it is removed, so every call adds an element that lasts about two
            // seconds. The handler is attached before BeginAnimation, which freezes a copy of the
            // fade for its clock and would not see a handler added later.
            fade.Completed += (s, a) => AnimationLayer.Children.Remove(obj);
            obj.BeginAnimation(OpacityProperty, fade);
        }

        private void OnAnimateToBatchClick(object sender, RoutedEventArgs e)
        {
            // Takes a picture of the first selected file row with RenderElementToImage and flies
            // that picture from the row to btnBatchRerun; the real row is left in place.
            // Files1.SelectedItems[0] requires at least one selected item.
            Image image = new Image();
            ListBoxItem c = (ListBoxItem)Files1.ItemContainerGenerator.ContainerFromItem(Files1.SelectedItems[0]);
            image.Source = ImageRendering.ImageHelper.RenderElementToImage(c, true);

            Button buttonsample = new Button();
            buttonsample.Content = "Folder";

            AnimateElementToTarget(image, c, btnBatchRerun);
        }

        private void OnRecentFolderMouseUp(object sender, MouseButtonEventArgs e)
        {
            ListBox recentfolders = (ListBox)sender;
            OpenSelectedRecentFolder(recentfolders);
        }

        private void OpenSelectedRecentFolder(ListBox recentfolders)
        {
            // A click on empty space in the list leaves SelectedItem null, and the popup then
            // stays open.
            PathData pathdata = (PathData)recentfolders.SelectedItem;
            if (pathdata == null)
            {
                return;
            }

            string fullPath = pathdata.FullPath;
            if (fullPath != null)
            {
                OpenPath(fullPath, null);
            }

            // These steps run even when FullPath is null, so the popup and its adorner close
            // whether or not a folder was opened.
            AnimateResize(true, -1);
            PopupRecentFolders.IsOpen = false;
            HideAdornerPopup();
        }

        private void OnAboutClick(object sender, RoutedEventArgs e)
        {
            About about = new About();
            // Sizes the dialog 100 units narrower than the main window and shifts it 50 right,
            // leaving equal margins: with a window at Left 200 and Width 1000, the dialog gets
            // Left 250 and Width 900, ending 50 short of the window's right edge at 1200.
            about.Width = thiswindow.Width - 100;
            about.Left = thiswindow.Left + 50;
            about.ShowDialog();
        }

        private void OnDuplicateClick(object sender, RoutedEventArgs e)
        {
            DuplicateOpen(sender);
        }

        /// <summary>
        /// Opens the duplicate popup next to sender, which must be a UIElement for the cast below.
        /// A non-null nonSelectedFile is used instead of the current selection.
        /// </summary>
        public void DuplicateOpen(object sender, string nonSelectedFile = null)
        {
            var filenames = new List<string>();
            if (nonSelectedFile == null)
            {
                filenames = GetSelectedFiles();
            }
            else
            {
                filenames.Add(nonSelectedFile);
            }

            // With nothing to duplicate the method returns before SelectedPaths is cleared, and no
            // popup opens.
            if (filenames.Count() == 0)
            {
                return;
            }

            SelectedPaths.Clear();
            // Only a single file is stored and prefilled. With, say, three selected files
            // SelectedPaths stays empty while the popup still opens, and the OK button then
            // reports NoFileSelected.
            if (filenames.Count() == 1)
            {
                SelectedPaths.Add(filenames[0]);

                // The name is shown without its extension; ConfirmDuplicate adds the original
                // extension back, so "notes.txt" shows as "notes".
                PopDuplicateFilename.Text = Path.GetFileNameWithoutExtension(filenames[0]) ?? "";
            }

            UIElement button = (UIElement)sender;
            PopupDuplicate.PlacementTarget = button;
            PopupDuplicate.HorizontalOffset = 25;
            PopupDuplicate.VerticalOffset = -8;
            PopupDuplicate.IsOpen = true;
            // Selecting the whole prefilled name lets the user type over it at once.
            PopDuplicateFilename.SelectAll();
            PopDuplicateFilename.Focus();

            ShowAdornerPopup(PopupDuplicate, null);
        }

        private void OnDuplicatePopupClosed(object sender, EventArgs e)
        {
            ResetDuplicatePopup();
        }

        /// <summary>
        /// Shared by the popup's Closed event and the Cancel button; both end with an empty name
        /// field and a hidden adorner.
        /// </summary>
        private void ResetDuplicatePopup()
        {
            PopDuplicateFilename.Text = "";
            PopupDuplicate.IsOpen = false;
            HideAdornerPopup();
        }

        private void OnDuplicateCancelClick(object sender, RoutedEventArgs e)
        {
            ResetDuplicatePopup();
        }

        /// <summary>
        /// Requires SelectedPaths to hold one path; OnDuplicateOkClick only calls this when the
        /// count is exactly 1.
        /// </summary>
        private void ConfirmDuplicate()
        {
            if (string.IsNullOrWhiteSpace(PopDuplicateFilename.Text))
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("PlzWrite"));
                return;
            }
            string oldfile = SelectedPaths[0];
            // If the source file is gone by now, the method ends with no message.
            if (Alphaleonis.Win32.Filesystem.File.Exists(oldfile))
            {
                string extension = Path.GetExtension(oldfile);
                // The copy goes into the folder of the last entry in folderListBoxes, not the
                // source's folder, and keeps the source's extension: source "C:\a\notes.txt" with
                // the typed name "notes2" becomes notes2.txt in that folder.
                string newfile = Path.Combine(folderListBoxes[folderListBoxes.Count() - 1].mPath, PopDuplicateFilename.Text + extension);
                // Existing files and folders of the target name are both refused, and focus goes
                // back to the name box so it can be edited.
                if (Alphaleonis.Win32.Filesystem.File.Exists(newfile))
                {
                    TwoMessages(false, "", (string)Application.Current.FindResource("FileExists"));
                    PopDuplicateFilename.Focus();
                    return;
                }
                if (Alphaleonis.Win32.Filesystem.Directory.Exists(newfile))
                {
                    TwoMessages(false, "", (string)Application.Current.FindResource("DirExists"));
                    PopDuplicateFilename.Focus();
                    return;
                }
                // The move-or-copy choice follows whether BtnDuplicateMove is visible. The file
                // operation itself runs off the UI thread, so the name and the choice are read here.
                string newName = PopDuplicateFilename.Text;
                DupOpMovingType movingType = BtnDuplicateMove.Visibility == Visibility.Visible ? DupOpMovingType.Move : DupOpMovingType.Copy;
                Task.Factory.StartNew(() => DuplicateOperation(oldfile, newfile, newName, movingType));
            }
        }

        /// <summary>
        /// Zero paths give a message, one path is confirmed, and more than one does nothing beyond
        /// closing. The popup is closed in all three cases, even after ConfirmDuplicate showed an
        /// error.
        /// </summary>
        private void OnDuplicateOkClick(object sender, RoutedEventArgs e)
        {
            if (SelectedPaths.Count == 0)
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("NoFileSelected"));
            }
            else if (SelectedPaths.Count == 1)
            {
                ConfirmDuplicate();
            }
            PopupDuplicate.IsOpen = false;
            HideAdornerPopup();
        }

        private void OnDuplicateFilenameKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }

        /// <summary>
        /// Chooses File.Move or File.Copy in DuplicateOperation; the template dialog always passes
        /// Copy so the template stays in place.
        /// </summary>
        public enum DupOpMovingType
        {
            Move,
            Copy
        }

        /// <summary>
        /// Runs off the UI thread: copies or moves oldFile to newFile. A failure is shown with the
        /// new name as its title.
        /// </summary>
        private void DuplicateOperation(string oldFile, string newFile, string newName, DupOpMovingType movingType)
        {
            // The status line names the target while the job runs.
            JobBegins(new string[] { newFile });
            try
            {
                if (movingType == DupOpMovingType.Move)
                {
                    Alphaleonis.Win32.Filesystem.File.Move(oldFile, newFile);
                }
                else
                {
                    Alphaleonis.Win32.Filesystem.File.Copy(oldFile, newFile);
                }
                // JobFinishes runs only on success; on failure the status is replaced by the error
                // message instead of being cleared.
                JobFinishes();
            }
            catch (Exception ex)
            {
                TwoMessages(false, newName, ex.Message);
            }
        }

        /// <summary>
        /// A file job starts off the UI thread: the status line names its target files until
        /// JobFinishes.
        /// </summary>
        private void JobBegins(string[] files)
        {
            // Shows file names only, joined by commas: "C:\a\x.txt" and "D:\y.doc" are shown as
            // "x.txt, y.doc".
            ShowNeutralMessage(string.Join(", ", files.Select(f => Path.GetFileName(f))), true);
        }

        private void JobFinishes()
        {
            ClearMessage();
        }

        private void OnTogglePreviewClick(object sender, RoutedEventArgs e)
        {
            // Only the Collapsed state counts as hidden, so a panel that is Visible or Hidden is
            // both closed by this button.
            if (PreviewPanel.Visibility == Visibility.Collapsed)
            {
                ShowPreviewForSelection();
            }
            else
            {
                HidePreview();
            }
        }

        /// <summary>
        /// Opens the preview panel on the file selected in the file list; with no file selected
        /// nothing happens.
        /// </summary>
        private void ShowPreviewForSelection()
        {
            FileData file = Files1.SelectedItem as FileData;
            if (file == null)
            {
                return;
            }

            PreviewPanel.Visibility = Visibility.Visible;
            MyPreviewControl.File = file;
        }

        private void HidePreview()
        {
            ResetPreview(true);
        }

        /// <summary>
        /// Empties the preview, stopping any media it plays; with hide set the panel closes too.
        /// </summary>
        private void ResetPreview(bool hide)
        {
            // Clear runs before the panel collapses, so media playback stops even while the panel
            // is still visible.
            MyPreviewControl.Clear();
            if (hide)
            {
                PreviewPanel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Works out the folder panel's new width from how much the files column changed during the
        /// drag and stores it in FolderPanelWidth, bounded to 200 through 400.
        /// </summary>
        private void OnFolderSplitterDragCompleted(object sender, DragCompletedEventArgs e)
        {
            GridSplitterFiles.Height = 40;
            // Invoking an empty delegate at Render priority lets the dispatcher finish pending
            // layout first, so ActualWidth below holds the width after the drag, not before it.
            ColumnFiles.Dispatcher.Invoke(DispatcherPriority.Render, new Action(delegate { }));
            
            // The files column's loss is the folder panel's gain: with FolderPanelWidth 300 and
            // the files column going from 800 to 750, diff is 50 and the width becomes 350; going
            // to 650 would give 450, clamped to 400.
            double diff = splitterPosition - ColumnFiles.ActualWidth;
            Settings.Default.FolderPanelWidth += (int)diff;
            if (Settings.Default.FolderPanelWidth < 200)
            {
                Settings.Default.FolderPanelWidth = 200;
            }
            else if (Settings.Default.FolderPanelWidth > 400)
            {
                Settings.Default.FolderPanelWidth = 400;
            }

            UpdateColumnLayout(0);
            AnimateResize(true, -1);
        }

        private void OnFolderSplitterDragStarted(object sender, DragStartedEventArgs e)
        {
            // Records the width that OnFolderSplitterDragCompleted compares against, and stretches
            // the splitter to the full divider height for the drag; completion sets it back to 40.
            splitterPosition = ColumnFiles.ActualWidth;
            GridSplitterFiles.Height = LineBetweenFoldersAndFiles.ActualHeight;
        }

        private void OnFilesDrop(object sender, DragEventArgs e)
        {
            // Drops always land in the current path setting, not in the folder under the pointer.
            string destinationFolder = Settings.Default.CurrentPath;

            // A plain file drop takes priority; ShellIDList is only read when no FileDrop data is
            // offered.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var droppedFilePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
                StringCollection sC = new StringCollection();
                sC.AddRange(droppedFilePaths);
                // Holding either Ctrl key at the time of the drop copies; otherwise the files are
                // moved.
                string operation = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl) ? "Copy" : "Move";
                string m = string.Format((string)Application.Current.FindResource("DragAndDropFilesMsg"), sC.Count);
                ShowNeutralMessage(m, false);
                BatchWorker.AddFiles(sC, destinationFolder, operation);
                BatchWorker.Run();
                return;
            }
            else if (e.Data.GetDataPresent("ShellIDList"))
            {
                MoveFromShellDrop(e, Settings.Default.CurrentPath);
            }
        }

        [System.Runtime.InteropServices.DllImport("shell32.dll")]
        private static extern IntPtr ILCombine(IntPtr parent, IntPtr child);

        /// <summary>
        /// A drop of shell items. The data is a CIDA block: the item count, then count + 1 byte
        /// offsets, to the parent folder's ID list and to each item's ID list relative to it. Items
        /// that resolve to a file system path are queued to move into the destination; shell
        /// objects without one cannot be moved and are left out.
        /// </summary>
        private void MoveFromShellDrop(DragEventArgs e, string destination)
        {
            System.IO.MemoryStream stream = e.Data.GetData("ShellIDList") as System.IO.MemoryStream;
            if (stream == null)
            {
                return;
            }

            byte[] cida = stream.ToArray();
            StringCollection paths = new StringCollection();
            // The array is pinned so that the pointers built from its address stay valid while
            // ILCombine reads the ID lists inside it; the finally block releases the pin even when
            // a step throws.
            System.Runtime.InteropServices.GCHandle pin = System.Runtime.InteropServices.GCHandle.Alloc(cida, System.Runtime.InteropServices.GCHandleType.Pinned);
            try
            {
                IntPtr start = pin.AddrOfPinnedObject();
                // All offsets count bytes from the start of the block: with count 2, the parent
                // offset is at byte 4 and the item offsets at bytes 8 and 12, matching 4 + 4 * i
                // for i = 1 and 2.
                int count = BitConverter.ToInt32(cida, 0);
                IntPtr parent = start + BitConverter.ToInt32(cida, 4);
                for (int i = 1; i <= count; i++)
                {
                    // ILCombine returns a newly allocated full ID list of parent plus item, which
                    // is freed on each pass once its path is read, whether or not a path was
                    // found.
                    IntPtr item = ILCombine(parent, start + BitConverter.ToInt32(cida, 4 + 4 * i));
                    string path = ShellNotifications.PathOf(item);
                    if (path != "")
                    {
                        paths.Add(path);
                    }
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(item);
                }
            }
            finally
            {
                pin.Free();
            }

            if (paths.Count == 0)
            {
                return;
            }
            // Shell drops are always queued as moves; the Ctrl key is not checked here.
            BatchWorker.AddFiles(paths, destination, "Move");
            BatchWorker.Run();
        }

        private void OnQuickActionClick(object sender, RoutedEventArgs e)
        {
            // Pins a new quick access entry through DriveListActions using driveItems, and
            // confirms with a message; the removal in OnQuickActionAltClick shows none.
            DriveListActions.NewQuickAccessPin(driveItems);

            ShowNeutralMessage((string)Application.Current.FindResource("FolderBookmarkAddedMsg"), false);
        }

        private void OnQuickActionAltClick(object sender, RoutedEventArgs e)
        {
            DriveListActions.RemoveQuickAccessPin(driveItems);
        }

        private void Drives_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press position is stored so Drives_PreviewMouseMove can tell a click from the
            // start of a drag.
            dragOrigin = e.GetPosition(null);

            ListBoxItem item = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (item == null)
            {
                return;
            }

            // The ShowHint button is a command, not a drive: a press on it adds a special drive,
            // rebuilds the list and ends before any drag can be tracked.
            if (item.Content.GetType() == typeof(DriveButton))
            {
                DriveButton drivebtn = (DriveButton)item.Content;
                if (drivebtn.ButtonType == "ShowHint")
                {
                    AddSpecialDrive();
                    RefreshDrives();
                    return;
                }
            }

            // When folders open on double click, the single press is marked handled so it goes no
            // further in routing.
            if (Settings.Default.DoubleClickToOpenFolder)
            {
                e.Handled = true;
            }
        }

        private void Drives_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Both positions come from GetPosition(null), so they are measured in the same window
            // space. Horizontal movement must pass the system drag distance, while vertical
            // movement of more than 2 units is enough to start a drag.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point p = e.GetPosition(null);
                if (Math.Abs(p.X - dragOrigin.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(p.Y - dragOrigin.Y) > 2)
                {
                    BeginDriveDrag(e);
                }
            }
        }

        private void BeginDriveDrag(MouseEventArgs e)
        {
            // No drag starts while the quick copy OK button is showing.
            if (BtnQuickCopyOK.Visibility == Visibility.Visible)
            {
                return;
            }

            // Only non-permanent SpecialDrive rows can be dragged; hints, buttons and permanent
            // drives stay in place.
            ListBoxItem listBoxItem = Formatting.AncestorFinder.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);

            if (listBoxItem == null)
            {
                return;
            }

            if (listBoxItem.Content.GetType() != typeof(SpecialDrive))
            {
                return;
            }

            SpecialDrive drive = (SpecialDrive)Drives.ItemContainerGenerator.ItemFromContainer(listBoxItem);
            if (drive.IsPermanent)
            {
                return;
            }

            ShowDriveDragOverlay();

            ShowNeutralMessage((string)Application.Current.FindResource("FolderBookmarksModifierMsg"), false);

            try
            {
                DataObject dragData = new DataObject("ContentType", drive);
                // DoDragDrop blocks until the drop ends, so the steps after it run once
                // OnDriveDrop has reordered driveItems. That is why SaveDrives stores the new
                // order here, and ExitQuickCopy also runs when the drop landed outside any row.
                DragDrop.DoDragDrop(Drives, dragData, System.Windows.DragDropEffects.Move);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Aconteceu um erro" + Environment.NewLine + ex.Message.ToString());
            }

            ExitQuickCopy();
            drivePresenter.SaveDrives(driveItems);
        }

        private void ShowDriveDragOverlay()
        {
            //creates the overlay that let the draggable item be visible at every place of the window
            List<UIElement> DraggableList = new List<UIElement>();
            FrameworkElement FWE = (FrameworkElement)thiswindow.Content;
            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(FWE);

            DraggableList.Add(Drives);

            List<Rect> restrictedRects = new List<Rect>();
            // Only one overlay is kept: an earlier one still in the adorner layer is removed
            // before the new one is added, and the new one is stored in dragOverlay.
            // restrictedRects is passed empty.
            if (dragOverlay != null)
            {
                adornerLayer.Remove(dragOverlay);
            }
            dragOverlay = new OverlayAdorner(FWE, DraggableList, restrictedRects);
            adornerLayer.Add(dragOverlay);
        }

        /// <summary>
        /// Reorders driveItems when a dragged SpecialDrive is dropped on another non-permanent
        /// SpecialDrive row. Early returns skip ExitQuickCopy here, but BeginDriveDrag calls it
        /// after DoDragDrop returns.
        /// </summary>
        private void OnDriveDrop(object sender, DragEventArgs e)
        {

            SpecialDrive droppedData = e.Data.GetData("ContentType") as SpecialDrive;

            if (droppedData == null || droppedData.IsPermanent)
            {
                return;
            }

            ListBoxItem item = Formatting.AncestorFinder.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);

            if (item != null)
            {
                if (item.Content.GetType() != typeof(SpecialDrive))
                {
                    return;
                }

                SpecialDrive target = (SpecialDrive)Drives.ItemContainerGenerator.ItemFromContainer(item);
                if (target.IsPermanent)
                {
                    return;
                }

                // targetIndex is read before the removal. With Drives showing driveItems in order,
                // [A, B, C, D]: A dropped on C removes A to give [B, C, D] and inserts at 2,
                // giving [B, C, A, D], after C; D dropped on B gives [A, D, B, C], before B.
                int targetIndex = Drives.Items.IndexOf(target);

                if (targetIndex >= 0)
                {
                    // A tab dropped among the drives becomes a plain entry of type "UP".
                    if (droppedData.IsTab)
                    {
                        droppedData.IsTab = false;
                        droppedData.DriveType = "UP";
                    }

                    //remove the draggedData from ObservableCollection, and insert it right before the item it was dropped at.
                    driveItems.Remove(droppedData);
                    driveItems.Insert(targetIndex, droppedData);
                }
            }

            ExitQuickCopy();
        }

        /// <summary>
        /// Saves the chosen file as a new-file template in AppNewFiles beside the running assembly,
        /// creating that folder first if needed. A template of the same name is refused with a
        /// message and nothing is copied.
        /// </summary>
        private void CopyFileToExecutableFolder(object file)
        {
            if (file == null)
            {
                return;
            }

            FileData data = (FileData)file;
            if (data == null)
            {
                return;
            }

            string path = Assembly.GetExecutingAssembly().Location;
            string systemSpecialFolder = Path.GetDirectoryName(path);
            string newFolderDir = Path.Combine(systemSpecialFolder, "AppNewFiles");

            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(newFolderDir))
            {
                Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(newFolderDir);
            }
            // The ".new" part is what makes the template match the "*.new.*" filter in
            // PopupNewFileOpen. For example, FileName "report" with FileType "docx" becomes
            // report.new.docx.
            string destinationFile = Path.Combine(newFolderDir, data.FileName + ".new." + data.FileType);
            if (Alphaleonis.Win32.Filesystem.File.Exists(destinationFile))
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("FileExistsOnAppNewFile"));
                return;
            }

            // The copy runs off the UI thread, wrapped in JobBegins and JobFinishes. A failed copy
            // shows its error in place of the job's message.
            Task.Factory.StartNew(() =>
            {
                JobBegins(new string[] { destinationFile });
                try
                {
                    ((FileInfo)data.FSI).CopyTo(destinationFile);
                    JobFinishes();
                }
                catch (Exception copyException)
                {
                    TwoMessages(false, "", copyException.Message.TrimEnd(new[] { '\r', '\n' }));
                }
            });
        }

        /// <summary>
        /// Rebuilds the template list from AppNewFiles each time it opens, taking only top-level
        /// files whose names match "*.new.*" and sorting them by name, then centers the popup on
        /// the window and focuses the list.
        /// </summary>
        public void PopupNewFileOpen(object sender)
        {
            PopupNewFile.Focus();
            PopupNewFileFilename.Text = "";
            string path = Assembly.GetExecutingAssembly().Location;
            string systemSpecialFolder = Path.GetDirectoryName(path);
            string newFolderDir = Path.Combine(systemSpecialFolder, "AppNewFiles");

            if (!Alphaleonis.Win32.Filesystem.Directory.Exists(newFolderDir))
            {
                Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(newFolderDir);
            }

            DirectoryInfo folder = new DirectoryInfo(newFolderDir);
            var files = from file in folder.EnumerateFiles("*.new.*", System.IO.SearchOption.TopDirectoryOnly)
                        orderby file.Name
                        select file;

            // Clearing first keeps templates from being listed twice when the popup is opened
            // again.
            NewFileCollection.Clear();
            foreach (var file in files)
            {
                FileData fd = new FileData(file);
                NewFileCollection.Add(fd);
            }

            NewFilesList.ItemsSource = (CollectionView)CollectionViewSource.GetDefaultView(NewFileCollection);
            PopupNewFile.PlacementTarget = thiswindow;
            PopupNewFile.Placement = System.Windows.Controls.Primitives.PlacementMode.Center;
            PopupNewFile.IsOpen = true;
            ShowAdornerPopup(PopupNewFile, null);
            NewFilesList.Focus();
        }

        private void CloseNewFilePopup()
        {
            PopupNewFile.IsOpen = false;
            HideAdornerPopup();
        }

        /// <summary>
        /// Creates a file from the selected template: the template is copied, not moved, into the
        /// last folder panel's path with the typed name and the template's extension.
        /// </summary>
        private void OnNewFileConfirmClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(PopupNewFileFilename.Text))
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("PlzWrite"));
                return;
            }
            object selectedFile = NewFilesList.SelectedItem;
            if (selectedFile == null)
            {
                return;
            }
            FileData fileToMove = (FileData)selectedFile;
            string oldfile = fileToMove.FullPath;
            // GetExtension keeps only the last part: template "report.new.docx" gives ".docx", so
            // the typed name "Q3" becomes Q3.docx.
            string extension = Path.GetExtension(oldfile);
            string newfile = Path.Combine(folderListBoxes[folderListBoxes.Count() - 1].mPath, PopupNewFileFilename.Text + extension);
            if (Alphaleonis.Win32.Filesystem.File.Exists(oldfile))
            {
                // When the name is taken the popup stays open with focus on the name box; it
                // closes only after the copy has been started.
                if (Alphaleonis.Win32.Filesystem.File.Exists(newfile))
                {
                    TwoMessages(false, "", (string)Application.Current.FindResource("FileExistsOnNewFileTemplate"));
                    PopupNewFileFilename.Focus();
                    return;
                }
                else if (Alphaleonis.Win32.Filesystem.Directory.Exists(newfile))
                {
                    TwoMessages(false, "", (string)Application.Current.FindResource("DirExistsOnNewFileTemplate"));
                    PopupNewFileFilename.Focus();
                    return;
                }

                string newName = PopupNewFileFilename.Text;
                Task.Factory.StartNew(() => DuplicateOperation(oldfile, newfile, newName, DupOpMovingType.Copy));
                
                CloseNewFilePopup();
            }
        }

        private void OnNewFileCancelClick(object sender, RoutedEventArgs e)
        {
            CloseNewFilePopup();
        }

        private void OnNewFileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            object selectedFile = NewFilesList.SelectedItem;
            if (selectedFile == null)
            {
                return;
            }
            FileData data = (FileData)selectedFile;
            // Choosing a template fills the name box with that template's FileName, which the user
            // can then edit.
            PopupNewFileFilename.Text = data.FileName;
        }

        private void OnNewFileFilenameMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PopupNewFileFilename.SelectAll();
            PopupNewFileFilename.Focus();
        }

        private void OnOpenAppFolderClick(object sender, RoutedEventArgs e)
        {
            string path = Assembly.GetExecutingAssembly().Location;
            string systemSpecialFolder = Path.GetDirectoryName(path);
            string newFolderDir = Path.Combine(systemSpecialFolder, "AppNewFiles");
 
            // Opens the template folder in a new tab and navigates to it, closing the template
            // popup in between.
            InsertTab(newFolderDir, false);
            CloseNewFilePopup();
            OpenPath(newFolderDir, null);
        }
    }
}
