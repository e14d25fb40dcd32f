using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Alphaleonis.Win32.Filesystem;
using Cryptography.Utilities;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace OneCommander
{
    /// <summary>
    /// The copy and move queue. Each entry copies or moves one file or one whole folder into its
    /// FolderTo. A run takes the entries that have not been tried yet; ReRun also retries the ones
    /// that failed. Entries that are done stay in the list until they are cleared.
    /// </summary>
    public class cList : INotifyPropertyChanged
    {
        public ObservableCollection<cListEntry> _ListCollection;
        private object listLock;

        public BackgroundWorker batchWorker;
        private bool isWorking;
        private bool retryErrors;
        private HashSet<cListEntry> tried = new HashSet<cListEntry>();
        private bool keptBack;
        private int totalErrors;
        private int taskID;
        private string onConflict;

        // Set while running, reset while paused; the worker waits on it between files and inside
        // the copy of one file.
        private ManualResetEventSlim notPaused = new ManualResetEventSlim(true);

        private Stopwatch speedWatch = new Stopwatch();
        private Stopwatch reportWatch = new Stopwatch();
        private long speedBytes;
        private long fileBytesSeen;
        private long entryBytesDone;
        private long runBytes;
        private int percentSingle;
        private const double MB = 1024.0 * 1024.0;

        /// <summary>
        /// When false the files are copied without the system cache.
        /// </summary>
        public bool UseBuffer;
        public MainWindow mainwindowref;

        /// <summary>
        /// The transfer rate in MB/s, sampled about every half second of copying.
        /// </summary>
        public FixedSizedQueue speedBuffer = new FixedSizedQueue();

        /// <summary>
        /// Raised on the thread that called Run; UserState is a CopyProgressReport.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> Batch_OnProgressChange;
        public event EventHandler Batch_OnFinish;
        public event PropertyChangedEventHandler PropertyChanged;

        public cList()
        {
            _ListCollection = new ObservableCollection<cListEntry>();
            listLock = new object();
            BindingOperations.EnableCollectionSynchronization(_ListCollection, listLock);
        }

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool IsWorking
        {
            get { return isWorking; }
        }

        public int ItemsPending
        {
            get { return CountEntries(IsPending); }
        }

        public int ItemsOK
        {
            get { return CountEntries(IsDone); }
        }

        public int ItemsErrors
        {
            get { return CountEntries(IsFailed); }
        }

        private int CountEntries(Func<cListEntry, bool> predicate)
        {
            lock (listLock)
            {
                return _ListCollection.Count(predicate);
            }
        }

        private void OnCountsChanged()
        {
            OnPropertyChanged("ItemsPending");
            OnPropertyChanged("ItemsOK");
            OnPropertyChanged("ItemsErrors");
        }

        private static bool IsPending(cListEntry entry)
        {
            return string.IsNullOrEmpty(entry.IsOK);
        }

        /// <summary>
        /// A finished copy is marked as the delete queue marks a finished entry; a finished move
        /// is marked "⇗", which is what opens an entry at its destination.
        /// </summary>
        private static bool IsDone(cListEntry entry)
        {
            return entry.IsOK == CryptoHelper.LookupString(1050) || entry.IsOK == "⇗";
        }

        private static bool IsFailed(cListEntry entry)
        {
            return entry.IsOK == CryptoHelper.LookupString(1102);
        }

        /// <summary>
        /// Queues each path to be copied, or moved when op is "Move" in any letter case, into
        /// dest. The entries are in the list when this returns, so a caller may Run without
        /// awaiting it.
        /// </summary>
        public Task AddFiles(StringCollection files, string dest, string op)
        {
            string operation = string.Equals(op, "Move", StringComparison.OrdinalIgnoreCase) ? "Move" : "Copy";
            foreach (string s in files)
            {
                cListEntry entry = new cListEntry(s, dest, operation, ++taskID);
                if (File.Exists(s))
                {
                    entry.FileSize = File.GetSize(s);
                }

                lock (listLock)
                {
                    _ListCollection.Add(entry);
                }
            }

            OnCountsChanged();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The mode is one the batch panel passes: keep the existing target, overwrite it,
        /// overwrite it when the source is newer, or write under a free name. With no mode or
        /// another one, an entry whose target exists fails, to be rerun once a mode is picked.
        /// </summary>
        public void SetOnConflict(string mode)
        {
            onConflict = mode;
        }

        public void Run()
        {
            if (isWorking)
            {
                return;
            }

            isWorking = true;
            OnPropertyChanged("IsWorking");
            notPaused.Set();

            batchWorker = new BackgroundWorker();
            batchWorker.DoWork += batchWorker_DoWork;
            batchWorker.WorkerReportsProgress = true;
            batchWorker.WorkerSupportsCancellation = true;
            batchWorker.ProgressChanged += batchWorker_ProgressChanged;
            batchWorker.RunWorkerCompleted += batchWorker_RunWorkerCompleted;

            batchWorker.RunWorkerAsync();
        }

        public void ReRun()
        {
            retryErrors = true;
            notPaused.Set();
            Run();
        }

        public void Pause()
        {
            notPaused.Reset();
        }

        public void Continue()
        {
            notPaused.Set();
        }

        /// <summary>
        /// Stops inside the file being copied; that entry stays pending, so a rerun starts it
        /// again.
        /// </summary>
        public void Stop()
        {
            if (batchWorker != null && batchWorker.IsBusy)
            {
                batchWorker.CancelAsync();
            }
            notPaused.Set();
        }

        public void ClearOKs()
        {
            lock (listLock)
            {
                foreach (cListEntry entry in _ListCollection.Where(IsDone).ToList())
                {
                    _ListCollection.Remove(entry);
                }
            }
            OnCountsChanged();
        }

        public void ClearAll()
        {
            lock (listLock)
            {
                _ListCollection.Clear();
            }
            OnCountsChanged();
        }

        public void ClearSelection(IEnumerable<cListEntry> entries)
        {
            lock (listLock)
            {
                foreach (cListEntry entry in entries)
                {
                    _ListCollection.Remove(entry);
                }
            }
            OnCountsChanged();
        }

        /// <summary>
        /// The errors of the last run only.
        /// </summary>
        public int GetTotalErrors()
        {
            return totalErrors;
        }

        private void batchWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            cListEntry entry = null;
            tried.Clear();
            totalErrors = 0;
            runBytes = 0;
            speedBytes = 0;
            speedBuffer.Reset();
            speedWatch.Restart();
            reportWatch.Restart();

            while (true)
            {
                notPaused.Wait();
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                cListEntry next;
                lock (listLock)
                {
                    next = _ListCollection.FirstOrDefault(IsLeft);
                }
                if (next == null)
                {
                    break;
                }

                entry = next;
                tried.Add(entry);
                ProcessEntry(entry);
                runBytes += entry.BytesTransfered;
                ReportProgress(worker, entry, false);
            }

            if (entry != null)
            {
                ReportProgress(worker, entry, true);
            }
        }

        /// <summary>
        /// Whether the running batch has still to take the entry.
        /// </summary>
        private bool IsLeft(cListEntry entry)
        {
            return IsPending(entry) || (retryErrors && IsFailed(entry) && !tried.Contains(entry));
        }

        private void ProcessEntry(cListEntry entry)
        {
            bool move = entry.Operation == "Move";
            string source = entry.FullPath;
            string target = Path.Combine(entry.FolderTo, entry.FileName);

            entry.IsOK = string.Empty;
            entry.Message = string.Empty;
            entry.BytesTransfered = 0;
            entryBytesDone = 0;
            keptBack = false;
            try
            {
                // A move onto itself or into its own subfolder would end by deleting what it moved.
                if (move && (string.Equals(target, source, StringComparison.OrdinalIgnoreCase) || target.StartsWith(source + "\\", StringComparison.OrdinalIgnoreCase)))
                {
                    throw new System.IO.IOException((string)Application.Current.FindResource("NoChange"));
                }

                bool finished = entry.IsFile ? CopyFile(entry, source, target, move) : CopyFolder(entry, source, target, move);
                if (!finished)
                {
                    return;
                }

                if (move)
                {
                    entry.IsOK = "⇗";
                    if (string.IsNullOrEmpty(entry.Message))
                    {
                        entry.Message = (string)Application.Current.FindResource("MOVED");
                    }
                }
                else
                {
                    entry.IsOK = CryptoHelper.LookupString(1050);
                }
            }
            catch (Exception _exception)
            {
                entry.IsOK = CryptoHelper.LookupString(1102);
                entry.Message = _exception.Message.TrimEnd(new char[] { '\r', '\n' });
                totalErrors++;
            }
        }

        /// <summary>
        /// Copies or moves the files one by one into target, merging with a folder that is there,
        /// with the conflict mode applied to each file. A moved folder is deleted at the end
        /// unless a file of it was kept back. Returns false when the batch was stopped.
        /// </summary>
        private bool CopyFolder(cListEntry entry, string source, string target, bool move)
        {
            if (move && !Directory.Exists(target))
            {
                fileBytesSeen = 0;
                CopyMoveResult moved = Directory.Move(source, target, MoveOptions.CopyAllowed, OnCopyProgress, entry);
                return !moved.IsCanceled;
            }

            // Both lists are taken before anything is written, so a copy into its own subfolder
            // does not copy what it writes.
            List<string> files = Directory.EnumerateFiles(source, "*", System.IO.SearchOption.AllDirectories).ToList();
            List<string> folders = Directory.EnumerateDirectories(source, "*", System.IO.SearchOption.AllDirectories).ToList();
            entry.FileSize = files.Sum(f => File.GetSize(f));

            Directory.CreateDirectory(target);
            foreach (string folder in folders)
            {
                Directory.CreateDirectory(Path.Combine(target, folder.Substring(source.Length + 1)));
            }

            foreach (string file in files)
            {
                if (!CopyFile(entry, file, Path.Combine(target, file.Substring(source.Length + 1)), move))
                {
                    return false;
                }
            }

            if (move && !keptBack)
            {
                Directory.Delete(source, true);
            }
            return true;
        }

        /// <summary>
        /// Returns false when the batch was stopped in the middle of the file; the partial target
        /// is then removed by the system.
        /// </summary>
        private bool CopyFile(cListEntry entry, string source, string target, bool move)
        {
            bool overwrite = false;
            if (cDeleteWorker.PathExists(target))
            {
                target = ResolveConflict(entry, source, target, out overwrite);
                if (target == null)
                {
                    return true;
                }
            }

            fileBytesSeen = 0;
            CopyMoveResult result;
            if (move)
            {
                result = File.Move(source, target, MoveOptions.CopyAllowed | (overwrite ? MoveOptions.ReplaceExisting : MoveOptions.None), OnCopyProgress, entry);
            }
            else
            {
                CopyOptions options = (overwrite ? CopyOptions.None : CopyOptions.FailIfExists) | (UseBuffer ? CopyOptions.None : CopyOptions.NoBuffering);
                result = File.Copy(source, target, options, OnCopyProgress, entry);
            }

            if (result.IsCanceled)
            {
                return false;
            }
            entryBytesDone += fileBytesSeen;
            return true;
        }

        /// <summary>
        /// Returns the path to write to, or null to keep the existing target, which the entry's
        /// message then tells. Throws when no mode settles it.
        /// </summary>
        private string ResolveConflict(cListEntry entry, string source, string target, out bool overwrite)
        {
            overwrite = false;
            string exists = (string)Application.Current.FindResource("FilenameAlreadyExists");
            if (onConflict == CryptoHelper.LookupString(0x85aa))
            {
                overwrite = true;
                return target;
            }
            if (onConflict == CryptoHelper.LookupString(0x1f4c))
            {
                if (File.GetLastWriteTimeUtc(source) > File.GetLastWriteTimeUtc(target))
                {
                    overwrite = true;
                    return target;
                }
            }
            else if (onConflict == CryptoHelper.LookupString(0x41b8))
            {
                // "name.ext" is written as "name (2).ext", or the first higher number that is free.
                string folder = Path.GetDirectoryName(target);
                for (int n = 2; ; n++)
                {
                    string free = Path.Combine(folder, Path.GetFileNameWithoutExtension(target) + " (" + n + ")" + Path.GetExtension(target));
                    if (!cDeleteWorker.PathExists(free))
                    {
                        return free;
                    }
                }
            }
            else if (onConflict != CryptoHelper.LookupString(0x60d2))
            {
                throw new System.IO.IOException(exists);
            }

            entry.Message = exists;
            keptBack = true;
            return null;
        }

        private CopyMoveProgressResult OnCopyProgress(long totalFileSize, long totalBytesTransferred, long streamSize, long streamBytesTransferred, int streamNumber, CopyMoveProgressCallbackReason callbackReason, object userData)
        {
            cListEntry entry = (cListEntry)userData;

            // A folder moved to another volume reports file after file, each from zero.
            if (totalBytesTransferred < fileBytesSeen)
            {
                entryBytesDone += fileBytesSeen;
                fileBytesSeen = 0;
            }
            speedBytes += totalBytesTransferred - fileBytesSeen;
            fileBytesSeen = totalBytesTransferred;
            entry.BytesTransfered = entryBytesDone + totalBytesTransferred;
            percentSingle = totalFileSize > 0 ? (int)(totalBytesTransferred * 100 / totalFileSize) : 100;

            ReportProgress(batchWorker, entry, false);

            notPaused.Wait();
            return batchWorker.CancellationPending ? CopyMoveProgressResult.Cancel : CopyMoveProgressResult.Continue;
        }

        /// <summary>
        /// Reports at most four times a second, unless forced. The percentage counts the entries
        /// finished plus the share of the current one; the ETA is in seconds, from the average rate
        /// of the run.
        /// </summary>
        private void ReportProgress(BackgroundWorker worker, cListEntry entry, bool force)
        {
            if (speedWatch.Elapsed.TotalSeconds >= 0.5)
            {
                speedBuffer.Enqueue(speedBytes / MB / speedWatch.Elapsed.TotalSeconds);
                speedBytes = 0;
                speedWatch.Restart();
            }
            if (!force && reportWatch.Elapsed.TotalSeconds < 0.25)
            {
                return;
            }
            reportWatch.Restart();

            CopyProgressReport report = new CopyProgressReport();
            long current = IsPending(entry) ? entry.BytesTransfered : 0;
            lock (listLock)
            {
                List<cListEntry> left = _ListCollection.Where(IsLeft).ToList();
                report.Total = _ListCollection.Count;
                report.Current = _ListCollection.IndexOf(entry);
                report.SizeTotal = _ListCollection.Sum(x => x.FileSize);
                double share = entry.FileSize > 0 ? Math.Min(1.0, (double)current / entry.FileSize) : 0;
                report.PercentTotal = report.Total == 0 ? 100 : (report.Total - left.Count + share) * 100 / report.Total;
                report.ETA = (long)((left.Sum(x => x.FileSize) - current) / MB / speedBuffer.AverageSpeedTotal);
            }
            report.Errors = totalErrors;
            report.PercentSingle = percentSingle;
            report.TransferRate = speedBuffer.AverageSpeedNow;
            report.SizeTransfered = runBytes + current;
            report.CurrentItem = entry;

            worker.ReportProgress((int)report.PercentTotal, report);
        }

        private void batchWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OnCountsChanged();
            EventHandler<ProgressChangedEventArgs> handler = Batch_OnProgressChange;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        private void batchWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled && e.Error != null)
            {
                MessageBox.Show(CryptoHelper.LookupString(1280) + e.Error.Message);
            }

            batchWorker.DoWork -= batchWorker_DoWork;
            batchWorker.ProgressChanged -= batchWorker_ProgressChanged;
            batchWorker.RunWorkerCompleted -= batchWorker_RunWorkerCompleted;

            retryErrors = false;
            isWorking = false;
            OnPropertyChanged("IsWorking");
            OnCountsChanged();

            EventHandler handler = Batch_OnFinish;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
