/*
 * Holds the main window's startup, hand-over and crash-reporting paths, together with the state
 * the rest of the partial class shares. The constructor first shows a splash screen and loads the
 * layout. It then restores the window bounds saved in application settings, creates the
 * collections and helper objects, and adds the first folder pane. When a later start of the
 * program hands over, ApendArgs opens the folder named in its arguments and Activate(bool) brings
 * this window forward. Static icon and thumbnail caches are exposed through properties, and
 * unhandled dispatcher exceptions are reported once through ReportCrash.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Cryptography.Utilities;
using FileBrowser;
using Presenters;

namespace OneCommander
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Public constants are copied into every assembly that uses them when that assembly is
        /// compiled, so a changed value only reaches those assemblies once they are rebuilt.
        /// </summary>
        public const string AppName = "OneCommander";

        public const string c_ExpanderDelimiter = ":::::!!!!!:::::";

        public const int _DN_SAVE = 0;

        /// <summary>
        /// Shared by all instances and starts empty; entries only exist once something adds them.
        /// </summary>
        public static List<string> PlayMediaExtensions = new List<string>();

        private ICollectionView FileView;

        /// <summary>
        /// The backing store of FileCollection; it is created in the constructor, so FileCollection
        /// is never null once the window exists.
        /// </summary>
        private ObservableCollection<FileData> fileItems;

        // Locking variable
        public static object _fileCollectionLock = new object();

        private ObservableCollection<FileData> pendingFiles;

        public ObservableCollection<FileData> NewFileCollection;

        /// <summary>
        /// Built at field initialization over the "ListRecentDestinations" list, while
        /// FavoritePaths is built in the constructor over "ListRecentPaths".
        /// </summary>
        private cPath RecentDestinationsList = new cPath("ListRecentDestinations", true);

        private DrivePresenter drivePresenter;

        private List<FolderListBox> folderListBoxes;

        private ObservableCollection<object> driveItems = new ObservableCollection<object>();

        private cPath FavoritePaths;

        private TabManager Tabs;

        private CancellationTokenSource ResizeCancellation;

        private int batchIndex;

        public cList _myList;
        public cList BatchWorker;
        public cList tempselection;
        public List<object> tempselection2;

        public bool isDragging;
        public bool isResizing;
        public bool isResized;

        public Storyboard sbpanel;

        public cDeleteWorker DelWorker;

        private StringCollection SelectedPaths2 = new StringCollection();

        private StringCollection quickCopyPaths = new StringCollection();

        private StringCollection SelectedPaths = new StringCollection();

        public DriveButton AddCurrentButton;
        private FileSystemWatcher folderWatcher;

        private OverlayAdorner dragOverlay;
        private AdornerPopup adornerPopup;
        private AdornerFlashBorder flashAdorner;

        public static readonly double DoubleItemHeight;

        public PreviewControl MyPreviewControl;

        public static readonly string AppDocsPath;

        // Prevent double triggering an exception
        private bool _exceptionreported = false;

        public string WindowTitle;

        public static ImageSource FolderIconDefault;

        public static ImageSource FolderIconOld;

        private SplashScreen splashScreen;

        private ManagementEventWatcher volumeWatcher = new ManagementEventWatcher();

        private Rect restoreBounds, maximizedBounds;
        private bool wasRightPanelOpen;

        private int batchCurrent;

        private CancellationTokenSource previewCancellation;

        private Cursor ActiveCursor;
        private Cursor CopyCursor;
        private Cursor MoveCursor;

        /// <summary>
        /// An Rx Subject: each value pushed with OnNext goes to every current subscriber, and
        /// values pushed earlier are not replayed to a later subscriber.
        /// </summary>
        public Subject<FileData> subject;

        public bool IsListingFiles;

        private CollectionView fileCollectionView;

        private double columnWidth;

        public double _Files1TotalMB;

        private PropertyChangedEventHandler propertyChangedHandler;

        private HwndSource hwndSource;

        private short registeredHotKeyId;

        private ShellNotifications shellNotifications;

        private Point dragStartPoint;

        private ListBoxItem lastClickedItem;

        private bool DefaultCursorsOnly;

        private double SavedBatchPanelHeight;

        private bool isSettingsOpen;

        private ProgramHelper helper = new ProgramHelper();

        private IDisposable subscription;

        private WindowFileProcessor fileProcessor;

        private Finder finder;

        private double splitterPosition;

        private Point dragOrigin;

        private bool isResizingColumns;

        /// <summary>
        /// The named elements and the window events are wired by MainWindow.xaml. This creates
        /// what OnWindowLoaded uses before it assigns anything, and the first folder pane, since
        /// ApplyFolderSort at load sorts the last pane. The splash shown here is closed at the end
        /// of OnWindowLoaded.
        /// </summary>
        public MainWindow()
        {
            splashScreen = new SplashScreen("Icons/splash.png");
            // Passing false turns off automatic closing once the application has loaded, so the
            // splash stays up until code closes it.
            splashScreen.Show(false);

            // Runs before the saved bounds are applied, so the stored Top, Left, Width and Height
            // override whatever the markup sets.
            InitializeComponent();

            // The size and place SaveWindowSettings stored at the last close; a width of 0, the
            // default, means none is stored yet.
            if (Properties.Settings.Default.Width > 0)
            {
                Top = Properties.Settings.Default.Top;
                Left = Properties.Settings.Default.Left;
                Width = Properties.Settings.Default.Width;
                Height = Properties.Settings.Default.Height;
                // Set after the bounds, so the bounds above remain the normal size the window
                // returns to when it is restored from maximized.
                if (Properties.Settings.Default.Maximized) WindowState = WindowState.Maximized;
            }

            fileItems = new ObservableCollection<FileData>();
            NewFileCollection = new ObservableCollection<FileData>();
            folderListBoxes = new List<FolderListBox>();
            FavoritePaths = new cPath("ListRecentPaths", true);
            Tabs = new TabManager();
            drivePresenter = new DrivePresenter();
            AddCurrentButton = new DriveButton();
            BatchWorker = new cList();
            _myList = new cList();
            DelWorker = new cDeleteWorker();
            shellNotifications = new ShellNotifications();
            sbpanel = new Storyboard();
            MyPreviewControl = new PreviewControl();

            AddListBox(false);
        }

        /// <summary>
        /// Opens the folder that a later start of the program hands over. Those arguments are that
        /// start's Environment.GetCommandLineArgs(), so the first one, its executable, is left out
        /// and the rest are read by the same rule as the arguments of this start.
        /// </summary>
        public void ApendArgs(string[] args)
        {
            // A null array, or one holding only the executable, names no folder, so nothing
            // happens.
            if (args == null || args.Length < 2)
            {
                return;
            }

            // Drops the executable entry: for {exe, "D:\Work"} the copy is {"D:\Work"}, one
            // element long.
            string[] handedOver = new string[args.Length - 1];
            Array.Copy(args, 1, handedOver, 0, handedOver.Length);

            string path = ParseDirectoryArg(handedOver);
            // A null result means no folder was found in the arguments, and the current view is
            // left unchanged.
            if (path != null)
            {
                OpenPath(path, null);
            }
        }

        /// <summary>
        /// Brings the window to the front when a later start hands over to this one. With restore
        /// set, a minimized window is shown normal again first.
        /// </summary>
        public void Activate(bool restore)
        {
            // Only a minimized window is restored; a maximized one stays maximized.
            if (restore && WindowState == WindowState.Minimized)
            {
                WindowState = WindowState.Normal;
            }

            // Calls the parameterless Window.Activate overload, not this method, so there is no
            // recursion.
            Activate();
        }

        /// <summary>
        /// Static, so all windows share this cache, and ConcurrentDictionary lets several threads
        /// read and add entries without an outside lock.
        /// </summary>
        private static ConcurrentDictionary<string, ImageSource> iconCache;

        private static ConcurrentDictionary<string, bool> iconBlacklistStore;

        private BitmapImage dllBitmap;

        private static ConcurrentDictionary<string, ImageSource> thumbStore;

        private List<string> expanderStates;

        [DllImport("DwmApi.dll", EntryPoint = "DwmExtendFrameIntoClientArea")]
        public static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MainWindow.MARGINS pMarInset);

        /// <summary>
        /// The frame widths, in pixels, that DwmExtendFrameIntoClientArea extends into the client
        /// area. The field order is the native layout; -1 everywhere means the whole window.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }

        [DllImport("DwmApi.dll", EntryPoint = "DwmIsCompositionEnabled")]
        private static extern int DwmIsCompositionEnabled(out bool enabled);

        [DllImport("gdi32", EntryPoint = "DeleteObject")]
        private static extern int DeleteObject(IntPtr hObject);

        [DllImport("shell32.dll", EntryPoint = "FindExecutable")]
        private static extern int FindExecutable(string file, string directory, [Out] StringBuilder result);

        [DllImport("msvcrt.dll", EntryPoint = "_controlfp", CallingConvention = CallingConvention.Cdecl)]
        private static extern uint ControlFp(uint newControl, uint mask);

        [DllImport("msvcrt.dll", EntryPoint = "_controlfp_s", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ControlFPS(IntPtr currentControl, uint newControl, uint mask);

        public static ConcurrentDictionary<string, ImageSource> IconColl
        {
            // Setters replace the whole shared dictionary, and the static fields are null until
            // something assigns them.
            get { return iconCache; }
            set { iconCache = value; }
        }

        public static ConcurrentDictionary<string, bool> IconBlacklist
        {
            get { return iconBlacklistStore; }
            set { iconBlacklistStore = value; }
        }

        public BitmapImage DLLImage
        {
            get { return dllBitmap; }
            set { dllBitmap = value; }
        }

        public static ConcurrentDictionary<string, ImageSource> ThumbColl
        {
            get { return thumbStore; }
            set { thumbStore = value; }
        }

        public ObservableCollection<FileData> FileCollection
        {
            get { return fileItems; }
        }

        public ObservableCollection<object> DriveCollection
        {
            get { return driveItems; }
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Every exception after the first is marked handled and dropped without a report, so
            // one window shows at most one crash report.
            if (_exceptionreported)
            {
                e.Handled = true;
                return;
            }

            _exceptionreported = true;
            // Marking the exception handled keeps the dispatcher from ending the application.
            e.Handled = true;

            string details = e.Exception.ToString();
            // The inner exception's message is shown when there is one; otherwise a fixed text
            // from LookupString is used. The full ToString above, with stack trace and inner
            // exceptions, goes along as the details.
            string message = e.Exception.InnerException == null
                ? CryptoHelper.LookupString(26670)
                : e.Exception.InnerException.Message;

            // The third argument is another fixed text taken from LookupString.
            ReportCrash(details, message, CryptoHelper.LookupString(26736));
        }
    }
}
