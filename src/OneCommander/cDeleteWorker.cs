/*
 * Deletes a queued list of files and folders on a background thread, either to the Recycle Bin or
 * permanently, and records each entry's outcome in a bindable collection. AddFiles appends entries
 * under listLock, and Run starts a fresh BackgroundWorker whose DoWork walks the list from
 * startIndex. DoWork removes entries it deletes and leaves failed ones in place with a message, so
 * after a run the list holds only failures. Progress and completion reach callers through the
 * Del_OnProgressChange and Del_OnFinish events. The isWorking flag keeps a second run from
 * starting, and ReRun retries everything still listed.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.IO;
using OneCommander;
using System.Windows.Data;
using System.Linq;
using System.Threading;
using Alphaleonis;
using Alphaleonis.Win32;
using Filesystem = Alphaleonis.Win32.Filesystem;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using Cryptography.Utilities;

namespace OneCommander
{
    public class cDeleteWorker
    {
        /// <summary>
        /// Backing list shown through ListCollection; it is synchronized for WPF binding, so every
        /// mutation here takes listLock first.
        /// </summary>
        public ObservableCollection<cListEntry> _ListCollection;
        /// <summary>
        /// Lock registered with EnableCollectionSynchronization; bindings, AddFiles, Clear and each
        /// DoWork iteration all serialize on it.
        /// </summary>
        private object listLock;
        private EventHandler<ProgressChangedEventArgs> progressChangeHandler;
        private EventHandler finishHandler;

        public ObservableCollection<cListEntry> ListCollection
        {
            get { return _ListCollection; }
        }

        /// <summary>
        /// Replaced on every Run; its handlers are detached again in delWorker_RunWorkerCompleted.
        /// </summary>
        public BackgroundWorker delWorker;
        /// <summary>
        /// Set in Run and cleared only at the end of the completion handler, after Del_OnFinish
        /// subscribers have run.
        /// </summary>
        public bool isWorking;
        public bool IsWorking {
            get {return isWorking;}}

        /// <summary>
        /// Failures in the current run: it is reset when DoWork starts and in Clear, and is
        /// incremented once per missing or failed entry.
        /// </summary>
        int totalErrors;
        /// <summary>
        /// Index DoWork starts from. AddFiles sets it to the pre-append count, so with 2 leftover
        /// failures and 3 new paths a Run processes indices 2 to 4 only.
        /// </summary>
        int startIndex;

        /// <summary>
        /// Custom accessors keep the delegate in progressChangeHandler so ProgressChanged can
        /// snapshot it and raise it.
        /// </summary>
        public event EventHandler<ProgressChangedEventArgs> Del_OnProgressChange
        {
            // Lock-free subscribe: it combines onto the current delegate, and CompareExchange
            // stores the result only if no other thread changed the field meanwhile, otherwise it
            // loops with the newer value.
            add { EventHandler<ProgressChangedEventArgs> handler = progressChangeHandler;
                EventHandler<ProgressChangedEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    EventHandler<ProgressChangedEventArgs> value2 = (EventHandler<ProgressChangedEventArgs>)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref progressChangeHandler, value2, handler2);
                }
                while (handler != handler2);
            }
            // Same compare-and-swap loop as add, using Delegate.Remove.
            remove
            {
                EventHandler<ProgressChangedEventArgs> handler = progressChangeHandler;
                EventHandler<ProgressChangedEventArgs> handler2;
                do
                {
                    handler2 = handler;
                    EventHandler<ProgressChangedEventArgs> value2 = (EventHandler<ProgressChangedEventArgs>)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref progressChangeHandler, value2, handler2);
                }
                while (handler != handler2);
            }
        }
        /// <summary>
        /// Raised from the completion handler, with the RunWorkerCompletedEventArgs passed as plain
        /// EventArgs.
        /// </summary>
        public event EventHandler Del_OnFinish
        {
            add { EventHandler handler = finishHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref finishHandler, value2, handler2);
                }
                while (handler != handler2);
            }
            remove
            {
                EventHandler handler = finishHandler;
                EventHandler handler2;
                do
                {
                    handler2 = handler;
                    EventHandler value2 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref finishHandler, value2, handler2);
                }
                while (handler != handler2);
            }
        }

        public cDeleteWorker()
        {
            _ListCollection = new ObservableCollection<cListEntry>();
            listLock = new object();
            // After this call, WPF reads of the collection from other threads take listLock, so
            // the worker thread can change it while it is bound.
            BindingOperations.EnableCollectionSynchronization(_ListCollection, listLock);
        }
        
        /// <summary>
        /// An empty collection shows a message but does not return; the loop then adds nothing and
        /// only startIndex is updated.
        /// </summary>
        public void AddFiles(StringCollection sc, Boolean delpermanent = false)
        {
            if (sc.Count == 0)
            {
                MessageBox.Show(CryptoHelper.LookupString(932));
            }

            startIndex = _ListCollection.Count();
            foreach (string s in sc)
            {
                cListEntry _input = new cListEntry(s);
                if (delpermanent)
                {
                    // Operation chooses the delete mode later: DoWork sends an entry to the
                    // Recycle Bin only when Operation equals LookupString(1038), which is the
                    // non-permanent branch here.
                    _input.Operation = CryptoHelper.LookupString(1026);
                }
                else
                {
                    _input.Operation = CryptoHelper.LookupString(1038);
                }

                // The lock is taken per entry rather than around the whole loop, so bound views
                // can read between additions.
                bool lockTaken = false;
                try
                {
                    System.Threading.Monitor.Enter(listLock, ref lockTaken);
                    _ListCollection.Add(_input);
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(listLock);
                }
            }
        }

        public void Clear()
        {
            bool lockTaken = false;
            try
            {
                Monitor.Enter(listLock, ref lockTaken);
                _ListCollection.Clear();
            }
            finally
            {
                if (lockTaken) Monitor.Exit(listLock);
            }
            
            // Resetting after emptying the list keeps the next Run starting at index 0.
            startIndex = 0;
            totalErrors = 0;
        }

        public void ReRun()
        {
            // Because successful deletions are removed from the list, starting at 0 retries the
            // entries that are still listed, typically earlier failures.
            startIndex = 0;
            Run();
        }

        /// <summary>
        /// Does nothing while a run is in progress; a subscriber that calls Run from Del_OnFinish
        /// is also ignored, because isWorking is still true then.
        /// </summary>
        public void Run()
        {
            if (isWorking)
            {
                return;
            }

            isWorking = true;
            
            delWorker = new BackgroundWorker();
            delWorker.DoWork += delWorker_DoWork;
            delWorker.WorkerReportsProgress = true;
            delWorker.WorkerSupportsCancellation = true;
            delWorker.ProgressChanged += delWorker_ProgressChanged;
            delWorker.RunWorkerCompleted += delWorker_RunWorkerCompleted;

            if (!delWorker.IsBusy) delWorker.RunWorkerAsync();
        }

        /// <summary>
        /// File.GetAttributes throws for a missing path, so DoWork calls this only after PathExists
        /// succeeds.
        /// </summary>
        private Boolean IsFile(string path)
        {
            FileAttributes attr = File.GetAttributes(path);

            if ((attr & System.IO.FileAttributes.Directory) == System.IO.FileAttributes.Directory) return false;

            return true;
        }

        internal static bool PathExists(string path)
        {
            return Directory.Exists(path) || File.Exists(path);
        }

        /// <summary>
        /// Runs on the worker thread. Count is re-read on each pass because RemoveAt shrinks the
        /// list. On success i stays put so the next entry moves into slot i; on failure i advances.
        /// Example: with [a,b,c] and i=0, deleting a leaves [b,c] and b is handled at i=0 next.
        /// </summary>
        private void delWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            totalErrors = 0;
            int i = startIndex;

            BackgroundWorker worker = sender as BackgroundWorker;
            while (i < _ListCollection.Count())
            {
                bool lockTaken = false;
                try
                {
                    Monitor.Enter(listLock, ref lockTaken);

                    cListEntry entry = _ListCollection[i];

                    // The cancel check sits inside the try, so break still releases listLock in
                    // the finally block.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    string sFile = Filesystem.Path.Combine(entry.FolderFrom, entry.FileName);

                    // An entry already carrying the success status that this method sets after a
                    // deletion is stepped over, not deleted again.
                    if (entry.IsOK == CryptoHelper.LookupString(1050))
                    {
                        i++;
                        continue;
                    }

                    // A missing path is counted as an error and reported at once, and the loop
                    // moves on without trying a delete.
                    if (!PathExists(sFile))
                    {
                        entry.Message = CryptoHelper.LookupString(1062);
                        entry.IsOK = CryptoHelper.LookupString(1102);
                        totalErrors++;
                        i++;

                        // State is [list count, next index, errors]. The percentProgress argument
                        // is the number of remaining entries: with 5 entries and the first
                        // missing, it is 4 with state [5,1,1].
                        int[] arr2 = new int[3];
                        arr2[0] = _ListCollection.Count();
                        arr2[1] = i;
                        arr2[2] = totalErrors;
                        worker.ReportProgress(_ListCollection.Count() - i, arr2);
                        continue;
                    }

                    if (IsFile(sFile))
                    {
                        try
                        {
                            if (entry.Operation == CryptoHelper.LookupString(1038))
                            {
                                // Recycle Bin deletion through the VisualBasic FileSystem API,
                                // which shows only error dialogs.
                                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(sFile,
                                Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                                Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
                            }
                            else
                            {
                                // The permanent branch uses System.IO.File.Delete rather than the
                                // Alphaleonis File alias.
                                System.IO.File.Delete(sFile);
                            }

                            entry.IsOK = CryptoHelper.LookupString(1050);
                            entry.Message = CryptoHelper.LookupString(1116);
                            
                        }
                        catch (PathTooLongException exp)
                        {
                            string sMessage = CryptoHelper.LookupString(1128);
                            entry.IsOK = CryptoHelper.LookupString(1102);
                            entry.Message = sMessage;
                        }
                        catch (Exception _exception)
                        {
                            // Strips trailing CR/LF from the exception text before storing it as
                            // the entry message.
                            string sMessage = _exception.Message.ToString().TrimEnd(new char[] {'\r', '\n'});
                            entry.IsOK = CryptoHelper.LookupString(1102);
                            entry.Message = sMessage;
                        }
                    }
                    else
                    {
                        try
                        {
                            if (entry.Operation == CryptoHelper.LookupString(1038))
                            {
                                // ThrowException turns a user cancel in the dialog into an
                                // exception, which the catch below records as a failed entry.
                                Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(sFile,
                                Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs,
                                Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin, Microsoft.VisualBasic.FileIO.UICancelOption.ThrowException);
                            }
                            else
                            {
                                // Permanent recursive delete through Alphaleonis, with the path
                                // passed as a full path.
                                Directory.Delete(sFile, true, true, Filesystem.PathFormat.FullPath);
                            }

                            
                            entry.IsOK = CryptoHelper.LookupString(1050);
                            entry.Message = CryptoHelper.LookupString(1116);
                        }
                        catch (Exception _exception)
                        {
                            string sMessage = _exception.Message.ToString().TrimEnd(new char[] { '\r', '\n' });
                            entry.IsOK = CryptoHelper.LookupString(1102);
                            entry.Message = sMessage;
                        }
                    }

                    // Success removes the entry, and i is left unchanged; failure keeps the entry
                    // and counts it.
                    if (entry.IsOK == CryptoHelper.LookupString(1050))
                    {
                        _ListCollection.RemoveAt(i);
                    }
                    else
                    {
                        totalErrors++;
                        i++;
                    }


                    // Reported after every processed entry in the same [count, index, errors]
                    // shape as the missing-path case.
                    int[] arr = new int[3];
                    arr[0] = _ListCollection.Count();
                    arr[1] = i;
                    arr[2] = totalErrors;
                    worker.ReportProgress(_ListCollection.Count() - i, arr);
                }
                finally
                {
                    if (lockTaken) System.Threading.Monitor.Exit(listLock);
                }
            }
        }
        
        /// <summary>
        /// BackgroundWorker raises this on the thread that started it, and it forwards to a
        /// snapshot of the subscribers so a concurrent unsubscribe cannot null it mid-call.
        /// </summary>
        private void delWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            EventHandler<ProgressChangedEventArgs> handler = progressChangeHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        
        /// <summary>
        /// A worker exception is shown only when the run was not cancelled. The finish event fires
        /// either way, then the handlers are detached so this worker instance holds no references
        /// back.
        /// </summary>
        private void delWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    MessageBox.Show(CryptoHelper.LookupString(1280) + e.Error.Message);
                }
            }

            EventHandler handler = finishHandler;
            if (handler != null)
            {
                handler(this, e);
            }

            delWorker.DoWork -= delWorker_DoWork;
            delWorker.ProgressChanged -= delWorker_ProgressChanged;
            delWorker.RunWorkerCompleted -= delWorker_RunWorkerCompleted;

            isWorking = false;
        }
        
        /// <summary>
        /// Value from the last run, or 0 after Clear.
        /// </summary>
        public int GetTotalErrors()
        {
            return totalErrors;
        }
    }
}
