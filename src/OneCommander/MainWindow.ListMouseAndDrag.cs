/*
 * Handles mouse work in the file and folder lists: click selection, starting a file drag, dropping
 * files, context menus, opening on double-click, and a few helpers such as a WMI drive check, a
 * timing probe and a fly-and-fade animation. A press in OnListMouseDown stores dragStartPoint and
 * lastClickedItem. BeginFileDrag and OnListClickSelect then read them, so the press handler must
 * run first. BeginFileDrag starts a drag only when the pointer has moved more than 5 and less than
 * 40 units from that point, and isDragging stops a second drag from starting while one runs.
 * OnListClickSelect reduces the selection to the clicked item only when the pointer moved less
 * than 10 units. Dropped paths go to BatchWorker as a copy or move job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Alphaleonis.Win32.Filesystem;
using Microsoft.Win32;
using WinForms = System.Windows.Forms;
using System.Xml;
using System.IO.Compression;
using DragDropPreview;

namespace OneCommander
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns true only when a WMI chain of disk drive, partition and logical disk lookups ends
        /// on a logical disk whose DeviceID equals the given drive, and the disk drive's MediaType
        /// contains "external" or its DeviceID contains "disk #2". Any other outcome, including no
        /// match, returns false.
        /// </summary>
        public bool IsExternalDisk(string driveLetter)
        {
            bool isExternal = false;
            // Trailing backslashes are trimmed so "E:\" becomes "E:", the form that is compared
            // with the logical disk DeviceID below.
            driveLetter = driveLetter.TrimEnd('\\');
            
            // Walks every physical disk drive, then its partitions through the disk-to-partition
            // association, then the logical disks on each partition, looking for the one that
            // carries the given drive.
            foreach (ManagementObject drive in (new ManagementObjectSearcher("SELECT * FROM Win32_DiskDrive")).Get())
            {
                // The doubled braces make String.Format emit literal braces around the object path
                // in the ASSOCIATORS OF query.
                var partitions = new ManagementObjectSearcher(
                    String.Format("ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='{0}'}} WHERE AssocClass = Win32_DiskDriveToDiskPartition",
                    drive["DeviceID"])).Get();
                foreach (ManagementObject partition in partitions)
                {
                    if (partition != null)
                    {
                        var logicalDisks = new ManagementObjectSearcher(
                            String.Format("ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{0}'}} WHERE AssocClass = Win32_LogicalDiskToPartition",
                            partition["DeviceID"])).Get();

                        foreach (ManagementObject disk in logicalDisks)
                        {
                            if (disk != null)
                            {
                                // The logical disk is queried again by its own DeviceID, and only
                                // the first row of that result is read.
                                ManagementObjectCollection.ManagementObjectEnumerator e1 = new ManagementObjectSearcher(
                                    String.Format("SELECT DeviceID FROM Win32_LogicalDisk where DeviceID = '{0}'",
                                    disk["DeviceID"])).Get().GetEnumerator();
                                // An empty result set leaves Current without a row, so that disk
                                // is skipped.
                                if (!e1.MoveNext()) continue;
                                var disk2 = (ManagementObject)e1.Current;
                                // The comparison ignores case, so "e:" matches "E:".
                                if (driveLetter.ToLowerInvariant().Equals(disk2["DeviceID"].ToString().ToLowerInvariant()))
                                {
                                    // A matching drive counts as external only when its MediaType
                                    // contains "external" or its DeviceID contains "disk #2".
                                    // Otherwise the search goes on.
                                    if (drive["MediaType"].ToString().ToLowerInvariant().Contains("external")
                                        || (drive["DeviceID"].ToString().ToLowerInvariant().Contains("disk #2")))
                                    {
                                        isExternal = true;
                                        // The break leaves only the innermost logical-disk loop.
                                        // The outer loops keep running, but nothing sets
                                        // isExternal back to false.
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return isExternal;
        }

        /// <summary>
        /// Straight-line distance between two points, in the units of the points.
        /// </summary>
        private static double Distance(Point a, Point b)
        {
            return (b - a).Length;
        }

        /// <summary>
        /// Reduces a plain click to a single selection. If the pointer moved less than 10 units
        /// from the point stored by OnListMouseDown and no Ctrl or Shift key is held, everything
        /// else is unselected and the clicked item is selected. This pairs with OnListMouseDown,
        /// which handles a press on an already selected item so that a multi-selection survives the
        /// press.
        /// </summary>
        private void OnListClickSelect(object sender, MouseButtonEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            if (listBox == null)
                return;

            // ContainerFromElement maps the clicked visual, such as text or an icon, up to its
            // ListBoxItem. A click on empty space gives null and is ignored.
            ListBoxItem item = ItemsControl.ContainerFromElement(listBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null)
                return;

            // GetPosition(null) gives coordinates in the same frame as dragStartPoint. For
            // example, from (100,50) to (106,58) is exactly 10, which is not less than 10, so the
            // selection is left as it is.
            Point pos = e.GetPosition(null);
            double distance = MainWindow.Distance(dragStartPoint, pos);
            if (distance < 10)
            {
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && !Keyboard.IsKeyDown(Key.LeftShift) && !Keyboard.IsKeyDown(Key.RightShift))
                {
                    listBox.UnselectAll();
                    item.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Stores the drag start point and the pressed item for BeginFileDrag and
        /// OnListClickSelect, and decides whether the ListBox's own selection logic should see the
        /// press.
        /// </summary>
        private void OnListMouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            if (listBox == null)
                return;

            ListBoxItem item = ItemsControl.ContainerFromElement(listBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null)
            {
                // When no item is under the pointer, the selection is cleared only for a click on
                // the ScrollViewer background of Files1 with no Ctrl key held.
                if (!(e.OriginalSource is ScrollViewer) || (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)))
                    return;
                if (sender != Files1)
                    return;
                Files1.UnselectAll();

                ClearTabSelection();

                // The last folder list and the tab selection are cleared along with Files1, so
                // nothing stays selected anywhere.
                folderListBoxes[folderListBoxes.Count() - 1].UnselectAll();
                return;
            }
            else
            {
                // These two fields are what BeginFileDrag later reads to measure movement and to
                // mark the dragged item selected.
                dragStartPoint = e.GetPosition(null);
                lastClickedItem = item;
                if (item.Content is FileData)
                {
                    // The types are compared exactly, so a subclass of Image does not match. A
                    // click on such an image inside a ToggleButton returns without focusing or
                    // handling, which leaves the press to the button.
                    if ((e.OriginalSource.GetType() == typeof(Image)) || (e.OriginalSource.GetType() == typeof(cIconImage)))
                    {
                        ToggleButton playButton = (ToggleButton)FindVisualAncestor<ToggleButton>(e.OriginalSource as DependencyObject);
                        if (playButton != null)
                        {
                            return;
                        }
                    }
                    item.Focus();
                    // Handling a press on an already selected item (without Ctrl) keeps the
                    // ListBox from collapsing a multi-selection, so the whole selection can be
                    // dragged. OnListClickSelect later narrows it to one item if the pointer did
                    // not move.
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && item.IsSelected)
                    {
                        e.Handled = true;
                        return;
                    }
                }

                // Click on folder name
                else if (item.Content is FolderData)
                {
                    // Folder rows get the same protection of an existing selection, but they are
                    // not given focus first.
                    if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl) && item.IsSelected)
                    {
                        e.Handled = true;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Starts a shell drag of the selected paths while the left button is held and the pointer
        /// is more than 5 and less than 40 units from dragStartPoint. From (100,100), a move to
        /// (104,103) is exactly 5 and starts nothing, while (110,100) is 10 and starts the drag. A
        /// jump past 40 between move events also starts nothing.
        /// </summary>
        private void BeginFileDrag(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            Point pos = e.GetPosition(null);
            double distance = MainWindow.Distance(dragStartPoint, pos);
            if ((distance > 5) && (distance < 40))
            {
                // The source is matched by its ToString text against these names, which covers the
                // visuals that make up an item's content. A source with any other text starts no
                // drag.
                if (e.OriginalSource.ToString() == "System.Windows.Controls.Image"
                    || e.OriginalSource.ToString() == "System.Windows.Controls.Border"
                    || e.OriginalSource.ToString() == "System.Windows.Controls.TextBlock"
                    || e.OriginalSource.ToString() == "System.Windows.Controls.StackPanel"
                    || e.OriginalSource.ToString() == "OneCommander.FileNameControl"
                    || e.OriginalSource.ToString() == "System.Windows.Documents.Run"
                    || e.OriginalSource.ToString() == "OneCommander.cIconImage"
                    || e.OriginalSource.ToString() == "OneCommander.cThumbnail2"
                )
                {
                    var listBox = (ListBox)sender;
                    if (lastClickedItem == null)
                    {
                        return;
                    }
                    // The pressed item is forced into the selection so it is part of the dragged
                    // set even if the press did not select it.
                    lastClickedItem.IsSelected = true;
                    // isDragging stays true until the finally block or an early exit resets it, so
                    // a move event that arrives while a drag is in progress starts no second one.
                    if (!isDragging)
                    {
                        isDragging = true;
                        bool sideBarOpen = false;
                        // A width over 280 is taken to mean the side panel was already open. This
                        // decides whether the right panel, expanded below, is collapsed again
                        // afterwards.
                        if (PanelMyList.ActualWidth > 280)
                        {
                            sideBarOpen = true;
                        }

                        // Both file and folder rows contribute their full path. Selected items of
                        // any other type are skipped.
                        StringCollection files = new StringCollection();
                        foreach (var file in listBox.SelectedItems)
                        {
                            if (file is FileData f)
                            {
                                files.Add(f.FullPath);
                            }
                            else if (file is FolderData folder)
                            {
                                files.Add(folder.FullPath);
                            }
                        }

                        // With nothing to drag, the flag is reset so the next move can try again.
                        if (files.Count < 1)
                        {
                            isDragging = false;
                            return;
                        }

                        bool pathOk = true;
                        foreach (string myfile in files)
                        {
                            // Any path of 260 characters or more cancels the whole drag with a
                            // message. A 259-character path passes, and a 260-character path
                            // fails.
                            if (myfile.Length >= 260)
                            {
                                pathOk = false;
                                break;
                            }
                        }

                        if (!pathOk)
                        {
                            TwoMessages(false, "", (string)Application.Current.FindResource("stGlobalPathTooLong"));
                            e.Handled = true;
                            isDragging = false;
                            return;
                        }

                        // Layout is brought up to date before the adorner layer of WholeWindow is
                        // looked up. With no adorner layer, no drag starts.
                        WholeWindow.UpdateLayout();
                        var layer = WholeWindow;
                        var adornerLayer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(layer);
                        if (adornerLayer == null)
                        {
                            isDragging = false;
                            return;
                        }
                        try
                        {
                            // A failure while adding the adorner only shows a message, and the
                            // drag still goes ahead.
                            adornerLayer.Add(new FileDropAdorner(layer, files));
                        }
                        catch
                        {
                            ShowNeutralMessage((string)Application.Current.FindResource("stGlobalMultipleFilesFailed"), false);
                        }

                        ExpandRightPanel();
                        ShowNeutralMessage((string)Application.Current.FindResource("stGlobalDragToCopy"), true);

                        // The paths go out as a standard file-drop list, the same format
                        // OnFileDrop reads back when the drop lands in one of these lists.
                        var data = new DataObject();
                        data.SetFileDropList(files);
                        DragDropEffects result;

                        try
                        {
                            // The feedback handler is attached only around DoDragDrop. DoDragDrop
                            // returns only when the drop completes or is cancelled, and offering
                            // All lets the target pick copy, move or link.
                            DragDrop.AddGiveFeedbackHandler(this, OnGiveFeedback);
                            result = DragDrop.DoDragDrop(Files1, data, DragDropEffects.All);
                            // A result of None means no target accepted the data, and that is
                            // reported as a cancelled drag.
                            if (result == DragDropEffects.None)
                            {
                                //The drop was cancelled. 
                                ShowNeutralMessage((string)Application.Current.FindResource("stGlobalDragCancelled"), false);
                            }
                            DragDrop.RemoveGiveFeedbackHandler(this, OnGiveFeedback);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            // The message is cleared only if it is still the drag hint, so the
                            // cancel message or any message shown during the drag stays visible.
                            if (MessageText.Text == (string)Application.Current.FindResource("stGlobalDragToCopy"))
                            {
                                ClearMessage();
                            }
                            isDragging = false;
                            ExitQuickCopy();

                            // Invoking an empty delegate at Render priority lets pending work at
                            // that priority run before the panel is collapsed.
                            lblMyListNumber.Dispatcher.Invoke(DispatcherPriority.Render,
                                new Action(delegate
                                {
                                }));

                            // The right panel is collapsed again over 150 ms only when it was
                            // closed before the drag expanded it.
                            if (!sideBarOpen)
                            {
                                Duration duration = new Duration(TimeSpan.FromMilliseconds(150));
                                Storyboard sb = CreateCollapsePanelAnimation(PanelRight, duration);
                                sb.Begin();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A double-click opens file rows through OpenFileItem. Folder rows and empty space do
        /// nothing here.
        /// </summary>
        private void OnListDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem item = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null)
                return;
            var content = item.Content;

            if (content is FileData)
            {
                FileData file = (FileData)content;
                OpenFileItem(file);
                return;
            }
        }
        /// <summary>
        /// A right-click on an item shows the menu for the whole current selection. A right-click
        /// on the empty ScrollViewer background shows the menu for the last folder list's path,
        /// anchored on Files1. A blank or whitespace path shows nothing.
        /// </summary>
        private void OnListRightClick(object sender, MouseButtonEventArgs e)
        {
            ListBox listBox = (ListBox)sender;
            if (listBox == null)
                return;

            ListBoxItem item = ItemsControl.ContainerFromElement(listBox, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item != null)
            {
                ShowContextMenu(listBox);
                return;
            }
            if (e.OriginalSource is ScrollViewer)
            {
                string s = folderListBoxes[folderListBoxes.Count() - 1].mPath;
                
                if (String.IsNullOrWhiteSpace(s))
                {
                    return;
                }
                ShowContextMenuForPath(s, Files1);
            }
        }
        /// <summary>
        /// Collects the full paths of the selected file and folder rows and opens the menu at the
        /// screen mouse position. An empty selection opens no menu.
        /// </summary>
        private void ShowContextMenu(ListBox listBox)
        {
            var selecedFiles = new List<string>();
            foreach (var file in listBox.SelectedItems)
            {
                if (file is FileData f)
                {
                    selecedFiles.Add(f.FullPath);
                }
                else if (file is FolderData folder)
                {
                    selecedFiles.Add(folder.FullPath);
                }
            }
            if (selecedFiles.Count > 0)
            {
                ShowContextMenu(selecedFiles, WinForms.Control.MousePosition, listBox);
            }
        }
        /// <summary>
        /// The Apps key and Shift+F10: the menu for the selection of the list that has keyboard
        /// focus.
        /// </summary>
        private void ShowContextMenu()
        {
            var focused = FocusManager.GetFocusedElement(this) as DependencyObject;
            if (focused == null)
                return;

            // Walks up from the focused element to its enclosing ListBox. Focus outside any list
            // shows nothing.
            ListBox listBox = Formatting.AncestorFinder.FindAncestor<ListBox>(focused);
            if (listBox != null)
                ShowContextMenu(listBox);
        }

        /// <summary>
        /// Times a name-sorted, top-level listing of C:\ together with the per-file extension and
        /// hidden-flag work, and shows the elapsed milliseconds in a message box. ToArray forces
        /// the whole enumeration inside the timed span.
        /// </summary>
        private void MeasureFileEnumeration()
        {
            Stopwatch sw = new Stopwatch();
            sw.Start();
            DirectoryInfo d = new DirectoryInfo(@"C:\");
            IEnumerable results2 = null;

            var results1 = d.EnumerateFiles("*", System.IO.SearchOption.TopDirectoryOnly);
            results2 = results1.OrderBy(x => x.Name).ToArray();
            foreach (FileInfo file in results2)
            {
                string extension = Path.GetExtension(file.Name).ToLower();
                if (extension.Length > 0)
                {
                    // Drops the leading dot, so ".TXT" lowered to ".txt" becomes "txt". A name
                    // without an extension keeps an empty string.
                    extension = extension.Substring(1, extension.Length - 1);
                }
                if (!Properties.Settings.Default.ShowSystemFiles)
                {
                    if (file.Attributes.HasFlag(System.IO.FileAttributes.Hidden))
                    {
                        continue;
                    }
                }
            }
            sw.Stop();
            MessageBox.Show(sw.ElapsedMilliseconds.ToString());
        }

        /// <summary>
        /// Finds the target directory from what lies under the drop point. A folder row gives that
        /// folder, a share row gives its folder path, and no row gives the list's current path. Any
        /// other row, such as a file, rejects the drop with a message.
        /// </summary>
        private void OnFileDrop(object sender, DragEventArgs e)
        {
            var listBox = (ListBox)sender;
            if (listBox == null)
                return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string targetDirectory = "";
                var targetDirectoryRow = Formatting.AncestorFinder.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
                if (targetDirectoryRow == null)
                {
                    var targetList = Formatting.AncestorFinder.FindAncestor<FileBrowser.FileListBox>((DependencyObject)e.OriginalSource);
                    targetDirectory = targetList.GetCurrentPath();
                }
                else if (targetDirectoryRow.Content.GetType() == typeof(FolderData))
                {
                    FolderData t = (FolderData)targetDirectoryRow.Content;
                    targetDirectory = t.FullPath;
                }
                else if (targetDirectoryRow.Content.GetType() == typeof(ShareData))
                {
                    ShareData t = (ShareData)targetDirectoryRow.Content;
                    targetDirectory = t.FolderFullPath;
                }
                else
                {
                    TwoMessages(false, "", "Not a valid drop/paste location!");
                    return;
                }

                // The dropped paths become one BatchWorker job list. It is a copy when Ctrl is
                // held at drop time, otherwise a move, and the shown count is the number of
                // dropped paths.
                string[] fileDrop = (string[])e.Data.GetData(DataFormats.FileDrop);
                var files = new StringCollection();
                files.AddRange(fileDrop);

                string operation;
                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    operation = "copy";
                }
                else
                {
                    operation = "move";
                }
                BatchWorker.AddFiles(files, targetDirectory, operation);
                string message = String.Format((string)Application.Current.FindResource("stGlobalJobsAdded"), files.Count);
                ShowNeutralMessage(message, false);
                BatchWorker.Run();
            }
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            helper.Cancel();
        }

        /// <summary>
        /// After a 20 ms delay, focuses the Files1 container at the index of the last folder list's
        /// selected item, or at the first item when none is selected. If Files1 has not generated a
        /// container for that index, nothing is focused.
        /// </summary>
        private async Task FocusFileAtFolderSelectionAsync(string newPath)
        {
            await Task.Delay(20);
            var folderList = folderListBoxes[folderListBoxes.Count() - 1];

            var current = folderList.SelectedItem;
            var ListBoxItemList = folderList.FolderCollection;
            if (current == null)
            {
                current = ListBoxItemList.First();
            }
            int n = ListBoxItemList.IndexOf(current);
            ListBoxItem container = Files1.ItemContainerGenerator.ContainerFromIndex(n) as ListBoxItem;
            if (!(container is null))
            {
                container.Focus();
            }
        }

        /// <summary>
        /// Disposing and then nulling the field makes repeated calls do nothing.
        /// </summary>
        private void DisposeSubscription()
        {
            if (subscription != null)
            {
                subscription.Dispose();
                subscription = null;
            }
        }

        private void OpenLog()
        {
            MyLogger.ShowLog();
        }

        /// <summary>
        /// The processor window is created once and reused on later calls. With a non-blank
        /// operation, the current selection is added and the operation is set. A blank operation
        /// only shows the window.
        /// </summary>
        private void ShowFileProcessor(string operation = "")
        {
            if (fileProcessor == null)
            {
                fileProcessor = new WindowFileProcessor(thiswindow);
            }
            fileProcessor.Show();
            if (!String.IsNullOrWhiteSpace(operation))
            {
                fileProcessor.myFileProcessor
                    .AddFiles(GetSelectedFiles(), "");
                fileProcessor.myFileProcessor.SetOperation(operation);
            }
        }


        /// <summary>
        /// Puts client on AnimationLayer and moves it from source's top-left corner to
        /// destination's top-left corner, both in WholeWindow coordinates, over one second. During
        /// the next second it scales client to three times its size and fades it out. When the fade
        /// completes, client is removed from the layer.
        /// </summary>
        private void AnimateControl(FrameworkElement client, FrameworkElement source, FrameworkElement destination)
        {
            client.RenderTransformOrigin = new Point(0.5, 0.5);
            AnimationLayer.Children.Add(client);


            //// This sets the initial transformations.
            var children = new TransformGroup();
            // The translate must be child 0 and the scale child 1, because both are fetched back
            // by those indexes below.
            children.Children.Add(new TranslateTransform());
            children.Children.Add(new ScaleTransform(1, 1));
            client.RenderTransform = children;

            var sourcespos = source.TransformToAncestor(WholeWindow).Transform(new Point(0, 0));

            // Find the position of the destination object.
            var destinationpos = destination.TransformToAncestor(WholeWindow).Transform(new Point(0, 0));

            // This animates the client to the destination.
            var sourcedest = new DoubleAnimation();
            sourcedest.From = sourcespos.X;
            sourcedest.To = destinationpos.X;
            sourcedest.Duration = new Duration(TimeSpan.FromSeconds(1));
            sourcedest.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };

            var sourcedest2 = new DoubleAnimation();
            sourcedest2.From = sourcespos.Y;
            sourcedest2.To = destinationpos.Y;
            sourcedest2.Duration = new Duration(TimeSpan.FromSeconds(1));
            sourcedest2.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };

            var sourcezoom = new DoubleAnimation();
            sourcezoom.From = 1;
            sourcezoom.To = 3;
            // The one-second BeginTime makes the zoom, like the fade, start only when the move has
            // finished, so the whole effect lasts two seconds.
            sourcezoom.BeginTime = TimeSpan.FromSeconds(1);
            sourcezoom.Duration = new Duration(TimeSpan.FromSeconds(1));
            sourcezoom.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };

            var translate =
                ((TranslateTransform)
                    (((TransformGroup)client.RenderTransform).Children[0]));
            translate.BeginAnimation(TranslateTransform.XProperty, sourcedest);
            translate.BeginAnimation(TranslateTransform.YProperty, sourcedest2);

            var toZoom =
                ((ScaleTransform)
                    (((TransformGroup)client.RenderTransform).Children[1]));
            // The scale centre is set to the destination position, given in WholeWindow
            // coordinates.
            toZoom.CenterX = destinationpos.X;
            toZoom.CenterY = destinationpos.Y;
            toZoom.BeginAnimation(ScaleTransform.ScaleXProperty, sourcezoom);
            toZoom.BeginAnimation(ScaleTransform.ScaleYProperty, sourcezoom);

            var fadeout = new DoubleAnimation();
            fadeout.From = 1;
            fadeout.To = 0;
            fadeout.BeginTime = TimeSpan.FromSeconds(1);
            fadeout.Duration = new Duration(TimeSpan.FromSeconds(1));

            // Without this removal, the fully transparent client would stay in AnimationLayer
            // after the fade.
            fadeout.Completed += delegate
            {
                AnimationLayer.Children.Remove(client);
            };
            client.BeginAnimation(UIElement.OpacityProperty, fadeout);

        }



    }
}
