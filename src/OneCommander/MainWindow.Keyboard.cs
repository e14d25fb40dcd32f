/*
 * Handles the main window's keyboard input and a few popup buttons. Key presses anywhere in the
 * window are routed by modifier state to navigation, clipboard, tab, delete, preview and popup
 * actions. Typed letters and digits build a quick filter over the file view and the deepest folder
 * column. AreNoPopupsOpen gates both OnWindowKeyDown and OnPreviewTextInput, so keys typed into
 * popups, search boxes and side panels reach those controls instead. The filter keeps its text in
 * lblFilter and shows StackFilter while active, and the key handler reads StackFilter's visibility
 * to decide whether Space, Backspace and Escape edit the filter or do their usual job.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Cryptography.Utilities;
using Formatting;
using Clipboard = System.Windows.Clipboard;
using DataFormats = System.Windows.DataFormats;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace OneCommander
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Widens the window from its current width to the full work-area width and slides its left
        /// edge to the work area's left edge. Both animations run for one second in one storyboard,
        /// so they move together. The position animation gives only a target value, so it starts
        /// from wherever the window currently is.
        /// </summary>
        private void AnimateWindowOpen()
        {
            double oldLeft = System.Windows.SystemParameters.WorkArea.TopLeft.X;
            double sizeWidth = System.Windows.SystemParameters.WorkArea.Width;
            double oldWidth = thiswindow.Width;
            var thestory = new Storyboard();
            var dur = new Duration(TimeSpan.FromMilliseconds(1000));

            var widthanimation = new DoubleAnimation(oldWidth, sizeWidth, dur);
            Storyboard.SetTarget(widthanimation, thiswindow);
            Storyboard.SetTargetProperty(widthanimation, new PropertyPath(Window.WidthProperty));

            var posanimation = new DoubleAnimation(oldLeft, dur);
            Storyboard.SetTarget(posanimation, thiswindow);
            Storyboard.SetTargetProperty(posanimation, new PropertyPath(Window.LeftProperty));

            thestory.Children.Add(widthanimation);
            thestory.Children.Add(posanimation);
            // Both animations keep the default fill behavior, so once finished they go on holding
            // Width and Left at their final values.
            thestory.Begin();
        }

        /// <summary>
        /// Sends every entry of _myList to quick copy, not only selected ones, as full paths built
        /// from each entry's source folder and file name. The clicked button's Name picks the mode
        /// passed to EnterQuickCopy, and any other button does nothing once the paths are built.
        /// </summary>
        private void OnCopyButtonClick(object sender, RoutedEventArgs e)
        {
            var button = e.Source as FrameworkElement;
            StringCollection sColl = new StringCollection();
            foreach (cListEntry myobj in _myList._ListCollection)
            {
                // Path.Combine joins folder and name, so "D:\Work" and "a.txt" give
                // "D:\Work\a.txt".
                sColl.Add(Path.Combine(myobj.FolderFrom, myobj.FileName));
            }
            switch (button.Name)
            {
                case "btnClipCopyTo":
                    EnterQuickCopy(sColl, CryptoHelper.LookupString(28796));
                    break;
                case "btnClipMoveTo":
                    EnterQuickCopy(sColl, CryptoHelper.LookupString(28808));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Changes the selection of lstBatchWorker according to the Name of the clicked popup
        /// button, then closes PopupBatchSelect in every case, even for an unrecognised name. Each
        /// filtered case clears the selection first, so the result is exactly the matching entries
        /// of BatchWorker._ListCollection rather than an addition to the old selection.
        /// </summary>
        private void OnBatchSelectButtonClick(object sender, RoutedEventArgs e)
        {
            var button = e.Source as FrameworkElement;
            switch (button.Name)
            {
                case "PopBatchBtnAll":
                    for (int i = 0; i < lstBatchWorker.Items.Count; i++)
                    {
                        lstBatchWorker.SelectedItems.Add(lstBatchWorker.Items[i]);
                    }
                    break;
                case "PopBatchBtnNone":
                    lstBatchWorker.SelectedItems.Clear();
                    break;
                // Inverting toggles each item on its own: for items A, B and C with only B
                // selected, the loop removes B and adds A and C.
                case "PopBatchBtnInvert":
                    for (int i = 0; i < lstBatchWorker.Items.Count; i++)
                    {
                        if (lstBatchWorker.SelectedItems.Contains(lstBatchWorker.Items[i]))
                        {
                            lstBatchWorker.SelectedItems.Remove(lstBatchWorker.Items[i]);
                        }
                        else
                        {
                            lstBatchWorker.SelectedItems.Add(lstBatchWorker.Items[i]);
                        }
                    }
                    break;
                // This button selects only the entries whose IsFile is true.
                case "BtnSelectResults":
                    lstBatchWorker.SelectedItems.Clear();
                    List<cListEntry> selbatch = BatchWorker._ListCollection.Where(
                        x => x.IsFile).ToList(); //SELECT ONLY FILES
                    foreach (cListEntry selitem in selbatch)
                    {
                        lstBatchWorker.SelectedItems.Add(selitem);
                    }

                    break;
                case "BtnSelectFolders":
                    lstBatchWorker.SelectedItems.Clear();
                    List<cListEntry> selbatch2 = BatchWorker._ListCollection.Where(
                        x => !x.IsFile).ToList(); //SELECT ONLY FOLDERS
                    foreach (cListEntry selitem in selbatch2)
                    {
                        lstBatchWorker.SelectedItems.Add(selitem);
                    }
                    break;
                // IsEntryOk and IsEntryFailed serve as the predicates, so an entry matching
                // neither stays unselected under both buttons.
                case "PopBatchBtnOKs":
                    lstBatchWorker.SelectedItems.Clear();
                    foreach (cListEntry selitem in BatchWorker._ListCollection.Where(IsEntryOk).ToList())
                    {
                        lstBatchWorker.SelectedItems.Add(selitem);
                    }
                    break;
                case "PopBatchBtnErrors":
                    lstBatchWorker.SelectedItems.Clear();
                    foreach (cListEntry selitem in BatchWorker._ListCollection.Where(IsEntryFailed).ToList())
                    {
                        lstBatchWorker.SelectedItems.Add(selitem);
                    }
                    break;
                default:
                    break;
            }
            PopupBatchSelect.IsOpen = false;
        }

        /// <summary>
        /// True only when none of the listed popups is open, neither the batch rename pattern box
        /// nor the file name search box has focus, the quick copy OK button is collapsed, and
        /// keyboard focus is outside PanelRight, UnderPanel and the preview control. Both keyboard
        /// handlers check it first, so keystrokes meant for those controls are not taken as
        /// shortcuts or filter input.
        /// </summary>
        private bool AreNoPopupsOpen()
        {
            return (!PopupAdd2Do.IsOpen && !PopupRecentFolders.IsOpen && !PopupNewFolder.IsOpen && !PopupRename.IsOpen &&
                    !PopupDuplicate.IsOpen && !txtBatchRenamePattern.IsFocused && BtnQuickCopyOK.Visibility.Equals(Visibility.Collapsed) &&
                    !PopupNewFile.IsOpen &&
                    !SearchFileName.IsFocused &&
                    !PanelRight.IsKeyboardFocusWithin &&
                    !UnderPanel.IsKeyboardFocusWithin &&
                    !MyPreviewControl.IsKeyboardFocusWithin);
        }

        /// <summary>
        /// Adds one character to the quick filter text in lblFilter, or with the sentinel "Back"
        /// removes the last one. It then rebuilds FileView.Filter and filters the deepest folder
        /// column with the same text. Whether focus was in the file list is read before anything
        /// changes, because a new filter can remove the focused item and move focus.
        /// </summary>
        private void ApplyQuickFilter(string rchar)
        {
            bool isOnFL = false;
            var focusedControl = FocusManager.GetFocusedElement(Application.Current.MainWindow);
            ListBox lst = (focusedControl as DependencyObject).FindAncestor<ListBox>();
            if (lst != null && lst.Tag != null)
            {
                // The file list is recognised by its Tag text "FileListBox" rather than by
                // reference.
                if (lst.Tag.ToString() == "FileListBox")
                {
                    isOnFL = true;
                }
            }


            // The Backspace path in OnWindowKeyDown sends "Back" only when lblFilter is non-empty,
            // which keeps the Substring length from going below zero.
            if (rchar == "Back")
            {
                lblFilter.Text = lblFilter.Text.Substring(0, lblFilter.Text.Length - 1);
            }
            else
            {
                // Characters are stored in lower case; the matching below ignores case anyway.
                lblFilter.Text = lblFilter.Text + rchar.ToLower();
            }

            // Typing "a" then "b" shows "Filter:" after the first key and "Match:" after the
            // second; the regex branch below can replace the title again.
            if (lblFilter.Text.Length == 1)
            {
                lblFilterTitle.Text = "Filter:";
            }
            else
            {
                lblFilterTitle.Text = "Match:";
            }


            // Deleting the last character ends filtering altogether instead of leaving an empty
            // filter in place.
            if (lblFilter.Text.Length == 0)
            {
                ClearFolderFilter();
                return;
            }

            var mystring = lblFilter.Text;
            // A leading "*" switches to regular expression matching, and the text after the "*"
            // is used as the pattern. The pattern is captured in mystring, so later edits to the
            // label do not change a filter that is already applied.
            if (mystring.Substring(0, 1) == "*")
            {
                lblFilterTitle.Text = "Match RegEx:";
                FileView.Filter = o =>
                {
                    var c = o as FileData;
                    // Regex.IsMatch throws on a pattern that does not parse, such as one still
                    // being typed ("a(" before ")"); such a pattern matches nothing.
                    try { return Regex.IsMatch(c.FileName.ToLower(), mystring.Substring(1), RegexOptions.IgnoreCase); }
                    catch (ArgumentException) { return false; }
                };
            }
            else
            {
                // Plain text matches anywhere in the file name, ignoring case, so "ab" keeps both
                // "Tab.txt" and "ABC.doc".
                FileView.Filter = o =>
                {
                    var c = o as FileData;
                    return c.FileName.IndexOf(mystring, StringComparison.OrdinalIgnoreCase) >= 0;
                };
            }


            // The deepest folder column gets the whole text, including any leading "*", and
            // applies its own matching through FilterByString.
            folderListBoxes[folderListBoxes.Count - 1].FilterByString(mystring);


            // When focus was in the file list, focus goes back to the selected item if that item
            // still has a container. Otherwise UpdateLayout makes the list regenerate its
            // containers, so the first remaining item can be selected and focused and arrow keys
            // keep working inside the filtered list.
            if (isOnFL)
            {
                var itm = Files1.ItemContainerGenerator.ContainerFromItem(Files1.SelectedItem) as ListBoxItem;
                if (itm != null)
                {
                    itm.Focus();
                }
                else
                {
                    UpdateLayout();
                    var itm2 = Files1.ItemContainerGenerator.ContainerFromIndex(0) as ListBoxItem;
                    if (itm2 != null)
                    {
                        itm2.IsSelected = true;
                        itm2.Focus();
                    }

                }
            }

            // OnWindowKeyDown checks that StackFilter is visible before it sends Space, Backspace
            // and Escape to the filter.
            StackFilter.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Runs in the tunnelling preview phase, so typed text is seen before the focused control
        /// receives it. When no popup or text field is active and the text matches either of two
        /// looked-up patterns, the text becomes quick-filter input. Marking the event handled keeps
        /// the focused control from also getting it. Nothing happens while no folder column exists.
        /// </summary>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (AreNoPopupsOpen())
            {
                Match firstMatch = Regex.Match(e.Text, CryptoHelper.LookupString(29100), RegexOptions.IgnoreCase | RegexOptions.Multiline);
                Match secondMatch = Regex.Match(e.Text, CryptoHelper.LookupString(29114), RegexOptions.IgnoreCase | RegexOptions.Multiline);
                if ((firstMatch.Success || secondMatch.Success) && folderListBoxes.Count > 0)
                {
                    ApplyQuickFilter(e.Text);
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Puts the paths on the clipboard as a file drop list, together with an effect value under
        /// a second format: 2 for a cut and 5 otherwise. It then shows a neutral message chosen by
        /// the same flag. ReadClipboardOperation reads that value back to tell a cut from a copy.
        /// </summary>
        private void SetFilesToClipBoard(StringCollection paths, bool cut = false)
        {
            // Any exception while building or placing the data is discarded, and in that case no
            // message is shown.
            try
            {
                byte dropEffect = 5;
                if (cut)
                {
                    dropEffect = 2;
                }
                // The value goes in the first byte of a four-byte block whose other bytes stay
                // zero, so the block read as a little-endian integer equals the value.
                byte[] effectBytes = new byte[4];
                effectBytes[0] = dropEffect;
                var effectStream = new MemoryStream();
                effectStream.Write(effectBytes, 0, effectBytes.Length);
                var data = new DataObject();
                data.SetFileDropList(paths);
                data.SetData(CryptoHelper.LookupString(29168), effectStream);
                // Passing true to SetDataObject asks for the data to stay on the clipboard after
                // the application exits.
                Clipboard.Clear();
                Clipboard.SetDataObject(data, true);
                if (cut)
                {
                    ShowNeutralMessage((string)Application.Current.FindResource(CryptoHelper.LookupString(29212)), false);
                }
                else
                {
                    ShowNeutralMessage((string)Application.Current.FindResource(CryptoHelper.LookupString(29252)), false);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returns null when the clipboard holds no file drop list. Otherwise it returns "Move" for
        /// a stored effect value of 2, the same looked-up value for 5 or for a missing effect
        /// stream, and null for any other value. Passing true to GetData allows conversion to the
        /// requested format.
        /// </summary>
        private string ReadClipboardOperation()
        {
            IDataObject data = Clipboard.GetDataObject();
            if (!data.GetDataPresent(DataFormats.FileDrop))
            {
                return null;
            }
            data.GetData(DataFormats.FileDrop);
            var effectStream = (MemoryStream)data.GetData(CryptoHelper.LookupString(29168), true);
            if (effectStream == null)
            {
                return CryptoHelper.LookupString(29294);
            }
            // Only the first byte of the stream is read, which matches the low byte written in
            // SetFilesToClipBoard. If that byte is 2 the result is "Move"; if it is 5 it is the
            // same value as when no effect stream is present; any other value returns null.
            int dropEffect = effectStream.ReadByte();
            if (dropEffect == 2)
            {
                return "Move";
            }
            if (dropEffect == 5)
            {
                return CryptoHelper.LookupString(29294);
            }
            return null;
        }

        /// <summary>
        /// What Enter does to the focused item: a file is opened, and a folder, share, computer or
        /// drive is opened in the next column as with the Right arrow.
        /// </summary>
        private void OpenFocusedItem()
        {
            // Nothing happens when no element in the window has focus.
            var focused = FocusManager.GetFocusedElement(this) as DependencyObject;
            if (focused == null)
                return;

            // The focused element may be a child inside the item template, so the nearest
            // ListBoxItem ancestor is taken. Anything whose content is not a FileData, including
            // focus outside any list item, goes to MoveSelection with "ENTER".
            ListBoxItem item = AncestorFinder.FindAncestor<ListBoxItem>(focused);
            if (item != null && item.Content is FileData)
                OpenFileItem((FileData)item.Content);
            else
                MoveSelection(true, "ENTER");
        }

        /// <summary>
        /// Routes a key press by modifier state in this order: Alt alone, then any Control (with or
        /// without Shift), then Shift, then no modifier. Alt is tested through Modifiers, while
        /// Control and Shift are tested on the physical keys, so Ctrl+Alt combinations fall into
        /// the Control branch. Handled is set only while listing files and for some Escape cases,
        /// so other keys continue on to the focused control.
        /// </summary>
        private void OnWindowKeyDown(object sender, KeyEventArgs e)
        {
            // While IsListingFiles is true, every key is marked handled and ignored.
            if (IsListingFiles)
            {
                e.Handled = true;
                return;
            }
            var mypathlist = new StringCollection();
            if (AreNoPopupsOpen())
            {
                // Modifiers must equal Alt alone, so Alt with Shift or Control does not enter this
                // branch. With Alt held, WPF reports the pressed key in SystemKey rather than Key,
                // which is why the switch reads SystemKey.
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Alt)
                {
                    //ALT
                    switch (e.SystemKey)
                    {
                        case Key.Left:
                            GoToPreviousPath();
                            break;
                        case Key.Right:
                            GoToNextPath();
                            break;
                        case Key.Return:
                            ProcessSelectedToFolder(CryptoHelper.LookupString(29306));
                            break;
                        default:
                            break;
                    }
                }

                else if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    //CTRL
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        //SHIFT
                        if (e.Key == Key.N)
                        {
                            // The Ctrl+Shift keys are tested with separate ifs, but each compares
                            // against a different key, so at most one action runs per press.
                            OpenNewFolderPopup();
                        }
                        if (e.Key == Key.F11) //CTRL+SHIFT+F11 -> Debug Test
                        {
                            // Integer division of the literal 1 by a variable holding 0 throws
                            // DivideByZeroException at run time.
                            var mytestzero = 0;
                            var mytestnull = 1 / mytestzero;
                        }
                        if (e.Key == Key.F12) //SHIFT+F12 -> Debug Restore
                        {
                            thiswindow.Width = 1333;
                            thiswindow.Height = 768;
                        }
                        if (e.Key == Key.F8) //CTRL+SHIFT+F8
                        {
                            ApplyThumbListView();
                        }
                        if (e.Key == Key.F1) //CTRL+SHIFT+F1
                        {
                            MyLogger.ShowLog();
                        }
                        if (e.Key == Key.Tab)
                        {
                            SelectPreviousTab();
                        }


                    }
                    else
                    {

                        //Copy File
                        if (e.Key.ToString().Equals("C") || e.Key.ToString().Equals("SnapshotTest"))
                        {
                            // Ctrl+C copies the selection only while the preview panel is
                            // collapsed; with the preview showing, nothing happens here.
                            if (PreviewPanel.Visibility == Visibility.Collapsed)
                            {
                                mypathlist = GetSelectedFilesFolders(CryptoHelper.LookupString(29294));
                                SetFilesToClipBoard(mypathlist, false);
                            }
                        }
                        // Ctrl+X hands the selection to quick copy instead of placing it on the
                        // clipboard.
                        if (e.Key.ToString().Equals("X") || e.Key.ToString().Equals("Cancel"))
                        {
                            mypathlist = GetSelectedFilesFolders("file");
                            EnterQuickCopy(mypathlist, CryptoHelper.LookupString(28808));
                        }

                        if (e.Key.ToString().Equals("V") || e.Key.ToString().Equals("Paste"))
                        {
                            // With "Intercept paste" set, the clipboard's files go to the queue,
                            // into the folder shown; without it the shell pastes them there.
                            if (Properties.Settings.Default.InterceptPaste)
                            {
                                // Both paste paths target the mPath of the deepest folder column,
                                // the last entry of folderListBoxes.
                                PasteFromClipboard(folderListBoxes[folderListBoxes.Count - 1].mPath);
                            }
                            else
                            {
                                InvokeShellCommand(new List<string> { folderListBoxes[folderListBoxes.Count - 1].mPath }, "paste");
                            }
                        }
                        if (e.Key.ToString().Equals("System.Windows.Input.Key.F") || e.Key.ToString().Equals("System.Windows.Input.Key.Find"))
                        {
                            ShowRecentPopup(BtnRecentPaths);
                        }
                        if (e.Key.ToString().Equals("System.Windows.Input.Key.T") || e.Key.ToString().Equals("System.Windows.Input.Key.BrowserRefresh"))
                        {
                            StartBackgroundLoad(Properties.Settings.Default.CurrentPath);
                        }
                        if (e.Key == Key.D)
                        {
                            //DUPLICATE SELECTION
                            var myit = folderListBoxes[folderListBoxes.Count - 1];
                            var selecteditemsFL = myit.SelectedItems;
                            var selecteditemsFiles1 = Files1.SelectedItems;
                            // Duplicating happens only when the deepest folder column has no
                            // selection and exactly one file is selected. DuplicateOpen receives
                            // that file's container, which is null if the item has not been
                            // generated.
                            if (selecteditemsFL.Count == 0 && selecteditemsFiles1.Count == 1)
                            {
                                var n = selecteditemsFiles1[0];
                                DuplicateOpen(Files1.ItemContainerGenerator.ContainerFromItem(n), null);
                            }
                        }
                        if (e.Key == Key.T)
                        {
                            // Ctrl+T opens a new tab on C:\ and loads that path into it.
                            InsertTab("C:\\", false);
                            OpenPath("C:\\", null);
                        }
                        if (e.Key == Key.W)
                        {
                            CloseCurrentTab();
                        }
                        if (e.Key == Key.Tab)
                        {
                            SelectNextTab();
                        }
                        if (e.Key == Key.F)
                        {
                            StartBatchAsync();
                        }
                        // Ctrl+Left clears the file selection and focuses the deepest folder
                        // column. Ctrl+Right does the reverse, clearing that column's selection
                        // and focusing the file list.
                        if (e.Key == Key.Left)
                        {
                            Files1.SelectedIndex = -1;
                            FocusListAt(folderListBoxes.Count() - 1);

                        }
                        if (e.Key == Key.Right)
                        {
                            folderListBoxes[folderListBoxes.Count - 1].SelectedIndex = -1;
                            FocusFiles1();

                        }
                        if (e.Key == Key.N)
                        {
                            // Ctrl+N opens the new file popup for the deepest folder column.
                            PopupNewFileOpen(folderListBoxes[folderListBoxes.Count - 1]);
                        }
                    }
                }
                else if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                {
                    //SHIFT
                    if (e.Key == Key.Tab)  //change In - Side
                    {
                        //Shift+Tab From Search to File List Box
                        var myit = folderListBoxes[folderListBoxes.Count - 1];
                        // Shift+Tab only clears the file selection, and only when the deepest
                        // column has nothing selected, exactly one file is selected and focus is
                        // inside the ListBox tagged "FileListBox". Handled is not set, so the key
                        // still reaches normal focus navigation.
                        var selecteditemsFL = myit.SelectedItems;
                        var selecteditemsFiles1 = Files1.SelectedItems;
                        var currentFocus = FocusManager.GetFocusedElement(this);
                        ListBox focusedControl = (currentFocus as DependencyObject).FindAncestor<ListBox>();
                        if (focusedControl == null)
                            return;
                        if (focusedControl.Tag == null)
                            return;

                        var controlTag = focusedControl.Tag.ToString();
                        if (selecteditemsFL.Count == 0 && selecteditemsFiles1.Count == 1 && controlTag == "FileListBox")
                        {
                            Files1.SelectedItems.Clear();
                        }

                    }
                    else if (e.Key == Key.Delete)
                    {
                        // With the delete confirmation popup open, Shift+Delete answers it with
                        // "No" instead of deleting.
                        if (PopupDelete.IsOpen)
                        {
                            TwoMessages(false, "", "No");  //NO
                        }
                        else
                        {
                            // The neighbour to focus afterwards is looked up before deleting,
                            // preferring the item below and falling back to the one above. With
                            // the last of four items selected (index 3), index 4 has no container,
                            // so index 2 is chosen; with no selection (index -1), the item at
                            // index 0 is taken.
                            int index = Files1.SelectedIndex;
                            ListBoxItem myitem = Files1.ItemContainerGenerator.ContainerFromIndex(index + 1) as ListBoxItem;

                            if (myitem == null && index > 0)
                                myitem = Files1.ItemContainerGenerator.ContainerFromIndex(index - 1) as ListBoxItem;
                            

                            DeleteSelectedPermanently();  //PERMANENT DELETE

                            if (myitem != null)
                                myitem.Focus();
                        }
                    }
                    else if (e.SystemKey == Key.F10)
                    {
                        //open CTX Menu
                        ShowContextMenu();
                    }
                }
                else
                {
                    // Digit keys are recognised by name: "D0" to "D9" have two characters starting
                    // with "D", and "NumPad0" to "NumPad9" have seven starting with "NumPad". Both
                    // rows feed the quick filter in the last branch.
                    var isNumber = ((e.Key.ToString().Length == 2) && (e.Key.ToString().Substring(0, 1).Equals("D"))) || ((e.Key.ToString().Length == 7) && (e.Key.ToString().Substring(0, 6).Equals("NumPad")));
                    // While the filter is visible, Space and Backspace edit the filter text and
                    // Escape clears it. These checks come before the ordinary Space, Delete and
                    // Escape handling, so they take priority.
                    if (e.Key == Key.Space && StackFilter.Visibility == Visibility.Visible)
                    {
                        ApplyQuickFilter(" ");
                        
                    }
                    else if (e.Key == Key.Back && StackFilter.Visibility == Visibility.Visible && lblFilter.Text.Length > 0)
                    {
                        ApplyQuickFilter("Back");
                    }
                    else if (e.Key.ToString() == "Escape" && folderListBoxes.Count > 0 && StackFilter.Visibility == Visibility.Visible)
                    {
                        ClearFolderFilter();
                    }
                    else if (e.Key == Key.Space && folderListBoxes.Count > 0 &&
                             StackFilter.Visibility != Visibility.Visible)
                    {
                        // Without an active filter, Space toggles the preview panel for the
                        // selection.
                        if (PreviewPanel.Visibility == Visibility.Collapsed)
                        {
                            ShowPreviewForSelection();
                        }
                        else
                        {
                            HidePreview();
                        }
                    }

                    //Delete a File
                    else if (e.Key == Key.Delete)
                    {
                        // Uses the same neighbour lookup as Shift+Delete, but calls
                        // RecycleSelected instead of DeleteSelectedPermanently.
                        int index = Files1.SelectedIndex;
                        ListBoxItem myitem = Files1.ItemContainerGenerator.ContainerFromIndex(index + 1) as ListBoxItem;

                        if (myitem == null)
                            if (index > 0)
                                myitem = Files1.ItemContainerGenerator.ContainerFromIndex(index - 1) as ListBoxItem;

                        RecycleSelected();

                        

                        if (myitem != null)
                            myitem.Focus();                        

                    }
                    else if (e.Key == Key.F5)
                    {
                        // F5 reloads the path stored in the CurrentPath setting.
                        OpenPath(Properties.Settings.Default.CurrentPath, null);
                    }
                    else if (e.Key == Key.F2) //Rename
                    {
                        OpenRenameForSelection();
                    }
                    else if (e.Key == Key.Return)
                    {
                        OpenFocusedItem();
                    }
                    else if (e.Key == Key.Escape) //Esc
                    {
                        // Escape steps back one layer at a time. An active filter is cleared
                        // first, then an open preview is hidden. Only when neither applies and the
                        // window content has no adorners is the recent paths popup shown, because
                        // GetAdorners returns null only when there are none.
                        if (StackFilter.Visibility == Visibility.Visible)
                        {
                            ClearFolderFilter();
                            e.Handled = true;
                            return;
                        }
                        if (PreviewPanel.Visibility == Visibility.Visible)
                        {
                            HidePreview();
                            e.Handled = true;
                            return;
                        }
                        else
                        {
                            FrameworkElement window1Content = (FrameworkElement)thiswindow.Content;
                            AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer(window1Content);
                            var myadornerscontainer = adornerLayer.GetAdorners(window1Content);
                            if (myadornerscontainer == null)
                            {
                                if (e.Key == Key.Escape)
                                {
                                    ShowRecentPopup(BtnRecentPaths);
                                    e.Handled = true;
                                }
                            }
                        }
                    }
                    else if (e.Key == Key.Left) //the Key of the Arrow
                    {
                        // Left goes to the parent folder only while focus is inside a
                        // FolderListBox; elsewhere the key is left to the focused control.
                        var focusedControl = FocusManager.GetFocusedElement(this);
                        var itm = (focusedControl as DependencyObject).FindAncestor<FolderListBox>();
                        if (itm == null)
                            return;
                        GoToParentFolder();
                    }
                    else if (e.Key == Key.Down) //the Key of the Arrow
                    {
                        // When nothing has focus, Down focuses the deepest folder column instead
                        // of moving a selection, giving the keyboard a starting point.
                        var focusedControl = FocusManager.GetFocusedElement(this);
                        if (focusedControl == null)
                            FocusListAt(folderListBoxes.Count() - 1);
                        else
                            MoveSelection(false, CryptoHelper.LookupString(29544));
                    }
                    else if (e.Key == Key.Up) //the Key of the Arrow
                    {
                        // Up, Down and Right all go through MoveSelection; its boolean is true
                        // only for Right, as it is for Enter on a non-file item.
                        MoveSelection(false, CryptoHelper.LookupString(29556));
                    }
                    else if (e.Key == Key.Right) //the Key of the Arrow
                    {
                        MoveSelection(true, CryptoHelper.LookupString(29564));
                    }
                    else if (e.Key == Key.Tab && !Keyboard.IsKeyDown(Key.LeftShift) &&
                             !Keyboard.IsKeyDown(Key.RightShift))
                    {
                        //Tab From File List Box
                        var focusedControl = FocusManager.GetFocusedElement(this);
                        // Tab is acted on only inside a FolderListBox whose IsNotCurrent is false.
                        // When focus sits on an item and fewer than two items are selected, the
                        // column's selection is cleared. Handled is not set, so Tab still moves
                        // focus onward.
                        var mytaggedlistbox = (focusedControl as DependencyObject).FindAncestor<FolderListBox>();
                        if (mytaggedlistbox == null || mytaggedlistbox.IsNotCurrent)
                            return;
                        var index = Convert.ToInt32(mytaggedlistbox.Tag.ToString());
                        ListBoxItem item = null;
                        var myelement = FocusManager.GetFocusedElement(this);
                        if (myelement != null)
                        {
                            item = (myelement as DependencyObject).FindAncestor<ListBoxItem>();
                            if (item != null && mytaggedlistbox.SelectedItems.Count < 2)
                            //Please DON'T CHANGE ELEMENT MULTIPLE SELECT
                            {
                                mytaggedlistbox.SelectedIndex = -1;
                            }
                        }
                    }
                    else if (e.Key == Key.Apps)
                    {
                        // The Apps key opens the context menu.
                        ShowContextMenu();
                    }
                    else if (isNumber && folderListBoxes.Count > 0)
                    {
                        // The name prefix is cut off to leave the digit, so "D7" becomes "7" and
                        // "NumPad3" becomes "3". The digit is then appended to the filter like
                        // typed text.
                        var theKey = e.Key.ToString();
                        if ((e.Key.ToString().Length == 2) && (e.Key.ToString().Substring(0, 1).Equals("D")))
                            theKey = theKey.Substring(1);
                        if ((e.Key.ToString().Length == 7) && (e.Key.ToString().Substring(0, 6).Equals("NumPad")))
                            theKey = theKey.Substring(6);
                        ApplyQuickFilter(theKey);

                    }
                }
            }
        }
    }
}
