/*
 * Event handlers for the main window that turn clicks, keys and stylus input into actions: context
 * menus for paths in the file, folder and share lists, a text search in the current folder,
 * opening a console, feedback and crash reporting, and resizing the folder panel. Most handlers
 * read or write Settings.Default as shared state. CurrentPath feeds the search, the console's
 * starting folder and the path context menu, and FolderPanelWidth is kept in step with the
 * splitter slider. Context menus all go through ShowContextMenuForPath or ShowContextMenu, given a
 * path and the element to show the menu against.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Markup;
using OneCommander.Properties;
using Cryptography.Utilities;

#pragma warning disable CS0168
#pragma warning disable CS0162

namespace OneCommander
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged,IComponentConnector, IStyleConnector
    {
        private void OnHelpLinkClick(object sender, RoutedEventArgs e) //open Help Page 
        {
            Process.Start(@"https://github.com/brasafen-OC/OneCommander/wiki/Home");
        }


        private void OnCurrentPathMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The menu is for the folder stored in settings, not for anything under the mouse, and
            // it is anchored on the Files1 list.
            ShowContextMenuForPath(Settings.Default.CurrentPath, Files1);
        }


        private void OnFolderItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The sender may be a child element, so the handler walks up the visual tree to the
            // owning FolderListBox; a click outside one does nothing.
            FolderListBox FolderListEntry = Formatting.AncestorFinder.FindAncestor<FolderListBox>((DependencyObject)sender);
            if (FolderListEntry == null) { return; }

            ShowContextMenuForPath(FolderListEntry.mPath, FolderListEntry);
        }


        private void OnFileListMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops it from routing further, so no other mouse-down
            // handler acts on this click.
            e.Handled = true;

            ListBox lv = (ListBox)sender;
            if (lv == null) return;

            List<string> allpath1 = new List<string>();
            IList SelectedItemsSource = lv.SelectedItems; ;
            foreach (FileData SelectedItemEntry in SelectedItemsSource) { if (SelectedItemEntry != null) { allpath1.Add(SelectedItemEntry.FullPath); } }
            // The container under the mouse is found before branching, because it is only needed
            // when nothing is selected.
            ListBoxItem container = ItemsControl.ContainerFromElement(lv, e.OriginalSource as DependencyObject) as ListBoxItem;
            // Three cases: one selected item gets a menu on its own row, several get one shared
            // menu at the cursor, and an empty selection falls back to the row that was clicked.
            switch (allpath1.Count())
            {
                case var tmp1 when tmp1 > 0:
                    switch (allpath1.Count())
                    {
                        case 1:
                            {
                                object target = null;
                                // The selected item's row may have no generated container, for
                                // example when it is scrolled out of a virtualized list; the menu
                                // is then anchored on the list itself.
                                FrameworkElement itemModified = lv.ItemContainerGenerator.ContainerFromItem(lv.SelectedItem) as FrameworkElement;
                                if (itemModified != null)
                                {
                                    target = itemModified;
                                }
                                else
                                {
                                    target = lv;
                                }

                                ShowContextMenuForPath(allpath1[0], target);
                                break;
                            }

                        // With several paths there is no single row to anchor on, so the menu
                        // opens at the current screen position of the mouse.
                        default: { ShowContextMenu(allpath1, System.Windows.Forms.Control.MousePosition, null); } break;
                    }

                    break;

                default:
                    // A click on empty space in the list finds no container and shows no menu.
                    if (container != null)
                    {
                        FileData clickedEntry = (FileData)container.Content;
                        if (clickedEntry != null)
                        {
                            allpath1.Add(clickedEntry.FullPath);
                            ShowContextMenuForPath(allpath1[0], container);
                        }
                    }

                    break;
            }
        }

        private void OnRichTabsToggled(object sender, RoutedEventArgs e)
        {
            // The setting is written before the check, so turning rich tabs off saves the choice
            // but does not reload the open tabs.
            Settings.Default.UseRichTabs = RichTabsToggle.IsChecked.Value;

            if (Settings.Default.UseRichTabs == true)
            {
                ShowNeutralMessage(CryptoHelper.LookupString(38826), false);
                // Turning rich tabs on reloads each open tab's file list so the new display mode
                // shows at once.
                foreach (TabData td in Tabs.GetTabs())
                {
                    td.updateFileList();
                }
            }
        }


        private void OnLoginRequested(object sender, RoutedEventArgs e)
        {
            // The flag is set before ListShares runs so that listing the shares of the second
            // folder box, under its current title, asks for a login.
            folderListBoxes[1].LoginPrompt = true;
            folderListBoxes[1].ListShares(folderListBoxes[1].Title, null);

        }


        private void OnLanguageChanged(object sender, RoutedEventArgs e) //language change
        {
            // The language is read from settings rather than from the sender, so the setting must
            // already hold the new choice when this event fires.
            LanguageUtil.LanguageChange(Settings.Default.Language);
        }


        private void OnPathItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The row is found from the element actually clicked, so a click between rows finds
            // none and returns.
            ListBoxItem FolderListEntry = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (FolderListEntry == null) return;

            // The type check is exact, so content of any other type, including a subclass, shows
            // no menu.
            if (FolderListEntry.Content.GetType() == typeof(PathData))
            {
                PathData sharedFolder = (PathData)FolderListEntry.Content;
                ShowContextMenuForPath((sharedFolder.FullPath), FolderListEntry);
            }
        }


        private void OnEntryItemMouseDown(object sender, MouseButtonEventArgs e)
        {
            ListBoxItem FolderListEntry = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (FolderListEntry == null) return;

            // The same pattern as path items, but for list entries: only content of exactly this
            // type gets a menu for its full path.
            if (FolderListEntry.Content.GetType() == typeof(cListEntry))
            {
                cListEntry sharedFolder = (cListEntry)FolderListEntry.Content;
                ShowContextMenuForPath((sharedFolder.FullPath), FolderListEntry);
            }
        }

        /// <summary>
        /// Gives the search result box the same drag, click, double-click, right-click and drop
        /// handling as the file lists. Each call adds the handlers again, so it must run only once
        /// or every event would be handled twice.
        /// </summary>
        private void SubscribeSearchBoxEvents()
        {
            myFFBox.MouseMove += BeginFileDrag;
            myFFBox.PreviewMouseLeftButtonDown += OnListMouseDown;
            myFFBox.PreviewMouseLeftButtonUp += OnListClickSelect;
            myFFBox.PreviewMouseDoubleClick += OnListDoubleClick;
            myFFBox.MouseRightButtonUp += OnListRightClick;
            myFFBox.Drop += OnFileDrop;
            myFFBox.DragEnter += OnListDragOver;
        }
      
        private void StartSearch()
        {
            // Any running search is stopped before the results are cleared, and only then does a
            // new search start.
            myFFBox.Stop();
            myFFBox.Clear(); //clear all
            // The search root is copied from the current folder at the moment the search starts
            // and is then read back from the box, so LoadDirectory searches the folder the box now
            // holds, matching the text typed in SearchFileName.
            myFFBox.SetCurrentPath(Settings.Default.CurrentPath);
            myFFBox.LoadDirectory(myFFBox.GetCurrentPath(), SearchFileName.Text);
        }

        private void OnSearchButtonClick(object sender, RoutedEventArgs e)
        {
            StartSearch();
        }

        private void OnStopSearchClick(object sender, RoutedEventArgs e)
        {
            myFFBox.Stop();
        }

        private void OnClearSearchClick(object sender, RoutedEventArgs e)
        {
            // Clearing stops the search first, so the list is emptied only after the previous
            // search has been halted.
            myFFBox.Stop();
            myFFBox.Clear();
        }



        private void OnSearchBoxKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Enter in the search field does the same as the search button; other keys pass
            // through unchanged.
            if (e.Key == Key.Enter)
            {
                StartSearch();
            }
        }


        private void OnPlaceholderClick(object sender, RoutedEventArgs e) 
        {
        }


        private void OnScrollViewerStylusDown(object sender, StylusEventArgs e)
        {
            ScrollViewer scroll = (ScrollViewer)sender;
            // The vertical bar appears only while the stylus is down; in WPF, Disabled also turns
            // off vertical scrolling, so the content scrolls only during stylus contact.
            scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
        private void OnScrollViewerStylusUp(object sender, StylusEventArgs e)
        {
            ScrollViewer scroll = (ScrollViewer)sender;
            scroll.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
        }

        private void OnProcessSelectionClick(object sender, RoutedEventArgs e)
        {
            ShowFileProcessor(CryptoHelper.LookupString(16824));
        }

        private void OnOpenTerminalClick(object sender, RoutedEventArgs e)
        {
            // The UsePowershell setting picks one of two ways to open a console, each starting in
            // the current folder and each showing its own message if the start fails.
            if (Settings.Default.UsePowershell)
            {
                try
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = CryptoHelper.LookupString(38926);
                    // Holding either Shift key adds a start verb to the launch.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        startInfo.Verb = CryptoHelper.LookupString(38958);
                    }
                    // The current folder is not set as the working directory here; it is placed in
                    // the argument string between two looked-up fragments.
                    startInfo.Arguments = CryptoHelper.LookupString(38972) + Settings.Default.CurrentPath + CryptoHelper.LookupString(23282);
                    new Process() { StartInfo = startInfo }.Start();
                }
                catch (Exception)
                {
                    TwoMessages(false, "", CryptoHelper.LookupString(39020));
                }
            }
            else
            {
                try
                {
                    Process terminal = new Process();
                    terminal.StartInfo.FileName = CryptoHelper.LookupString(4992);
                    // Without Shift the verb stays at its empty default, so the check below turns
                    // UseShellExecute off and the process is created directly.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        terminal.StartInfo.Verb = CryptoHelper.LookupString(39084);
                    }
                    // The start verb set above is applied only through the shell, so the shell
                    // starts the terminal when one is set.
                    terminal.StartInfo.UseShellExecute = terminal.StartInfo.Verb != "";
                    terminal.StartInfo.WorkingDirectory = Settings.Default.CurrentPath;
                    terminal.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    terminal.Start();
                }
                catch
                {
                    TwoMessages(false, "", CryptoHelper.LookupString(39118));
                }
            }
        }

        /// <summary>
        /// One line per drive in the drive list: letter, type, size and free space in GB, and the
        /// share in use.
        /// </summary>
        private string BuildDriveSummary()
        {
            string summary = "";
            // OfType skips any entry in the drive list that is not DriveData; with no drives the
            // result is an empty string.
            foreach (DriveData drive in driveItems.OfType<DriveData>())
            {
                // Each line is built by plain concatenation of the drive's properties, ended with
                // the platform newline.
                summary += drive.DriveLetter + ": " + drive.DriveType + ", " + drive.DriveSize + " GB, " + drive.DriveFree + " GB free, " + drive.PercentFree + " used" + Environment.NewLine;
            }
            return summary;
        }

        /// <summary>
        /// An error no handler caught: the details go to the internal log (Ctrl+Shift+F1 shows
        /// it), CrashRecovered records the crash until a clean shutdown clears it, and the user
        /// sees the short message.
        /// </summary>
        private void ReportCrash(string details, string message, string title)
        {
            // The details are logged before the modal box, so they are recorded even if the app
            // ends while the message is still open.
            MyLogger.Log(details);
            Settings.Default.CrashRecovered = true;
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void OnFeedbackClick(object sender, RoutedEventArgs e)
        {
            string feedbackInfo = BuildDriveSummary();
            // The crash report is appended after the drive lines, so the feedback text lists the
            // drives first.
            feedbackInfo += CrashReporter.GetReport();
            WindowFeedback feedbackWindow = new WindowFeedback();
            feedbackWindow.Show();
            // The window is shown first and then filled with the collected text.
            feedbackWindow.AddSettings(feedbackInfo);
        }

        private void OnFileProcessorClick(object sender, RoutedEventArgs e)
        {
            ShowFileProcessor("");
        }

        private void OnRightPanelDockChanged(object sender, RoutedEventArgs e)
        {
            double w = WholeWindow.ActualWidth;
            if(RightPanelDockToggle.IsChecked.Value)
            {
                // The warning appears only when docking is switched on and the window is narrower
                // than 1270 pixels, for example 1100; at 1300 no message appears.
                if (w < 1270)
                {
                    ShowNeutralMessage(CryptoHelper.LookupString(39168), false);
                }
            }
            // The resize runs in both states, so undocking also re-lays out the window.
            AnimateResize(true, -1);
        }

        private void OnEmptyButtonClick(object sender, RoutedEventArgs e)
        {           
        }

        private void OnShowFilesSplitter(object sender, MouseButtonEventArgs e)
        {
            // The slider is not offered while the preview panel is visible.
            if (PreviewPanel.Visibility == System.Windows.Visibility.Visible) return;
            FilesResizerButton.Visibility = System.Windows.Visibility.Collapsed;
            FilesSplitterSlider.Visibility = System.Windows.Visibility.Visible;

            // Slider value and panel width differ by 200: a width of 350 gives a value of 150, and
            // the left margin of -350 + 200 - 12 = -162 places the slider under the panel's edge.
            FilesSplitterSlider.Value = Settings.Default.FolderPanelWidth - 200;
            FilesSplitterSlider.Margin = new Thickness(-Settings.Default.FolderPanelWidth + 200 - 12, 0, 0, 0);
        }

        private void OnSplitterDragCompleted(object sender, MouseEventArgs e)
        {
            FilesSplitterSlider.Visibility = System.Windows.Visibility.Collapsed;
            FilesResizerButton.Visibility = System.Windows.Visibility.Visible;

            // The reverse of the mapping used when the slider opens: a value of 150.7 truncates to
            // a width of 350, and the same margin formula is applied again.
            Settings.Default.FolderPanelWidth = (int)(200+FilesSplitterSlider.Value);
            FilesSplitterSlider.Margin = new Thickness(-Settings.Default.FolderPanelWidth+200-12, 0, 0, 0);

            // The column layout is rebuilt after the new width is stored, so it uses the updated
            // FolderPanelWidth.
            UpdateColumnLayout(0);
        }
    }
}
