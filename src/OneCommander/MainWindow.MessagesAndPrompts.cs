/*
 * Runs the main window's startup prompts, the check for a required system file, clipboard pasting,
 * the handling of clicks in the drive list, the opening of the right panel and the one-line status
 * message. A status message goes through ShowMessage, which starts a fresh DispatcherTimer held in
 * messageTimer; its tick goes to MessageFadeClosure, then to MessageFadeOut and then to
 * ClearMessage. Because messageTimer is replaced for every message, the fade compares timer
 * references so that it only clears the message it started on. The small sealed classes at the end
 * carry the state that their handler and predicate methods need.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Alphaleonis.Win32.Filesystem;
using Cryptography.Utilities;
using OneCommander.Properties;

namespace OneCommander
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns at once on the first run (NumberOfRuns of 0 or 1) or once OCv2Visited is set.
        /// Both Yes and No set the flag, so the prompt stops for good. Cancel leaves it unset, so
        /// the question comes back on a later run.
        /// </summary>
        private async void ShowNewVersionPrompt()
        {
            if (Settings.Default.NumberOfRuns <= 1 || Settings.Default.OCv2Visited)
            {
                return;
            }

            // The dialog is shown 3.5 seconds after the call, and the method itself returns to its
            // caller at this await.
            await Task.Delay(3500);

            string message = CryptoHelper.LookupString(41152);
            string caption = CryptoHelper.LookupString(41330);
            MessageBoxButton buttons = MessageBoxButton.YesNoCancel;
            MessageBoxImage icon = MessageBoxImage.Question;
            MessageBoxResult result = MessageBox.Show(message, caption, buttons, icon);

            switch (result)
            {
                case MessageBoxResult.Yes:
                    try
                    {
                        // Two launch attempts are made. First the looked-up target is started
                        // directly. If that throws, looked-up string 110 is started with a second
                        // looked-up argument. Only when both fail is a message box shown, and Yes
                        // marks the prompt as visited in every case.
                        Process.Start(CryptoHelper.LookupString(41356));
                    }
                    catch
                    {
                        try
                        {
                            Process.Start(new ProcessStartInfo(CryptoHelper.LookupString(110), CryptoHelper.LookupString(41442)));
                        }
                        catch
                        {
                            MessageBox.Show(CryptoHelper.LookupString(41532));
                        }
                    }
                    Settings.Default.OCv2Visited = true;
                    break;
                case MessageBoxResult.No:
                    Settings.Default.OCv2Visited = true;
                    break;
                case MessageBoxResult.Cancel:
                    break;
            }
        }

        /// <summary>
        /// Works like ShowNewVersionPrompt, with its own flag and a higher threshold. For example,
        /// NumberOfRuns 10 returns without asking, while 11 shows the survey question unless
        /// Survey1done is set.
        /// </summary>
        private async void ShowSurveyPrompt()
        {
            if (Settings.Default.NumberOfRuns <= 10 || Settings.Default.Survey1done)
            {
                return;
            }

            await Task.Delay(3500);

            string message = CryptoHelper.LookupString(41754);
            string caption = CryptoHelper.LookupString(41330);
            MessageBoxButton buttons = MessageBoxButton.YesNoCancel;
            MessageBoxImage icon = MessageBoxImage.Question;
            MessageBoxResult result = MessageBox.Show(message, caption, buttons, icon);

            switch (result)
            {
                case MessageBoxResult.Yes:
                    try
                    {
                        Process.Start(CryptoHelper.LookupString(42064));
                    }
                    catch
                    {
                        try
                        {
                            Process.Start(new ProcessStartInfo(CryptoHelper.LookupString(110), CryptoHelper.LookupString(42116)));
                        }
                        catch
                        {
                            MessageBox.Show(CryptoHelper.LookupString(42172));
                        }
                    }
                    Settings.Default.Survey1done = true;
                    break;
                case MessageBoxResult.No:
                    Settings.Default.Survey1done = true;
                    break;
                case MessageBoxResult.Cancel:
                    break;
            }
        }

        /// <summary>
        /// Called from the completion handlers of the panel animations. After 100 ms it clears
        /// isResizing and runs AnimateResize(false, -1).
        /// </summary>
        private async void FinishResize()
        {
            await Task.Delay(100);
            isResizing = false;
            AnimateResize(false, -1);
        }

        /// <summary>
        /// Checks for a file in the Windows System folder 1.2 seconds after the call. When the file
        /// is missing it shows a message, tries two ways to open a looked-up target and ignores any
        /// failure of both, then shuts the application down.
        /// </summary>
        private async void CheckRequiredSystemFile()
        {
            await Task.Delay(1200);

            string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), CryptoHelper.LookupString(42296));
            bool fileExists = File.Exists(filePath);

            if (!fileExists)
            {
                MessageBox.Show(CryptoHelper.LookupString(42324));
                try
                {
                    Process.Start(CryptoHelper.LookupString(42536));
                }
                catch
                {
                    try
                    {
                        Process.Start(new ProcessStartInfo(CryptoHelper.LookupString(110), CryptoHelper.LookupString(42662)));
                    }
                    catch
                    {
                    }
                }
                // Shutdown runs whenever the file is missing, whether or not either launch attempt
                // succeeded.
                Application.Current.Shutdown();
            }
        }

        /// <summary>
        /// Does nothing when the clipboard holds no file drop list. A null list, or a null result
        /// from ReadClipboardOperation, ends the paste with a red status message. Otherwise every
        /// dropped path is queued for the destination with the operation text, and Run starts only
        /// after AddFiles has finished.
        /// </summary>
        private async void PasteFromClipboard(string destination)
        {
            StringCollection fileDropList = null;
            if (!Clipboard.ContainsFileDropList())
            {
                return;
            }

            fileDropList = Clipboard.GetFileDropList();
            if (fileDropList == null)
            {
                TwoMessages(false, "", CryptoHelper.LookupString(42806));
                return;
            }

            string operation = ReadClipboardOperation();
            if (operation == null)
            {
                TwoMessages(false, "", CryptoHelper.LookupString(42894));
                return;
            }

            await BatchWorker.AddFiles(fileDropList, destination, operation);
            BatchWorker.Run();
        }

        /// <summary>
        /// Starts the 300 ms expand storyboard on PanelRight, then moves focus to SearchFileName
        /// after 310 ms, just after the animation has run its length.
        /// </summary>
        private async void ShowSearchPanel()
        {
            Duration fadeDuration = new Duration(TimeSpan.FromMilliseconds(300));
            Storyboard storyboard = CreateExpandPanelAnimation(PanelRight, fadeDuration);
            storyboard.Begin();
            await Task.Delay(310);
            SearchFileName.Focus();
        }

        /// <summary>
        /// Runs the same 300 ms expand storyboard on PanelRight as ShowSearchPanel, but does not
        /// move focus.
        /// </summary>
        private async void ExpandRightPanel()
        {
            Duration fadeDuration = new Duration(TimeSpan.FromMilliseconds(300));
            Storyboard storyboard = CreateExpandPanelAnimation(PanelRight, fadeDuration);
            storyboard.Begin();
            await Task.Delay(310);
        }

        /// <summary>
        /// A null item is ignored. Content of either of the two runtime types checked first is also
        /// ignored, and the item is not selected. Any other item is selected, and then it is
        /// handled by the exact type of its content, so a subclass of SpecialDrive or DriveData
        /// matches neither branch.
        /// </summary>
        private async void OpenClickedDriveItem(ListBoxItem itemClicked)
        {
            if (itemClicked == null)
            {
                return;
            }

            if (itemClicked.Content.GetType() == Type.GetTypeFromHandle(TypeHandles.TypeHandles.GetTypeHandle(16777802)))
            {
                return;
            }

            if (itemClicked.Content.GetType() == Type.GetTypeFromHandle(TypeHandles.TypeHandles.GetTypeHandle(16777268)))
            {
                return;
            }

            itemClicked.IsSelected = true;

            if (itemClicked.Content.GetType() == typeof(SpecialDrive))
            {
                var specialDrive = (SpecialDrive)itemClicked.Content;
                if (specialDrive == null)
                {
                    TwoMessages(false, "", CryptoHelper.LookupString(42960));
                    return;
                }

                // This FolderPath value is a sentinel that lists the network's computers instead of
                // opening a folder.
                if (specialDrive.FolderPath == CryptoHelper.LookupString(26518))
                {
                    ListNetworkComputers();
                    AnimateResize(false, -1);
                }
                else
                {
                    // A blank or whitespace FolderPath ends the click with a message box before
                    // any file system call.
                    if (string.IsNullOrWhiteSpace(specialDrive.FolderPath))
                    {
                        MessageBox.Show(CryptoHelper.LookupString(43038));
                        return;
                    }

                    try
                    {
                        // When the folder does not exist as a directory, the path goes to OpenPath
                        // rather than being listed. An exception from this check ends the click
                        // with a red status message.
                        if (!Directory.Exists(specialDrive.FolderPath))
                        {
                            OpenPath(specialDrive.FolderPath, null);
                            return;
                        }
                    }
                    catch
                    {
                        TwoMessages(false, "", CryptoHelper.LookupString(43234));
                        return;
                    }

                    // With exactly one folder list box, that box lists the path itself and the
                    // resize state is ended here. With any other count, panel 0 is prepared
                    // through PrepareFolderPanel instead.
                    if (folderListBoxes.Count() == 1)
                    {
                        folderListBoxes[0].ListSubfolders(specialDrive.FolderPath, "", null);
                        isResizing = false;
                        AnimateResize(false, -1);
                    }
                    else
                    {
                        PrepareFolderPanel(0, specialDrive.FolderPath, false);
                    }

                    LoadFolderAsync(specialDrive.FolderPath, "", null, false);
                }
            }
            else if (itemClicked.Content.GetType() == typeof(DriveData))
            {
                var driveData = (DriveData)itemClicked.Content;
                // The root path is the drive letter followed by a looked-up suffix.
                string drivePath = driveData.DriveLetter.ToString() + CryptoHelper.LookupString(30374);

                if (folderListBoxes.Count() == 1)
                {
                    folderListBoxes[0].ListSubfolders(drivePath, "", null);
                    isResizing = false;
                    AnimateResize(false, -1);
                }
                else
                {
                    PrepareFolderPanel(0, drivePath, false);
                }

                // Loads whatever path list box 0 now holds in mPath, rather than drivePath
                // directly, and then clears its SelectedFolder.
                LoadFolderAsync(folderListBoxes[0].mPath, "", null, false);
                folderListBoxes[0].SelectedFolder = "";
            }
        }

        /// <summary>
        /// Runs before the layout settles at startup: the check for the required system file.
        /// </summary>
        private void PrepareSessionAsync()
        {
            CheckRequiredSystemFile();
        }

        /// <summary>
        /// Runs last at startup: the new-version and survey prompts, each of which decides from
        /// the run count and its own flag whether it shows.
        /// </summary>
        private void RunStartupTasksAsync()
        {
            ShowNewVersionPrompt();
            ShowSurveyPrompt();
        }

        /// <summary>
        /// The timer of the latest message. ShowMessage replaces it for each message, and
        /// MessageFadeOut compares it by reference to notice a newer message.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer messageTimer;

        /// <summary>
        /// Shows a status message in MessageText. Unless keep is set it fades out after four
        /// seconds; a kept message stays until the next message or ClearMessage. Calls from other
        /// threads are passed on to the window's dispatcher.
        /// </summary>
        public void ShowNeutralMessage(string message, bool keep)
        {
            ShowMessage(message, keep, null);
        }

        /// <summary>
        /// Shows the outcome of an operation: title and text on one line (either may be empty), in
        /// green when ok and in red when not. It fades like a neutral message.
        /// </summary>
        public void TwoMessages(bool ok, string title, string text)
        {
            // For title "Copy" and text "done" the result is "Copy: done". An empty title gives
            // "done", an empty text gives "Copy", and when both are empty the empty text is shown.
            string message = string.IsNullOrEmpty(title) ? text : string.IsNullOrEmpty(text) ? title : title + ": " + text;
            ShowMessage(message, false, ok ? System.Windows.Media.Brushes.ForestGreen : System.Windows.Media.Brushes.Red);
        }

        /// <summary>
        /// A null foreground shows the message in the text block's own colour. Each message starts
        /// a new timer; its ticks go through MessageFadeClosure.
        /// </summary>
        private void ShowMessage(string message, bool keep, System.Windows.Media.Brush foreground)
        {
            // From another thread the call is queued with BeginInvoke and returns before the
            // message appears.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ShowMessage(message, keep, foreground)));
                return;
            }

            // Stops the previous timer and removes any running fade first, so an older message's
            // fade cannot dim or clear the new text.
            ClearMessage();
            MessageText.Text = message;
            if (foreground == null)
                MessageText.ClearValue(TextBlock.ForegroundProperty);
            else
                MessageText.Foreground = foreground;

            // The first tick comes four seconds after this line. For a kept message the timer
            // keeps ticking every four seconds with no effect until ClearMessage or the next
            // message stops it.
            messageTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(4) };
            messageTimer.Tick += new MessageFadeClosure { owner = this, keep = keep }.OnFadeTick;
            messageTimer.Start();
        }

        /// <summary>
        /// Removes the message at once and stops its timer and any fade.
        /// </summary>
        public void ClearMessage()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(ClearMessage));
                return;
            }

            if (messageTimer != null)
                messageTimer.Stop();
            // Passing null removes the opacity animation, so the panel returns to its base
            // opacity.
            MessagePanel.BeginAnimation(OpacityProperty, null);
            MessageText.Text = "";
        }

        /// <summary>
        /// Fades the message out over half a second, then clears it, unless a newer message has
        /// taken its place meanwhile.
        /// </summary>
        public void MessageFadeOut()
        {
            // The timer is captured here so that the Completed handler can tell whether
            // messageTimer has been replaced since the fade began.
            var fadedTimer = messageTimer;
            // Stopping the timer keeps this message's fade from starting more than once.
            fadedTimer.Stop();
            var fade = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(500)));
            fade.Completed += delegate
            {
                // If a newer message arrived during the 500 ms fade, messageTimer now refers to
                // its timer, and the newer message is left alone.
                if (messageTimer == fadedTimer)
                    ClearMessage();
            };
            MessagePanel.BeginAnimation(OpacityProperty, fade);
        }

        /// <summary>
        /// Holds the state for one message's timer ticks. MainWindow.FixFPU runs on every tick, and
        /// only a message without keep is faded.
        /// </summary>
        private sealed class MessageFadeClosure
        {
            public MainWindow owner;
            public bool keep;

            public void OnFadeTick(object sender, EventArgs e)
            {
                MainWindow.FixFPU();
                if (!keep)
                {
                    owner.MessageFadeOut();
                }
            }
        }

        /// <summary>
        /// Wraps the single path in a one-element list and hands it to InvokeShellCommand together
        /// with a looked-up command string.
        /// </summary>
        private sealed class AddPathClosure
        {
            public MainWindow owner;
            public string path;

            public void AddPathToBatch()
            {
                var paths = new List<string>();
                paths.Add(path);
                owner.InvokeShellCommand(paths, CryptoHelper.LookupString(42792));
            }
        }

        /// <summary>
        /// Predicate over ImageMagick formats. A format matches when its lowercased name contains
        /// format and ImageMagick can read it. For example, "jp" matches Jpeg if it is readable,
        /// while a format value with capital letters matches nothing.
        /// </summary>
        private sealed class FormatFilter
        {
            public string format;

            public bool Matches(ImageMagick.MagickFormatInfo x)
            {
                return x.Format.ToString().ToLowerInvariant().Contains(format) && x.SupportsReading;
            }
        }

        /// <summary>
        /// Starts proc. Any failure to start it is reported by posting ShowLaunchError to the
        /// owner's dispatcher, which shows a text taken from the application resources in red.
        /// </summary>
        private sealed class LaunchContext
        {
            public Process proc;
            public MainWindow owner;

            public void Launch()
            {
                try
                {
                    proc.Start();
                }
                catch
                {
                    owner.Dispatcher.BeginInvoke(new Action(ShowLaunchError));
                }
            }

            private void ShowLaunchError()
            {
                owner.TwoMessages(false, "", (string)Application.Current.FindResource(CryptoHelper.LookupString(35366)));
            }
        }

        /// <summary>
        /// Predicate that tells whether location contains the given character.
        /// </summary>
        private sealed class FileLaunchContext
        {
            public LaunchContext owner;
            public string location;

            public bool ContainsLocationChar(char x)
            {
                return location.Contains(x);
            }
        }

        /// <summary>
        /// Starts startInfo with no exception handling, so a failure to start reaches whoever calls
        /// StartProcess.
        /// </summary>
        private sealed class DirectLaunchContext
        {
            public LaunchContext owner;
            public ProcessStartInfo startInfo;

            public void StartProcess()
            {
                Process.Start(startInfo);
            }
        }

        /// <summary>
        /// Event handler that fixes TargetPanel at a width of 450, then calls FinishResize, which
        /// ends the resize state 100 ms later.
        /// </summary>
        private sealed class ExpandAnimationContext
        {
            public MainWindow owner;
            public Grid TargetPanel;

            public void ExpandPanel(object sender, EventArgs e)
            {
                TargetPanel.Width = 450;
                owner.FinishResize();
            }
        }

        /// <summary>
        /// Event handler that collapses TargetPanel to zero width and zero margin, then calls
        /// FinishResize.
        /// </summary>
        private sealed class CollapsePanelHandler
        {
            public MainWindow owner;
            public Grid TargetPanel;

            public void CollapsePanel(object sender, EventArgs e)
            {
                TargetPanel.Width = 0;
                TargetPanel.Margin = new Thickness(0, 0, 0, 0);
                owner.FinishResize();
            }
        }
    }
}
