using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using System.Threading;

using System.IO;
using System.Runtime.InteropServices;




using System.Reactive.Concurrency;
using System.Reactive.Linq;

using System.Collections.Generic;

using Alphaleonis.Win32.Filesystem;
using System.Collections.ObjectModel;

namespace OneCommander {
    /// <summary>
    /// Streams the files in one folder, without subfolders, into a collection in batches of up to
    /// 100, with at most one batch per second.
    /// </summary>
    public class Finder {

        IObservable<IList<Alphaleonis.Win32.Filesystem.FileInfo>> batches;

        IDisposable subscription = null;

        ObservableCollection<FileData> fileDatas = new ObservableCollection<FileData>();

        /// <summary>
        /// Must be called on the UI thread, because the captured SynchronizationContext is where
        /// batches are delivered. Only the pipeline is built here; nothing is enumerated until
        /// start subscribes.
        /// </summary>
        public void Find(string myfolder, string myfile) {
            var ui = SynchronizationContext.Current;

            var dirInfo = new Alphaleonis.Win32.Filesystem.DirectoryInfo(myfolder);
            
            // Create the interval timer
            var timer = Observable.Interval(TimeSpan.FromSeconds(1), Scheduler.Default);

            // Create a stream of file names
            var windowsFiles = dirInfo.EnumerateFiles(myfile, System.IO.SearchOption.TopDirectoryOnly);
            var paths = windowsFiles.ToObservable(Scheduler.Default);

            // Zip pairs each timer tick with one batch, so batches are paced one second apart. The
            // final batch may be smaller than 100.
            this.batches = timer
                .Zip(paths.Buffer(100), (_, p) => p)
                .ObserveOn(ui);
        }

        /// <summary>
        /// Subscribes only once; later calls do nothing while the first subscription is held. A
        /// folder that is missing or cannot be read ends the stream, keeping the files already
        /// added, instead of throwing on the UI context.
        /// </summary>
        public void start() {
            if (this.subscription == null)
                this.subscription = this.batches.Subscribe(AddFileDatas, ex => { });
        }

        /// <summary>
        /// Call this before start, because each batch is added to whichever collection is set when
        /// that batch arrives.
        /// </summary>
        public void SetOutputObservableCollection(ObservableCollection<FileData> fc) {
            fileDatas = fc;
        }

        /// <summary>
        /// Runs on the UI context, so adding to the bound collection is done on the thread that
        /// owns it.
        /// </summary>
        private void AddFileDatas(IEnumerable<Alphaleonis.Win32.Filesystem.FileInfo> paths) {
            foreach (Alphaleonis.Win32.Filesystem.FileInfo path in paths) {
                FileData fd = new FileData(path);
                fileDatas.Add(fd);
            }
        }



        private void CollectFileDatas(IEnumerable<Alphaleonis.Win32.Filesystem.FileInfo> paths) {
            var extendedInfo = new List<FileData>();

            foreach (Alphaleonis.Win32.Filesystem.FileInfo path in paths) {
                FileData fd = new FileData(path);
                extendedInfo.Add(fd);
            }
        }
    }
}
