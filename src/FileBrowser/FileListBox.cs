/*
 * Recursively searches a directory and streams the matches into this WPF list box through a bound
 * collection. LoadDirectory builds a Reactive Extensions pipeline that enumerates entries on a new
 * thread, groups them in batches of five, paces the batches against a 0.1 second timer and passes
 * them to the caller's synchronization context. There AddItems filters each entry and wraps it as
 * FolderData or FileData. Stop disposes the subscription, and a new search subscribes only when
 * none is held. IsScrolled, Title and IsBusy expose the scroll state, the current folder name and
 * whether a search is running.
 */
using Alphaleonis.Win32.Filesystem;
using OneCommander;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FileBrowser
{
    internal class FileListBox : ListBox
    {
        /// <summary>
        /// While this is non-null, LoadDirectory still builds a pipeline but never subscribes to
        /// it, so Stop must run before a new search can start.
        /// </summary>
        private IDisposable subscription = null;
        private IObservable<IList<FileInfo>> fileObservable = null;
        private IObservable<IList<FileSystemInfo>> fsiObservable = null;
        /// <summary>
        /// Collection that LoadDirectory binds as ItemsSource and AddItems appends to.
        /// </summary>
        private ObservableCollection<object> fc;
        private string fp;

        public static readonly DependencyProperty IsScrolledProperty = DependencyProperty.Register("IsScrolled", typeof(bool), typeof(FileListBox), new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(FileListBox), new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(FileListBox), new FrameworkPropertyMetadata(false));

        public bool IsScrolled
        {
            get { return (bool)GetValue(IsScrolledProperty); }
            set { SetValue(IsScrolledProperty, value); }
        }
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }
        public FileListBox()
        {
            // Collection data context
            fc = new ObservableCollection<object>();
            fp = string.Empty;
            // Respond to scroll changes
            AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((dp, de) =>
            {
                FileListBox tc = dp as FileListBox;
                // Any nonzero vertical offset counts as scrolled, so IsScrolled is false only at
                // the very top.
                if (de.VerticalOffset == 0) tc.IsScrolled = false; else tc.IsScrolled = true;

            }));

            SetValue(VirtualizingPanel.IsVirtualizingProperty, true);
            SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Pixel);
            SetValue(VirtualizingPanel.CacheLengthUnitProperty, VirtualizationCacheLengthUnit.Item);
            // A cache length of zero items means only the containers in the viewport are realized.
            SetValue(VirtualizingPanel.CacheLengthProperty, new VirtualizationCacheLength(0));
            SetValue(FileListBox.MarginProperty, new Thickness(0));
            this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
            Loaded += (spw, evte) =>
            {
                // The style is looked up once the control is loaded. FindResource throws if no
                // resource with that key can be found.
                ItemContainerStyle = FindResource("ListBoxItemStyle_V") as Style;
            };
        }

        public void LoadDirectory(string filePath, string filter)
        {
            // Captured before anything runs asynchronously, so that ObserveOn hands each batch
            // back to this thread and AddItems can change the bound collection.
            SynchronizationContext context = SynchronizationContext.Current;
            // The binding is set even when the directory does not exist and the method returns
            // early.
            SetBinding(ItemsSourceProperty, new Binding { Source = fc });
            if (!Directory.Exists(filePath)) return;

            var di = new DirectoryInfo(filePath);
            var cancellation = new CancellationTokenSource();

            fsiObservable = null;
            // "*.TXT" becomes ".txt" and takes the extension branch. A filter of "*" becomes ""
            // and falls through to the name pattern branch.
            var filterExt = filter.Replace("*", string.Empty).ToLower();
            if (filterExt.Length > 1 && filterExt.StartsWith("."))
            {
                fsiObservable = Observable
                    .Interval(TimeSpan.FromSeconds(0.1), Scheduler.Default)
                    .StartWith(0L)
                    .Zip(di.EnumerateFileSystemInfos("*", DirectoryEnumerationOptions.SkipReparsePoints | DirectoryEnumerationOptions.ContinueOnException | DirectoryEnumerationOptions.Recursive)
                        .Where(file => file.Extension.ToLower().Contains(filterExt)).ToObservable(NewThreadScheduler.Default)
                        .Buffer(5), (l, x) => x as IList<FileSystemInfo>)
                    .ObserveOn(context)
                    .Finally(() => IsBusy = false);
            }

            if (fsiObservable == null)
            {
                // A bare "abc" becomes "*abc*", which turns the search into a name-contains match.
                if (!filter.Contains("*")) filter = "*" + filter + "*";
                fsiObservable = Observable
                        .Interval(TimeSpan.FromSeconds(0.1), Scheduler.Default)
                        .StartWith(0L)
                        .Zip(di.EnumerateFileSystemInfos(filter,
                        DirectoryEnumerationOptions.SkipReparsePoints | DirectoryEnumerationOptions.ContinueOnException | DirectoryEnumerationOptions.Recursive).ToObservable(NewThreadScheduler.Default)
                            .Buffer(5), (l, x) => x as IList<FileSystemInfo>)
                        .ObserveOn(context)
                        .Finally(() => IsBusy = false);
            }

            if (subscription == null)
            {

                // Subscribe does not await the async lambda. AddItems runs through the captured
                // context without blocking the next notification.
                subscription = fsiObservable.Subscribe(async x =>
                {
                    await AddItems(x);
                });
                // Finally resets this to false when the sequence completes, fails or is disposed
                // by Stop.
                IsBusy = true;
            }
        }

        public void Stop()
        {
            if (subscription != null)
            {
                subscription.Dispose();
                subscription = null;
            }

        }




        async Task AddItems(IEnumerable<FileSystemInfo> fsi)
        {
            // Yields first, so the loop runs as a continuation instead of inside the observer
            // call.
            await Task.Delay(1);
            foreach (var f in fsi)
            {
                if ((f.Attributes & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory)
                {
                    // When this reports true, the reparse point and settings checks are skipped
                    // and the folder keeps the "System" type.
                    bool isHidden = Formatting.AncestorFinder.IsHidden(f.FullName);
                    try
                    {
                        string type = "System";
                        if (!isHidden)
                        {
                            if (f.Attributes.HasFlag(System.IO.FileAttributes.ReparsePoint))
                            {
                                // Reparse points with the System flag are dropped. Any other
                                // reparse point is labelled a folder junction.
                                if (f.Attributes.HasFlag(System.IO.FileAttributes.System)) continue; else type = "Folder Junction";
                            }
                            if (!OneCommander.Properties.Settings.Default.ShowSystemFiles && f.Attributes.HasFlag(System.IO.FileAttributes.System)) continue;
                            if (!OneCommander.Properties.Settings.Default.ShowHiddenFiles && f.Attributes.HasFlag(System.IO.FileAttributes.Hidden)) continue;

                        }
                        var fd = new FolderData(new DirectoryInfo(f.FullName));
                        fd.FolderType = type;
                        fc.Add(fd);
                    }
                    catch (Exception)
                    {
                        // An exception while building one entry drops only that folder, and the
                        // rest of the batch is still added.
                        continue;
                    }
                }
                else
                {
                    // Files are filtered only through IsHiddenFile. The ShowSystemFiles and
                    // ShowHiddenFiles settings are not checked here.
                    if (!Formatting.AncestorFinder.IsHiddenFile(f.FullName)) fc.Add(new FileData(f));
                }
            }
        }

        public void SetEntries(ObservableCollection<object> fc)
        {
            // An existing ItemsSource binding keeps the old collection until the next
            // LoadDirectory call binds this one.
            this.fc = fc;
        }

        public void Clear()
        {
            fc.Clear();
            // Passing "" leaves both the stored path and Title empty.
            SetCurrentPath("");
        }

        public string GetCurrentPath()
        {
            return fp;
        }

        public void SetCurrentPath(string value)
        {
            try
            {
                fp = value;
                var title = Path.GetFileName(fp);
                // "C:\Docs" gives the title "Docs". A root such as "C:\" has no file name part, so
                // the whole path becomes the title.
                if (title == "")
                {
                    title = fp;
                }
                SetValue(TitleProperty, title);
            }
            catch (Exception)
            {

            }
        }
    }
}
