namespace OneCommander {
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Net.NetworkInformation;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Runtime;
    using System.Runtime.Remoting.Messaging;
    using System.Security.Policy;
    using System.Security.Principal;
    using System.Timers;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Forms;
    using System.Windows.Forms.Integration;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    
    
    /// <summary>
    /// MainWindow
    /// </summary>
    public partial class MainWindow : System.Windows.Window, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        /// <summary>
        /// Handles arrow and Enter keys for the focused folder panel or the Drives list. The list's
        /// Tag must parse as an integer giving its position in folderListBoxes, or Convert.ToInt32
        /// throws.
        /// </summary>
        private void MoveSelection(bool open, string direction = "")
        {
            System.Windows.IInputElement focused = System.Windows.Input.FocusManager.GetFocusedElement(this);
            FolderListBox folderList = Formatting.AncestorFinder.FindAncestor<FolderListBox>((System.Windows.DependencyObject)focused);
            
            if (folderList != null)
            {
                int index = Convert.ToInt32(folderList.Tag.ToString());
                System.Windows.Controls.ListBoxItem item = null;
                System.Windows.IInputElement current = System.Windows.Input.FocusManager.GetFocusedElement(this);
                if (current != null)
                {
                    item = Formatting.AncestorFinder.FindAncestor<System.Windows.Controls.ListBoxItem>((System.Windows.DependencyObject)current);
                    if (item != null)
                    {
                        if (folderList.SelectionMode == System.Windows.Controls.SelectionMode.Single)
                        {
                            item.IsSelected = true;
                        }
                        else
                        {
                            folderList.SelectedItems.Clear();
                            folderList.SelectedItems.Add(item);
                        }
                    }
                    else
                    {
                        System.Collections.IList selectedItems = folderList.SelectedItems;
                        if (selectedItems.Count < 1)
                        {
                            return;
                        }
                        else
                        {
                            // Focus is not on an item, so the container of the selected item is
                            // used instead. It can be null when virtualization has not generated
                            // that container.
                            item = (System.Windows.Controls.ListBoxItem)folderList.ItemContainerGenerator.ContainerFromItem(folderList.SelectedItem);
                        }
                    }
                }
                else
                {
                    System.Collections.IList selectedItems = folderList.SelectedItems;
                    if (selectedItems.Count < 1)
                    {
                        return;
                    }
                    else
                    {
                        item = (System.Windows.Controls.ListBoxItem)folderList.ItemContainerGenerator.ContainerFromItem(folderList.SelectedItem);
                    }
                }
                
                // In the current panel, only open does anything. Arrow moves there are left to the
                // list's own keyboard handling.
                if (folderList.IsNotCurrent == false)
                {
                    if (open == true)
                    {
                        if (item == null)
                        {
                            return;
                        }
                        else
                        {
                            if (item.Content is FolderData)
                            {
                                NavigateToFolderItem(index, item);
                            }
                            else
                            {
                                if (item.Content is ShareData)
                                {
                                    NavigateToFolderItem(index, item);
                                }
                                else
                                {
                                    if (item.Content is ComputerData)
                                    {
                                        OpenComputer(index, item);
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    
                        // After opening, focus moves to the panel to the right, which shows the
                        // opened folder.
                        FocusListAt((index + 1));
                        return;
                    }
                }
                else
                {
                    // In a panel that is not current, UP or DOWN moves to the neighbouring item
                    // and opens it right away. Any other direction, or a move past either end,
                    // returns without doing anything.
                    if ((folderList.IsNotCurrent && (open == false)))
                    {
                        int selectedIndex = folderList.SelectedIndex;
                        if (((direction == "UP") 
                                    && (selectedIndex > 0)))
                        {
                            // ContainerFromIndex returns null for an item that is not realized,
                            // and the null check below then ends the move silently.
                            item = (System.Windows.Controls.ListBoxItem)folderList.ItemContainerGenerator.ContainerFromIndex((selectedIndex - 1));
                        }
                        else
                        {
                            if (((direction == "DOWN") 
                                        && (selectedIndex < (folderList.Items.Count - 1))))
                            {
                                item = (System.Windows.Controls.ListBoxItem)folderList.ItemContainerGenerator.ContainerFromIndex((selectedIndex + 1));
                            }
                            else
                            {
                                return;
                            }
                        }
                        
                        if (item == null)
                        {
                            return;
                        }
                        else
                        {
                            if (item.Content is FolderData)
                            {
                                NavigateToFolderItem(index, item);
                            }
                            else
                            {
                                if (item.Content is ShareData)
                                {
                                    NavigateToFolderItem(index, item);
                                }
                                else
                                {
                                    if (item.Content is ComputerData)
                                    {
                                        OpenComputer(index, item);
                                    }
                                    else
                                    {
                                        return;
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if ((folderList.IsNotCurrent == true))
                        {
                            if (open == true)
                            {
                                if (item == null)
                                {
                                    return;
                                }
                                else
                                {
                                    if (item.Content is FolderData)
                                    {
                                        NavigateToFolderItem(index, item);
                                    }
                                    else
                                    {
                                        if (item.Content is ShareData)
                                        {
                                            NavigateToFolderItem(index, item);
                                        }
                                        else
                                        {
                                            if (item.Content is ComputerData)
                                            {
                                                OpenComputer(index, item);
                                            }
                                            else
                                            {
                                                return;
                                            }
                                        }
                                    }
                                }
                                
                                FocusListAt((index + 1));
                                return;
                            }
                        }
                    }
                }
            }
            else
            {
                System.Windows.Controls.ListBox listBox = Formatting.AncestorFinder.FindAncestor<System.Windows.Controls.ListBox>((System.Windows.DependencyObject)focused);
                if (listBox == null)
                {
                    return;
                }
                else
                {
                    // Outside folder panels, only the list named "Drives" reacts to these keys.
                    if ((listBox.Name != "Drives"))
                    {
                        return;
                    }
                }
                
                System.Windows.IInputElement current = System.Windows.Input.FocusManager.GetFocusedElement(this);
                if (current == null)
                {
                    return;
                }
                
                System.Windows.Controls.ListBoxItem driveItem = Formatting.AncestorFinder.FindAncestor<System.Windows.Controls.ListBoxItem>((System.Windows.DependencyObject)current);
                if (driveItem == null)
                {
                    return;
                }
                
                // UP and DOWN open the neighbouring drive at once. ENTER opens the focused drive
                // and then focuses the first folder panel.
                int driveIndex = listBox.ItemContainerGenerator.IndexFromContainer(driveItem);
                if (((direction == "UP") 
                            && (driveIndex > 0)))
                {
                    driveItem = (System.Windows.Controls.ListBoxItem)listBox.ItemContainerGenerator.ContainerFromIndex((driveIndex - 1));
                    if (driveItem == null)
                    {
                        return;
                    }
                    else
                    {
                        OpenClickedItemAsync(driveItem);
                        return;
                    }
                }
                else
                {
                    if (((direction == "DOWN") 
                                && (driveIndex < (listBox.Items.Count - 1))))
                    {
                        driveItem = (System.Windows.Controls.ListBoxItem)listBox.ItemContainerGenerator.ContainerFromIndex((driveIndex + 1));
                        if (driveItem == null)
                        {
                            return;
                        }
                        else
                        {
                            OpenClickedItemAsync(driveItem);
                            return;
                        }
                    }
                    else
                    {
                        if ((direction == "ENTER"))
                        {
                            driveItem = (System.Windows.Controls.ListBoxItem)listBox.ItemContainerGenerator.ContainerFromIndex(driveIndex);
                            if (driveItem == null)
                            {
                                return;
                            }
                            else
                            {
                                OpenClickedItemAsync(driveItem);
                                FocusListAt(0);
                                return;
                            }
                        }
                    }
                }
            }
        }
        
        private void FocusListAt(int index)
        {
            // Out-of-range indexes are ignored, which covers pressing Enter in the last panel.
            if (((index < 0) 
                        || (index > (folderListBoxes.Count() - 1))))
            {
                return;
            }
            
            // An empty panel has no item to focus, so its ScrollViewer takes focus to keep
            // keyboard input in that panel.
            if ((folderListBoxes[index].Items.Count == 0))
            {
                System.Windows.Controls.ScrollViewer scrollViewer = (GetDescendantByType(folderListBoxes[index], typeof(System.Windows.Controls.ScrollViewer)) as System.Windows.Controls.ScrollViewer);
                scrollViewer.Focus();
                return;
            }
            
            System.Windows.Controls.ListBoxItem selected = (folderListBoxes[index].ItemContainerGenerator.ContainerFromItem(folderListBoxes[index].SelectedItem) as System.Windows.Controls.ListBoxItem);
            if ((selected != null))
            {
                selected.Focus();
                return;
            }
            
            // With no selected container, the first item is selected and focused. This does
            // nothing while the first container is not yet generated.
            System.Windows.Controls.ListBoxItem first = (folderListBoxes[index].ItemContainerGenerator.ContainerFromIndex(0) as System.Windows.Controls.ListBoxItem);
            if ((first != null))
            {
                first.IsSelected = true;
                first.Focus();
            }
        }
        
        private void FocusFiles1()
        {
            System.Windows.Controls.ListBoxItem selected = (Files1.ItemContainerGenerator.ContainerFromItem(Files1.SelectedItem) as System.Windows.Controls.ListBoxItem);
            if ((selected != null))
            {
                selected.Focus();
                return;
            }
            
            System.Windows.Controls.ListBoxItem first = (Files1.ItemContainerGenerator.ContainerFromIndex(0) as System.Windows.Controls.ListBoxItem);
            if ((first != null))
            {
                first.IsSelected = true;
                first.Focus();
            }
        }
        
        /// <summary>
        /// Depth-first search that returns the first visual whose runtime type equals the given
        /// type exactly. Subclasses do not match.
        /// </summary>
        public static System.Windows.Media.Visual GetDescendantByType(System.Windows.Media.Visual element, System.Type type)
        {
            if ((element == null))
            {
                return null;
            }
            
            if ((element.GetType() == type))
            {
                return element;
            }
            
            System.Windows.Media.Visual found = null;
            // Applying the template first makes templated children such as a ScrollViewer exist
            // before the tree is walked.
            if ((element is System.Windows.FrameworkElement))
            {
                (element as System.Windows.FrameworkElement).ApplyTemplate();
            }
            
            int i;
            for (i = 0; (i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(element)); i++)
            {
                System.Windows.Media.Visual child = (System.Windows.Media.VisualTreeHelper.GetChild(element, i) as System.Windows.Media.Visual);
                found = GetDescendantByType(child, type);
                if ((found != null))
                {
                    break;
                }
            }
            
            return found;
        }
        
        private void GoToParentFolder()
        {
            System.Windows.Controls.ListBoxItem item;
            object selectedObject;
            // With several panels, going up shows the second-to-last panel again, keeping its
            // selection or selecting the folder just left.
            if ((folderListBoxes.Count() > 1))
            {
                item = (folderListBoxes[(folderListBoxes.Count() - 2)].ItemContainerGenerator.ContainerFromItem(folderListBoxes[(folderListBoxes.Count() - 2)].SelectedItem) as System.Windows.Controls.ListBoxItem);
                PrepareFolderPanel((folderListBoxes.Count() - 2), folderListBoxes[(folderListBoxes.Count() - 2)].mPath, false);
                if ((item != null))
                {
                    item.IsSelected = true;
                }
                else
                {
                    // Without a container, the item matching the last panel's path is selected.
                    // ScrollIntoView and then UpdateLayout generate its container so that the
                    // lookup below can find it.
                    selectedObject = folderListBoxes[(folderListBoxes.Count() - 2)].SelectByPath(folderListBoxes[(folderListBoxes.Count() - 1)].mPath);
                    if ((selectedObject != null))
                    {
                        folderListBoxes[(folderListBoxes.Count() - 2)].ScrollIntoView(selectedObject);
                        folderListBoxes[(folderListBoxes.Count() - 2)].UpdateLayout();
                    }
                    
                    item = (folderListBoxes[(folderListBoxes.Count() - 2)].ItemContainerGenerator.ContainerFromItem(folderListBoxes[(folderListBoxes.Count() - 2)].SelectedItem) as System.Windows.Controls.ListBoxItem);
                }
                
                if ((item != null))
                {
                    item.Focus();
                    folderListBoxes[(folderListBoxes.Count() - 2)].ScrollIntoView(item);
                }
                
                // The parent is reloaded after focus is set, so the list's contents are refreshed.
                LoadFolderAsync(folderListBoxes[(folderListBoxes.Count() - 2)].mPath, "", null, false);
                return;
            }
            else
            {
                // Single panel: "C:\a\b" gives three parts and opens the parent path. "C:" gives
                // one part; if "C:\" exists, focus moves to the selected drive. Two parts do
                // nothing.
                string[] parts = folderListBoxes[(folderListBoxes.Count() - 1)].mPath.Split(new char[] {
                            System.IO.Path.DirectorySeparatorChar}, System.StringSplitOptions.RemoveEmptyEntries);
                if ((parts.Count() > 2))
                {
                    OpenParentPath(folderListBoxes[(folderListBoxes.Count() - 1)].mPath);
                    return;
                }
                else
                {
                    if (((parts.Count() == 1) 
                                && Alphaleonis.Win32.Filesystem.Directory.Exists(parts[0] + "\\")))
                    {
                        System.Windows.Controls.ListBoxItem driveItem = (Drives.ItemContainerGenerator.ContainerFromItem(Drives.SelectedItem) as System.Windows.Controls.ListBoxItem);
                        if ((driveItem != null))
                        {
                            System.Windows.Input.FocusManager.SetFocusedElement(this, driveItem);
                        }
                    }
                }
            }
        }
        
        public void Files1Refresh()
        {
            // Reloads from the saved CurrentPath setting, not from any panel's mPath.
            string path = OneCommander.Properties.Settings.Default.CurrentPath;
            LoadFolderAsync(path, "", null, false);
        }
        
        private void EnterQuickCopy(System.Collections.Specialized.StringCollection files, string operation)
        {
            // An empty collection leaves quick copy mode off.
            if ((files.Count > 0))
            {
                lstQuickCopy.SelectedIndex = -1;
                // Whether the right panel was open is recorded before it is expanded. Cancel and
                // OK collapse it again only when it was 280 wide or narrower.
                if ((PanelRight.ActualWidth > 280))
                {
                    wasRightPanelOpen = true;
                }
                else
                {
                    wasRightPanelOpen = false;
                }
                
                ExpandRightPanel();
                System.Collections.Generic.List<System.Windows.UIElement> elements = new System.Collections.Generic.List<System.Windows.UIElement>();
                System.Windows.FrameworkElement content = ((System.Windows.FrameworkElement)(thiswindow.Content));
                System.Windows.Documents.AdornerLayer layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(content);
                BtnQuickCopyOK.Content = (operation + " OK");
                BtnQuickCopyOK.Tag = operation;
                BtnQuickCopyOK.Visibility = System.Windows.Visibility.Visible;
                BtnQuickCopyCancel2.Visibility = System.Windows.Visibility.Visible;
                // A synchronous no-op at Render priority lets pending layout and rendering run, so
                // the expanded panel and buttons appear before the work below.
                PanelHolder.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(DoNothing));
                elements.Add(DrivesFolders);
                elements.Add(PanelQuickCopy);
                elements.Add(BtnRecentPaths);
                elements.Add(TaskmasterModesCombo);
                elements.Add(Files1Background);
                elements.Add(Files1);
                string message = "Do you wish to queue the copying of ";
                message = (message + (files.Count + " files?"));
                ShowNeutralMessage(message, true);
                string tooltip = ("Selected files for " + (operation.ToLower() + ":" + System.Environment.NewLine));
                int i;
                for (i = 0; (i < files.Count); i = (i + 1))
                {
                    tooltip = (tooltip + files[i]);
                    if ((i < (files.Count - 1)))
                    {
                        tooltip = (tooltip + System.Environment.NewLine);
                    }
                    
                    // The tooltip is cut off after the twelfth path (index 11) with a trailing
                    // "...".
                    if ((i > 10))
                    {
                        tooltip = (tooltip + "\n...");
                        break;
                    }
                }
                
                MessageText.ToolTip = tooltip;
                // The tab selected now is saved before the temporary tab is inserted, so
                // RestoreTabSelection can return to it.
                Tabs.LastSelectedTab = TabList2.SelectedItem;
                InsertTab(folderListBoxes[(folderListBoxes.Count - 1)].mPath, true);
                GridSplitterFolders.Visibility = System.Windows.Visibility.Collapsed;
                lstQuickCopy.Focus();
                ButtonsPanel.Visibility = System.Windows.Visibility.Collapsed;
                // CopyPendingFiles reads these paths later when OK is pressed.
                quickCopyPaths = files;
                TabList2.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Render, new Action(DoNothing));
            }
        }
        
        private void ExitQuickCopy()
        {
            ButtonsPanel.Visibility = System.Windows.Visibility.Visible;
            System.Windows.FrameworkElement content = ((System.Windows.FrameworkElement)(thiswindow.Content));
            System.Windows.Documents.AdornerLayer layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(content);
            if ((dragOverlay != null))
            {
                layer.Remove(dragOverlay);
            }
            
            GridSplitterFolders.Visibility = System.Windows.Visibility.Visible;
            System.Windows.FrameworkElement window = WholeWindow;
            System.Windows.Documents.AdornerLayer.GetAdornerLayer(window);
            // GetAdorners returns null when the element has no adorners.
            if ((layer.GetAdorners(window) == null))
            {
                return;
            }
            
            // Every FileDropAdorner on the window is removed, not just the most recent one.
            System.Collections.Generic.IEnumerable<DragDropPreview.FileDropAdorner> adorners = layer.GetAdorners(window).OfType<DragDropPreview.FileDropAdorner>();
            foreach (DragDropPreview.FileDropAdorner adorner in adorners)
            {
                layer.Remove(adorner);
            }
        }
        
        private void ShowAdornerPopup(System.Windows.UIElement element, string message = null)
        {
            System.Collections.Generic.List<System.Windows.UIElement> elements = new System.Collections.Generic.List<System.Windows.UIElement>();
            System.Windows.FrameworkElement content = ((System.Windows.FrameworkElement)(thiswindow.Content));
            System.Windows.Documents.AdornerLayer layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(content);
            elements.Add(element);
            adornerPopup = null;
            adornerPopup = new AdornerPopup(content, elements, null);
            if ((message != null))
            {
                ShowNeutralMessage(message, false);
            }
            
            layer.Add(adornerPopup);
            // Any mouse-up on the popup closes it again.
            adornerPopup.PreviewMouseUp += new System.Windows.Input.MouseButtonEventHandler(OnPopupPreviewMouseUp);
        }
        
        private void HideAdornerPopup()
        {
            FixFPU();
            System.Windows.FrameworkElement content = ((System.Windows.FrameworkElement)(thiswindow.Content));
            System.Windows.Documents.AdornerLayer layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(content);
            if ((adornerPopup != null))
            {
                layer.Remove(adornerPopup);
                // Removing a new delegate instance works because delegates compare equal by target
                // and method.
                adornerPopup.PreviewMouseUp -= new System.Windows.Input.MouseButtonEventHandler(OnPopupPreviewMouseUp);
            }
            
            FocusFirstSelectedFile();
        }
        
        private void OnPopupPreviewMouseUp(object sender, System.EventArgs e)
        {
            HideAdornerPopup();
        }
        
        private void RemoveTempTab()
        {
            if ((Tabs.GetTabs().Count < 1))
            {
                return;
            }
            
            // Only the first temporary tab is removed. The break ends the loop right after Remove,
            // so enumeration does not go on over the changed collection.
            foreach (TabData tab in Tabs.GetTabs())
            {
                if (tab.IsTempTab)
                {
                    Tabs.GetTabs().Remove(tab);
                    break;
                }
            }
            
            RestoreTabSelection();
        }
        
        private void RestoreTabSelection()
        {
            // Only acts when no tab is selected and tabs remain.
            if (((TabList2.SelectedItem == null) 
                        && (TabList2.Items.Count > 0)))
            {
                TabList2.SelectedItem = Tabs.LastSelectedTab;
                // The saved tab may no longer be in the list, which leaves SelectedItem null, so
                // the first tab is used instead.
                if ((TabList2.SelectedItem == null))
                {
                    TabList2.SelectedItem = TabList2.Items[0];
                    return;
                }
                
                TabData tab = ((TabData)(Tabs.LastSelectedTab));
                if ((tab == null))
                {
                    return;
                }
                
                // The queue tab gets its panels cleared before the resize animation.
                if ((tab.TabPath == "QUEUE"))
                {
                    ClearPanels(null);
                }
                
                AnimateResize(true, -1);
            }
        }
        
        private void OnQuickCopyCancelClick(object sender, System.Windows.RoutedEventArgs e)
        {
            // Adorners are removed before the temporary tab so the overlays go away first.
            ExitQuickCopy();
            RemoveTempTab();
            if ((wasRightPanelOpen == false))
            {
                System.Windows.Duration duration = new System.Windows.Duration(System.TimeSpan.FromMilliseconds(150));
                System.Windows.Media.Animation.Storyboard storyboard = CreateCollapsePanelAnimation(PanelRight, duration);
                storyboard.Begin();
            }
            
            BtnQuickCopyOK.Visibility = System.Windows.Visibility.Collapsed;
            BtnQuickCopyCancel2.Visibility = System.Windows.Visibility.Collapsed;
            ShowNeutralMessage(((string)(System.Windows.Application.Current.FindResource("CANCELLED?")))
                , false);
        }
        
        private void CopyPendingFiles(string operation, string destination = null)
        {
            // Without a destination, files go to the folder in the last panel.
            if ((destination == null))
            {
                destination = folderListBoxes[(folderListBoxes.Count() - 1)].mPath;
            }
            
            // The batch is queued before the UI is reset and only started by Run at the end.
            BatchWorker.AddFiles(quickCopyPaths, destination, operation);
            string message = string.Format(((string)(System.Windows.Application.Current.FindResource("QUEUEING?"))), quickCopyPaths.Count);
            ShowNeutralMessage(message, false);
            BtnQuickCopyOK.Visibility = System.Windows.Visibility.Collapsed;
            BtnQuickCopyCancel2.Visibility = System.Windows.Visibility.Collapsed;
            ExitQuickCopy();
            // The temporary tab stays only when the QuickCopyKeepTab setting is on.
            if ((OneCommander.Properties.Settings.Default.QuickCopyKeepTab == false))
            {
                RemoveTempTab();
            }
            
            if ((wasRightPanelOpen == false))
            {
                System.Windows.Duration duration = new System.Windows.Duration(System.TimeSpan.FromMilliseconds(150));
                System.Windows.Media.Animation.Storyboard storyboard = CreateCollapsePanelAnimation(PanelRight, duration);
                storyboard.Begin();
            }
            
            BtnQuickCopyOK.Visibility = System.Windows.Visibility.Collapsed;
            BtnQuickCopyCancel2.Visibility = System.Windows.Visibility.Collapsed;
            BatchWorker.Run();
        }
        
        private void OnQuickCopyOkClick(object sender, System.Windows.RoutedEventArgs e)
        {
            object selected = lstQuickCopy.SelectedItem;
            // A selected quick-copy entry that is not yet the current folder is only navigated to.
            // Pressing OK again while it is current starts the copy.
            if ((selected != null))
            {
                PathData pathData = ((PathData)(selected));
                if ((pathData.FullPath == folderListBoxes[(folderListBoxes.Count() - 1)].mPath))
                {
                    CopyPendingFiles(BtnQuickCopyOK.Tag.ToString(), null);
                    return;
                }
                
                OpenPath(pathData.FullPath, null);
                return;
            }
            
            // Without a selected entry, the current folder is checked, recorded as a recent
            // destination, and then used.
            if ((IsDestinationValid() == false))
            {
                return;
            }
            
            RecentDestinationsList.AddPath(folderListBoxes[(folderListBoxes.Count() - 1)].mPath);
            CopyPendingFiles(BtnQuickCopyOK.Tag.ToString(), null);
        }
        
        private void OnClearRecentDestinationsClick(object sender, System.Windows.RoutedEventArgs e)
        {
            RecentDestinationsList.ClearList();
            FavoritePaths.ClearList();
            PopupRecentFolders.IsOpen = false;
            HideAdornerPopup();
            // Resetting DataContext to null and back forces the list to rebind to the cleared
            // collection.
            lstRecentPaths.DataContext = null;
            lstRecentPaths.DataContext = FavoritePaths._PathCollection;
        }
        
        /// <summary>
        /// Paths with more than two parts are always valid destinations. Shorter ones are rejected
        /// when the first part is "\", which shows the drive message.
        /// </summary>
        private bool IsDestinationValid()
        {
            System.Collections.Generic.List<string> parts = Formatting.AncestorFinder.SplitPath(folderListBoxes[(folderListBoxes.Count() - 1)].mPath);
            if ((parts == null))
            {
                return false;
            }
            
            if ((parts.Count > 2))
            {
                return true;
            }
            
            string message = ((string)(System.Windows.Application.Current.FindResource("YOU_CANT_ADD_A_DRIVE")));
            if (parts[0].Equals("\\"))
            {
                TwoMessages(false, "", message);
                return false;
            }
            else
            {
                if (((parts[0].Length >= 7) 
                            && parts[0].Substring(0, 7).Equals("\\\\?")))
                {
                    TwoMessages(false, "", message);
                    return false;
                }
            }
            
            return true;
        }
        
        private void DrawSpeedGraph()
        {
            System.Windows.Media.StreamGeometry geometry = new System.Windows.Media.StreamGeometry();
            using (System.Windows.Media.StreamGeometryContext context = geometry.Open())
            {
                double[] speeds = BatchWorker.speedBuffer.pendingSpeeds.ToArray();
                // At least one speed sample is needed here, because the first one is read before
                // the loop. Y is flipped so larger speeds plot higher: a speed of 250 gives y =
                // 750, and results are clamped to 0..1000.
                double startY = (1000 - speeds[0]);
                if ((startY < 0))
                {
                    startY = 0;
                }
                
                if ((startY > 1000))
                {
                    startY = 1000;
                }
                
                context.BeginFigure(new System.Windows.Point(0, startY), false, false);
                int i;
                double y;
                for (i = 0; (i < speeds.Length); i = (i + 1))
                {
                    y = (1000 - speeds[i]);
                    if ((y < 0))
                    {
                        y = 0;
                    }
                    
                    if ((y > 1000))
                    {
                        y = 1000;
                    }
                    
                    // Samples are 100 units apart on x, so 11 samples span 0..1000. Sample 0
                    // repeats the start point of the figure.
                    context.LineTo(new System.Windows.Point((i * 100), y), true, true);
                }
            }
            
            // The context is closed above: closing it writes the figure into the geometry, which
            // a frozen geometry would refuse.
            geometry.Freeze();
            System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
            // The 40-unit stroke is in the same 0..1000 units as the points, so the drawn width
            // scales with the graph.
            path.StrokeThickness = 40;
            path.Data = geometry;
            path.Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 108, 198, 85));
            SpeedGraphVBGrid.Children.Clear();
            SpeedGraphVBGrid.Children.Add(path);
        }
    }
}
