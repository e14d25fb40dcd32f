/*
 * Event handlers for the main window's conflict options, sort headers, column splitters and
 * drag-and-drop targets. The sort handlers change the SortDirs or SortFiles state of the tab
 * selected in TabList2. ApplyFolderSort and ApplyFileSort then push that state to the lists, and
 * ApplyFileSort also saves it to Settings.Default. The drop handlers collect FileDrop paths into a
 * StringCollection and take the target folder from the data behind the ListBoxItem under the
 * pointer. They pick the operation from the Ctrl key, queue the paths on BatchWorker and start it
 * with Run. UpdateColumnLayout and SyncFolderPanelWidth keep the column widths, the splitter
 * slider margin and the saved panel width in step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Management;
using System.Diagnostics;
using Taskbar = System.Windows.Shell.TaskbarItemInfo;
using Microsoft.VisualBasic.FileIO;
using System.Windows.Threading;
using System.Collections.Specialized;
using System.Windows.Interop;
using OneCommander.Properties;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using Microsoft.Win32;
using Cryptography.Utilities;
using Formatting;


namespace OneCommander
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Each of the five conflict labels is first cut to the first character of its resource
        /// text, and only the option that raised the event gets its full text back. Each of those
        /// texts must therefore be non-empty, since Substring(0, 1) throws on an empty string.
        /// </summary>
        private void OnConflictOptionChecked(object sender, RoutedEventArgs e)
        {
            string conflictText1 = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8414));
            string conflictText2 = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8448));
            string conflictText3 = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8482));
            string conflictText4 = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x84b2));
            string conflictText5 = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x84e6));

            System.Windows.FrameworkElement source = e.Source as System.Windows.FrameworkElement;

            optqConflict1.Content = conflictText1.Substring(0, 1);
            optqConflict2.Content = conflictText2.Substring(0, 1);
            optqConflict3.Content = conflictText3.Substring(0, 1);
            optqConflict4.Content = conflictText4.Substring(0, 1);
            optqConflict5.Content = conflictText5.Substring(0, 1);

            // The sender's element name picks which conflict value goes to
            // BatchWorker.SetOnConflict. A name that matches none of the five leaves the policy
            // unchanged and every label shortened.
            string name = source.Name;

            if (name == CryptoHelper.LookupString(0x8514))
            {
                BatchWorker.SetOnConflict(CryptoHelper.LookupString(0x60d2));
                optqConflict1.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8414));
            }
            else if (name == CryptoHelper.LookupString(0x8532))
            {
                BatchWorker.SetOnConflict(CryptoHelper.LookupString(0x85aa));
                optqConflict2.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8448));
            }
            else if (name == CryptoHelper.LookupString(0x8550))
            {
                BatchWorker.SetOnConflict(CryptoHelper.LookupString(0x1f4c));
                optqConflict3.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8482));
            }
            else if (name == CryptoHelper.LookupString(0x856e))
            {
                BatchWorker.SetOnConflict(CryptoHelper.LookupString(0x41b8));
                optqConflict4.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x84b2));
            }
            else if (name == CryptoHelper.LookupString(0x858c))
            {
                BatchWorker.SetOnConflict(CryptoHelper.LookupString(0x626a));
                optqConflict5.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x84e6));
            }
        }

        /// <summary>
        /// Clicking the same folder criterion again flips the direction. Switching to a new
        /// criterion starts Ascending, or Descending when the read-back value equals the 0x2106
        /// string. For example, coming from another criterion this handler sets Descending, and a
        /// second click sets Ascending.
        /// </summary>
        private void OnFolderSortDateClick(object sender, MouseButtonEventArgs e) // SortDirectories
        {
            TabData tab = (TabData)TabList2.SelectedItem;
            var sder = tab.SortDirs;
            var sby = sder.SortBy;
            sder.SortBy = CryptoHelper.LookupString(0x2106);
            // SortBy is read back after assignment, so the comparisons use whatever value the
            // SortDirs setter actually stored.
            var sby_ = sder.SortBy;

            if (sby_ != CryptoHelper.LookupString(0x2106))
            {
                if (sby == sby_)
                {
                    if (sder.SortDirection == ListSortDirection.Ascending)
                    {
                        sder.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        sder.SortDirection = ListSortDirection.Ascending;
                    }
                }
                else
                {
                    sder.SortDirection = ListSortDirection.Ascending;
                }
            }
            else
            {
                if (sby == sby_)
                {
                    if (sder.SortDirection == ListSortDirection.Ascending)
                    {
                        sder.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        sder.SortDirection = ListSortDirection.Ascending;
                    }
                }
                else
                {
                    sder.SortDirection = ListSortDirection.Descending;
                }
            }

            // The direction is settled before the sort is applied, so the folder list sorts only
            // once.
            ApplyFolderSort();
        }

        /// <summary>
        /// Uses the same toggle rule as the folder date handler, but selects the 0x248a criterion.
        /// The branch is still chosen by comparing with the 0x2106 string.
        /// </summary>
        private void OnFolderSortSizeClick(object sender, MouseButtonEventArgs e) // SortDirectoriesSize
        {
            TabData tab = (TabData)TabList2.SelectedItem;
            var sder = tab.SortDirs;

            var sby = sder.SortBy;
            sder.SortBy = CryptoHelper.LookupString(0x248a);
            var sby_ = sder.SortBy;

            if (sby_ != CryptoHelper.LookupString(0x2106))
            {
                if (sby == sby_)
                {
                    if (sder.SortDirection == ListSortDirection.Ascending)
                    {
                        sder.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        sder.SortDirection = ListSortDirection.Ascending;
                    }
                }
                else
                {
                    sder.SortDirection = ListSortDirection.Ascending;
                }
            }
            else
            {
                if (sby == sby_)
                {
                    if (sder.SortDirection == ListSortDirection.Ascending)
                    {
                        sder.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        sder.SortDirection = ListSortDirection.Ascending;
                    }
                }
                else
                {
                    sder.SortDirection = ListSortDirection.Descending;
                }
            }

            ApplyFolderSort();
        }

        // SortFiles

        private void OnFileSortButtonClick(object sender, RoutedEventArgs e) // SortFiles
        {
            TabData tab = (TabData)TabList2.SelectedItem;
            var sfil = tab.SortFiles;
            System.Windows.FrameworkElement source = e.Source as System.Windows.FrameworkElement;

            // The previous criterion is captured before the button name can change it. A click
            // from a control whose name matches none of the four leaves SortBy as it was, so the
            // direction simply flips.
            string previousSortBy = sfil.SortBy.ToString();

            string name = source.Name;

            if (name == CryptoHelper.LookupString(0x85bc))
            {
                sfil.SortBy = CryptoHelper.LookupString(0x204e);
            }
            else if (name == CryptoHelper.LookupString(0x85d6))
            {
                sfil.SortBy = CryptoHelper.LookupString(0x203a);
            }
            else if (name == CryptoHelper.LookupString(0x85f0))
            {
                sfil.SortBy = CryptoHelper.LookupString(0x2106);
            }
            else if (name == CryptoHelper.LookupString(0x860a))
            {
                sfil.SortBy = CryptoHelper.LookupString(0x2082);
            }

            // A newly chosen criterion starts Ascending, except the 0x2106 criterion, which starts
            // Descending. Choosing the same criterion again always flips the direction.
            if (sfil.SortBy != CryptoHelper.LookupString(0x2106))
            {
                if (previousSortBy == sfil.SortBy)
                {
                    if (sfil.SortDirection == ListSortDirection.Ascending)
                    {
                        sfil.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        sfil.SortDirection = ListSortDirection.Ascending;
                    }
                }
                else
                {
                    sfil.SortDirection = ListSortDirection.Ascending;
                }
            }
            else
            {
                if (previousSortBy == sfil.SortBy)
                {
                    if (sfil.SortDirection == ListSortDirection.Ascending)
                    {
                        sfil.SortDirection = ListSortDirection.Descending;
                    }
                    else
                    {
                        sfil.SortDirection = ListSortDirection.Ascending;
                    }
                }
                else
                {
                    sfil.SortDirection = ListSortDirection.Descending;
                }

            }

            // Labels are refreshed before sorting, and the view then scrolls so the selected file
            // stays visible after reordering. Marking the event handled stops it from bubbling to
            // parent elements.
            UpdateSortButtonLabels();
            ApplyFileSort();
            Files1.ScrollIntoView(Files1.SelectedItem);

            e.Handled = true;
        }


        /// <summary>
        /// Every sort button is first reset to its plain resource text. Only the button for the
        /// tab's current file criterion then gets the direction arrow appended.
        /// </summary>
        private void UpdateSortButtonLabels()
        {
            string arrow;

            TabData tab = (TabData)TabList2.SelectedItem;

            btnSortType.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8624)); // type
            btnSortName.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8640)); // name
            btnSortDate.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x865c)); // date
            btnSortSize.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8678)); // size

            // Ascending normally uses the 0x8694 arrow and Descending the 0x869a arrow.
            if (tab.SortFiles.SortDirection == ListSortDirection.Ascending)
            {
                arrow = CryptoHelper.LookupString(0x8694);
            }
            else
            {
                arrow = CryptoHelper.LookupString(0x869a);
            }

            string sortBy = tab.SortFiles.SortBy;

            if (sortBy == CryptoHelper.LookupString(0x204e))
            {
                btnSortType.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8624)) + arrow;
            }
            else if (sortBy == CryptoHelper.LookupString(0x203a))
            {
                btnSortName.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8640)) + arrow;
            }
            else if (sortBy == CryptoHelper.LookupString(0x2106))
            {
                // For the 0x2106 criterion the arrow pair is swapped. Ascending shows 0x869a,
                // which matches that criterion starting in the Descending direction.
                if (tab.SortFiles.SortDirection == ListSortDirection.Ascending)
                {
                    arrow = CryptoHelper.LookupString(0x869a);
                } else
                {
                    arrow = CryptoHelper.LookupString(0x8694);
                }
                btnSortDate.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x865c)) + arrow;
            }
            else if (sortBy == CryptoHelper.LookupString(0x2082))
            {
                btnSortSize.Content = (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x8678)) + arrow;
            }
        }

        /// <summary>
        /// Removes only the SortDescriptions of FileCollection's default view and leaves any
        /// CustomSort in place.
        /// </summary>
        private void ClearFileSortDescriptions()
        {
            var lcv = (System.Windows.Data.ListCollectionView)CollectionViewSource.GetDefaultView(FileCollection);
            lcv.SortDescriptions.Clear();
        }

     

        /// <summary>
        /// DeferRefresh holds back re-sorting until the using block ends, so clearing and resetting
        /// the sort triggers one refresh instead of several.
        /// </summary>
        private void ApplyFileSort() // sort files
        { 
            var sw = new System.Diagnostics.Stopwatch();
            sw.Start();

            using (FileView.DeferRefresh())
            {
                TabData tab = (TabData)TabList2.SelectedItem;
                FileView.SortDescriptions.Clear();

                // Two criteria sort through a custom comparer on the default view, which receives
                // a flag that is true for Descending. Every other SortBy value is passed to
                // SortDescription as a property name, so it must name a property of the file
                // items.
                if (tab.SortFiles.SortBy == CryptoHelper.LookupString(0x203a))
                {
                    var lcv = (System.Windows.Data.ListCollectionView)CollectionViewSource.GetDefaultView(FileCollection);
                    lcv.CustomSort = new NaturalStringComparerFiles2(tab.SortFiles.SortDirection == ListSortDirection.Descending);
                }
                else if (tab.SortFiles.SortBy == CryptoHelper.LookupString(0x204e))
                {
                    var lcv = (System.Windows.Data.ListCollectionView)CollectionViewSource.GetDefaultView(FileCollection);
                    lcv.CustomSort = new NaturalStringComparerFilesType(tab.SortFiles.SortDirection == ListSortDirection.Descending);
                }
                else
                {
                    FileView.SortDescriptions.Add(new SortDescription(tab.SortFiles.SortBy, tab.SortFiles.SortDirection));
                }
                // The chosen criterion and direction are stored in the settings each time the sort
                // is applied.
                Settings.Default.SortFilesBy = tab.SortFiles.SortBy;
                Settings.Default.SortFilesDirection = tab.SortFiles.SortDirection;
            }
            sw.Stop();
        }

      

        /// <summary>
        /// Only the last entry of folderListBoxes is re-sorted with the tab's folder sort, so the
        /// list must hold at least one box or the index becomes -1.
        /// </summary>
        private void ApplyFolderSort() // sort folders
        {
            TabData tab = (TabData)TabList2.SelectedItem;
            folderListBoxes[folderListBoxes.Count() - 1].SortFolders(tab.SortDirs);
        }

        /// <summary>
        /// Handles two data formats on their own: FileDrop paths are queued for the drive under the
        /// pointer, and data in the 0x825c format is passed to OnDriveDrop. If both formats are
        /// present, both paths run.
        /// </summary>
        private void OnDrivesListDrop(object sender, System.Windows.DragEventArgs e) // drive item drag drop
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                string targetFolder = "";
                // The drop usually lands on an element inside the item template, so the handler
                // walks up to the enclosing ListBoxItem to find which drive was hit.
                ListBoxItem droptarget = AncestorFinder.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                StringCollection filesToCopy = new StringCollection();
                filesToCopy.AddRange(files);

                if (droptarget == null) // if not a valid drop target
                {
                    TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x81e8)));
                    return;
                }

                // GetType() requires an exact type match, so subclasses of DriveData or
                // SpecialDrive are rejected. A regular drive target is the drive letter plus the
                // 0x76a6 suffix, and a special drive uses its FolderPath.
                if (droptarget.Content.GetType() == typeof(DriveData))
                {
                    var targetDriveData = (DriveData)droptarget.Content;
                    targetFolder = targetDriveData.DriveLetter + CryptoHelper.LookupString(0x76a6);
                }
                else if (droptarget.Content.GetType() == typeof(SpecialDrive))
                {
                    var targetDriveData = (SpecialDrive)droptarget.Content;
                    targetFolder = targetDriveData.FolderPath;
                }
                else
                {
                    TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x81e8)));
                    return;
                }

                var movecopy = "";

                
                // The Ctrl state is read when the drop happens, not when the drag began, and it
                // chooses between the two operation strings given to BatchWorker.AddFiles.
                if (Keyboard.IsKeyDown(Key.LeftCtrl) | Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    movecopy = CryptoHelper.LookupString(0x726e);
                }
                else
                {
                    movecopy = CryptoHelper.LookupString(0x61d2);
                }

                // The status message shows the number of dropped paths through the resource format
                // string, for example 3 for three dropped items.
                string operationstr = string.Format((string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x746e)), filesToCopy.Count);
                ShowNeutralMessage(operationstr, false);

                // Files are queued before Run, and the target is recorded as a recent destination
                // between the two calls.
                BatchWorker.AddFiles(filesToCopy, targetFolder, movecopy);
                RecentDestinationsList.AddPath(targetFolder);
               
                BatchWorker.Run();
            }

            if (e.Data.GetDataPresent(CryptoHelper.LookupString(0x825c)))
            {
                OnDriveDrop(sender, e);
            }
        }


        /// <summary>
        /// After the splitter drag, the column layout is recomputed and the splitter height is set
        /// back to 40.
        /// </summary>
        private void OnColumnSplitterDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            UpdateColumnLayout();
            GridSplitterFolders.Height = 40;
        }

        /// <summary>
        /// preferredWidth of 0 means no width is requested. In that case the current width of the
        /// drives and folders column is only saved.
        /// </summary>
        private void UpdateColumnLayout(int preferredWidth = 0)
        {
            TabData tab = (TabData)TabList2.SelectedItem;
            tab.IsExpanded = false;

            // On windows narrower than 1024 the saved folder panel width is capped at 300, and the
            // drives column minimum is fixed at 360.
            if (WholeWindow.ActualWidth < 1024 && Settings.Default.FolderPanelWidth > 300)
            {
                Settings.Default.FolderPanelWidth = 300;
            }

            // For example, a panel width of 250 on a 1200-wide window gives 160 + 250 + 30 = 440
            // as the minimum width of the drives and folders column.
            var minDrivesWidth = 160 + Settings.Default.FolderPanelWidth + 30;

            if (WholeWindow.ActualWidth < 1024)
            {
                minDrivesWidth = 360;
            }

            ColumnDrivesFolders.MinWidth = minDrivesWidth;

            // Invoking a no-op at Render priority makes the calls wait until pending work at that
            // priority or higher is done, so the ActualWidth values read next reflect the new
            // minimum.
            thiswindow.Dispatcher.Invoke(DispatcherPriority.Render, new Action(DoNothing));
            ColumnDrivesFolders.Dispatcher.Invoke(DispatcherPriority.Render, new Action(DoNothing));
            var whole = GetContentWidth();

            // A requested width is used only if it exceeds the minimum and leaves more than 400
            // for the files column. For example, with a total of 1400, a request of 500 and a
            // minimum of 440, the columns get star weights of 500 and 900.
            if (preferredWidth != 0 && preferredWidth > minDrivesWidth && (whole - preferredWidth) > 400)
            {
                ColumnDrivesFolders.Width = new GridLength(preferredWidth, GridUnitType.Star);
                ColumnFiles.Width = new GridLength(whole - preferredWidth, GridUnitType.Star);
            }
            else
            {
                if (ColumnDrivesFolders.ActualWidth > 0)
                {
                    Settings.Default.FolderBrowserWidth = (int)ColumnDrivesFolders.ActualWidth;
                }
            }

            // The files column may grow only until the drives column keeps its minimum plus 10.
            // For example, 1400 - 440 - 10 = 950.
            var maxcolfiles = whole - minDrivesWidth - 10;
            ColumnFiles.MaxWidth = maxcolfiles;
            ColumnFiles.MinWidth = 400;

            if (dragOverlay != null)
            {
                dragOverlay.InvalidateVisual();
            }

            // The slider margin is 188 minus the panel width, so a width of 250 gives a left
            // margin of -62. SyncFolderPanelWidth uses the same formula.
            FilesSplitterSlider.Margin = new Thickness(-Settings.Default.FolderPanelWidth + 200 - 12, 0, 0, 0);
            isResizing = false;
            AnimateResize(true, -1);
        }

        private void OnColumnSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) // column positions
        {
            RefreshSplitterLayout();
        }

        private void RefreshSplitterLayout()
        {
         
        }

        /// <summary>
        /// Turns the slider value into a panel width of 200 plus the value, for example a value of
        /// 50 gives 250, and then moves the slider by the matching margin.
        /// </summary>
        private void SyncFolderPanelWidth()
        {
            Settings.Default.FolderPanelWidth = (int)(200 + FilesSplitterSlider.Value);
            FilesSplitterSlider.Margin = new Thickness(-Settings.Default.FolderPanelWidth + 200 - 12, 0, 0, 0);
        }

        private void Drives_Initialized(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Starts from the parent of root, so root itself is never returned. The result is the
        /// nearest visual ancestor of type T, or null when there is none.
        /// VisualTreeHelper.GetParent throws for objects that are not Visual or Visual3D, and the
        /// catch turns those cases into null.
        /// </summary>
        private DependencyObject FindVisualAncestor<T>(DependencyObject root) where T : class
        {
            try
            {
                var dependencyObject = VisualTreeHelper.GetParent(root);

                while (dependencyObject != null && !(dependencyObject is T))
                {
                    dependencyObject = VisualTreeHelper.GetParent(dependencyObject);
                }

                return dependencyObject;
            } catch
            {
                return null;
            }
            
        }

        /// <summary>
        /// Drag entering a drop target: either Ctrl key means copy, otherwise move, as the drop
        /// handlers decide and OnGiveFeedback shows. An effect the source does not allow becomes
        /// none.
        /// </summary>
        private void OnListDragOver(object sender, System.Windows.DragEventArgs e)
        {
            if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                e.Effects = System.Windows.DragDropEffects.Copy & e.AllowedEffects;
            else
                e.Effects = System.Windows.DragDropEffects.Move & e.AllowedEffects;
            // Marking the event handled keeps other handlers along the route from changing the
            // chosen effect.
            e.Handled = true;
        }

        /// <summary>
        /// Files dropped on My List wait there, with no destination, until its Copy to or Move to
        /// hands them to the queue.
        /// </summary>
        private void OnMyListDrop(object sender, System.Windows.DragEventArgs e)
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                StringCollection files = new StringCollection();
                files.AddRange((string[])e.Data.GetData(System.Windows.DataFormats.FileDrop));
                // Data without FileDrop is ignored here without any message, unlike the other drop
                // handlers.
                _myList.AddFiles(files, "", "");
            }
        }

        /// <summary>
        /// Only tabs are valid targets here. A tab whose path equals the 0x72c8 string is refused
        /// with a message, and that message text is shown as it is rather than looked up as a
        /// resource.
        /// </summary>
        private void FolderList_Drop(object sender, System.Windows.DragEventArgs e) // folder list drop
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {
                ListBoxItem droptarget = AncestorFinder.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                StringCollection filesToCopy = new StringCollection();
                filesToCopy.AddRange(files);

                if (droptarget == null) // if not a valid drop target
                {
                    TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x81e8)));
                    return;
                }

                string targetFolder;

                if (droptarget.Content.GetType() == typeof(TabData))
                {
                    var targetFolderData = (TabData)droptarget.Content; // tab data
                    targetFolder = targetFolderData.TabPath;
                    if (targetFolder == CryptoHelper.LookupString(0x72c8))
                    {
                        TwoMessages(false, "", CryptoHelper.LookupString(0x86a0));
                        return;
                    }
                }

                else
                {
                    TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x81e8)));
                    return;
                }

                var movecopy = "";
                if (Keyboard.IsKeyDown(Key.LeftCtrl) | Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    movecopy = CryptoHelper.LookupString(0x726e);
                }
                else
                {
                    movecopy = CryptoHelper.LookupString(0x61d2);
                }

                // A lower-cased target equal to the 0x86d4 string ends the drop silently, after
                // the operation has already been chosen. Unlike the drive and file drops, this
                // handler does not add the target to RecentDestinationsList.
                if (targetFolder.ToLower().Equals(CryptoHelper.LookupString(0x86d4)))
                {
                    return;
                }

                string operationstr = string.Format((string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x746e)), filesToCopy.Count);
                ShowNeutralMessage(operationstr, false);

                BatchWorker.AddFiles(filesToCopy, targetFolder, movecopy);
                BatchWorker.Run();
            }
        }

        /// <summary>
        /// A drop can target either a tab, through its TabPath, or a path entry, through its
        /// FullPath. Any other content, or no item under the pointer, shows the same invalid-target
        /// message.
        /// </summary>
        private void FilesList_Drop(object sender, System.Windows.DragEventArgs e) // files list drop
        {
            if (e.Data.GetDataPresent(System.Windows.DataFormats.FileDrop))
            {

                ListBoxItem droptarget = AncestorFinder.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
                string[] files = (string[])e.Data.GetData(System.Windows.DataFormats.FileDrop);
                StringCollection filesToCopy = new StringCollection();
                filesToCopy.AddRange(files);

                if (droptarget == null) // if not a valid drop target
                {
                    TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x81e8)));
                    return;
                }

                string targetFolder;

                if (droptarget.Content.GetType() == typeof(TabData)) // tab data
                {
                    var targetFolderData = (TabData)droptarget.Content; // tab data
                    targetFolder = targetFolderData.TabPath;
                }
                else if (droptarget.Content.GetType() == typeof(PathData))
                {
                    var targetFolderData = (PathData)droptarget.Content;
                    targetFolder = targetFolderData.FullPath;
                }
                else
                {
                    TwoMessages(false, "", (string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x81e8)));
                    return;
                }

                var movecopy = "";
                if (Keyboard.IsKeyDown(Key.LeftCtrl) | Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    movecopy = CryptoHelper.LookupString(0x726e);
                }
                else
                {
                    movecopy = CryptoHelper.LookupString(0x61d2);
                }

                string operationstr = string.Format((string)System.Windows.Application.Current.FindResource(CryptoHelper.LookupString(0x746e)), filesToCopy.Count);
                ShowNeutralMessage(operationstr, false);

                BatchWorker.AddFiles(filesToCopy, targetFolder, movecopy);
                RecentDestinationsList.AddPath(targetFolder);
                BatchWorker.Run();
            }
        }

        /// <summary>
        /// The click counts only inside the item's top band, which is the larger of
        /// Settings.Default.ItemHeight and 21 because the two tests are joined by OR. For example,
        /// with an ItemHeight of 18, clicks with Y below 21 qualify.
        /// </summary>
        private void OnTabItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            var targetItem = ItemsControl.ContainerFromElement((ListBox)sender,
                                    e.OriginalSource as DependencyObject) as ListBoxItem;

            if (targetItem != null)
            {
                var pos = Mouse.GetPosition(targetItem);

                if (pos.Y < Settings.Default.ItemHeight || pos.Y < 21)
                {
                    // The event is marked handled before the content type is checked, so a
                    // qualifying click is consumed even when it opens no menu, such as a tab whose
                    // path contains the 0x17b4 string.
                    e.Handled = true;
                    if (targetItem.Content.GetType() == typeof(TabData))
                    {
                        var item = (TabData)targetItem.Content;

                        if (item.TabPath.Contains(CryptoHelper.LookupString(0x17b4)))
                        {
                            return;
                        }

                        ShowContextMenuForPath(item.TabPath, targetItem);
                    }
                }
            }
        }
    }
}
