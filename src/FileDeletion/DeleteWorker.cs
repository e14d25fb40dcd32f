/*
 * Deletes a batch of list entries, either to the Recycle Bin or permanently, and records an OK or
 * ERROR status and a message on each entry. Start runs the Recycle Bin loop over the Entries
 * collection on a BackgroundWorker. OnRunWorkerCompleted then raises Completed and clears the
 * started flag so that Start can run again. DeleteToRecycleBin and DeletePermanently do the same
 * work per entry, but synchronously, on a cList passed in by the caller. A failed entry is caught
 * and recorded, and the loop goes on to the next entry.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic.FileIO;
using OneCommander;


namespace FileDeletion
{

   class DeleteWorker
   {
      public event System.EventHandler<ProgressChangedEventArgs> ProgressChanged;
      public event EventHandler Completed;

      /// <summary>
      /// The worker loop reads this collection by index and re-reads its count on every pass.
      /// </summary>
      public ObservableCollection<cListEntry> Entries = new ObservableCollection<cListEntry>();

      public ObservableCollection<cListEntry> GetEntries()
      {
         return this.Entries;
      }

      public BackgroundWorker Worker; 
      /// <summary>
      /// Cleared only in OnRunWorkerCompleted, so any call to Start while a run is in progress
      /// returns without doing anything.
      /// </summary>
      private bool isStarted = false; // Flag to indicate if DeleteThread is started


      public void Start() // Start DeleteThread if it isn't started 
      {

         if (isStarted) // already started => exit
            return;

         isStarted = true;

         // Each Start creates a new worker and attaches the handlers to that instance only.
         Worker = new BackgroundWorker 
         {
            WorkerReportsProgress = true,
            WorkerSupportsCancellation = true
         };

         Worker.DoWork += OnDoWork;
         Worker.RunWorkerCompleted += OnRunWorkerCompleted;

         if (!Worker.IsBusy)
            Worker.RunWorkerAsync();

      }




      private void OnDoWork(object obj, DoWorkEventArgs args)
      {
         var index = 0;
         var worker = obj as BackgroundWorker;

        cListEntry listitem;
         // Count is evaluated again on each iteration, so entries added before the loop reaches
         // the end are processed too.
         while (index < Entries.Count())
         {
            // Cancellation is checked only between entries, so a delete already under way finishes
            // first. Entries after the current index keep whatever status they had before.
            if (worker != null && worker.CancellationPending)
            {
               // Set the e.Cancel flag so that the WorkerCompleted event
               // knows that the process was cancelled.
               args.Cancel = true;
               return;
            }

            listitem = Entries[index];

               // An empty FileName marks a folder entry, and the whole FolderFrom directory is
               // removed. For example, FolderFrom "C:\a" with FileName "b.txt" deletes C:\a\b.txt.
               if (listitem.FileName != "")
               {
                  var path = Path.Combine(listitem.FolderFrom, listitem.FileName);

                  try
                  {
                     FileSystem.DeleteFile(path,UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);

                     listitem.IsOK = "OK";
                     listitem.Message = "File deleted to Recycle Bin";
                  }
                  catch (Exception e)
                  {
                     // Trailing CR/LF is trimmed so the stored message ends without a line break.
                     var strError = e.Message.ToString().TrimEnd('\r', '\n');
                     listitem.IsOK = "ERROR";
                     listitem.Message = strError;
                  }

               }
               else
               {
                  try
                  {
                     // With ThrowException, cancelling an error dialog throws an exception, and
                     // the catch below records it as ERROR.
                     FileSystem.DeleteDirectory(listitem.FolderFrom, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
                     listitem.IsOK = "OK";
                     listitem.Message = "File deleted to Recycle Bin";
                  }
                  catch (Exception e)
                  {
                     var strError = e.Message.ToString().TrimEnd('\r', '\n');
                     listitem.IsOK = "ERROR";
                     listitem.Message = strError;
                  }

               }

            index++;
         }
      }


      private void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
      {
            // Handlers receive the RunWorkerCompletedEventArgs, so they can check Cancelled and
            // Error. Because isStarted is cleared only after they return, a Start call made from
            // inside a handler does nothing.
            Completed?.Invoke(this, e);
            isStarted = false;
      }


      /// <summary>
      /// Runs on the caller's thread and sets the status fields on the entries of the given list.
      /// It returns that same instance.
      /// </summary>
      public cList DeleteToRecycleBin(cList _cList)
      {

         foreach (OneCommander.cListEntry listitem in _cList._ListCollection)
         {
            if (listitem.FileName != "")
            {
               var path = Path.Combine(listitem.FolderFrom, listitem.FileName);

               try
               {
                  FileSystem.DeleteFile(path,UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                  listitem.IsOK = "OK";
                  listitem.Message = "File deleted to Recycle Bin";
               }
               catch (Exception e)
               {
                  var strError = e.Message.ToString().TrimEnd('\r', '\n');
                  listitem.IsOK = "ERROR";
                  listitem.Message = strError;
               }

            }
            else
            {
               try
               {
                  FileSystem.DeleteDirectory(listitem.FolderFrom, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin, UICancelOption.ThrowException);
                  listitem.IsOK = "OK";
                  listitem.Message = "File deleted to Recycle Bin";
               }
               catch (Exception e)
               {
                  var strError = e.Message.ToString().TrimEnd('\r', '\n');
                  listitem.IsOK = "ERROR";
                  listitem.Message = strError;
               }

            }

         }

         return _cList;

      }

      /// <summary>
      /// Works the same way as DeleteToRecycleBin, but uses RecycleOption.DeletePermanently, so
      /// deleted items do not go to the Recycle Bin.
      /// </summary>
      public cList DeletePermanently(cList _cList)
      {

         foreach (OneCommander.cListEntry listitem in _cList._ListCollection)
         {
            if (listitem.FileName != "")
            {
               var path = Path.Combine(listitem.FolderFrom, listitem.FileName);

               try
               {
                  FileSystem.DeleteFile(path,UIOption.OnlyErrorDialogs, RecycleOption.DeletePermanently);
                  listitem.IsOK = "OK";
                  listitem.Message = "File deleted permanently";
               }
               catch (Exception e)
               {
                  var strError = e.Message.ToString().TrimEnd('\r', '\n');
                  listitem.IsOK = "ERROR";
                  listitem.Message = strError;
               }

            }
            else
            {
               try
               {
                  FileSystem.DeleteDirectory(listitem.FolderFrom, UIOption.OnlyErrorDialogs, RecycleOption.DeletePermanently, UICancelOption.ThrowException);
                  listitem.IsOK = "OK";
                  listitem.Message = "File deleted permanently";
               }
               catch (Exception e)
               {
                  var strError = e.Message.ToString().TrimEnd('\r', '\n');
                  listitem.IsOK = "ERROR";
                  listitem.Message = strError;
               }

            }

         }

         return _cList;

      }


   }
}
