/*
 * Manages the main window's tab strip and the file list's look. Opening, switching, cycling and
 * closing tabs run through the shared Tabs collection and the TabList2 list box. A tab switch
 * saves the outgoing tab's selection, then either clears the panels or opens the new tab's path.
 * ClearPanels and SetCurrentPath reset the folder columns and record the current path in the
 * selected tab, the settings and the window title. The rest picks the file list's style, template
 * and virtualization from the view option buttons, stores the choice in ViewModeLast, and handles
 * the recent-folders popup and the drive list's widening animation.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input.StylusPlugIns;
using System.ComponentModel;
using System.Windows.Threading;
using OneCommander.Properties;
using System.Xml.Linq;
using System.Linq;
using System.Security.Permissions;
using Cryptography.Utilities;

namespace OneCommander
{
	public partial class MainWindow : Window, INotifyPropertyChanged
	{
		private void OnTabMiddleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Middle)
			{
				if (e.ButtonState == MouseButtonState.Pressed)
				{
					// Maps the clicked element, which may be deep inside the item's template, back
					// to its ListBoxItem. A middle click outside any tab leaves item null and does
					// nothing.
					var item = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
					if (item != null)
					{
						var o = item.Content;
						if (o is TabData)
						{
							// Marking the event handled stops the middle click from also going on
							// to the list box.
							e.Handled = true;
							TabData dataSelected = (TabData)o;
							CloseTab(dataSelected);
						}
					}
				}
			}
		}
		private void OnTabSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.RemovedItems == null) return;
			// This compares the two lists by reference, not by content.
			if(e.RemovedItems == e.AddedItems) return;
			var elemetosAdded = e.AddedItems;

			if (elemetosAdded.Count == 0) return;
			e.Handled = false;
			var s = elemetosAdded[0];

			if (s == null) return;

			// String items are ignored; only TabData items drive a switch.
			if (s.GetType() == typeof(string)) return;
			if (s.GetType() == typeof(TabData))
			{
				TabData newtab = (TabData)s;
				var removed= e.RemovedItems;
				if (removed.Count > 0)
				{
					// Saves the outgoing tab's selection before OpenPath replaces the panels,
					// because GetSelectedFolders and GetSelectedFiles read whatever the panels
					// show now. Folder names are stored as returned and file names in lower case,
					// each as a key with an empty value.
					if (removed[0].GetType() == typeof(TabData))
					{
						Tabs.LastSelectedTab = removed[0];
						var removedtab = (TabData)removed[0];
						removedtab.selection.Clear();
						var folders = GetSelectedFolders();
						foreach (var fname in folders)
						{
							removedtab.selection.TryAdd(fname, "");
						}
						var files = GetSelectedFiles();
						foreach (var fname in files)
						{
							removedtab.selection.TryAdd(fname.ToLower(), "");
						}
					}
				}
				if (newtab != null)
				{
					e.Handled = false;
					// "Fresh Tab" is the marker for a tab with no folder, so it clears the panels
					// instead of opening a path.
					if (newtab.TabPath == "Fresh Tab")
					{
						ClearPanels("Fresh Tab");
					}
					else
					{
						OpenPath(newtab.TabPath);
					}					
				}
				UpdateSortButtonLabels();

			}
		}
		private void OnNewTabClick(object sender, RoutedEventArgs e)
		{
			InsertTab("Fresh Tab", false);
		}
		/// <summary>
		/// The new tab's id is the count before adding, so with 2 tabs it gets "2" and becomes the
		/// third item. Setting IsSelected makes it the current tab.
		/// </summary>
		private void AddTab(string path)
		{
			TabData newitem = new TabData(path, Tabs.GetTabs().Count().ToString());
			Tabs.GetTabs().Add(newitem);
			newitem.IsSelected = true;
		}
		/// <summary>
		/// Reopens the tabs saved at the last close (TabManager.Save) after the tab the window
		/// starts with. A saved tab on the last current path is skipped, since the start opens
		/// that path in the first tab.
		/// </summary>
		private void LoadDefaultTabInfo()
		{
			// Takes each saved tab path from the "ListPreviousTabs" store.
			cPath previousTabs = new cPath("ListPreviousTabs", false);
			foreach (PathData saved in previousTabs.PathCollection)
			{
				if (saved.FullPath == Settings.Default.CurrentPath) continue;
				// Ids follow list order in the same way as AddTab, and these tabs are only added,
				// not selected.
				TabData tab = new TabData(saved.FullPath, Tabs.GetTabList().Count().ToString());
				Tabs.GetTabList().Add(tab);
			}
		}
		private void InsertTab(string path = "Fresh Tab", bool isTemp = false)
		{
			Tabs.LastSelectedTab = TabList2.SelectedItem;
			// With no tabs idx is "0" and otherwise the count, so the new tab is always inserted
			// at the end. For example, 3 tabs give idx "3".
			string idx;
			if (Tabs.GetTabs().Count() == 0)
			{
				idx = "0";
			}
			else
			{
				idx = Tabs.GetTabs().Count.ToString();
			}
			TabData dataItem = new TabData(path, idx);
			dataItem.IsTempTab = isTemp;
			Tabs.GetTabs().Insert(Convert.ToInt32(idx), dataItem);
			if (path != "Fresh Tab")
			{
				// For a real path the handler is detached while the new tab is selected, so
				// OnTabSelectionChanged does not run OpenPath for it. A fresh tab keeps the
				// handler, so selecting it saves the old tab's selection and clears the panels.
				TabList2.SelectionChanged -= OnTabSelectionChanged;
			}
			TabList2.SelectedItem = Tabs.GetTabs()[Convert.ToInt32(idx)];
			if (path == "Fresh Tab")
			{
				ClearPanels(null);
				Drives.SelectedItem = null;
				// A fresh tab copies the file and folder sort settings of the tab that was
				// selected before, as new cSorting objects.
				if (Tabs.LastSelectedTab != null)
				{
					TabData dataItemPrev = (TabData)Tabs.LastSelectedTab;
					dataItem.SortFiles = new cSorting(dataItemPrev.SortFiles.SortBy, dataItemPrev.SortFiles.SortDirection);
					dataItem.SortDirs = new cSorting(dataItemPrev.SortDirs.SortBy, dataItemPrev.SortDirs.SortDirection);
				}

			}
			// Refreshes the default view of the tab collection before the handler is attached
			// again.
			ICollectionView cv = CollectionViewSource.GetDefaultView(Tabs.GetTabs());
			cv.Refresh();
			if (path != "Fresh Tab")
			{
				TabList2.SelectionChanged += OnTabSelectionChanged;
			}
		}
		private void SelectNextTab()
		{
			var tabdata = (TabData)TabList2.SelectedItem;
			// Needs at least two tabs. Moving on from the last tab wraps to the first: with 3
			// tabs, index 2 becomes 3, which is past 2, so it goes to 0.
			if (Tabs.GetTabs().Count > 1)
			{
				Tabs.LastSelectedTab = TabList2.SelectedItem;
				var idx = TabList2.SelectedIndex;
				if (idx < 0) return;
				idx = idx + 1;
				if (idx > (Tabs.GetTabs().Count() - 1))
				{
					idx = 0;
				}
				// Selecting through the item container raises OnTabSelectionChanged, which opens
				// the tab's path. If no container exists for that index, nothing is selected.
				ListBoxItem cTab = TabList2.ItemContainerGenerator.ContainerFromIndex(idx) as ListBoxItem;
				if (cTab != null)
				{
					cTab.IsSelected = true;
					cTab.Focus();
				}
			}
		}
		private void SelectPreviousTab()
		{
			var tabdata = (TabData)TabList2.SelectedItem;
			if (Tabs.GetTabs().Count > 1)
			{
				Tabs.LastSelectedTab = TabList2.SelectedItem;
				var idx = TabList2.SelectedIndex;
				if (idx < 0) return;
				// Moving back from the first tab wraps to the last: index 0 becomes -1, so with 3
				// tabs it goes to 2.
				idx = idx - 1;
				if (idx < 0)
				{
					idx = Tabs.GetTabs().Count() - 1;
				}
				ListBoxItem cTab = TabList2.ItemContainerGenerator.ContainerFromIndex(idx) as ListBoxItem;
				if (cTab != null)
				{
					cTab.IsSelected = true;
					cTab.Focus();
				}
			}
		}
		private void CloseCurrentTab()
		{
			var tabdata = (TabData)TabList2.SelectedItem;
			if (Tabs.GetTabs().Count > 0)
			{

				Tabs.GetTabs().Remove(tabdata);
				// At least one tab is kept. Closing the last one inserts a fresh tab, and
				// otherwise RestoreTabSelection picks the tab to show.
				if (Tabs.GetTabs().Count == 0)
				{
					InsertTab("Fresh Tab", false);
				}
				else
				{					
					RestoreTabSelection();			
				}
			}
		}
		private void CloseTab(TabData tab)
		{
			if (Tabs.GetTabs().Count > 0)
			{

				Tabs.GetTabs().Remove(tab);
				if (Tabs.GetTabs().Count == 0)
				{
					InsertTab("Fresh Tab", false);
				}
				else
				{
					RestoreTabSelection();
				}
			}
		}

		private void OnTabCloseButtonClick(object sender, MouseButtonEventArgs e)
		{
			// Handled stops the click on the close button from going on to the tab item that holds
			// it. The button's Tag must hold its TabData.
			e.Handled = true;
			Button _Button = (Button)sender;
			TabData selectedItem = (TabData)_Button.Tag;
			CloseTab(selectedItem);
		}
		private void OnRecentButtonClick(object sender, RoutedEventArgs e)
		{
			Button but = (Button)sender;
			PopupRecentFolders.IsOpen = true;
		}
		private void ClearPanels(string path = null)
		{
			// Detaches each column's handlers before the columns are dropped from folderListBoxes
			// and PanelHolder.
			for (int i = 0; i < folderListBoxes.Count; i++)
			{
				DetachFolderHandlers(i);
			}
			folderListBoxes.Clear();
			// The first child of PanelHolder, the drive list, is kept and every folder column after
			// it is removed. One empty column comes back, as the callers go on with folderListBoxes[0].
			PanelHolder.Children.RemoveRange(1, PanelHolder.Children.Count - 1);
			AddListBox(false);
			// Only the "Fresh Tab" marker clears the drive selection. A null path leaves the
			// current path alone, and any other value is passed to SetCurrentPath at the end.
			if (path == "Fresh Tab") Drives.SelectedItem = null;
			ClearFileCollection();
			ResetPreview(true);
			AnimateResize(true, -1);
			ClearButtonStates();
			cover.Source = null;
			BtnNewFolder.Visibility = Visibility.Collapsed;
			BtnFolderUp.Visibility = Visibility.Collapsed;
			btnCMDHere.Visibility = Visibility.Collapsed;
			HideFileOperationButtons();
			if (path != null) SetCurrentPath(path);
		}
		private void SetCurrentPath(string path)
		{
			// One looked-up name is swapped for a shell namespace path before it is stored.
			if (path == CryptoHelper.LookupString(1866))
			{
				path = "shell:::{0AC038BF-4F1A-4E4B-822A-C1D33BCFF861}";
			}
			TabData dataItem = (TabData)TabList2.SelectedItem;
			if (dataItem != null)
			{
				dataItem.TabPath = path;
				// Shell namespace paths are set on the tab and the path box, but they are not
				// saved with PathStore, not written to CurrentPath and not put in the title. If no
				// tab is selected, only the path box is set.
				if (!path.Contains(@"shell:::"))
				{
					dataItem.PathStore();
					Settings.Default.CurrentPath = path;
					if (Settings.Default.ShowPathInTitle == true) Title = WindowTitle + @" - " + path;
					else Title = WindowTitle;
				}
			}
			txtPathCurrent.Text = path;
		}
		/// <summary>
		/// Needs a TabData to be selected in TabList2.
		/// </summary>
		private void SetTabPath(string path)
		{
			TabData dataItem = (TabData)TabList2.SelectedItem;
			dataItem.TabPath = path;
		}

		private void Drives_MouseEnter(object sender, MouseEventArgs e)
		{
			if (isResizing) return;
			if (IsExpanded()) return;
			// Runs only when the columns have been resized, no resize is running and the view is
			// not expanded.
			if (!isResized) return;
			int panelsize = Settings.Default.FolderPanelWidth;
			// The last folder column is left out of the animation.
			int numPanels = folderListBoxes.Count - 1;
			Control[] FBoxes = new Control[numPanels];
			for (int i = 0; i < numPanels; i++) FBoxes[i] = folderListBoxes[i];
			double oldWidth = DrivesFoldersLine.RenderSize.Width - panelsize;
			// Shares the space not taken by one panel width and the 160-pixel drive list among the
			// other columns. For example, a 1000-pixel line with a 300 panel width and 3 columns
			// gives (700 - 160) / 3 = 180.
			double newsize = (oldWidth - 160) / numPanels;
			sbpanel.Children.Clear();
			PowerEase easeinpower = new PowerEase();
			easeinpower.EasingMode = EasingMode.EaseInOut;
			// Animates only when there are columns to shrink and the drive list is narrower than
			// its 160-pixel target. Each column goes to newsize and the drive list to 160 over 400
			// ms. HoldEnd keeps those widths after the storyboard ends.
			if (numPanels > 0 && Drives.ActualWidth < 160)
			{
				DoubleAnimation[] myDoubleAnimation = new DoubleAnimation[numPanels];
				for (int i = 0; i < numPanels; i++)
				{
					myDoubleAnimation[i] = new DoubleAnimation();
					if (i == (numPanels - 1)) myDoubleAnimation[i].To = panelsize;
					else myDoubleAnimation[i].To = newsize;
					myDoubleAnimation[i].To = newsize;
					myDoubleAnimation[i].From = folderListBoxes[i].RenderSize.Width;
					myDoubleAnimation[i].Duration = TimeSpan.FromMilliseconds(400);
					myDoubleAnimation[i].EasingFunction = easeinpower;
					Storyboard.SetTarget(myDoubleAnimation[i], FBoxes[i]);
					Storyboard.SetTargetProperty(myDoubleAnimation[i],
					new PropertyPath(FolderListBox.WidthProperty));
					sbpanel.Children.Add(myDoubleAnimation[i]);
				}
				DoubleAnimation drivesAnimation = new DoubleAnimation();
				drivesAnimation.Duration = TimeSpan.FromMilliseconds(400);
				drivesAnimation.From = Drives.RenderSize.Width;
				drivesAnimation.To = 160;
				drivesAnimation.EasingFunction = easeinpower;
				Storyboard.SetTarget(drivesAnimation, Drives);
				Storyboard.SetTargetProperty(drivesAnimation,
				new PropertyPath(FolderListBox.WidthProperty));
				sbpanel.Children.Add(drivesAnimation);
				sbpanel.FillBehavior = FillBehavior.HoldEnd;
				sbpanel.Begin();
			}
		}
		private void OnDriveListMouseMove(object sender, MouseEventArgs e)
		{
		}
		private void ApplyDetailsView()
		{
			// Tile container style, pixel scrolling and a zero-item virtualization cache, with a
			// looked-up string stored as the last view mode.
			Files1.ItemContainerStyle = (Style)this.FindResource("FF_Tile");
			Files1.Style = (Style)this.FindResource("imgFlatB");
			Files1.SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Pixel);
			Files1.SetValue(VirtualizingPanel.CacheLengthUnitProperty, VirtualizationCacheLengthUnit.Item);
			Files1.SetValue(VirtualizingPanel.CacheLengthProperty, new VirtualizationCacheLength(0));
			Files1.ItemTemplate = this.Resources["FF_Tile_Layout"] as DataTemplate; ;
			Files1.HorizontalContentAlignment = HorizontalAlignment.Stretch;
			Settings.Default.ViewModeLast = CryptoHelper.LookupString(34658);
		}

		private void OnViewOptionChanged(object sender, RoutedEventArgs e)
		{
			ApplyViewMode();
		}
		private void OnViewModeChanged(object sender, RoutedEventArgs e)
		{
			ApplyViewMode();
		}
		private void RestoreViewMode()
		{
			// Matches the stored view name to an option button. Any other stored value, empty or
			// unknown, selects optViewFF, the details view.
			switch (Settings.Default.ViewModeLast)
			{
				case "tile":
					optIconsImages.IsChecked = true;
					break;
				case "simplelist":
					optSimpleList.IsChecked = true;
					break;
				case "filetile":
					optIconsImages2.IsChecked = true;
					break;
				default:
					optViewFF.IsChecked = true;
					break;
			}
			ApplyViewMode();
		}

		private void ApplyViewMode()
		{
			// Returns early when Files1 is not yet set.
			if (Files1 == null) return;
			// Each call first resets the container style, and only the thumb-list and grid
			// branches replace it. Options are tested in order and the first checked one wins.
			// Values that only some branches set, such as AlternationCount or the cache length,
			// stay as they were unless the chosen branch sets them again.
			Files1.ItemContainerStyle = (Style)this.FindResource("FF_Menus_Out");
			if (optSimpleList.IsChecked == true)
			{
				Files1.Style = (Style)this.FindResource("lstOCExplorer");
				Files1.SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Item);
				Files1.ItemTemplate = this.Resources["FLayout2"] as DataTemplate; ;
				Files1.HorizontalContentAlignment = HorizontalAlignment.Stretch;
				// Only the simple list, tile, file tile and details branches write ViewModeLast,
				// so the other views are not restored at the next start.
				Settings.Default.ViewModeLast = "simplelist";
			}
			else if (optIconsImages.IsChecked == true)
			{
				Files1.Style = (Style)this.FindResource("lstOCExplorer");
				Files1.SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Item);
				Files1.SetValue(VirtualizingPanel.CacheLengthProperty, new VirtualizationCacheLength(20));

				Files1.ItemTemplate = this.Resources["FLayout"] as DataTemplate; ;
				Files1.HorizontalContentAlignment = HorizontalAlignment.Stretch;
				Settings.Default.ViewModeLast = "tile";

			}
			else if (optIconsImages2.IsChecked == true)
			{
				Files1.Style = (Style)this.FindResource("imgFlatB");
				Files1.SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Pixel);
				Files1.SetValue(VirtualizingPanel.CacheLengthUnitProperty, VirtualizationCacheLengthUnit.Item);
				Files1.SetValue(VirtualizingPanel.CacheLengthProperty, new VirtualizationCacheLength(0));

				Files1.ItemTemplate = this.Resources["FLayout3"] as DataTemplate; ;
				Files1.HorizontalContentAlignment = HorizontalAlignment.Stretch;
				Settings.Default.ViewModeLast = "filetile";
			}
			else if (optThumbnails.IsChecked == true)
			{
				Files1.Style = (Style)this.FindResource("lstOCExplorer2");
				Files1.ItemTemplate = this.Resources["FLayout4"] as DataTemplate; ;
				Files1.HorizontalContentAlignment = HorizontalAlignment.Left;
			}
			else if (optThumbList.IsChecked == true)
			{
				Files1.ItemContainerStyle = (Style)this.FindResource("menuButton_no_img4");
				Files1.Style = (Style)this.FindResource("lstOCExplorer2");
				Files1.ItemTemplate = this.Resources["FLayout5"] as DataTemplate; ;
				Files1.HorizontalContentAlignment = HorizontalAlignment.Left;
			}
			else if (optFB.IsChecked == true)
			{
				Files1.Style = (Style)this.FindResource("lstOCExplorer2");
				Files1.ItemTemplate = this.Resources["FLayout7"] as DataTemplate; ;
				Files1.HorizontalContentAlignment = HorizontalAlignment.Stretch;
			}
			else if (optViewFF.IsChecked == true)
			{
				ApplyDetailsView();
			}
			else if (optGrid.IsChecked == true)
			{
				Files1.AlternationCount = 4;
				Files1.ItemContainerStyle = (Style)this.FindResource("FF_Grid");
				Files1.Style = (Style)this.FindResource("lstOCExplorer");
				Files1.SetValue(VirtualizingPanel.ScrollUnitProperty, ScrollUnit.Item);
				Files1.SetValue(VirtualizingPanel.CacheLengthProperty, new VirtualizationCacheLength(4));
				Files1.ItemTemplate = this.Resources["grid"] as DataTemplate; ;
				Files1.HorizontalContentAlignment = HorizontalAlignment.Left;
			}

		}

		/// <summary>
		/// Applies the same settings as the optThumbList branch of ApplyViewMode.
		/// </summary>
		private void ApplyThumbListView()
		{
			Files1.ItemContainerStyle = (Style)this.FindResource("menuButton_no_img4");
			Files1.Style = (Style)this.FindResource("lstOCExplorer2");
			Files1.ItemTemplate = this.Resources["FLayout5"] as DataTemplate; ;
			Files1.HorizontalContentAlignment = HorizontalAlignment.Left;
		}

		private void OnRemoveRecentClick(object sender, RoutedEventArgs e)
		{
			Button btnitem = (Button)sender;
			// Only PathData entries can be removed. The Tag of the list box holding the button
			// decides which list they are removed from.
			if (btnitem.DataContext.GetType() != typeof(PathData))
			{
				return;
			}
			PathData selectedData = (PathData)btnitem.DataContext;
			if (selectedData == null) return;
			var parent = Formatting.AncestorFinder.FindAncestor<ListBox>(btnitem);
			if (parent != null)
			{
				object tag_ = parent.Tag;
				if (tag_ != null)
				{
					var fieldType = parent.Tag.ToString();
					if ((fieldType == "lstBoxRecentDest"))
					{
						RecentDestinationsList.RemoveEntry(selectedData);
					}
					else if (fieldType == "lstRecentPaths")
					{
						FavoritePaths.RemoveEntry(selectedData);
					}
				}
			}
		}

		private void OnFolderUpClick(object sender, EventArgs e)
		{
			GoToParentFolder();
		}

		private void OnClearRecentClick(object sender, RoutedEventArgs e)
		{
			FavoritePaths.ClearList();
			PopupRecentFolders.IsOpen = false;
			HideAdornerPopup();
			// Setting DataContext to null and then back to the collection makes the list bind to
			// it again after it has been cleared.
			lstRecentPaths.DataContext = null;
			lstRecentPaths.DataContext = FavoritePaths._PathCollection;
		}

		private void OnRecentPopupClick(object sender, RoutedEventArgs e)
		{
			ShowRecentPopup(sender);
		}

		private void ShowRecentPopup(object sender)
		{
			Button but = (Button)sender;
			PopupRecentFolders.PlacementTarget = but;
			if (lstRecentPaths.Items.Count > 0)
			{
				// Scrolls back to the top of the list before the popup opens.
				lstRecentPaths.ScrollIntoView(lstRecentPaths.Items[0]);
			}
			PopupRecentFolders.IsOpen = true;
			ShowAdornerPopup(PopupRecentFolders, null);
			// Fills the popup's text box with the current path and selects all of it, so typing
			// replaces it.
			btnPopupRecentTextbox.Text = txtPathCurrent.Text;
			btnPopupRecentTextbox.SelectAll();
			btnPopupRecentTextbox.Focus();
		}


	}
}
