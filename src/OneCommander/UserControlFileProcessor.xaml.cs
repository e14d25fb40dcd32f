/*
 * Hosts a batch panel that takes a list of file paths, works out a new name and destination folder
 * for each from two ordered rule lists, and then renames the file, converts it as an image with
 * Magick.NET, or runs a command for it. Preview is the hub: it copies the on-screen options into
 * processSettings, runs the folder rules and then the file rules over every entry, and validates
 * each result, marking the entry ready or not and counting failures. Processing calls checkInput
 * and Preview again and hands the collection to a BackgroundWorker. The worker's DoWork dispatches
 * each entry by the chosen operation, while the progress and completion handlers update the UI
 * thread. Adding, removing or reordering rules disables the process button until the next preview,
 * and the entry collection is shared with the worker through FLock, which the bound view is told
 * to synchronize on.
 */
using Alphaleonis.Win32.Filesystem;
using ImageMagick;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace OneCommander
{
    /// <summary>
    /// Interaction logic for UserControlFileProcessor.xaml
    /// </summary>
    public partial class UserControlFileProcessor : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set by InitMagickNET. AddFiles ignores incoming paths while it is false, because a
        /// failed Magick.NET load makes the constructor return before the rule lists, combos and
        /// worker are created.
        /// </summary>
        public bool isInitalized = false;

        public delegate void PopupResponse(ObservableCollection<cListEntry> collection);

        public event PopupResponse response;


        /// <summary>
        /// Entries shown in the grid. The collection is created before InitializeComponent and
        /// filled by AddFiles, then read, and possibly trimmed under FLock, by the worker thread.
        /// </summary>
        public ObservableCollection<cListEntry> FileCollection;
        /// <summary>
        /// Static, so every instance shares one lock. AddFiles registers it with the collection's
        /// view, and Bw_DoWork takes it when removing finished entries.
        /// </summary>
        public static object FLock = new object();

        public ICollectionView ItemCollectionView;

        public ObservableCollection<RenameRuleData> RulesCollection { get; set; }
        public ObservableCollection<RenameRuleData> RulesFolderCollection { get; set; }
        public ObservableCollection<Tuple<string, string>> FileOperationsCollection { get; set; }

        /// <summary>
        /// Snapshot of the UI options. SetSettings and checkInput write it on the UI thread before
        /// the worker starts, and Bw_DoWork and bw_ProcessImage read it afterwards.
        /// </summary>
        private ProcessSettings processSettings = new ProcessSettings();
        private BackgroundWorker bw;

        /// <summary>
        /// Keeps its initial value when the cache folder cannot be created. Otherwise it holds the
        /// folder's full path, which the constructor hands to Magick.NET for temporary and OpenCL
        /// cache files.
        /// </summary>
        public string CacheDir = "";


        /// <summary>
        /// Probes write access by creating a randomly named file with a one-byte buffer and
        /// DeleteOnClose, so disposing the stream removes the file again. Any exception, such as a
        /// missing folder or denied access, yields false.
        /// </summary>
        public bool IsDirectoryWritable(string dirPath)
        {
            try
            {
                using (FileStream fs = Alphaleonis.Win32.Filesystem.File.Create(Path.Combine(dirPath, Path.GetRandomFileName()), 1, FileOptions.DeleteOnClose))
                { }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Enumerating SupportedFormats needs the native Magick library, so a load failure surfaces
        /// here. The exception text is copied to the clipboard and also shown, and isInitalized
        /// records the outcome.
        /// </summary>
        private bool InitMagickNET()
        {
            try
            {
                MagickNET.SupportedFormats.Any();
                isInitalized = true;
                return true;
            }
            catch (Exception e)
            {
                Clipboard.SetText(e.ToString());
                MessageBox.Show(e.ToString());
                isInitalized = false;
                return false;
            }
        }

        public UserControlFileProcessor()
        {
            // Created before InitializeComponent so the collection exists even when initialization
            // stops early below.
            FileCollection = new ObservableCollection<cListEntry>();

            // Must precede every access to named controls such as FileProcessorGrid and the
            // combos.
            InitializeComponent();

            // The file removed below and the cache folder are both resolved next to the entry
            // assembly, not relative to the current directory.
            string appDir = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            string obsoleteFile = Path.Combine(appDir, "OBSOLETE_FILE");
            if (File.Exists(obsoleteFile))
            {
                File.Delete(obsoleteFile);
            }
            // A failure to create the cache folder is swallowed so the panel still opens; CacheDir
            // then keeps its initial value.
            try
            {
                string cacheDir = Path.Combine(appDir, "CACHE_FOLDER");
                if (!Directory.Exists(cacheDir))
                {
                    Directory.CreateDirectory(cacheDir);
                }
                CacheDir = cacheDir;
            }
            catch (Exception)
            {
            }

            // On failure the whole grid is disabled and the constructor returns, so the later
            // setup never runs; that includes bw, the rule collections and NewNameCollection.
            // AddFiles relies on isInitalized to avoid touching them.
            if (!InitMagickNET())
            {
                FileProcessorGrid.IsEnabled = false;
                MessageBox.Show("The Magick.NET library could not initalizied. \n Please check if you have Visual Studio 2010 and 2013 Redistributable installed.");
                return;
            }
            // Temporary files and the OpenCL kernel cache both go to the folder chosen above.
            MagickNET.SetTempDirectory(CacheDir);
            OpenCL.SetCacheDirectory(CacheDir);

            // Without the premium setting the script text box is disabled, though its default
            // command is still filled in at the end of the constructor.
            if (Properties.Settings.Default.Premium == false)
            {
                RunScriptTXT.IsEnabled = false;
            }

            PanelMoreImageOptions.Visibility = Visibility.Collapsed;

            // Each rule list is bound in code, so adding, removing or reordering rules updates the
            // list boxes through ObservableCollection notifications.
            RulesCollection = new ObservableCollection<RenameRuleData>();
            LBRules.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = RulesCollection });

            RulesFolderCollection = new ObservableCollection<RenameRuleData>();
            LBRulesFolder.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = RulesFolderCollection });

            FileOperationsCollection = new ObservableCollection<Tuple<string, string>>();
            // The list is filled before binding. The combo gets no initial selection, so the
            // operation is picked by the user or by SetOperation.
            initFileOperations();
            FileOperationCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = FileOperationsCollection });

            // Each option list is filled first and index 0 is selected, so the SelectedItem casts
            // in SetSettings find an item.
            initResizeModes();
            ResizeModeCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = ResizeModeList });
            ResizeModeCombo.SelectedIndex = 0;

            initResizeFilterTyps();
            ResizeFilterTypeCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = ResizeFilterTypeList });
            ResizeFilterTypeCombo.SelectedIndex = 0;

            initPixelInterpolateMethods();
            PixelInterpolateMethodCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = PixelInterpolateMethodList });
            PixelInterpolateMethodCombo.SelectedIndex = 0;

            initColorProfiles();
            ColorProfileCombo.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = ColorProfileList });
            ColorProfileCombo.SelectedIndex = 0;

            // The worker is created once and reused for every run.
            bw_Init();
            // The starting file rule yields each file's own name, so a first preview leaves names
            // unchanged.
            RulesCollection.Add(new RenameRuleData(true, 0, "{name}"));
            // Static, so all instances share one set of reserved target paths. Preview clears it
            // before each validation pass.
            NewNameCollection = new Dictionary<string, bool>();

            // The default command opens each entry's new path in Explorer. The tooltip lists the
            // placeholders that formatTextWithEntry replaces.
            RunScriptTXT.Text = @"explorer ""{newPath}""";
            RunScriptTXT.ToolTip = "Variables: \n {path} \n{oldPath} \n{oldFolder} \n{newPath} \n{newFolder} \n{newFolderSeparated}";
        }

        /// <summary>
        /// Selects the operation whose key matches case-insensitively; for example, "rename" picks
        /// the Rename entry. With no match the selection stays as it was. Setting SelectedItem
        /// raises SelectionChanged, which runs Preview.
        /// </summary>
        public void SetOperation(string operation)
        {
            foreach (Tuple<string, string> item in FileOperationsCollection)
            {
                if (item.Item1.ToLower() == operation.ToLower())
                {
                    FileOperationCombo.SelectedItem = item;
                    break;
                }
            }
        }

        /// <summary>
        /// Appends one entry per path and tags each with the given operation; Preview later
        /// overwrites that tag with the chosen operation's description. Calls are ignored when
        /// Magick.NET failed to load, and refused while the worker runs, because the worker walks
        /// the same collection.
        /// </summary>
        public void AddFiles(List<string> list, string operation = "")
        {
            if (!isInitalized)
            {
                return;
            }

            if (bw.IsBusy)
            {
                MessageBox.Show("The background worker is still running.");
                return;
            }

            foreach (string file in list)
            {
                cListEntry entry = new cListEntry(file);
                entry.Operation = operation;
                FileCollection.Add(entry);
            }

            // Lets the WPF view take FLock when it reads the collection, the same lock the worker
            // holds when it removes entries off the UI thread.
            BindingOperations.EnableCollectionSynchronization(FileCollection, FLock);

            // The grid is rebound and the default view fetched on every call. Because the
            // collection object never changes, GetDefaultView returns the same view each time.
            DG.SetBinding(ItemsControl.ItemsSourceProperty, new Binding() { Source = FileCollection });
            ItemCollectionView = CollectionViewSource.GetDefaultView(FileCollection);
        }
        /// <summary>
        /// The first three keys are matched by string elsewhere, and every other key is a writable
        /// Magick format name. Any operation that is not Rename or RunScript is treated as an image
        /// conversion, and a format key's lowercased name becomes the extension, e.g. "Png" gives
        /// ".png".
        /// </summary>
        private void initFileOperations()
        {
            FileOperationsCollection.Add(new Tuple<string, string>("Rename", "Renames selected entry with rename rule above."));
            FileOperationsCollection.Add(new Tuple<string, string>("RunScript", "RunScript selected entry with rule above."));
            FileOperationsCollection.Add(new Tuple<string, string>("Convert Image", "Converts image(s) to selected image format."));
            foreach (MagickFormatInfo format in MagickNET.SupportedFormats.Where(a => a.SupportsWriting))
            {
                FileOperationsCollection.Add(new Tuple<string, string>(format.Format.ToString(), "Image Convert to " + format.Format.ToString() + " : " + format.Description));
            }
        }

        /// <summary>
        /// The descriptions are display text only; SetSettings reads back just the enum in Item1.
        /// </summary>
        private void initResizeModes()
        {
            ResizeModeList.Add(new Tuple<ResizeModeEnum, string>(ResizeModeEnum.FitWithin, "Fit within - if bigger then maximum size"));
            ResizeModeList.Add(new Tuple<ResizeModeEnum, string>(ResizeModeEnum.MinimumSize, "Minimum size - if smaller then minimum size"));
            ResizeModeList.Add(new Tuple<ResizeModeEnum, string>(ResizeModeEnum.FixedWidth, "Fixed width"));
            ResizeModeList.Add(new Tuple<ResizeModeEnum, string>(ResizeModeEnum.FixedHeight, "Fixed height"));
        }

        /// <summary>
        /// Lists every FilterType value by its enum name, in declaration order, so index 0 is the
        /// first declared value.
        /// </summary>
        private void initResizeFilterTyps()
        {
            foreach (FilterType type in (FilterType[])Enum.GetValues(typeof(FilterType)))
            {
                ResizeFilterTypeList.Add(new Tuple<FilterType, string>(type, type.ToString()));
            }
        }

        /// <summary>
        /// Same pattern for interpolation methods. The selected value is applied only when resizing
        /// is enabled.
        /// </summary>
        private void initPixelInterpolateMethods()
        {
            foreach (PixelInterpolateMethod type in (PixelInterpolateMethod[])Enum.GetValues(typeof(PixelInterpolateMethod)))
            {
                PixelInterpolateMethodList.Add(new Tuple<PixelInterpolateMethod, string>(type, type.ToString()));
            }
        }

        /// <summary>
        /// A fixed set of Magick.NET built-in profiles offered as conversion targets. sRGB also
        /// serves as the assumed source profile in bw_ProcessImage.
        /// </summary>
        private void initColorProfiles()
        {
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.AdobeRGB1998, "Adobe RGB"));
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.AppleRGB, "Apple RGB"));
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.CoatedFOGRA39, "CoatedFOGRA39"));
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.ColorMatchRGB, "ColorMatch RGB"));
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.SRGB, "sRGB"));
            ColorProfileList.Add(new Tuple<ColorProfile, string>(ColorProfile.USWebCoatedSWOP, "U.S. Web Coated SWOP"));
        }

        /// Rule List
        private void FileEntryPath_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void FileEntryButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void FileEntryText_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// New file rules start as "{inPipe}", which passes the running name through unchanged
        /// until the rule is edited. The process button then waits for a fresh preview.
        /// </summary>
        private void AddRuleBtn_Click(object sender, RoutedEventArgs e)
        {
            RulesCollection.Add(new RenameRuleData(true, 0, "{inPipe}"));
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// Same for folder rules, which are flagged as non-file so that removal and drag-and-drop
        /// keep them in RulesFolderCollection.
        /// </summary>
        private void AddRuleFolderBtn_Click(object sender, RoutedEventArgs e)
        {
            RulesFolderCollection.Add(new RenameRuleData(false, 0, "{inPipe}"));
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// The clicked button's DataContext is the rule it belongs to, and the rule's FileRule flag
        /// decides which of the two lists it is removed from.
        /// </summary>
        private void RemoveRuleBtn_Click(object sender, RoutedEventArgs e)
        {
            Button senderBtn = sender as Button;
            if (senderBtn == null)
            {
                return;
            }
            // Buttons whose DataContext is some other type are ignored.
            if (senderBtn.DataContext.GetType() != typeof(RenameRuleData))
            {
                return;
            }

            RenameRuleData rule = senderBtn.DataContext as RenameRuleData;
            if (rule == null)
            {
                return;
            }

            if (rule.FileRule)
            {
                RulesCollection.Remove(rule);
            }
            else
            {
                RulesFolderCollection.Remove(rule);
            }

            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// Applies one rule to the running text and returns the result; callers chain rules in list
        /// order, feeding each result in as the next rule's input. A regex rule rewrites its input,
        /// e.g. pattern \s+ with replacement _ turns "my file" into "my_file". The other types
        /// build their text from the rule's expression and the entry, and an unknown type returns
        /// the text unchanged.
        /// </summary>
        private string processRename(cListEntry entry, RenameRuleData rule, string textToProcess)
        {
            if (rule.RuleType == RuleTypeEnum.RegEx)
            {
                RegexOptions options = RegexOptions.None;
                if (rule.IgnoreCase)
                {
                    options = RegexOptions.IgnoreCase;
                }

                try
                {
                    textToProcess = Regex.Replace(textToProcess, rule.Pattern, rule.Replacement, options);
                }
                catch (ArgumentException)
                {
                    // A pattern still being typed may be incomplete; the rule leaves the text as it is.
                }
            }
            else if (rule.RuleType == RuleTypeEnum.Simple)
            {
                textToProcess = getRenameNormal(entry, textToProcess, rule);
            }
            else if (rule.RuleType == RuleTypeEnum.MP3)
            {
                textToProcess = getRenameMP3(entry, textToProcess, rule);
            }
            else if (rule.RuleType == RuleTypeEnum.Image)
            {
                textToProcess = getRenameImage(entry, textToProcess, rule);
            }
            else if (rule.RuleType == RuleTypeEnum.Video)
            {
                textToProcess = getRenameVideo(entry, textToProcess, rule);
            }
            else if (rule.RuleType == RuleTypeEnum.Document)
            {
                textToProcess = getRenameDocument(entry, textToProcess, rule);
            }

            return textToProcess;
        }

        /// <summary>
        /// Changing the operation changes extensions and readiness, so the preview is recomputed
        /// immediately.
        /// </summary>
        private void FileOperationCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Preview();
        }

        private void PreviewBtn_Click(object sender, RoutedEventArgs e)
        {
            Preview();
        }

        /// <summary>
        /// Order matters here. Settings are read first because the naming below uses the chosen
        /// operation and numbering options, and folders are computed before names because the
        /// RunScript text refers to FolderTo. The reserved-name set is emptied just before
        /// validation so each pass starts with no reservations. The button is re-enabled even when
        /// some entries fail; those keep IsReady false and a message.
        /// </summary>
        private void Preview()
        {
            SetSettings();
            getFolderToFromRules();
            getFileNameNewFromRules();
            NewNameCollection.Clear();
            InitProcessBtn();

            ProcessBtn.IsEnabled = true;
        }

        /// <summary>
        /// Folder rules start from an empty string for each entry, so the first active rule usually
        /// supplies the whole path through its expression. With no active folder rule, FolderTo
        /// becomes empty.
        /// </summary>
        private void getFolderToFromRules()
        {
            string folderTo;
            foreach (cListEntry entry in FileCollection)
            {
                folderTo = "";
                foreach (RenameRuleData rule in RulesFolderCollection)
                {
                    if (rule.IsActive)
                    {
                        folderTo = processRename(entry, rule, folderTo);
                    }
                }
                entry.FolderTo = folderTo;
            }
        }

        /// <summary>
        /// File rules start from the name without extension and are applied in list order. The
        /// counter carries across entries, so each numbered file gets the next value.
        /// </summary>
        private void getFileNameNewFromRules()
        {
            int fileNumber = processSettings.SequentialNumberFilesStart;
            string newFileName;

            foreach (cListEntry entry in FileCollection)
            {
                entry.Message = string.Empty;
                newFileName = entry.FileNameWithoutExtension;
                foreach (RenameRuleData rule in RulesCollection)
                {
                    if (rule.IsActive)
                    {
                        newFileName = processRename(entry, rule, newFileName);
                    }
                }

                // A run of # marks is replaced by the counter, zero-padded to the run's length.
                // For example, "photo_###" with a counter of 7 becomes "photo_007", and the next
                // file gets 8. A counter wider than the run is not truncated, so 1234 fills "##"
                // as "1234".
                if (processSettings.bSequentialNumberFiles)
                {
                    int index = newFileName.IndexOf("#");
                    if (index != -1)
                    {
                        Regex r = new Regex("#+");
                        foreach (Match match in r.Matches(newFileName))
                        {
                            if (match.Length > 0)
                            {
                                newFileName = Regex.Replace(newFileName, "#+", fileNumber.ToString("D" + match.Length.ToString()));
                                fileNumber++;
                            }
                        }
                    }
                }

                // The generic image conversion keeps each file's own format.
                if (processSettings.Operation.Item1 == "Rename" || processSettings.Operation.Item1 == "Convert Image")
                {
                    entry.FileNameNew = newFileName + entry.Extension;
                }
                else if (processSettings.Operation.Item1 == "RunScript")
                {
                    // RunScript keeps the name without extension and builds the command now so the
                    // preview shows it. formatTextWithEntry needs FolderTo, which the folder rules
                    // set earlier.
                    entry.FileNameNew = newFileName;
                    entry.ScriptToRun = formatTextWithEntry(entry, RunScriptTXT.Text);
                    entry.Message = "RunScript: " + entry.ScriptToRun;
                }
                else
                {
                    // A format operation swaps the extension; for example, "Jpeg" turns "a.png"
                    // into "a.jpeg".
                    entry.FileNameNew = newFileName + "." + processSettings.Operation.Item1.ToLower();
                }
                // Overwrites the tag set by AddFiles with the operation's description.
                entry.Operation = processSettings.Operation.Item2;
            }
        }

        public static Dictionary<string, bool> NewNameCollection { get; set; }

        /// <summary>
        /// Validates one previewed entry in a fixed order and stops at the first failure, leaving
        /// the reason in Message. The checks are the destination folder, the file name (optionally
        /// repaired), an existing file on disk, and a clash with an earlier entry in this pass.
        /// Only a passing entry reserves its target path, so when two entries resolve to the same
        /// path, the first passes and the second reports the queue clash.
        /// </summary>
        private bool checkEntry(cListEntry entry)
        {
            // check if folder is valid
            if (entry.IsFolderToValid() == false)
            {
                entry.Message = "Destination folder not valid";
                return false;
            }

            // check if newName is valid
            if (entry.IsFileNameNewValid() == false)
            {
                // With repair enabled, every character invalid in file names is replaced by the
                // replacement text, e.g. a replacement of "_" turns "a:b" into "a_b". The name is
                // then checked again, since the replacement text itself may contain invalid
                // characters.
                if (ReplaceInvalidCharactersActiveCheckbox.IsChecked.Value)
                {
                    // try to replace invalid characters with Replacement string;
                    foreach (char invalidChar in System.IO.Path.GetInvalidFileNameChars())
                    {
                        try
                        {
                            entry.FileNameNew = entry.FileNameNew.Replace(invalidChar.ToString(), this.processSettings.ReplacementForInvalid);
                        }
                        catch
                        { }
                    }
                    if (entry.IsFileNameNewValid() == false)
                    {
                        entry.Message = "New Filename not Valid (even after replecement)";
                        return false;
                    }
                }
                else
                {
                    entry.Message = "New Filename not Valid (can't replace invalid characters)";
                    return false;
                }
            }

            // check if target already exists
            if (entry.FileNameNewExists == true)
            {
                entry.Message = "New Filename already exists in directoy";
                return false;
            }

            // Reservations are keyed by the full new path and last until the next Preview clears
            // the set.
            if (NewNameCollection.ContainsKey(entry.FullPathNew))
            {
                entry.Message = "New Filename already exists in queue";
                return false;
            }
            NewNameCollection.Add(entry.FullPathNew, true);
            return true;
        }

        /// <summary>
        /// Rename and RunScript accept any file, while every other operation needs Magick.NET to
        /// read the source extension. A rejected entry has its new name cleared, which
        /// bw_ProcessImage treats as nothing to do.
        /// </summary>
        private bool checkFormat(cListEntry entry)
        {
            if (processSettings.Operation.Item1 == "Rename")
            {
                return true;
            }
            if (processSettings.Operation.Item1 == "RunScript")
            {
                return true;
            }
            if (isFormatSupport(entry.Extension))
            {
                return true;
            }

            entry.FileNameNew = "";
            entry.Message = "Format is not supported by Magick.NET";
            return false;
        }

        /// <summary>
        /// Runs the checks over all entries. checkFormat runs only after checkEntry passes, so an
        /// entry that fails the format check has already reserved its target path. The header shows
        /// how many entries are not ready.
        /// </summary>
        private void InitProcessBtn()
        {
            int cntNotReady = 0;

            foreach (cListEntry entry in FileCollection)
            {
                entry.IsReady = checkEntry(entry) && checkFormat(entry);
                if (entry.IsReady == false)
                {
                    cntNotReady++;
                }
            }
            HeaderReady.Text = cntNotReady.ToString();
        }

        /// <summary>
        /// Expands the simple placeholders by plain string replacement in a fixed order. Month, day
        /// and minute are zero-padded to two digits while hour and year are not, so hour 9 and
        /// minute 5 give "9" and "05". Unknown placeholders stay in the text literally.
        /// </summary>
        private string getRenameNormal(cListEntry entry, string textToProcess, RenameRuleData rule)
        {
            return rule.Expression.Replace("{name}", entry.FileNameWithoutExtension).Replace("{inPipe}", textToProcess).Replace("{folder}", entry.FolderFrom).Replace("{month}", entry.dateTime.Month.ToString("D2")).Replace("{day}", entry.dateTime.Day.ToString("D2")).Replace("{year}", entry.dateTime.Year.ToString()).Replace("{hour}", entry.dateTime.Hour.ToString()).Replace("{minute}", entry.dateTime.Minute.ToString("D2"));
        }

        /// <summary>
        /// Reads the MP3 tags for the entry on every preview. Without a song title the rule is
        /// skipped and returns the incoming text, or the original name when that text is blank, so
        /// a failed read never empties the name.
        /// </summary>
        private string getRenameMP3(cListEntry entry, string textToProcess, RenameRuleData rule)
        {
            cMetadataMP3 metadata = Mp3MetadataReaders.Mp3MetadataReader.ReadMp3Metadata(entry.FullPath);
            if (metadata == null || string.IsNullOrWhiteSpace(metadata.Song))
            {
                if (string.IsNullOrWhiteSpace(textToProcess))
                {
                    return entry.FileNameWithoutExtension;
                }
                return textToProcess;
            }

            return rule.Expression.Replace("{name}", entry.FileNameWithoutExtension).Replace("{inPipe}", textToProcess).Replace("{folder}", entry.FolderFrom).Replace("{tag.artist}", metadata.Artist).Replace("{tag.album}", metadata.Album).Replace("{tag.song}", metadata.Song).Replace("{tag.year}", metadata.Year).Replace("{tag.bitrate}", metadata.Bitrate).Replace("{tag.length}", metadata.Length).Replace("{tag.number}", metadata.Number);
        }

        /// <summary>
        /// Same fallback as the MP3 rule, triggered when the image metadata is missing or marked
        /// invalid.
        /// </summary>
        private string getRenameImage(cListEntry entry, string textToProcess, RenameRuleData rule)
        {
            cMetadataImage metadata = MetadataReaders.ImageMetadataReader.ReadMetadata(entry.FullPath);
            if (metadata == null || !metadata.isValid)
            {
                if (string.IsNullOrWhiteSpace(textToProcess))
                {
                    return entry.FileNameWithoutExtension;
                }
                return textToProcess;
            }

            // The short date's slashes become dashes so the date cannot add path separators to the
            // name. Here {month}, {day} and {year} take the date taken, not the file time used by
            // simple rules.
            return rule.Expression.Replace("{name}", entry.FileNameWithoutExtension).Replace("{inPipe}", textToProcess).Replace("{folder}", entry.FolderFrom).Replace("{image.resolution}", metadata.resolution).Replace("{image.colorSpace}", metadata.colorSpace).Replace("{image.dpi}", metadata.DPI).Replace("{image.mm}", metadata.FocalLength).Replace("{image.shutter}", metadata.Shutter).Replace("{image.f}", metadata.Aperture).Replace("{image.iso}", metadata.ISO).Replace("{image.dateTaken}", metadata.DateTaken.ToShortDateString().Replace('/', '-')).Replace("{month}", metadata.DateTaken.Month.ToString("D2")).Replace("{day}", metadata.DateTaken.Day.ToString("D2")).Replace("{year}", metadata.DateTaken.Year.ToString());
        }

        /// <summary>
        /// Video rules fall back when no length could be read. They reuse the {image.resolution},
        /// {tag.bitrate} and {tag.length} placeholder names.
        /// </summary>
        private string getRenameVideo(cListEntry entry, string textToProcess, RenameRuleData rule)
        {
            cMetadataVideo metadata = MediaMetadata.VideoMetadataReader.ReadMetadata(entry.FullPath);
            if (metadata == null || string.IsNullOrWhiteSpace(metadata.Length))
            {
                if (string.IsNullOrWhiteSpace(textToProcess))
                {
                    return entry.FileNameWithoutExtension;
                }
                return textToProcess;
            }

            return rule.Expression.Replace("{name}", entry.FileNameWithoutExtension).Replace("{inPipe}", textToProcess).Replace("{folder}", entry.FolderFrom).Replace("{image.resolution}", metadata.Resolution).Replace("{tag.bitrate}", metadata.Bitrate).Replace("{video.fourCC}", metadata.FourCC).Replace("{video.framerate}", metadata.Framerate).Replace("{tag.length}", metadata.Length);
        }

        /// <summary>
        /// Document rules fall back when the page count is missing.
        /// </summary>
        private string getRenameDocument(cListEntry entry, string textToProcess, RenameRuleData rule)
        {
            cMetadataDocument metadata = DocumentMetadataReaders.DocumentMetadataReader.ReadDocumentMetadata(entry.FullPath);
            if (metadata == null || string.IsNullOrWhiteSpace(metadata.Pages))
            {
                if (string.IsNullOrWhiteSpace(textToProcess))
                {
                    return entry.FileNameWithoutExtension;
                }
                return textToProcess;
            }

            return rule.Expression.Replace("{name}", entry.FileNameWithoutExtension).Replace("{inPipe}", textToProcess).Replace("{folder}", entry.FolderFrom).Replace("{doc.author}", metadata.Author).Replace("{doc.characters}", metadata.Characters).Replace("{doc.pages}", metadata.Pages);
        }

        /// <summary>
        /// Fills the script placeholders from the entry. {oldPath} and {oldFolder} both give the
        /// source folder, and {newFolder} and {newFolderSeparated} both give the destination
        /// folder. Replacement is case-sensitive, so {path} does not touch {newPath}.
        /// </summary>
        private string formatTextWithEntry(cListEntry entry, string text)
        {
            return text.Replace(@"{path}", entry.FullPath).Replace(@"{oldPath}", entry.FolderFrom).Replace(@"{oldFolder}", entry.FolderFrom).Replace(@"{newPath}", entry.FullPathNew).Replace(@"{newFolder}", entry.FolderTo).Replace(@"{newFolderSeparated}", entry.FolderTo);
        }

        /// <summary>
        /// Normalizes the extension, e.g. ".JPG" to "jpg", and rejects pdf and svg outright.
        /// Otherwise the extension is accepted when any readable Magick format name contains the
        /// text; a blank extension is unsupported.
        /// </summary>
        private static bool isFormatSupport(string format)
        {
            if (string.IsNullOrWhiteSpace(format))
            {
                return false;
            }

            if (format.Substring(0, 1) == ".")
            {
                format = format.Substring(1);
            }
            format = format.ToLowerInvariant();
            if (format == "pdf" || format == "svg")
            {
                return false;
            }

            return MagickNET.SupportedFormats.Any(x => x.Format.ToString().ToLowerInvariant().Contains(format) && x.SupportsReading == true);
        }

        /// <summary>
        /// Copies every option from the controls into processSettings. Preview calls it first, so
        /// each preview and each run sees the current UI state.
        /// </summary>
        private void SetSettings()
        {
            processSettings.Operation = (Tuple<string, string>)FileOperationCombo.SelectedItem;
            processSettings.bSequentialNumberFiles = SequenceNumberActiveCheckbox.IsChecked.Value;
            // An unparsable start value leaves the counter at 0, since TryParse writes 0 on
            // failure.
            int.TryParse(SequenceNumberStartTXT.Text, out processSettings.SequentialNumberFilesStart);

            // The first checked radio button wins; if none is checked, the previous rotation
            // stays.
            if (Rotate0.IsChecked.Value)
            {
                processSettings.Rotate = RotateModeEnum.R0;
            }
            else if (RotateLeft.IsChecked.Value)
            {
                processSettings.Rotate = RotateModeEnum.RLeft;
            }
            else if (RotateRight.IsChecked.Value)
            {
                processSettings.Rotate = RotateModeEnum.RRight;
            }
            else if (Rotate180.IsChecked.Value)
            {
                processSettings.Rotate = RotateModeEnum.R180;
            }

            // Turning DPI off zeroes both values, which bw_ProcessImage reads as keeping the
            // existing density. This also discards the values checkInput parsed just before.
            processSettings.bChangeDPI = DPIActiveCheckbox.IsChecked.Value;
            if (!processSettings.bChangeDPI)
            {
                processSettings.DPIX = 0;
                processSettings.DPIY = 0;
            }

            processSettings.bResize = ResizeActiveCheckbox.IsChecked.Value;
            processSettings.pixelInterpolateMethod = ((Tuple<PixelInterpolateMethod, string>)PixelInterpolateMethodCombo.SelectedItem).Item1;
            processSettings.filterType = ((Tuple<FilterType, string>)ResizeFilterTypeCombo.SelectedItem).Item1;
            processSettings.ResizeMode = ((Tuple<ResizeModeEnum, string>)ResizeModeCombo.SelectedItem).Item1;
            processSettings.ResizeLargerOnly = ResizeShrinkOnlyCheckbox.IsChecked.Value;

            processSettings.bChangeColorProfile = ColorProfileActiveCheckbox.IsChecked.Value;
            processSettings.ImageColorProfile = ((Tuple<ColorProfile, string>)ColorProfileCombo.SelectedItem).Item1;

            // Quality applies only while its panel is visible, even if the box is checked; the
            // slider value is stored either way.
            if (QualityActiveCheckbox.IsChecked.Value && QualityStackPanel.Visibility == Visibility.Visible)
            {
                processSettings.bChangeImageQuality = true;
            }
            else
            {
                processSettings.bChangeImageQuality = false;
            }
            processSettings.ImageQuality = (int)QualitySlider.Value;

            processSettings.bAddWatermark = WatermarkActiveCheckbox.IsChecked.Value;
            if (processSettings.bAddWatermark)
            {
                processSettings.WatermarkText = WatermarkTXT.Text;
                // The watermark is always anchored bottom-left.
                processSettings.WatermarkGravity = Gravity.Southwest;
            }
            else
            {
                processSettings.WatermarkText = "";
            }

            try
            {
                processSettings.ReplacementForInvalid = ReplaceInvalidCharactersTXT.Text;
            }
            catch
            {
                processSettings.ReplacementForInvalid = string.Empty;
            }

            // Chooses between a plain command run and one whose output is captured into the entry
            // message.
            processSettings.CMDRedirect = CMDRedirectScriptOutputCheckbox.IsChecked.Value;
        }

        /// <summary>
        /// Parses width and height first; both are required even when resizing is off. Then it
        /// reads the DPI pair: a blank X leaves both values at 0, and a blank Y copies X into the
        /// setting and the Y box, so X 300 with Y empty gives 300 by 300. Anything unparsable shows
        /// a message and stops the run.
        /// </summary>
        private bool checkInput()
        {
            if (int.TryParse(ResizeWidthTXT.Text, out processSettings.Width) == false)
            {
                MessageBox.Show("Resize width not valid");
                return false;
            }

            if (int.TryParse(ResizeHeightTXT.Text, out processSettings.Height) == false)
            {
                MessageBox.Show("Resize height not valid");
                return false;
            }

            if (string.IsNullOrWhiteSpace(ResizeDpiXTXT.Text))
            {
                processSettings.DPIX = 0;
                processSettings.DPIY = 0;
                return true;
            }

            if (string.IsNullOrWhiteSpace(ResizeDpiYTXT.Text))
            {
                if (double.TryParse(ResizeDpiXTXT.Text, out processSettings.DPIX) == false)
                {
                    MessageBox.Show("Input at Resize Dpi not valid");
                    return false;
                }
                processSettings.DPIY = processSettings.DPIX;
                ResizeDpiYTXT.Text = ResizeDpiXTXT.Text;
                return true;
            }

            if (double.TryParse(ResizeDpiXTXT.Text, out processSettings.DPIX) == false)
            {
                MessageBox.Show("Input at Resize Dpi not valid");
                return false;
            }
            if (double.TryParse(ResizeDpiYTXT.Text, out processSettings.DPIY) == false)
            {
                MessageBox.Show("Input at Resize Dpi not valid");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Input is checked before the preview so a bad number stops the run. The preview then
        /// re-derives names and readiness right before the worker starts.
        /// </summary>
        private void ProcessBtn_Click(object sender, RoutedEventArgs e)
        {
            if (!checkInput())
            {
                return;
            }
            else
            {
                Preview();
                bw_StartWorkingAsync();
            }
        }

        /// <summary>
        /// Cancellation and progress reporting must be enabled here, or CancelAsync and
        /// ReportProgress throw.
        /// </summary>
        public void bw_Init()
        {
            bw = new BackgroundWorker();
            bw.DoWork += Bw_DoWork;
            bw.ProgressChanged += Bw_ProgressChanged;
            bw.RunWorkerCompleted += Bw_RunWorkerCompleted;
            bw.WorkerReportsProgress = true;
            bw.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork ends, checking cancellation first. Either way, the
        /// controls disabled by bw_StartWorkingAsync are enabled again.
        /// </summary>
        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                bwStatusTXT.Text = "Canceled";
            }
            else if (e.Error != null)
            {
                bwStatusTXT.Text = "Error";
            }
            else
            {
                bwStatusTXT.Text = "Done";
            }

            ProcessBtn.IsEnabled = true;
            CancelBtn.IsEnabled = false;
            ClearBtn.IsEnabled = true;
            SettingsStackPanel1.IsEnabled = true;
            SettingsStackPanel2.IsEnabled = true;
        }

        /// <summary>
        /// Raised on the UI thread, so the bar and status text can be set directly.
        /// </summary>
        private void Bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            bwProgressBar.Value = e.ProgressPercentage;
            bwStatusTXT.Text = "Working... " + bwProgressBar.Value.ToString() + "%";
        }

        /// <summary>
        /// Processes entries in order on the worker thread, dispatching each by operation. The loop
        /// reads the count afresh each time because finished entries may be removed: after a
        /// removal the index stays put and the next entry slides into it.
        /// </summary>
        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            bw.ReportProgress(0);

            int i = 0;
            int count = FileCollection.Count();

            while (i < FileCollection.Count())
            {
                cListEntry entry = FileCollection[i];
                if (processSettings.Operation.Item1 == "Rename")
                {
                    entry.ProcessRename();
                }
                else if (processSettings.Operation.Item1 == "RunScript")
                {
                    bw_RunScript(entry);
                }
                else
                {
                    bw_ProcessImage(entry);
                }

                if (Properties.Settings.Default.FPClearItemOnDone)
                {
                    if (entry.IsOK == "OK")
                    {
                        // The worker runs off the UI thread, so the bound collection is changed
                        // under the lock its view synchronizes on.
                        lock (FLock)
                        {
                            FileCollection.Remove(entry);
                        }
                    }
                    else
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }

                // Progress is (i + 1) * 100 / (current count + 1). With 4 entries kept, the first
                // step gives 2 * 100 / 5 = 40 and the last gives 5 * 100 / 5 = 100.
                bw.ReportProgress((i + 1) * 100 / (FileCollection.Count() + 1));

                // Cancellation is checked only between entries, so the current entry always
                // finishes. The bar is reset to 0 before returning.
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    bw.ReportProgress(0);
                    return;
                }
            }
            bw.ReportProgress(100);
        }

        /// <summary>
        /// Disables the settings panels and the clear and process buttons for the run, so those
        /// controls cannot change settings or empty the list while the worker reads them.
        /// Bw_RunWorkerCompleted enables them again.
        /// </summary>
        private void bw_StartWorkingAsync()
        {
            ProcessBtn.IsEnabled = false;
            CancelBtn.IsEnabled = true;
            ClearBtn.IsEnabled = false;
            SettingsStackPanel1.IsEnabled = false;
            SettingsStackPanel2.IsEnabled = false;
            bw.RunWorkerAsync();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            bw_CancelWorking();
        }

        /// <summary>
        /// Only requests cancellation; Bw_DoWork honours it after the current entry.
        /// </summary>
        private void bw_CancelWorking()
        {
            if (bw.IsBusy)
            {
                bw.CancelAsync();
            }
        }

        /// <summary>
        /// Entries without a new name, such as those rejected by checkFormat, are skipped
        /// untouched. Otherwise the image is loaded and then, as the settings ask, rotated, given a
        /// new density, resized, color-converted, given a quality and watermarked. It is written to
        /// FolderTo, and any exception lands in the entry's message and marks it ERR.
        /// </summary>
        private void bw_ProcessImage(cListEntry entry)
        {
            if (String.IsNullOrWhiteSpace(entry.FileNameNew))
            {
                return;
            }

            entry.Message = "Processing";
            string fileNameOut = Path.Combine(entry.FolderTo, entry.FileNameNew);
            try
            {
                // The destination folder is created on demand, including missing parent folders.
                if (!Directory.Exists(entry.FolderTo))
                {
                    Directory.CreateDirectory(entry.FolderTo);
                }

                using (MagickImage image = new MagickImage(entry.FullPath))
                {
                    // The rotation enum's numeric value is passed to Rotate, which takes degrees.
                    image.Rotate((int)processSettings.Rotate);

                    if (processSettings.bChangeDPI)
                    {
                        if (processSettings.DPIX != 0)
                        {
                            image.Density = new Density(processSettings.DPIX, processSettings.DPIY);
                        }
                        else
                        {
                            image.Density = new Density(image.Density.X, image.Density.Y);
                        }
                    }

                    if (processSettings.bResize)
                    {
                        image.Interpolate = processSettings.pixelInterpolateMethod;
                        image.FilterType = processSettings.filterType;
                        // Magick.NET's Resize keeps the aspect ratio inside the given box, so
                        // 30000 as the other bound lets the fixed side decide; for example, 4000
                        // by 3000 with a fixed width of 1000 becomes 1000 by 750. With
                        // ResizeLargerOnly set, images already within the target keep their size.
                        switch (processSettings.ResizeMode)
                        {
                            case ResizeModeEnum.FitWithin:
                                if (processSettings.ResizeLargerOnly)
                                {
                                    if (processSettings.Width < image.Width ||
                                        processSettings.Height < image.Height)
                                    {
                                        image.Resize((uint)processSettings.Width, (uint)processSettings.Height);
                                    }
                                }
                                else
                                {
                                    image.Resize((uint)processSettings.Width, (uint)processSettings.Height);
                                }
                                break;

                            case ResizeModeEnum.FixedWidth:
                                if (processSettings.ResizeLargerOnly)
                                {
                                    if (processSettings.Width < image.Width)
                                    {
                                        image.Resize((uint)processSettings.Width, 30000);
                                    }
                                }
                                else
                                {
                                    image.Resize((uint)processSettings.Width, 30000);
                                }
                                break;

                            case ResizeModeEnum.FixedHeight:
                                if (processSettings.ResizeLargerOnly)
                                {
                                    if (processSettings.Height < image.Height)
                                    {
                                        image.Resize(30000, (uint)processSettings.Height);
                                    }
                                }
                                else
                                {
                                    image.Resize(30000, (uint)processSettings.Height);
                                }
                                break;

                            // Minimum size compares shapes: a relatively narrower image is fixed
                            // on width and a wider one on height, so both sides end at or above
                            // the target. For a target of 800 by 800, a 4000 by 3000 image (ratio
                            // 1.33, above 1) is fixed to height 800 and becomes about 1067 by 800.
                            case ResizeModeEnum.MinimumSize:
                                // calc ratios
                                double ratioImage = (double)image.Width / (double)image.Height;
                                double ratioRefference = (double)processSettings.Width / (double)processSettings.Height;

                                if (ratioImage <= ratioRefference)
                                {
                                    if (processSettings.ResizeLargerOnly)
                                    {
                                        if (processSettings.Width < image.Width)
                                        {
                                            image.Resize((uint)processSettings.Width, 30000);
                                        }
                                    }
                                    else
                                    {
                                        image.Resize((uint)processSettings.Width, 30000);
                                    }
                                }
                                else
                                {
                                    if (processSettings.ResizeLargerOnly)
                                    {
                                        if (processSettings.Height < image.Height)
                                        {
                                            image.Resize(30000, (uint)processSettings.Height);
                                        }
                                    }
                                    else
                                    {
                                        image.Resize(30000, (uint)processSettings.Height);
                                    }
                                }
                                break;

                            default:
                                break;
                        }
                    }

                    // Conversion needs a source profile, so an image without one is first tagged
                    // sRGB. Any failure is ignored and the image is written without the change.
                    if (processSettings.bChangeColorProfile)
                    {
                        try
                        {
                            var prof = image.GetColorProfile();
                            if (prof == null)
                            {
                                image.SetProfile(ColorProfile.SRGB);
                            }
                            image.SetProfile(processSettings.ImageColorProfile);
                        }
                        catch
                        { };
                    }

                    if (processSettings.bChangeImageQuality)
                    {
                        image.Quality = (uint)processSettings.ImageQuality;
                    }

                    if (processSettings.bAddWatermark)
                    {
                        // The text is drawn in a 1000 by 20 box placed by gravity, which
                        // SetSettings fixes as bottom-left.
                        image.Annotate(processSettings.WatermarkText, new MagickGeometry(1000, 20), processSettings.WatermarkGravity);
                    }

                    // Existence is checked again at write time, so a file that is already there is
                    // left in place and the entry reports ERR.
                    if (entry.FileNameNewExists == false)
                    {
                        image.Write(fileNameOut);
                        entry.Message = "OK";
                        entry.IsOK = "OK";
                    }
                    else
                    {
                        entry.Message = "Destination File already exists in directory";
                        entry.IsOK = "ERR";
                    }
                }
            }
            catch (Exception e)
            {
                entry.Message = e.Message;
                entry.IsOK = "ERR";
            }
        }

        private void MoreImageOptions_Click(object sender, RoutedEventArgs e)
        {
            // Reveals the extra image options; nothing here collapses them again.
            MoreImageOptionsButton.Visibility = Visibility.Collapsed;
            PanelMoreImageOptions.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Use same X and Y values
        /// </summary>
        private void copyDpiValuesXtoY_KeyUp(object sender, KeyEventArgs e)
        {
            ResizeDpiYTXT.Text = ResizeDpiXTXT.Text;
        }

        /// <summary>
        /// Builds the help popup anew next to the button on each click. StaysOpen false closes it
        /// when the user clicks elsewhere.
        /// </summary>
        private void ResizeDpi_Info_Click(object sender, RoutedEventArgs e)
        {
            Button btn = (Button)sender;
            PopupTags.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            PopupTags.PlacementTarget = btn;
            PopupTags.StaysOpen = false;
            PopupTags.IsOpen = true;
            StackPanel stack = new StackPanel { Background = new SolidColorBrush(Colors.White) };
            TextBlock tb = new TextBlock { Text = "If you want to resize images that are printed and you want a certain DPI of 300 you have to set the DPI Values here. Width Height Mode is independent from the DPI values." };


            stack.Children.Add(tb);

            PopupTags.Child = stack;
        }

        private void NotReady(object sender, KeyEventArgs e)
        {
            // Any key event routed here invalidates the preview, so processing waits for the next
            // preview.
            ProcessBtn.IsEnabled = false;
        }

        private void IgnoreCase_Click(object sender, RoutedEventArgs e)
        {
            // Toggling case sensitivity changes regex results, so the preview must be redone.
            ProcessBtn.IsEnabled = false;
        }

        /// <summary>
        /// RunScript
        /// </summary>
        public void bw_RunScript(cListEntry entry)
        {
            // Runs on the worker thread and waits for each command to exit, so scripts run one
            // after another in list order.
            entry.Message = "Running Script";
            // Without redirection, the command runs in its own window with the source folder as
            // its working directory. The entry becomes OK once the command exits, and only a
            // failure to start is reported as ERR.
            if (!processSettings.CMDRedirect)
            {
                try
                {
                    using (Process process = new Process())
                    {
                        process.StartInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", "/c " + entry.ScriptToRun) { UseShellExecute = false, WorkingDirectory = entry.FolderFrom };
                        process.Start();
                        process.WaitForExit();
                        entry.Message = "OK";
                        entry.IsOK = "OK";
                    }
                }
                catch (Exception e)
                {
                    entry.IsOK = "ERR";
                    entry.Message = e.Message;
                }
            }
            else
            {
                // With redirection, the window is hidden and each output or error line is appended
                // to the message. The appends are marshalled to the UI thread through Dispatcher
                // because the entry is shown in the bound grid.
                try
                {
                    Process process = new System.Diagnostics.Process();

                    process.StartInfo = new System.Diagnostics.ProcessStartInfo("cmd.exe", "/c " + entry.ScriptToRun);
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;

                    process.OutputDataReceived += (sender, e) => {
                        Dispatcher.BeginInvoke(new Action(() => {
                            entry.Message = entry.Message + e.Data + Environment.NewLine;
                        }

                        ));

                    };
                    process.ErrorDataReceived += (sender, e) =>
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            entry.Message = entry.Message + e.Data + Environment.NewLine;
                        }

                        ));

                    };

                    process.Start();
                    // Asynchronous reading starts after Start and before WaitForExit, so lines are
                    // read as they arrive instead of filling the pipes.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    process.WaitForExit();
                    entry.Message = @"Response : " + Environment.NewLine + entry.Message;
                    entry.IsOK = "OK";
                }
                catch (Exception e)
                {
                    entry.Message = e.Message;
                    entry.IsOK = "ERR";
                }
            }
        }

        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            // The clear button is disabled during a run, so this only empties the list while no
            // worker is active.
            FileCollection.Clear();
        }

        //drag & drop for RenameRules
        private void LBRules_Drop(object sender, DragEventArgs e)
        {
            // Reorders file rules by dropping the dragged rule onto another one; folder rules
            // dropped here are rejected, so items never cross lists. The target index is read
            // before removal, so with A, B, C, dropping C on A gives C, A, B and dropping A on C
            // gives B, C, A.
            ListBox ListBoxControl = sender as ListBox;
            RenameRuleData _data = e.Data.GetData(typeof(RenameRuleData)) as RenameRuleData;
            if (_data == null || !_data.FileRule)
            {
                return;
            }

            // Get the current mouse position
            Point mousePosition = e.GetPosition(ListBoxControl);

            RenameRuleData objectToMoveHover = GetObjectDataFromPoint(ListBoxControl, mousePosition) as RenameRuleData;


            if (_data != null && objectToMoveHover != null)
            {
                int indexToMoveHover = RulesCollection.IndexOf(objectToMoveHover);
                RulesCollection.Remove(_data);
                RulesCollection.Insert(indexToMoveHover, _data);
                LBRules.SelectedItem = _data;
            }
            // Reordering changes the result of chained rules, so the preview must be redone.
            ProcessBtn.IsEnabled = false;
        }

        private void LBRulesFolder_Drop(object sender, DragEventArgs e)
        {
            // Mirror of LBRules_Drop for folder rules, which rejects file rules.
            ListBox ListBoxControl = sender as ListBox;
            RenameRuleData _data = e.Data.GetData(typeof(RenameRuleData)) as RenameRuleData;
            if (_data == null || _data.FileRule)
            {
                return;
            }

            // Get the current mouse position
            Point mousePosition = e.GetPosition(ListBoxControl);

            RenameRuleData objectToMoveHover = GetObjectDataFromPoint(ListBoxControl, mousePosition) as RenameRuleData;


            if (_data != null && objectToMoveHover != null)
            {
                int indexToMoveHover = RulesFolderCollection.IndexOf(objectToMoveHover);
                RulesFolderCollection.Remove(_data);
                RulesFolderCollection.Insert(indexToMoveHover, _data);
                LBRulesFolder.SelectedItem = _data;
            }
            ProcessBtn.IsEnabled = false;
        }

        private void LBRules_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Starts a drag only when the press lands within 25 units of the item's left edge and
            // not on a button, so clicks elsewhere still edit the rule. It works on whichever list
            // box raised the event, since the list comes from sender.
            ListBoxItem draggedItem = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (draggedItem == null)
            {
                return;
            }

            Point p = Mouse.GetPosition(draggedItem);
            if (p.X > 25)
            {
                return;
            }

            // check if a button was clicked
            Button clickedButton = Formatting.AncestorFinder.FindAncestor<Button>((DependencyObject)e.OriginalSource);
            if (clickedButton != null)
            {
                return;
            }

            ListBox ListBoxControl = sender as ListBox;
            RenameRuleData selectedRule = GetObjectDataFromPoint(ListBoxControl, (e.GetPosition(ListBoxControl))) as RenameRuleData;
            if (selectedRule != null)
            {
                //set the item being dragged and start the drag
                DragDrop.DoDragDrop(ListBoxControl, selectedRule, DragDropEffects.Move);
            }
        }


        /// <summary>
        /// Hit-tests the point and walks up the visual tree until an element is an item container,
        /// then returns that container's item. Reaching the list box itself, or hitting no element,
        /// yields null.
        /// </summary>
        private static object GetObjectDataFromPoint(ListBox source, Point point)
        {
            UIElement element = source.InputHitTest(point) as UIElement;
            if (element != null)
            {
                object data = DependencyProperty.UnsetValue;
                while (data == DependencyProperty.UnsetValue)
                {
                    data = source.ItemContainerGenerator.ItemFromContainer(element);

                    if (data == DependencyProperty.UnsetValue)
                    {
                        element = VisualTreeHelper.GetParent(element) as UIElement;
                    }

                    if (element == source)
                    {
                        return null;
                    }
                }

                if (data != DependencyProperty.UnsetValue)
                {
                    return data;
                }

            }

            return null;
        }


        /// <summary>
        /// Option lists filled by the init methods in the constructor and bound as combo sources.
        /// As plain lists, they do not notify the combos of later changes.
        /// </summary>
        public List<Tuple<ResizeModeEnum, string>> ResizeModeList = new List<Tuple<ResizeModeEnum, string>>();
        public List<Tuple<FilterType, string>> ResizeFilterTypeList = new List<Tuple<FilterType, string>>();
        public List<Tuple<PixelInterpolateMethod, string>> PixelInterpolateMethodList = new List<Tuple<PixelInterpolateMethod, string>>();
        public List<Tuple<ColorProfile, string>> ColorProfileList = new List<Tuple<ColorProfile, string>>();
    }
}
