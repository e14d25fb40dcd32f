// Another version of MainWindow.LoadPathAsync and MainWindow.LoadFolderAsync, moved here unchanged
// from MainWindow.DrivesAndButtons.cs. The program's own versions stand in
// MainWindow.FolderLoading.cs. These need names found nowhere in this program (Exts, ioVariables,
// gStatus, CurrentPathList, Hardcodet's TaskbarIcon, invalidFolder, restart, appLoad, appPath), so
// this file stays out of the build.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Threading;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace OneCommander
{
    public partial class MainWindow
    {
        /// <summary>
        /// Shows the busy cursor and a localized "Loading: path" status, loads through mFileOps,
        /// then puts the arrow cursor back.
        /// </summary>
        async Task LoadPathAsync(string fullpath, string Filter)
        {
            Files1.Cursor = System.Windows.Input.Cursors.AppStarting;
            gStatus.Content = Exts.LangXML("Status_bar", "script2", "status_Loading", this) + ": " + fullpath;

            // Only the exact empty string counts as no filter, so null goes to LoadFilesFilter.
            if (Filter == "")
            {
                await OneCommander.ioVariables.mFileOps.LoadFiles(fullpath, Filter);

            }
            else
            {
                await OneCommander.ioVariables.mFileOps.LoadFilesFilter(fullpath, Filter);
            }
            Files1.Cursor = System.Windows.Input.Cursors.Arrow;

        }

        /// <summary>
        /// Loads fullpath into Files1 and the selected tab. For an invalid folder it first offers
        /// to run an elevated helper, and it loads the path whatever the answer. It then resets the
        /// tab's saved position and selects the given files or a default item. With resizeFast it
        /// also queues gVeeas9WCL.
        /// </summary>
        async Task LoadFolderAsync(string fullpath, string Filter, List<string> selection = null, bool resizeFast = false)
        {
            // Ask Network acces
            if (invalidFolder(fullpath))
            {
                var askadmin = System.Windows.Forms.MessageBox.Show(Exts.LangXML("messageBox", "script1", "questionmark1", this) + "\n \n" + Exts.LangXML("messageBox", "script1", "processasadmin", this), fullpath, MessageBoxButtons.YesNo);
                if (askadmin == System.Windows.Forms.DialogResult.Yes)
                {
                    Hardcodet.Wpf.TaskbarNotification.TaskbarIcon tbi = (Hardcodet.Wpf.TaskbarNotification.TaskbarIcon)thiswindow.TryFindResource("MyNotifyIcon");
                    if (tbi != null)
                    {

                        tbi.ShowBalloonTip("OneCommander", Exts.LangXML("messageBox", "script1", "processasadmin_start", this), Hardcodet.Wpf.TaskbarNotification.BalloonIcon.Info);
                    }
                    // The runas verb asks Windows to start the helper elevated, with the path as
                    // its argument. WaitForExit holds this method until the helper ends, so that
                    // its exit code can be read.
                    Process proc = new Process();
                    proc.StartInfo.FileName = Path.Combine(appPath, @"OneCommanderELEVATION.exe");
                    proc.StartInfo.Verb = "runas";
                    proc.StartInfo.Arguments = fullpath;
                    try
                    {
                        proc.Start();
                        proc.WaitForExit();
                        int result = proc.ExitCode;
                        switch (result)
                        {
                            // Exit code 0 offers a restart, and any other code shows the failure
                            // message.
                            case 0:
                                var askrestart = System.Windows.Forms.MessageBox.Show(Exts.LangXML("messageBox", "script1", "popup1", this), "Program must Close", MessageBoxButtons.YesNo);
                                if (askrestart == System.Windows.Forms.DialogResult.Yes)
                                {
                                    restart();
                                }
                                break;
                            default:
                                System.Windows.Forms.MessageBox.Show(Exts.LangXML("messageBox", "script4", "Messagetext", this));
                                break;
                        }
                    }
                    catch
                    {
                        // Reached when the helper cannot start, for example when the user cancels
                        // the elevation prompt.
                        System.Windows.Forms.MessageBox.Show(Exts.LangXML("messageBox", "script1", "popup2", this));
                    }
                }
            }


            // Load new path
            int selectresult = -1;
            Files1.Cursor = System.Windows.Input.Cursors.AppStarting;
            SelectDriveForPath(fullpath);

            // A UNC path counts in appLoad and is resolved by cNetworkHelper.GetUNCPath. The
            // resolved name is shown and loaded, but the tab keeps fullpath.
            string getname = fullpath;
            if (isUNCPath(fullpath))
            {
                appLoad++;

                getname = cNetworkHelper.GetUNCPath(getname);
            }

            ((TextBlock)CurrentPathList.SelectedItem).Text = getname;
            await LoadPathAsync(getname, Filter);

            // Reset Selections
            TabData seletedtab = (TabData)TabList2.SelectedItem;
            // With the saved index set to -1, the restore step below selects -1, and selectresult
            // stays below 0, so item 2 is chosen.
            seletedtab.selectedfile = -1;
            seletedtab.scrolloffset = 0;
            // Moves the tab selection back while its index is past the last tab, for example index
            // 3 with 3 tabs becomes 2. seletedtab was read before this, so it is still the tab
            // that gets updated.
            while ((TabList2.SelectedIndex + 1) > TabList2.Items.Count)
            {
                TabList2.SelectedIndex -= 1;
            }
            seletedtab.tabpath = fullpath;

            // New path new selection
            if (selection != null)
            {
                foreach (var item in selection)
                {
                    // Each wanted path is matched by its file name alone against FileName + "." +
                    // FileType. The last two items are not checked.
                    for (int i = 0; i < Files1.Items.Count - 2; i++)
                    {
                        FileData fitem = (FileData)Files1.Items[i];
                        if (fitem.FileName + "." + fitem.FileType == Path.GetFileName(item))
                        {
                            Files1.SelectedItems.Add(fitem);
                        }
                    }
                }
            }

            // Runs only when no given file was selected and the list holds more than two items.
            if (Files1.SelectedItem == null && Files1.Items.Count > 2)
            {
                if (CurrentPathList != null)
                {
                    var selecttab = (TabData)TabList2.SelectedItem;
                    if (selecttab != null)
                    {
                        if (selecttab.selectedfile <= Files1.Items.Count)
                        {
                            selectresult = selecttab.selectedfile;
                            Files1.SelectedIndex = selecttab.selectedfile;
                            Files1.ScrollIntoView(Files1.SelectedItem);

                        }
                    }

                    if (selectresult < 0)
                    {
                        // The fallback is index 2, the third item.
                        Files1.SelectedIndex = 2;
                        Files1.ScrollIntoView(Files1.SelectedItem);
                    }

                }
            }

            // Go back to last position
            if (resizeFast)
            {
                // Queued at Render priority rather than run at once, so gVeeas9WCL runs after this
                // method has handed control back to the dispatcher.
                holdergrid.Dispatcher.BeginInvoke(DispatcherPriority.Render, gVeeas9WCL);
            }

            Files1.Cursor = System.Windows.Input.Cursors.Arrow;
            // Clears the loading text that LoadPathAsync set.
            gStatus.ClearValue(System.Windows.Controls.Label.ContentProperty);
        }
    }
}
