/*
 * Wraps one file system entry as a WPF-bindable row item and computes display values from it:
 * size, type, dates, icon, thumbnail and metadata. Cheap values such as type, relative date and
 * date color are computed on first read and cached in fields, and the update methods clear those
 * caches. Costly values are loaded on demand: the first getter read sets a busy or processing flag
 * and starts a task on one of the FactorySTA schedulers. The result comes back through the public
 * setter, which raises PropertyChanged so bound views read the property again. Icons share the
 * static MainWindow.IconColl cache and IconBlacklist across instances, keyed by extension. The
 * PropertyChanged accessors watch for the first subscriber and the last unsubscriber, renewing or
 * cancelling a token source.
 */
using Alphaleonis.Win32.Filesystem;
using DocumentMetadataReaders;
using Formatting;
using MediaMetadata;
using MetadataReaders;
using Mp3MetadataReaders;
using OneCommander.Properties;
using Readers.AudioMetadata;
using Readers.OtherMetadata;
using ShellIcons;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Thumbnails;

namespace OneCommander
{
    public class FileData : INotifyPropertyChanged
    {

        #region Constructor

        /// <summary>
        /// The token source is created before anything can subscribe, because adding the first
        /// PropertyChanged handler disposes the current source and would fail on null. The
        /// thumbnail stays hidden until LoadThumbnail succeeds.
        /// </summary>
        public FileData(FileSystemInfo f)
        {
            cts = new CancellationTokenSource();
            ThumbnailVisible = Visibility.Collapsed;
            FSI = f;
        }


        #endregion Constructor

        #region Properties
        /// <summary>
        /// Passed unchanged into the cRichThumbnail built by LoadThumbnail.
        /// </summary>
        public int GroupIndex { get; set; }

        /// <summary>
        /// The update methods replace this with a new FileInfo for the same path, which makes the
        /// file's details be read again from disk.
        /// </summary>
        public FileSystemInfo FSI { get; set; }

        public string FullPath { get { return FSI.FullName; } }
        public string ParentPath { get { return Path.GetDirectoryName(FSI.FullName); } }

        public string FileName { get { return Path.GetFileNameWithoutExtension(FSI.Name); } }
        /// <summary>
        /// newname is taken as a full path. Clearing the cached type and icon makes the next getter
        /// reads recompute both from the new extension, and the notifications prompt bound views to
        /// do that read.
        /// </summary>
        public void FileNameUpdate(string newname) { FSI = new FileInfo(newname); NotifyPropertyChanged("FileName"); fileType = null; NotifyPropertyChanged("FileType"); NotifyPropertyChanged("Icon"); icon = null; NotifyPropertyChanged("Icon"); }

        /// <summary>
        /// Megabytes as bytes divided by 1,048,576, so 3,145,728 bytes gives 3.0. Any exception
        /// while reading the entry info yields 1 instead.
        /// </summary>
        public double FileSize
        {
            get
            {
                try
                {
                    return FSI.EntryInfo.FileSize / 1048576.0;
                }
                catch
                {
                    return 1;
                }
            }
        }

        /// <summary>
        /// Rebuilding FSI makes the two size properties read the current length when they are read
        /// after the notifications.
        /// </summary>
        public void FileSizeUpdate()
        {
            FSI = new FileInfo(FSI.FullName);
            NotifyPropertyChanged("FileSize");
            NotifyPropertyChanged("FileSizeHuman");
        }

        /// <summary>
        /// The FileSizeView setting picks the format. "MB" formats FileSize to three decimals.
        /// "MBR" rounds to whole megabytes with Math.Round's default to-even rule, so 1,572,864
        /// bytes (1.5) shows "2 MB", and anything under one megabyte shows "&lt; 1". Any other
        /// value picks B, KB, MB or GB by size. The last two cases cast FSI to FileInfo, so they
        /// expect a file rather than a directory.
        /// </summary>
        public string FileSizeHuman
        {
            get
            {
                switch (Settings.Default.FileSizeView)
                {
                    case "MB":
                    {
                        return FileSize.ToString("N3");
                    }
                    case "MBR":
                    {
                        long length = ((FileInfo)FSI).Length;
                        double dfs = length / 1048576.0;
                        if(dfs < 1)
                        {
                            return "< 1";
                        }
                        return Math.Round(dfs) + " MB";
                    }
                    default:
                    {
                        long length = ((FileInfo)FSI).Length;
                        // KB uses integer division, so 5,000 bytes shows "4 KB". MB and GB keep
                        // three decimals, so 2,500,000 bytes shows "2.384 MB".
                        if (length < 1024) { return length + " B"; }
                        else if (length < 1048576) { return (length / 1024) + " KB"; }
                        else if (length < 1073741824) { return (length / 1048576.0).ToString("N3") + " MB"; }
                        return (length / 1073741824.0).ToString("N3") + " GB";
                    }
                }
            }
        }

        /// <summary>
        /// Null means not yet computed. An entry without an extension caches the empty string.
        /// </summary>
        private string fileType;
        public string FileType
        {
            get
            {
                if (fileType != null) { return fileType; }
                // Lowercased extension with the dot removed, so "Photo.JPG" gives ".jpg" and then
                // "jpg". The length check skips Substring when there is no extension.
                string ext = Path.GetExtension(FSI.FullName).ToLower();
                int l = ext.Length;
                if (l > 0) { ext = ext.Substring(1, l - 1); }
                fileType = ext;
                return ext;
            }
        }

        /// <summary>
        /// Waits 100 ms and then re-reads the entry through FileDateUpdate, which raises FileDate
        /// so bindings fetch the new value.
        /// </summary>
        private async void UpdateDateAsync()
        {
            await System.Threading.Tasks.Task.Delay(100);
            FileDateUpdate();
        }

        public DateTime FileDate
        {
            get
            {
                // A write time before 1901 is returned as it is, but a delayed re-read is
                // scheduled so the value can be corrected shortly afterwards.
                if (FSI.LastWriteTime.Year < 1901)
                {
                    UpdateDateAsync();
                }
                return FSI.LastWriteTime;
            }
        }

        /// <summary>
        /// The relative text and the color are both derived from the date, so their caches are
        /// cleared together with it.
        /// </summary>
        public void FileDateUpdate()
        {
            FSI = new FileInfo(FSI.FullName);
            NotifyPropertyChanged("FileDate");
            fileDateRelative = null;
            NotifyPropertyChanged("FileDateRelative");
            fileDateColor = null;
            NotifyPropertyChanged("FileDateColor");
        }

        private string fileDateRelative;
        public string FileDateRelative
        {
            get
            {
                if (fileDateRelative != null) { return fileDateRelative; }
                // Cached after the first read. FileDateUpdate is the only place that resets it.
                fileDateRelative = AncestorFinder.RelativeDate(FileDate);
                return fileDateRelative;
            }
        }

        private string fileDateColor;
        public string FileDateColor
        {
            get
            {
                if (fileDateColor != null) { return fileDateColor; }
                // If GetColor throws, the exception is swallowed and the cache stays null, so the
                // next read calls GetColor again.
                try
                {
                    fileDateColor = AncestorFinder.GetColor(FileDate);
                }
                catch { }
                return fileDateColor;
            }
        }

        /// <summary>
        /// Once true, the Thumbnail and RichThumbnail getters stop scheduling loads for this
        /// instance. It is set for unsupported types and when rendering fails.
        /// </summary>
        private bool isFailed = false;
        public bool IsFailed
        {
            get
            {
                return isFailed;
            }
            private set
            {
                isFailed = value;
            }
        }

        /// <summary>
        /// busy is true while a LoadIcon task is in flight, which keeps repeated getter reads from
        /// scheduling it twice. blacklisted marks that no shell icon will be loaded for this item.
        /// </summary>
        private bool busy = false;
        private bool blacklisted = false;
        private ImageSource icon = null;
        public ImageSource Icon
        {
            get
            {
                //On-demand loading
                if (icon == null && busy == false && blacklisted == false)
                {
                    // The checks run in order: the shared blacklist first, then the shared icon
                    // cache, then the jpg special case, and only then a background load. Until
                    // LoadIcon assigns Icon through the setter, the getter returns null.
                    if (MainWindow.IconBlacklist.ContainsKey(FileType))
                    {
                        blacklisted = true;
                        return null;
                    }
                    if (MainWindow.IconColl.ContainsKey(FileType))
                    {
                        icon = MainWindow.IconColl[FileType];
                        ExtVisible = Visibility.Collapsed;
                    }
                    else if (FileType == "jpg" || FileType == "jpeg")
                    {
                        // jpg and jpeg files get no shell icon: the extension label is hidden and
                        // the item is marked so the getter returns null from then on.
                        ExtVisible = Visibility.Collapsed;
                        blacklisted = true;
                    }
                    else
                    {
                        busy = true;
                        // LoadIcon runs on FactorySTA.IconScheduler and clears busy when it
                        // finishes.
                        System.Threading.Tasks.Task.Factory.StartNew(LoadIcon, CancellationToken.None, TaskCreationOptions.None, FactorySTA.IconScheduler);
                    }
                }
                return icon;
            }
            set
            {
                if (icon != value) { icon = value; NotifyPropertyChanged("Icon"); }
            }
        }

        private bool thumbnailBusy = false;
        private cRichThumbnail richThumbnail = null;
        /// <summary>
        /// Shares thumbnailBusy and IsFailed with Thumbnail, so one in-flight load serves both
        /// properties; LoadThumbnail sets them together.
        /// </summary>
        public cRichThumbnail RichThumbnail
        {
            get
            {
                //On-demand loading, blocking type
                if (richThumbnail == null && IsFailed == false && thumbnailBusy == false)
                {
                    if (IsSupportedType(FileType) == false)
                    {
                        IsFailed = true;
                        return null;
                    }
                    thumbnailBusy = true;
                    ThumbnailAsync();
                }
                return richThumbnail;
            }
            set
            {
                if (richThumbnail != value) { richThumbnail = value; NotifyPropertyChanged("RichThumbnail"); }
            }
        }

        private ImageSource thumbnail = null;
        public ImageSource Thumbnail
        {
            get
            {

                // With thumbnails turned off in the settings, nothing is scheduled and null is
                // returned.
                if (Settings.Default.ShowThumbnails == false)
                {
                    return null;
                }
                //On-demand loading, blocking type
                if (thumbnail == null && IsFailed == false && thumbnailBusy == false)
                {
                    if (IsSupportedType(FileType) == false)
                    {
                        IsFailed = true;
                        return null;
                    }
                    thumbnailBusy = true;
                    ThumbnailAsync();
                }
                return thumbnail;
            }
            set
            {
                if (thumbnail != value) { thumbnail = value; NotifyPropertyChanged("Thumbnail"); }
            }
        }

        /// <summary>
        /// Loads synchronously on the calling thread rather than the thumbnail scheduler. It
        /// returns null if loading fails.
        /// </summary>
        public ImageSource GetThumbnail()
        {
            if (thumbnail != null)
            {
                return thumbnail;
            }
            LoadThumbnail();
            return thumbnail;
        }

        /// <summary>
        /// Renders at 96 first and then, outside the jpg branch, re-renders tall images larger
        /// according to height divided by width. For example, 100×400 gives 4 and a 256 render,
        /// 100×150 gives 1.5 and a 128 render, and a square image stays at 96.
        /// </summary>
        private void LoadThumbnail()
        {
            try
            {
                ThumbnailRenderer l = new ThumbnailRenderer();
                ImageSource tn = null;
                if (FileType.ToLower() == "gif")
                {
                    tn = l.GetThumbnail(FullPath, 96);
                }
                if (FileType.ToLower() == "jpg")
                {
                    tn = l.GetThumbnail(FullPath, 96);
                    tn = l.GetThumbnail(FullPath, 96);
                }
                else
                {
                    tn = l.GetThumbnail(FullPath, 96);
                    if(tn == null) 
                    {
                        IsFailed = true;
                        return;
                    }
                    double ar = tn.Height / tn.Width;
                    if (ar > 3)
                    {
                        tn = l.GetThumbnail(FullPath, 256);
                    } else if (ar > 1.25)
                    {
                        tn = l.GetThumbnail(FullPath, 128);
                    }
                }
                if (tn == null) {IsFailed = true; return; }
                // A frozen ImageSource can be used from any thread, which lets the UI thread
                // display an image rendered on the scheduler thread.
                if (tn.CanFreeze) { tn.Freeze(); }
                Thumbnail = tn;
                ThumbnailVisible = Visibility.Visible;
                // Built from the same frozen image, so the rich thumbnail and the plain one show
                // identical pixels.
                RichThumbnail = new cRichThumbnail(FileName, FullPath, tn, GroupIndex);
            }
            catch (Exception)
            {
                // Any exception marks the item failed, so neither thumbnail getter retries it.
                IsFailed = true;
            }
        }

        private void ThumbnailAsync()
        {
            // The load is LongRunning on the MyStaThumbs scheduler. DoGetThumbnail clears
            // thumbnailBusy once LoadThumbnail returns.
            System.Threading.Tasks.Task.Factory.StartNew(DoGetThumbnail, CancellationToken.None, TaskCreationOptions.LongRunning, FactorySTA.MyStaThumbs);
        }

        private bool fileMetaBusy = false;
        private string fileMeta;
        /// <summary>
        /// The busy flag is never reset, so the loader starts at most once per instance. A value
        /// only appears when something assigns it through the setter.
        /// </summary>
        public string FileMeta
        {
            get
            {
                //On-demand loading
                if (fileMeta == null && fileMetaBusy == false)
                {
                    fileMetaBusy = true;
                    GetMetadataAsync();
                }
                return fileMeta;
            }
            set
            {
                if (fileMeta != value) { fileMeta = value; NotifyPropertyChanged("FileMeta"); }
            }
        }

        private void GetMetadataAsync()
        {
        }

        /// <summary>
        /// Rejects psd and ico. It also rejects any extension contained in an entry of
        /// PlayMediaExtensions while PlayMediaInView is on. The test is a substring match, so "mp4"
        /// matches ".mp4", and an empty extension matches any entry.
        /// </summary>
        private static bool IsSupportedType(string a)
        {
            string format = a.ToLowerInvariant();

            if (format == "psd" || format == "ico" || (((MainWindow.PlayMediaExtensions).Any(x => x.ToLowerInvariant().Contains(format))) && Settings.Default.PlayMediaInView == true))
            {
                return false;
            }
            return true;
        }

        private PropertyChangedEventHandler propertyChanged;
        /// <summary>
        /// The first subscriber gets a fresh token source. When the last one leaves, the source is
        /// cancelled and thumbnailBusy is cleared, so a later binding can schedule a thumbnail
        /// again.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                bool subscribed = (propertyChanged != null);
                propertyChanged += value;
                bool subscribedNow = (propertyChanged != null);
                if (!subscribed && subscribedNow)
                {
                    ResetCancellation();
                }
            }
            remove
            {
                bool subscribed = (propertyChanged != null);
                propertyChanged -= value;
                bool subscribedNow = (propertyChanged != null);
                if (subscribed && !subscribedNow)
                {
                    CancelPending();
                    thumbnailBusy = false;
                }
            }
        }
        #region Private Methods
        private CancellationTokenSource cts;

        /// <summary>
        /// Disposes the old source before replacing it, so cts must never be null, which the
        /// constructor ensures.
        /// </summary>
        private void ResetCancellation()
        {
            cts.Dispose();
            cts = new CancellationTokenSource();
        }

        private void CancelPending()
        {
            cts.Cancel();
        }

        /// <summary>
        /// With no subscribers the notification is dropped, so values set before a view binds are
        /// only seen when it reads them.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        /// <summary>
        /// Runs on the icon scheduler. Icons are stored in the shared cache for most extensions, so
        /// later items of that type reuse them without a shell call. A null result adds the
        /// extension to the blacklist instead, so other items skip loading.
        /// </summary>
        private void LoadIcon()
        {
            ImageSource i = ShellIconHelper.GetImageForPath(FullPath, FileType);
            if (i != null)
            {
                Icon = i;
                //Filtering, trying to avoid having (almost) identical icons repeated in a collection we'll allocate permanently.
                if (FileType != "ico" && FileType != "icon" && FileType != "png" && FileType != "exe")
                {
                    MainWindow.IconColl[FileType] = i;
                }
                ExtVisible = Visibility.Collapsed;
            }
            else
            {
                if (FileType != "ico" && FileType != "icon" && FileType != "png" && FileType != "exe")
                {
                    // TryAdd leaves an existing entry untouched when several items of the same
                    // type fail.
                    MainWindow.IconBlacklist.TryAdd(FileType, true);
                }
            }
            // Cleared at the end of a normal run, whether or not an icon was found.
            busy = false;
        }

        private void DoGetThumbnail()
        {
            LoadThumbnail();
            // LoadThumbnail catches its own exceptions, so this line runs after both success and
            // failure.
            thumbnailBusy = false;
        }
        #endregion

        private Visibility thumbnailVisible;
        /// <summary>
        /// LoadThumbnail sets this to Visible after a successful render; the constructor starts it
        /// at Collapsed.
        /// </summary>
        public Visibility ThumbnailVisible
        {

            get
            {
                return thumbnailVisible;
            }
            set
            {
                if (thumbnailVisible != value) { thumbnailVisible = value; NotifyPropertyChanged("ThumbnailVisible"); }
            }
        }

        private Visibility extVisible;
        /// <summary>
        /// Collapsed once an icon is found in the cache or by LoadIcon, and for jpg and jpeg files.
        /// </summary>
        public Visibility ExtVisible
        {

            get
            {
                return extVisible;
            }
            set
            {
                if (extVisible != value) { extVisible = value; NotifyPropertyChanged("ExtVisible"); }
            }
        }
        #endregion

        #region Metadata

        private cMetadataMP3 metadataMP3 = null;
        private bool metadataMP3Processing = false;
        /// <summary>
        /// Each metadata property follows the same pattern: the first read sets its processing
        /// flag, which is never cleared, and starts a reader on FactorySTA.MyStaMetadata. The
        /// reader's result is assigned through the setter, which raises the change.
        /// </summary>
        public cMetadataMP3 MetadataMP3
        {
            get
            {
                //On-demand loading, blocking type
                if (metadataMP3 == null && metadataMP3Processing == false)
                {
                    metadataMP3Processing = true;
                    GetMetadataMP3();
                }
                return metadataMP3;
            }
            set
            {
                if (metadataMP3 != value) { metadataMP3 = value; NotifyPropertyChanged("MetadataMP3"); }
            }
        }

        private async void GetMetadataMP3()
        {
            // The task is started without being awaited; the MP3 reader runs for any file type.
            System.Threading.Tasks.Task.Factory.StartNew(() => MetadataMP3 = Mp3MetadataReader.ReadMp3Metadata(FullPath), CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
        }

        private cMetadataAudio metadataAudio = null;
        private bool metadataAudioProcessing = false;
        public cMetadataAudio MetadataAudio
        {
            get
            {
                //On-demand loading, blocking type
                if (metadataAudio == null && metadataAudioProcessing == false)
                {
                    metadataAudioProcessing = true;
                    GetMetadataAudio();
                }
                return metadataAudio;
            }
            set
            {
                if (metadataAudio != value) { metadataAudio = value; NotifyPropertyChanged("MetadataAudio"); }
            }
        }

        private async void GetMetadataAudio()
        {
            // For unsupported types no task starts, and because the flag stays set, the property
            // remains null with no further attempts.
            if (AudioMetadataReader.IsSupportedAudio(FileType))
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => MetadataAudio = AudioMetadataReader.ReadAudioMetadata(FullPath), CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
            }
        }

        private cMetadataVideo metadataVideo = null;
        private bool metadataVideoProcessing = false;
        public cMetadataVideo MetadataVideo
        {
            get
            {
                //On-demand loading, blocking type
                if (metadataVideo == null && metadataVideoProcessing == false)
                {
                    metadataVideoProcessing = true;
                    GetMetadataVideo();
                }
                return metadataVideo;
            }
            set
            {
                if (metadataVideo != value) { metadataVideo = value; NotifyPropertyChanged("MetadataVideo"); }
            }
        }

        private void GetMetadataVideo()
        {
            // Only extensions the video reader recognises are read; any other type leaves
            // MetadataVideo null for good.
            if (VideoMetadataReader.IsVideoExtension(FileType))
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => MetadataVideo = VideoMetadataReader.ReadMetadata(FullPath), CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
            }
        }

        private cMetadataDocument metadataDocument = null;
        private bool metadataDocumentProcessing = false;
        public cMetadataDocument MetadataDocument
        {
            get
            {
                //On-demand loading, blocking type
                if (metadataDocument == null && metadataDocumentProcessing == false)
                {
                    metadataDocumentProcessing = true;
                    GetMetadataDocument();
                }
                return metadataDocument;
            }
            set
            {
                if (metadataDocument != value) { metadataDocument = value; NotifyPropertyChanged("MetadataDocument"); }
            }
        }

        private async void GetMetadataDocument()
        {
            // As with audio, unsupported formats leave MetadataDocument null and are not checked
            // again.
            if (DocumentMetadataReader.IsSupportedFormat(FileType))
            {
                System.Threading.Tasks.Task.Factory.StartNew(() => MetadataDocument = DocumentMetadataReader.ReadDocumentMetadata(FullPath), CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
            }
        }

        private cMetadataOther metadataOther = null;
        private bool metadataOtherProcessing = false;
        public cMetadataOther MetadataOther
        {
            get
            {
                //On-demand loading, blocking type
                if (metadataOther == null && metadataOtherProcessing == false)
                {
                    metadataOtherProcessing = true;
                    GetMetadataOtherAsync();
                }
                return metadataOther;
            }
            set
            {
                if (metadataOther != value) { metadataOther = value; NotifyPropertyChanged("MetadataOther"); }
            }
        }

        private void GetMetadataOtherAsync()
        {
            // This reader gets the extension together with the path and is started for every file
            // type.
            System.Threading.Tasks.Task.Factory.StartNew(() => MetadataOther = OtherMetadataReader.ReadOtherMetadata(FullPath, FileType), CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
        }

        private cMetadataImage metadataImage = null;
        private bool metadataImageProcessing = false;
        public cMetadataImage MetadataImage
        {
            get
            {
                //On-demand loading, blocking type
                if (metadataImage == null && metadataImageProcessing == false)
                {
                    metadataImageProcessing = true;
                    GetMetadataImageAsync();
                }
                return metadataImage;
            }
            set
            {
                if (metadataImage != value) { metadataImage = value; NotifyPropertyChanged("MetadataImage"); }
            }
        }

        private void GetMetadataImageAsync()
        {
            // Started for every file type; the result is whatever the image reader returns for the
            // path.
            System.Threading.Tasks.Task.Factory.StartNew(() => MetadataImage = ImageMetadataReader.ReadMetadata(FullPath), CancellationToken.None, TaskCreationOptions.None, FactorySTA.MyStaMetadata);
        }


        #endregion Metadata

        private bool isSelected = false;
        public bool IsSelected
        {
            get
            {
                return isSelected;
            }
            set
            {
                // Raises the change only when the value actually differs, like the other setters
                // here.
                if (isSelected != value) { isSelected = value; NotifyPropertyChanged("IsSelected"); }
            }
        }
    }
}
