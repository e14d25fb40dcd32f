/*
 * Manages the row of folder panels to the right of the drives panel: it creates and wires each
 * panel, computes and animates their widths, removes collapsed panels, and handles right-click
 * menus, drops, scroll state and the temporary action buttons. The panels live in folderListBoxes,
 * and each panel's Tag holds its index in that list when it was added; the handlers read the Tag
 * back to find the panel. A panel is marked for removal by setting its TargetWidth to 0.
 * AnimateResize then asks CalculateFolderWidth for new TargetWidth values and the drives width,
 * and animates every panel toward them. When the total change is under one pixel, the zero-width
 * panels are removed at once instead. The isResizing flag keeps overlapping resize requests from
 * starting a second animation.
 */
namespace OneCommander
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Input;
	using System.Windows.Media;
	using System.Windows.Media.Animation;
	using System.Windows.Shapes;
	using System.Linq;
	using Alphaleonis.Win32.Filesystem;
	using System.Collections.Specialized;
	using System.Windows.Threading;
	using System.Windows.Media.Effects;
	using System.Reactive;
	using System.Windows.Interop;
	using System.Windows.Controls.Primitives;
	using Microsoft.VisualBasic.FileIO;
	using SearchOption = System.IO.SearchOption;
	using Path = Alphaleonis.Win32.Filesystem.Path;
	using File = Alphaleonis.Win32.Filesystem.File;
	using Directory = Alphaleonis.Win32.Filesystem.Directory;
	using System.Xml.Linq;
	using Microsoft.VisualBasic;
	using System.Net.NetworkInformation;
	using System.IO;
	using System.Management;
	using Formatting;

	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow
	{
		/// <summary>
		/// Sets TargetWidth on the live panels and returns the width the drives panel should get.
		/// It first tries a 335 px drives panel, then 160 px, then squeezes the other panels.
		/// Example: FolderPanelWidth 300, three live panels, line width 1200: 335+600+300 = 1235
		/// does not fit, and 160+600+300 = 1060 does, so the drives panel gets the leftover
		/// 1200-600-300 = 300 and each panel stays at 300.
		/// </summary>
		double CalculateFolderWidth()
		{
			//Get width of each needed panels
			int panelwidth = Properties.Settings.Default.FolderPanelWidth;

			// Only panels whose TargetWidth is not 0 count; zero-width panels are about to be
			// removed.
			int panelcntr = 0;
			for (int i = 0; i < folderListBoxes.Count(); i++)
			{
				if (folderListBoxes[i].TargetWidth != 0)
				{
					panelcntr++;
				}
			}

			// The Render-priority Invoke of an empty action runs pending layout and render work
			// first, so RenderSize reflects the current window. If anything throws, 336 is used as
			// the available width.
			holdergrid.Width = GetContentWidth();

			int totalWidth = 336;
			try
			{
				DrivesFoldersLine.Dispatcher.Invoke(DispatcherPriority.Render, new Action(DoNothing));
				totalWidth = (int)DrivesFoldersLine.RenderSize.Width;
			}
			catch
			{ }

			double drivePanelNeededWidth = 0;
			double totalPanelMinWidth = 0;
			int width = 160;
			double panelWidth = panelwidth;
			double currentWidth = panelwidth;

			drivePanelNeededWidth = 335;

			//drive + middle & right panel width are greater than the entire grid width
			if (panelcntr > 1)
			{
				// Every panel except the last one is budgeted at the configured width.
				totalPanelMinWidth = panelwidth * (panelcntr - 1);
			}
			currentWidth = panelwidth;
			if (!(drivePanelNeededWidth + totalPanelMinWidth + currentWidth <= totalWidth))
			{
				//Shrink drive list  to 160
				drivePanelNeededWidth = 160;
				currentWidth = panelwidth;
				if (panelcntr > 1)
				{
					totalPanelMinWidth = panelwidth * (panelcntr - 1);
				}
				//Still not fitting?
				if (drivePanelNeededWidth + totalPanelMinWidth + currentWidth <= totalWidth)
				{
					drivePanelNeededWidth = totalWidth - totalPanelMinWidth - currentWidth;
				}
				else
				{
					drivePanelNeededWidth = width;
					currentWidth = panelwidth;
					if (panelcntr > 1)
					{
						// Nothing fits at full width, so the drives panel is fixed at 160 and the
						// non-last panels share what remains. Example: width 800, panel width 300,
						// three panels: 800-300-160 = 340, so each of the two earlier panels gets
						// 170 and the last keeps 300.
						totalPanelMinWidth = totalWidth - panelwidth - drivePanelNeededWidth;
						panelWidth = totalPanelMinWidth / (panelcntr - 1);
					}

					// This clamp only affects the very-narrow test below; panelWidth has already
					// been computed.
					if (totalPanelMinWidth > panelwidth)
					{
						totalPanelMinWidth = panelwidth;
					}

					// In a window under 1024 px with almost no room left, the earlier panels
					// shrink to 5 px slivers and the drives panel takes the remainder. The
					// remainder never goes below 40 px; when it would, the last panel gives up the
					// difference.
					if (totalPanelMinWidth <= 30 && WholeWindow.ActualWidth < 1024)
					{
						currentWidth = panelwidth;
						panelWidth = 5;
						drivePanelNeededWidth = totalWidth - panelwidth - panelcntr * 5;
						if (drivePanelNeededWidth < 40) //scroll bar + small room for auto hide scroll bar
						{
							drivePanelNeededWidth = 40;
							currentWidth = totalWidth - 40 - panelcntr * 5;
						}
					}
				}
			}

			// Set calculated the appropriate width for each panel
			for (int z = 0; z < panelcntr - 1; z++)
			{
				if (folderListBoxes[z].TargetWidth != 0)
				{
					folderListBoxes[z].TargetWidth = panelWidth;
				}
			}
			folderListBoxes[panelcntr - 1].TargetWidth = currentWidth;

			return drivePanelNeededWidth;
		}

		/// <summary>
		/// AnimationFlag true applies the new widths instantly (zero duration) and bypasses the
		/// re-entry guard. Otherwise a call made while a resize is in progress is ignored.
		/// </summary>
		void AnimateResize(bool AnimationFlag = false, int refresh = -1)
		{
			//Ignore double calls
			int foldercount = folderListBoxes.Count();
			if (foldercount == 0)
			{
				return;
			}

			if (AnimationFlag)
			{
				isResizing = false;
			}
			else
			{
				if (isResizing)
				{
					return;
				}

				isResizing = true;
			}

			ResizeCancellation.Cancel();

			double drivesWidth = CalculateFolderWidth();

			//Animation setup
			Storyboard sb = new Storyboard();
			SineEase easing = new SineEase();
			easing.EasingMode = EasingMode.EaseInOut;

			// Counts collapsing panels (TargetWidth 0) to lengthen the animation. Example:
			// AnimationLength 300 with three collapsing panels gives 3*300/1.5 = 600 ms; with one
			// or none, the plain 300 ms is used.
			int AnimatedPanels = 0;
			Control[] controlref = new Control[folderListBoxes.Count()];
			for (int i = 0; i < folderListBoxes.Count(); i++)
			{
				controlref[i] = folderListBoxes[i];
				if (folderListBoxes[i].TargetWidth == 0)
				{
					AnimatedPanels++;
				}
			}

			TimeSpan animationspeed = TimeSpan.FromMilliseconds(Properties.Settings.Default.AnimationLength);
			if (AnimationFlag)
			{
				animationspeed = TimeSpan.FromMilliseconds(0);
			}
			else if (AnimatedPanels > 1)
			{
				animationspeed = TimeSpan.FromMilliseconds(AnimatedPanels * Properties.Settings.Default.AnimationLength / 1.5);
			}

			sbpanel.Children.Clear();
			var pdblAnimation = new DoubleAnimation[foldercount];
			double totalChangeAmount = 0;
			for (int i = 0; i < folderListBoxes.Count(); i++)
			{
				pdblAnimation[i] = new DoubleAnimation();
				// Sums how far every panel and the drives panel must move, so a no-op resize can
				// skip the storyboard.
				totalChangeAmount += Math.Abs(folderListBoxes[i].TargetWidth - folderListBoxes[i].RenderSize.Width);
				pdblAnimation[i].To = folderListBoxes[i].TargetWidth;
				pdblAnimation[i].From = folderListBoxes[i].RenderSize.Width;
				pdblAnimation[i].Duration = animationspeed;
				pdblAnimation[i].EasingFunction = easing;

				Storyboard.SetTarget(pdblAnimation[i], controlref[i]);
				Storyboard.SetTargetProperty(pdblAnimation[i], new PropertyPath(FrameworkElement.WidthProperty));

				sb.Children.Add(pdblAnimation[i]);
			}

			//Drive panel
			var hdblAnimation = new DoubleAnimation();
			hdblAnimation.Duration = animationspeed;
			hdblAnimation.From = Drives.RenderSize.Width;
			hdblAnimation.To = drivesWidth;
			totalChangeAmount += Math.Abs(Drives.RenderSize.Width - drivesWidth);
			hdblAnimation.EasingFunction = easing;

			Storyboard.SetTarget(hdblAnimation, Drives);
			Storyboard.SetTargetProperty(hdblAnimation, new PropertyPath(FrameworkElement.WidthProperty));

			sb.Children.Add(hdblAnimation);

			// HoldEnd keeps the animated Width values after the storyboard finishes instead of
			// reverting to the base values.
			sb.FillBehavior = FillBehavior.HoldEnd;
			sb.Completed += OnResizeAnimationCompleted;

			//only to full animation WHEN needed
			if (totalChangeAmount < 1)
			{
				// Nothing visibly changes, so the zero-width panels are removed directly instead
				// of through the animation's completion.
				RemoveCollapsedFolders();
			}
			else
			{
				sb.Begin();
			}
		}

		/// <summary>
		/// Walks backward so that RemoveAt does not shift the indices still to be visited. Each
		/// removed panel is unhooked from the window's handlers before it leaves the visual tree.
		/// Afterwards the resize flags are cleared and the button states are refreshed.
		/// </summary>
		void RemoveCollapsedFolders()
		{
			for (int i = folderListBoxes.Count() - 1; i >= 0; i--)

			{
				if (folderListBoxes[i].TargetWidth == 0)
				{
					DetachFolderHandlers(i);
					PanelHolder.Children.Remove(folderListBoxes[i]);
					folderListBoxes.RemoveAt(i);
				}
			}

			isResizing = false;
			isResized = false;

			ClearButtonStates();
			UpdateButtonVisibility();
		}

		/// <summary>
		/// Only the rightmost panel is marked current; every earlier panel gets IsNotCurrent set.
		/// </summary>
		void UpdateCurrentFolder()
		{
			for (int i = 0; i <= folderListBoxes.Count - 2; i++)
			{
				folderListBoxes[i].IsNotCurrent = true;
			}

			if (folderListBoxes.Count == 0)
			{
				return;
			}

			folderListBoxes[folderListBoxes.Count - 1].IsNotCurrent = false;
		}

		/// <summary>
		/// Appends a panel whose Tag and Name come from its index at creation. It starts at Width 0
		/// so the next AnimateResize grows it from nothing. The handlers attached here are the ones
		/// DetachFolderHandlers removes.
		/// </summary>
		void AddListBox(bool JustAdded_Quickbutton_Or_Add)
		{
			int i = folderListBoxes.Count;

			//Add additional panels
			folderListBoxes.Add(new FolderListBox { Title = "" });
			folderListBoxes[i].HorizontalContentAlignment = HorizontalAlignment.Stretch;

			folderListBoxes[i].Tag = i;

			folderListBoxes[i].Name = "FolderList" + i;

			folderListBoxes[i].Height = double.NaN;
			folderListBoxes[i].Width = 0;
			folderListBoxes[i].BorderThickness = new Thickness(0);
			folderListBoxes[i].BorderBrush = new SolidColorBrush(Color.FromArgb(0, 0, 0, 0));
			folderListBoxes[i].Padding = new Thickness(0, 0, 0, 0);

			folderListBoxes[i].ClipToBounds = true;

			//Without this one folder will scoll a little while the other panels animate, this fixes it
			ScrollViewer.SetCanContentScroll(folderListBoxes[i], true);

			PanelHolder.Children.Add(folderListBoxes[i]);

			// Adding a panel makes it the rightmost one, so the current-folder flags move to it.
			UpdateCurrentFolder();

			folderListBoxes[i].SelectionChanged += OnFolderSelectionChanged;
			folderListBoxes[i].PreviewMouseLeftButtonDown += OnFolderMouseDown;
			folderListBoxes[i].MouseLeftButtonUp += Folders_MouseLeftButtonUp;
			folderListBoxes[i].MouseDown += Middle_MouseDown;
			folderListBoxes[i].PreviewMouseRightButtonDown += OnPreviewRightButtonDown;
			folderListBoxes[i].MouseMove += BeginFileDrag;
			folderListBoxes[i].AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnFolderScrollChanged));
			DockPanel.SetDock(folderListBoxes[i], Dock.Left);
			folderListBoxes[i].AllowDrop = true;
			folderListBoxes[i].DragEnter += new DragEventHandler(OnListDragOver);
			folderListBoxes[i].Drop += new DragEventHandler(OnFolderDrop);
			folderListBoxes[i].MouseEnter += new MouseEventHandler(FolderListBox_MouseEnter);
			folderListBoxes[i].FolderListBoxChanged += new EventHandler<FolderListBoxEventArgs>(OnFolderListBoxChanged);
			folderListBoxes[i].PreviewMouseDoubleClick += FolderPanel_PreviewMouseDoubleClick;
		}

		/// <summary>
		/// A refresh request reloads the panel's own path and forces a resize. isResizing is
		/// cleared first so the guard in AnimateResize does not drop this call.
		/// </summary>
		void OnFolderListBoxChanged(object sender, FolderListBoxEventArgs e)
		{
			if (e.Refresh)
			{
				string oldpath = folderListBoxes[e.Panel].mPath;
				PrepareFolderPanel(e.Panel, oldpath, false);
				LoadFolderAsync(oldpath, "", null, false);
				isResizing = false;
				AnimateResize(false, -1);
			}

			if (e.Message != null)
			{
				txtStatus.Text = e.Message;
			}
		}
		/// <summary>
		/// Picks the drag cursor. With Ctrl held it shows the copy cursor, otherwise the move
		/// cursor, matching the Ctrl rule in OnFolderDrop. Each custom cursor is created once and
		/// reused. If creation yields null, UseDefaultCursors is left unchanged.
		/// </summary>
		void OnGiveFeedback(object sender, GiveFeedbackEventArgs e)
		{
			//Mouse cursor
			ActiveCursor = null;

			if (e.Effects == DragDropEffects.Copy || e.Effects == DragDropEffects.Move)
			{
				if (DefaultCursorsOnly)
				{
					e.UseDefaultCursors = true;
					e.Handled = true;
					return;
				}
				else
				{
					if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
					{
						if (CopyCursor == null)
						{
							CopyCursor = CursorHelper.CreateCursor(Properties.Resources.cur_copy);
						}

						if (CopyCursor != null)
						{
							e.UseDefaultCursors = false;
							Mouse.SetCursor(CopyCursor);
						}
					}
					else
					{
						//default move cursor
						if (MoveCursor == null)
						{
							MoveCursor = CursorHelper.CreateCursor(Properties.Resources.cur_move);
						}

						if (MoveCursor != null)
						{
							e.UseDefaultCursors = false;
							Mouse.SetCursor(MoveCursor);
						}
					}
				}
			}
			else
			{
				e.UseDefaultCursors = true;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Removes the same handlers AddListBox attached. Passing a new delegate works because
		/// delegates compare equal by target and method.
		/// </summary>
		void DetachFolderHandlers(int i)
		{
			folderListBoxes[i].SelectionChanged -= OnFolderSelectionChanged;
			folderListBoxes[i].PreviewMouseLeftButtonDown -= OnFolderMouseDown;
			folderListBoxes[i].MouseLeftButtonUp -= Folders_MouseLeftButtonUp;
			folderListBoxes[i].PreviewMouseRightButtonDown -= OnPreviewRightButtonDown;
			folderListBoxes[i].MouseMove -= BeginFileDrag;
			folderListBoxes[i].RemoveHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(OnFolderScrollChanged));
			folderListBoxes[i].DragEnter -= new DragEventHandler(OnListDragOver);
			folderListBoxes[i].Drop -= new DragEventHandler(OnFolderDrop);
			folderListBoxes[i].MouseEnter -= new MouseEventHandler(FolderListBox_MouseEnter);
			folderListBoxes[i].PreviewMouseDoubleClick -= FolderPanel_PreviewMouseDoubleClick;
			folderListBoxes[i].FolderListBoxChanged -= OnFolderListBoxChanged;
		}

		/// <summary>
		/// Marking the event handled keeps the right click from reaching the list's own handling.
		/// The panel is found through its Tag, and out-of-range indices are ignored.
		/// </summary>
		void OnPreviewRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			e.Handled = true;
			ListBox thelist = sender as ListBox;
			if (thelist == null)
			{
				return;
			}
			if (thelist.Tag == null)
			{
				return;
			}
			int thepanelindex = Convert.ToInt32(thelist.Tag.ToString());

			if (thepanelindex < 0 || thepanelindex >= folderListBoxes.Count())
			{
				return;
			}

			ListBoxItem ListBoxItem = ItemsControl.ContainerFromElement((ListBox)sender, e.OriginalSource as DependencyObject) as ListBoxItem;
			if (ListBoxItem != null)
			{
				if (ListBoxItem.Content.GetType() == typeof(FolderData))
				{
					// In the rightmost panel, a right click on a folder that is part of a
					// multi-item selection opens one menu for all selected files and folders.
					// Otherwise the menu is for that folder alone.
					if (thepanelindex == folderListBoxes.Count() - 1)
					{
						//Get Selected files in right most panel
						var selectFiles = GetSelectedFiles();

						//Get Selected folders in right most panel
						var selectedFolders = GetSelectedFolders();

						//Merge Selected Files and Folders
						var Paths = new List<string>();

						Paths.AddRange(selectFiles);
						Paths.AddRange(selectedFolders);

						var selectedItem = (FolderData)ListBoxItem.Content;
						//Determine if the selected item is in the selected items collection
						var containsselecteditem = false;
						for (var i = 0; i < selectedFolders.Count(); i++)
						{
							// The match uses exact string equality, so the combined panel path and
							// folder name must be in the same form as the selected-folder paths.
							if (selectedFolders[i].Equals(
								Path.Combine(folderListBoxes[folderListBoxes.Count() - 1].mPath, selectedItem.FolderName)))
							{
								containsselecteditem = true;
							}
						}

						//If the item is part of the selection and more items are selected, show the menu for the whole selection
						if (containsselecteditem && Paths.Count() > 1)
						{
							ShowContextMenu(Paths, System.Windows.Forms.Control.MousePosition, null);
							return;
						}

						ShowContextMenuForPath(Path.Combine(folderListBoxes[folderListBoxes.Count() - 1].mPath, selectedItem.FolderName), ListBoxItem);
						return;
					}

					// In earlier panels the item carries its own FullPath, so the panel path is
					// not needed.
					var item = (FolderData)ListBoxItem.Content;
					if (item != null)
					{
						ShowContextMenuForPath(item.FullPath, ListBoxItem);
						return;
					}
				}
				else if (ListBoxItem.Content.GetType() == typeof(ShareData))
				{
					var item = (ShareData)ListBoxItem.Content;
					if (item != null)
					{
						ShowContextMenuForPath(item.FolderFullPath, ListBoxItem);
						return;
					}
				}
			}
			else if (e.OriginalSource is ScrollViewer)
			{
				//clicked outside of a item
				var path = folderListBoxes[thepanelindex].mPath;
				if (path == "")
				{
					return;
				}

				ShowContextMenuForPath(path, folderListBoxes[thepanelindex]);
			}

			return;
		}



		/// <summary>
		/// Resolves the drop target. Dropping on a folder or share item targets that item inside
		/// the panel's folder; dropping on empty space targets the panel's own folder.
		/// </summary>
		void OnFolderDrop(object sender, DragEventArgs e)
		{
			if (e.Data.GetDataPresent(DataFormats.FileDrop))
			{
				int thepanelindex;
				string folderpath = "";
				ListBox thelistbox = sender as ListBox;
				thepanelindex = Convert.ToInt32(thelistbox.Tag.ToString());
				var listitem = AncestorFinder.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
				string[] filePaths;
				if (listitem == null)//Clicked in a empty area like the drives panel
				{
					var listbox = AncestorFinder.FindAncestor<FolderListBox>((DependencyObject)e.OriginalSource);
					folderpath = listbox.mPath;
				}
				else if (listitem.Content.GetType() == typeof(FolderData))
				{
					var dragItem = (FolderData)listitem.Content;
					folderpath = Path.Combine(folderListBoxes[thepanelindex].mPath, dragItem.FolderName);
				}
				else if (listitem.Content.GetType() == typeof(ShareData))
				{
					var dragItem = (ShareData)listitem.Content;
					folderpath = Path.Combine(folderListBoxes[thepanelindex].mPath, dragItem.FolderName);
				}

				filePaths = (string[])e.Data.GetData(DataFormats.FileDrop);
				StringCollection fileList = new StringCollection();
				fileList.AddRange(filePaths);

				// Ctrl chooses copy and anything else chooses move, the same rule OnGiveFeedback
				// uses for the cursor.
				string operation;
				if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
				{
					operation = Properties.Resources.Operation_Copy;
				}
				else
				{
					operation = Properties.Resources.Operation_Move;
				}

				// The files are queued on BatchWorker, the user sees a prompt with the file count,
				// the destination is recorded as recent, and only then does the batch run.
				BatchWorker.AddFiles(fileList, folderpath, operation);

				string PromptMessage = string.Format((string)Application.Current.FindResource("CopyCut_Prompt"), fileList.Count);

				ShowNeutralMessage(PromptMessage, false);

				RecentDestinationsList.AddPath(folderpath);

				BatchWorker.Run();
				return;
			}
			//Load stuff from file drag&drop
			else if (e.Data.GetDataPresent("FileGroupDescriptorW"))
			{
				int thepanelindex;
				string folderpath = "";
				ListBox thelistbox = sender as ListBox;
				thepanelindex = Convert.ToInt32(thelistbox.Tag.ToString());
				var listitem = AncestorFinder.FindAncestor<ListBoxItem>((DependencyObject)e.OriginalSource);
				if (listitem == null)//Clicked in a empty area like the drives panel
				{
					var listbox = AncestorFinder.FindAncestor<FolderListBox>((DependencyObject)e.OriginalSource);
					folderpath = listbox.mPath;
				}
				else if (listitem.Content.GetType() == typeof(FolderData))
				{
					var dragItem = (FolderData)listitem.Content;
					folderpath = Path.Combine(folderListBoxes[thepanelindex].mPath, dragItem.FolderName);
				}

				OutlookExport(e, folderpath);

			}
		}

		/// <summary>
		/// Writes each dropped virtual file into the target folder, pairing names and streams by
		/// index. Nothing is written if the folder does not exist.
		/// </summary>
		void OutlookExport(DragEventArgs e, string folderpath)
		{
			OutlookDataObject dataObject = new OutlookDataObject(e.Data);

			string[] filenames = (string[])dataObject.GetData("FileGroupDescriptorW");
			MemoryStream[] filestreams = (MemoryStream[])dataObject.GetData("FileContents");

			if (!Directory.Exists(folderpath))
			{
				return;
			}

			// The trailing separator makes the prefix test below exact. Without it, a folder such
			// as C:\Out would also accept C:\Out2\file.
			string basePath = Path.GetFullPath(folderpath);
			if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
			{
				basePath += System.IO.Path.DirectorySeparatorChar;
			}

			for (int fileind = 0; fileind < filenames.Length; fileind++)
			{
				//Get the name of the file from the < filenames > array
				string filename = filenames[fileind];
				//Get the data of the file form the < filestreams > array
				MemoryStream filedata = filestreams[fileind];

				//Copy the attachment to the folder 
				string attachmentPath = Path.GetFullPath(Path.Combine(basePath, filename));
				// A name that resolves outside the target folder is skipped. Example: with base
				// C:\Out\ and name ..\a.txt, the full path C:\a.txt does not start with C:\Out\.
				if (!attachmentPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				// File.Create overwrites a file that already has this name.
				FileStream outstream = File.Create(attachmentPath);

				filedata.WriteTo(outstream);
				outstream.Close();
			}
		}

		/// <summary>
		/// IsScrolled is true whenever the panel is scrolled away from the top; at the top, the
		/// padding is also reset to zero.
		/// </summary>
		void OnFolderScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			FolderListBox thelist = (FolderListBox)(sender);

			//If not scrolled down, then isscrolled is false obviously.
			if (e.VerticalOffset == 0)
			{
				thelist.Padding = new Thickness(0, 0, 0, 0);
				thelist.IsScrolled = false;
				return;
			}

			//If scrolled, then it is scrolled, duh.
			thelist.IsScrolled = true;
		}

		/// <summary>
		/// FilesLine is visible only while the file list is scrolled down from the top.
		/// </summary>
		void OnListScrollChanged(object sender, ScrollChangedEventArgs e)
		{
			if (e.VerticalOffset == 0)
			{
				FilesLine.Visibility = Visibility.Hidden;
				return;
			}
			else
			{
				FilesLine.Visibility = Visibility.Visible;
			}
		}

		static bool HasSubfolders(string path)
		{
			// Any stops at the first directory found, so large folders are not fully enumerated.
			var folders = Directory.EnumerateDirectories(path);
			return folders != null && folders.Any();
		}

		void AddVisitedPath(string path, bool IgnoreOnlyVisibleDrives)
		{
			FavoritePaths.AddPath(path);
		}

		/// <summary>
		/// Removes every Button entry from the last two panels' collections, which includes the
		/// buttons that AddCopyButton and AddCutButton add. It walks backward so that removals do
		/// not skip items.
		/// </summary>
		void RemoveFolderButtons()
		{
			if (folderListBoxes.Count() > 0)
			{
				//remove actionbutton holders
				for (int i = folderListBoxes[folderListBoxes.Count() - 1]._FolderCollection.Count() - 1; i >= 0; i--)
				{
					if (folderListBoxes[folderListBoxes.Count() - 1]._FolderCollection.Count() > 0)
					{
						object oitem = folderListBoxes[folderListBoxes.Count() - 1]._FolderCollection[i];
						if (oitem is Button)
						{
							folderListBoxes[folderListBoxes.Count() - 1]._FolderCollection.Remove(oitem);
						}
					}
				}
			}

			if (folderListBoxes.Count() > 1)
			{
				for (int i = folderListBoxes[folderListBoxes.Count() - 2]._FolderCollection.Count() - 1; i >= 0; i--)
				{
					if (folderListBoxes[folderListBoxes.Count() - 2]._FolderCollection.Count() > 0)
					{
						object oitem = folderListBoxes[folderListBoxes.Count() - 2]._FolderCollection[i];
						if (oitem is Button)
						{
							folderListBoxes[folderListBoxes.Count() - 2]._FolderCollection.Remove(oitem);
						}
					}
				}
			}
		}

		/// <summary>
		/// Appends a styled Copy button to the rightmost panel's item collection. Its click is
		/// wired to OnNewFolderClick.
		/// </summary>
		void AddCopyButton()
		{
			var copy = new Button();
			copy.Style = (Style)FindResource("ActionButton");
			copy.Content = "Copy";
			copy.Background = new SolidColorBrush(Colors.DeepSkyBlue);
			folderListBoxes[folderListBoxes.Count() - 1]._FolderCollection.Add(copy);
			copy.Click += OnNewFolderClick;
		}

		/// <summary>
		/// Same as AddCopyButton but labelled Cut with a darker blue. Its click is also wired to
		/// OnNewFolderClick.
		/// </summary>
		void AddCutButton()
		{
			var cut = new Button();
			cut.Style = (Style)FindResource("ActionButton");
			cut.Content = "Cut";
			cut.Background = new SolidColorBrush(Color.FromArgb(255, 0, 142, 190));
			folderListBoxes[folderListBoxes.Count() - 1]._FolderCollection.Add(cut);
			cut.Click += OnNewFolderClick;
		}
	}//end of class
}
