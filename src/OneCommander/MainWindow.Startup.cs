/*
 * Runs the main window's startup when it has loaded. It hides unfinished options, applies the
 * saved theme, language, sort order and view mode, and prepares the file list for updates from
 * background threads. It also connects drag and drop, batch and delete workers, the folder and
 * volume watchers, popups, a global hot key, shell notifications and taskbar progress. It then
 * opens the start folder and writes timing checkpoints to a log file. The last steps are started
 * without waiting for them to finish.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.IO.Compression;
using System.IO.Pipes;
using System.Linq;
using System.Management;
using System.Media;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using System.Xml;
using ImageMagick;
using Microsoft.VisualBasic.FileIO;
using Application = System.Windows.Application;
using DataObject = System.Windows.DataObject;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using DragDropEffects = System.Windows.DragDropEffects;
using DragEventArgs = System.Windows.DragEventArgs;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Keys = System.Windows.Forms.Keys;
using MessageBox = System.Windows.MessageBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Point = System.Windows.Point;
using Stack = System.Collections.Stack;
using TextBox = System.Windows.Controls.TextBox;
using UserControl = System.Windows.Controls.UserControl;

namespace OneCommander
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        private void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            // This only shows a message; startup carries on whatever the check returns.
            if (!Formatting.AncestorFinder.IsDeviceActive()) MessageBox.Show("Device is inactive");
            
            // The stopwatch and list record "Elapsed n" checkpoints between the steps below; they
            // are written to debuglog.txt at the end of this method.
            var sw = new Stopwatch();
            sw.Start();
            var logConstructor = new List<string>();
            

            logConstructor.Add("Elapsed 1: " + sw.ElapsedMilliseconds);
            PreviewControlHolder.Children.Add(MyPreviewControl);
            logConstructor.Add("Elapsed 2: " + sw.ElapsedMilliseconds);
            ExpandersStates = new List<string>();
            // This is registered early, so exceptions raised on the dispatcher by later steps
            // reach OnDispatcherUnhandledException.
            Application.Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
            
            
            LicenseDialogOpen();
            optThumbList.Visibility = Visibility.Collapsed;
            optFB.Visibility = Visibility.Collapsed;
            optGrid.Visibility = Visibility.Collapsed;
            optThumbnails.Visibility = Visibility.Collapsed;
            btnTest2.Visibility = Visibility.Collapsed;
            
            // The update check runs only when the stored day of the month differs from today's.
            if (Properties.Settings.Default.DayUpdateChecked != DateTime.Today.Day)
            {
                ShowNeutralMessage("...Checking for updates", false);
                var thread = new Thread(CheckForUpdates);
                // As a background thread, it does not keep the process alive after the window
                // closes.
                thread.IsBackground = true;
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
            }
            
            // Item height is derived from font size at a 4:3 ratio: a font size of 12 gives 12 ×
            // 1.3333… = 16.
            Properties.Settings.Default.ItemHeight = Properties.Settings.Default.ItemFontSize * 1.3333333333333333;
                
            
            logConstructor.Add("Elapsed 3: " + sw.ElapsedMilliseconds);
            // Theme and language resources are loaded before any resource lookup below, such as
            // the text shown when the volume watcher cannot start.
            Themer.ThemeChange(Properties.Settings.Default.ThemeName);
            logConstructor.Add("Elapsed 4: " + sw.ElapsedMilliseconds);
            LanguageUtil.LanguageChange(Properties.Settings.Default.Language);
            logConstructor.Add("Elapsed 5: " + sw.ElapsedMilliseconds);
            // WPF takes _fileCollectionLock when it reads fileItems, so other threads may change
            // the collection while holding the same lock.
            BindingOperations.EnableCollectionSynchronization(fileItems, _fileCollectionLock);
            FileView = CollectionViewSource.GetDefaultView(FileCollection);
            Files1.ItemsSource = CollectionViewSource.GetDefaultView(FileView);
            
            logConstructor.Add("Elapsed 6: " + sw.ElapsedMilliseconds);
            ResizeCancellation = new CancellationTokenSource();
            IconColl = new ConcurrentDictionary<string, ImageSource>();
            ThumbColl = new ConcurrentDictionary<string, ImageSource>();
            IconBlacklist = new ConcurrentDictionary<string, bool>();
            
            
            // Selects the combo item whose Tag matches the saved mode and stops at the first
            // match; if nothing matches, nothing is selected. Every item needs a Tag, because
            // Tag.ToString() is called on each one.
            foreach (ComboBoxItem cb in TaskmasterModesCombo.Items)
            {
                if(cb.Tag.ToString() == Properties.Settings.Default.TaskmasterMode)
                {
                    cb.IsSelected = true;
                    break;
                }
            }
            
            RestoreViewMode();


            logConstructor.Add("Elapsed 7: " + sw.ElapsedMilliseconds);
            
            
            
            
            
            // With the window as DataContext, bindings in the markup resolve against this window's
            // properties.
            DataContext = this;
            PlayMediaExtensions = Formatting.AncestorFinder.GetPlayableExtensions();
            
            Assembly assembly = Assembly.GetEntryAssembly();
            Version ver = assembly.GetName().Version;
            WindowTitle = "OneCommander v" + ver.ToString();

            if (Environment.Is64BitProcess) WindowTitle += " ◆ 64bit";
            
            Title = WindowTitle;
            PBar.Value = 0;
            lstRecentPaths.DataContext = FavoritePaths._PathCollection;
            lstRecentPaths2.DataContext = FavoritePaths._PathCollection;
            FavoritePaths.SetPathLimit(40);
            logConstructor.Add("Elapsed 8: " + sw.ElapsedMilliseconds);
            // PreviewKeyDown tunnels, so OnWindowKeyDown sees keys before the focused control
            // does.
            this.PreviewKeyDown+=OnWindowKeyDown;
            RefreshDrives();
            logConstructor.Add("Elapsed 9: " + sw.ElapsedMilliseconds);
            

            // The tab list shows the tabs before the first one is inserted, so that InsertTab can
            // select it: everything below reads the selected tab.
            TabList2.ItemsSource = Tabs.GetAll();
            InsertTab("txtLogsExp", false);
            txtLoading.Visibility = Visibility.Collapsed;
            TabList2.AllowDrop = true;
            TabList2.DragEnter += OnListDragOver;
            TabList2.Drop += FolderList_Drop;

            // This cast relies on InsertTab having added a tab at index 0.
            var tab = (TabData)Tabs.GetAll()[0];
            // An empty setting means no sort has been saved. The defaults are written back to the
            // settings, so later starts take the else branch.
            if (Properties.Settings.Default.SortFilesBy == "")
            {
                tab.SortFiles.SortBy = "Name";
                tab.SortFiles.SortDirection = ListSortDirection.Descending;
                Properties.Settings.Default.SortFilesBy = tab.SortFiles.SortBy;
                Properties.Settings.Default.SortFilesDirection = tab.SortFiles.SortDirection;
            }
            else
            {
                tab.SortFiles.SortBy = Properties.Settings.Default.SortFilesBy;
                tab.SortFiles.SortDirection = Properties.Settings.Default.SortFilesDirection;
            }
            if (Properties.Settings.Default.SortDirsBy == "")
            {
                tab.SortDirs.SortBy = "Name";
                tab.SortDirs.SortDirection = ListSortDirection.Ascending;
                Properties.Settings.Default.SortDirsBy = tab.SortDirs.SortBy;
                Properties.Settings.Default.SortDirsDirection = tab.SortDirs.SortDirection;
            }
            else
            {
                tab.SortDirs.SortBy = Properties.Settings.Default.SortDirsBy;
                tab.SortDirs.SortDirection = Properties.Settings.Default.SortDirsDirection;
            }
            logConstructor.Add("Elapsed 10: " + sw.ElapsedMilliseconds);
            RecentPathsList2.AllowDrop = true;
            RecentPathsList2.DragEnter += OnListDragOver;
            RecentPathsList2.Drop += FilesList_Drop;

            lstRecentPaths2.MouseDown += Middle_MouseDown;

            lstQuickCopy.AllowDrop = true;
            lstQuickCopy.DragEnter += OnListDragOver;
            lstQuickCopy.Drop += FilesList_Drop;
            
            
            Drives.AllowDrop = true;
            Drives.DragEnter += OnListDragOver;
            Drives.Drop += OnDrivesListDrop;
            Drives.MouseDown += Middle_MouseDown;
            batchIndex = 0;

            
            CollapseBatchPanel();
            HideFileOperationButtons();

            BtnQuickCopyOK.Visibility = Visibility.Collapsed;
            BtnQuickCopyCancel2.Visibility = Visibility.Collapsed;
            StackFilter.Visibility=Visibility.Collapsed;
            isResizing = false;
            // OverrideMetadata can be applied only once per type in a process. Setting the default
            // frame rate of every Timeline to 30 therefore requires this handler to run only once.
            Timeline.DesiredFrameRateProperty.OverrideMetadata(
                typeof(Timeline), new FrameworkPropertyMetadata { DefaultValue = 30 });
            BatchWorker.Batch_OnFinish += BatchCompleted;
            BatchWorker.Batch_OnProgressChange += BatchProgressChanged;
            BatchWorker.UseBuffer = true;
            BatchWorker.mainwindowref = this;
            
            
            lblBatchErrorsBind.DataContext = BatchWorker;
            btnBatchCancel.DataContext = BatchWorker;
            BatchItemsPending.DataContext = BatchWorker;
            BatchItemsOK.DataContext = BatchWorker;
            BatchItemsErrors.DataContext = BatchWorker;
            
            lstDelWorker.ItemsSource = DelWorker._ListCollection;
            DelWorker.Del_OnFinish += DeleteCompleted;
            DelWorker.Del_OnProgressChange += DeleteProgressChanged;
            
            Files1.SelectionChanged += OnSelectionChanged;
            // ScrollChanged is raised by the ScrollViewer inside Files1 and bubbles up, so it is
            // caught here with AddHandler.
            Files1.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnListScrollChanged));
            logConstructor.Add("Elapsed 11: " + sw.ElapsedMilliseconds);
            // GetDefaultView returns the same view for the same source, so fileCollectionView and
            // driveView are one view. The grouping added here is what driveView.Groups enumerates.
            fileCollectionView = (CollectionView)CollectionViewSource.GetDefaultView(Drives.ItemsSource);
            
            var properGroupDescription = new PropertyGroupDescription("DriveType");
            fileCollectionView.GroupDescriptions.Add(properGroupDescription);
            var driveView = (CollectionView) CollectionViewSource.GetDefaultView(Drives.ItemsSource);
            
            
            // Each drive group name is added to ExpandersStates, which must have been created
            // earlier in this method.
            foreach (CollectionViewGroup groupItem in driveView.Groups)
            {
                string name = groupItem.Name.ToString();
                ExpandersStates.Add(name);
            }
            
            // These two fixed names are added only if absent, so the list holds no duplicates.
            if (!ExpandersStates.Contains("Shortcuts def")) ExpandersStates.Add("Shortcuts def");
            if (!ExpandersStates.Contains("TLib")) ExpandersStates.Add("TLib");
            logConstructor.Add("Elapsed 12: " + sw.ElapsedMilliseconds);
            // The tab info and folder sort are applied after the first tab's sort settings are
            // assigned above.
            LoadDefaultTabInfo();
            logConstructor.Add("Elapsed 13: " + sw.ElapsedMilliseconds);
            ApplyFolderSort();
            logConstructor.Add("Elapsed 14: " + sw.ElapsedMilliseconds);
            

            lstQuickCopy.ItemsSource = RecentDestinationsList.PathCollection;
            lstBatchWorker.ItemsSource = BatchWorker._ListCollection;
            MyList.ItemsSource = _myList._ListCollection;
            
            //Create new FilesystemWatcher to monitor changes in files
            folderWatcher = new FileSystemWatcher();

            //Do not watch subfolders
            folderWatcher.IncludeSubdirectories = false;

            //Watch for changes in file names, sizes and LastWrite times.
            folderWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite;

            //Add the event types
            folderWatcher.Changed += OnFolderChanged;
            // No Path is set and EnableRaisingEvents stays off here, so the watcher raises none of
            // these events until it is pointed at a folder and enabled.
            folderWatcher.Created += OnFolderCreated;
            folderWatcher.Deleted += OnFolderDeleted;
            folderWatcher.Renamed += OnFolderRenamed;
            folderWatcher.Error += OnFolderWatchError;
            logConstructor.Add("Elapsed 15: " + sw.ElapsedMilliseconds);
            
            // Use a WMI trigger to detect volume mounts/unmounts
            volumeWatcher = null;
            try
            {
                // In Win32_VolumeChangeEvent, event types 2 and 3 are device arrival and removal.
                // Any failure to create or start the watcher shows the error text and leaves
                // volumeWatcher null.
                volumeWatcher = new ManagementEventWatcher("SELECT * FROM Win32_VolumeChangeEvent WHERE EventType = 2 OR EventType = 3");
                volumeWatcher.EventArrived += OnVolumeEvent;
                volumeWatcher.Start();
            }
            catch
            {
                TwoMessages(false, "", (string)Application.Current.FindResource("ErrorEventTriggerNA"));
            }
            logConstructor.Add("Elapsed 15.1: " + sw.ElapsedMilliseconds);
            var appPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var appIconPath = Path.Combine(appPath, "Icons/OneCommander.ico");
            ShellIcons.ShellIconHelper.LoadFileIcon(appIconPath);
            var windowsDirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Windows);
            // FolderIconDefault is the shell icon of the Windows directory.
            FolderIconDefault = ShellIcons.ShellIconHelper.LoadFileIcon(windowsDirectoryPath);
            logConstructor.Add("Elapsed 16: " + sw.ElapsedMilliseconds);
            
            // A custom placement callback is used only when a popup's Placement is Custom.
            PopupNewFolder.CustomPopupPlacementCallback += PlacePopupAboveCursor;
            PopupAdd2Do.CustomPopupPlacementCallback += PlacePopupNearTarget;
            PopupRecentFolders.CustomPopupPlacementCallback += PlacePopupAtCursor;
            PopupRename.CustomPopupPlacementCallback += PlacePopupAboveCursor;
            PopupDuplicate.CustomPopupPlacementCallback += PlacePopupNearTarget;
            
            PreviewTextInput+=OnPreviewTextInput;

            
            string openPath = null;
            // Folder choice: first the first existing folder given on the command line, then the
            // saved CurrentPath.
            if (App.CommandLineArgs != null)
            {
                openPath = ParseDirectoryArg(App.CommandLineArgs);
            }
            
            if(openPath == null)
                openPath = Properties.Settings.Default.CurrentPath;
            
            if (openPath != null)
                OpenPath(openPath, null);
            
            try
            {
                // The C: drive is opened only when no non-blank path was found. A saved
                // CurrentPath of "" is passed to OpenPath above, and then C: is opened too. Any
                // exception here is ignored.
                if (string.IsNullOrWhiteSpace(openPath) && Directory.Exists(@"C:"))
                    OpenPath(@"C:", null);
            }  catch { }

            RichTabsToggle.IsChecked = Properties.Settings.Default.UseRichTabs;


            logConstructor.Add("Elapsed 18: " + sw.ElapsedMilliseconds);
            splashScreen.Close(new TimeSpan(20));


            if (Properties.Settings.Default.FirstRun)
            {
                Properties.Settings.Default.FirstRun = false;
            }
            // The run counter goes up on every start. The first-run flag is cleared once.
            Properties.Settings.Default.NumberOfRuns += 1;
            
            SubscribeSearchBoxEvents();
            logConstructor.Add("Elapsed 19: " + sw.ElapsedMilliseconds);
            
            
            // The extended window frame flag is reset to false on every start.
            Properties.Settings.Default.WindowFrameExtended=false;
            
            // Handle resize events
            UpdateColumnLayout(Properties.Settings.Default.FolderBrowserWidth);
            // The saved layout is applied once before SizeChanged is subscribed, so later resizes
            // go through OnColumnSizeChanged.
            SizeChanged+=OnColumnSizeChanged;
			
            // Create an instance of HwndSource.
            var helper = new WindowInteropHelper(this);
            // The hook is attached to the same window handle that the hot key and the desktop
            // change notification below are registered against.
            hwndSource = HwndSource.FromHwnd(helper.Handle);
            hwndSource.AddHook(HandleWindowMessage);
            logConstructor.Add("Elapsed 20: " + sw.ElapsedMilliseconds);
            

            // Register the global hot key
            try
            {
                // AddGlobalAtom gives 0 on failure, and in that case no hot key is registered.
                // Exceptions from either call are swallowed.
                registeredHotKeyId = WinAPI.HotKeyApi.AddGlobalAtom("{645FF040-5081-101B-9F08-00AA002F954E}");
                if (registeredHotKeyId != 0)
                {
                    WinAPI.HotKeyApi.RegisterHotKey(helper.Handle, registeredHotKeyId, 8u, 79u);
                }
            }
            catch (Exception)
            {

            }

            // Register for the desktop folder.
            shellNotifications.RegisterChangeNotify(helper.Handle, ShellNotifications.CSIDL.CSIDL_DESKTOP, true);
            logConstructor.Add("Elapsed 22: " + sw.ElapsedMilliseconds);
            // GPU rendering options, give user an option to change this themself
            if (Properties.Settings.Default.ForceSoftwareRendering)
            {
                // This local hides the field of the same name. Software-only rendering applies to
                // this window's composition target only.
                var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
                var target = hwndSource.CompositionTarget;
                target.RenderMode = RenderMode.SoftwareOnly;
            }
            
            // Taskbar stuff
            try
            {
                // Any exception while setting up taskbar progress is ignored, and startup
                // continues.
                TaskbarItemInfo = new TaskbarItemInfo();
                TaskbarItemInfo.ProgressState = TaskbarItemProgressState.None;
                TaskbarItemInfo.ProgressValue = 0;
            }
            catch (Exception)
            {
                
            }
            
            Files1.GotMouseCapture += OnFilesGotMouseCapture;
            Files1.LostMouseCapture += OnFilesLostMouseCapture;
            
            // The last layout pass and the following startup tasks are started without waiting, so
            // the window finishes loading before they complete.
            FinishResize();

            logConstructor.Add("Elapsed 23: " + sw.ElapsedMilliseconds);
            try
            {
                // The relative path resolves against the current working directory. The file is
                // overwritten each start, and write failures are ignored.
                StreamWriter sw1 = new StreamWriter(@"debuglog.txt");
                logConstructor.ForEach(sw1.WriteLine);
                sw1.Close();
            }
            catch { }
            PrepareSessionAsync();
            RefreshSplitterLayout();
            RunStartupTasksAsync();
        }

        /// <summary>
        /// OriginalSource is any Thumb inside Files1, including the scroll bar thumb. The flag
        /// stays set until the matching lost-capture event clears it.
        /// </summary>
        private void OnFilesGotMouseCapture(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource is Thumb)
            {
                Flags.PlaybackFlags.IsScrollThumbCaptured = true;
            }
        }

        private void OnFilesLostMouseCapture(object sender, MouseEventArgs e)
        {
            if (e.OriginalSource is Thumb)
            {
                Flags.PlaybackFlags.IsScrollThumbCaptured = false;
            }
        }

        /// <summary>
        /// A new listing starts with the scroll thumb released, so nothing keeps waiting for a drag
        /// on the list that was cleared.
        /// </summary>
        private void ResumeScrolling()
        {
            Flags.PlaybackFlags.IsScrollThumbCaptured = false;
        }

        /// <summary>
        /// The folder to open from the command line: the first argument, quotes removed, that names
        /// an existing folder; null when there is none.
        /// </summary>
        private string ParseDirectoryArg(string[] args)
        {
            foreach (string arg in args)
            {
                // Trim removes quotes only at the ends: "\"D:\\Photos\"" becomes D:\Photos, which
                // is returned if that folder exists. Arguments that are not existing folders, such
                // as switches, are skipped.
                string path = arg.Trim('"');
                if (Directory.Exists(path))
                    return path;
            }
            return null;
        }

        /// <summary>
        /// Handles an event by doing nothing, so any routed event wired here has no effect.
        /// </summary>
        private void HandleNoOp(object sender, RoutedEventArgs e)
        {
        }
    }
}
