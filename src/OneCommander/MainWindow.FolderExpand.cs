/*
 * Widens the folder column under the pointer and narrows the drives column and the other folder
 * columns. After a configurable delay, it sets all their widths from one shared storyboard. A
 * CancellationTokenSource field is replaced on each hover so that only the latest hover's delay
 * can finish. The isResized flag records that an expansion is in effect: the next hover then skips
 * the delay, and a hover on the last column leads to the AnimateResize call. The same
 * cancel-and-restart delay is used to debounce a status message. Other members size the window to
 * the primary screen and filter a list view by a search box's text.
 */
using Cryptography.Utilities;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace OneCommander
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Each drag step waits 100 ms and then remeasures the overlay; the steps are not merged,
        /// so every step schedules its own remeasure.
        /// </summary>
        private async void SplitterDragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            await Task.Delay(100);
            if (dragOverlay != null)
            {
                dragOverlay.InvalidateMeasure();
            }
        }

        private async void FolderListBox_MouseEnter(object sender, MouseEventArgs e)
        {
            if (OneCommander.Properties.Settings.Default.FolderExpandAnimationEnabled == false)
            {
                return;
            }

            // The expanded width is capped at 260, and the excess becomes OverflowWidth, which is
            // subtracted from the row width below; a setting of 300 gives 260 and 40.
            int ExpandedPanelWidth = OneCommander.Properties.Settings.Default.FolderPanelWidth;
            int OverflowWidth = 0;

            if (ExpandedPanelWidth > 260)
            {
                ExpandedPanelWidth = 260;
                OverflowWidth = OneCommander.Properties.Settings.Default.FolderPanelWidth - ExpandedPanelWidth;
            }

            if (isResizing == true)
            {
                return;
            }

            if (IsExpanded() == true)
            {
                return;
            }

            ListBox ExpandedListBox = sender as ListBox;
            // The column index is parsed from the list box's Tag, so the Tag must hold an integer
            // string; this runs outside the try block.
            int ExpandedIndex = Convert.ToInt32(ExpandedListBox.Tag.ToString());

            /*Last column stays expanded*/
            if (ExpandedIndex == folderListBoxes.Count - 1)
            {
                /*Clear the stalled storyboard*/
                sbpanel.Children.Clear();
                // Hovering the last column drops any queued animations and, only while an
                // expansion is in effect, calls AnimateResize with false and -1.
                if (isResized == true)
                {
                    AnimateResize(false, -1);
                }
                return;
            }

            int FolderCount = folderListBoxes.Count();
            Control[] FolderControls = new Control[FolderCount];
            for (int i = 0; i < FolderCount; i++)
            {
                FolderControls[i] = folderListBoxes[i];
            }
            double MinFolderWidth = 160d;

            if (FolderCount == 1)
            {
                /*If there is only one panel, return because we don't want an infinite resize loop*/
                return;
            }

            Size lineSize = DrivesFoldersLine.RenderSize;

            // Example: a 1200-wide row with 4 columns gives 940 available and a step of
            // (940-160)/3 = 260, so expansion goes on; at 1300 the step is about 293, above 260,
            // and the method returns.
            double AvailableWidth = lineSize.Width - ExpandedPanelWidth - OverflowWidth;
            double StepWidth = (AvailableWidth - MinFolderWidth) / (FolderCount - 1);

            if (StepWidth > ExpandedPanelWidth)
            {
                return;
            }

            double TargetWidth = ExpandedPanelWidth;
            double OtherFolderWidth = 1d;

            // Cancelling the previous source makes an earlier hover's pending delay throw
            // TaskCanceledException, which is caught below, so only the newest hover reaches the
            // animation.
            if (ResizeCancellation != null)
            {
                ResizeCancellation.Cancel();
            }
            ResizeCancellation = new CancellationTokenSource();

            try
            {
                int AnimationDelay = OneCommander.Properties.Settings.Default.FolderExpandAnimationDelay;
                // Once columns are expanded, moving to another column animates at once instead of
                // waiting again.
                if (isResized == true)
                {
                    AnimationDelay = 0;
                }

                await Task.Delay(AnimationDelay, ResizeCancellation.Token);

                if (ResizeCancellation.IsCancellationRequested == false)
                {
                    sbpanel.Children.Clear();
                    PowerEase ease = new PowerEase() { EasingMode = EasingMode.EaseInOut };
                    double drivesWidth = 300d;

                    // If StepWidth equals TargetWidth, drivesWidth stays 300. With two columns,
                    // the drives column gets the remainder, floored at 8; for example, 200
                    // available and a target of 260 give a drives width of 8 and a target of 192.
                    if (StepWidth < TargetWidth)
                    {
                        if (FolderCount == 2)
                        {
                            drivesWidth = AvailableWidth - TargetWidth;
                            if (drivesWidth < 8)
                            {
                                drivesWidth = 8;
                                TargetWidth = AvailableWidth - drivesWidth;
                            }
                        }
                        else
                        {
                            // Example: 400 available across 5 columns gives others
                            // (400-260-160)/3, about -6.7. That is below 8, so drives becomes 8
                            // and the target is 400-8-24 = 368, capped to 260. The others are then
                            // recomputed as (400-260-8)/3 = 44.
                            drivesWidth = MinFolderWidth;
                            OtherFolderWidth = (AvailableWidth - TargetWidth - drivesWidth) / (FolderCount - 2);
                            if (OtherFolderWidth < 8)
                            {
                                drivesWidth = 8;
                                TargetWidth = AvailableWidth - drivesWidth - (8 * (FolderCount - 2));
                                if (TargetWidth > 260d)
                                {
                                    TargetWidth = 260d;
                                }
                                if (TargetWidth > ExpandedPanelWidth)
                                {
                                    TargetWidth = ExpandedPanelWidth;
                                }
                                OtherFolderWidth = (AvailableWidth - TargetWidth - drivesWidth) / (FolderCount - 2);
                            }
                        }
                    }

                    if (FolderCount > 0)
                    {
                        TimeSpan timeSpan = TimeSpan.FromMilliseconds(OneCommander.Properties.Settings.Default.FolderExpandAnimationLength);
                        DoubleAnimation[] animations = new DoubleAnimation[FolderCount];
                        // Animations cover indices 0 through FolderCount-2, and each runs from the
                        // column's current rendered width to its target.
                        for (int i = 0; i < FolderCount - 1; ++i)
                        {
                            animations[i] = new DoubleAnimation();
                            /*Only the one under the pointer gets the target width*/
                            if (i == ExpandedIndex)
                            {
                                animations[i].To = TargetWidth;
                            }
                            else
                            {
                                animations[i].To = OtherFolderWidth;
                            }

                            // This stops without starting anything if the collection has shrunk
                            // while the delay was pending.
                            if (i >= folderListBoxes.Count())
                            {
                                return;
                            }
                            animations[i].From = folderListBoxes[i].RenderSize.Width;
                            animations[i].Duration = timeSpan;
                            animations[i].EasingFunction = ease;
                            Storyboard.SetTarget(animations[i], FolderControls[i]);
                            Storyboard.SetTargetProperty(animations[i], new PropertyPath(FrameworkElement.WidthProperty));
                            sbpanel.Children.Add(animations[i]);
                        }

                        DoubleAnimation drivesAnimation = new DoubleAnimation();
                        drivesAnimation.Duration = timeSpan;
                        drivesAnimation.From = Drives.RenderSize.Width;
                        drivesAnimation.To = drivesWidth;
                        drivesAnimation.EasingFunction = ease;
                        Storyboard.SetTarget(drivesAnimation, Drives);
                        Storyboard.SetTargetProperty(drivesAnimation, new PropertyPath(FrameworkElement.WidthProperty));
                        sbpanel.Children.Add(drivesAnimation);
                        // HoldEnd keeps the final widths in place after the storyboard finishes.
                        sbpanel.FillBehavior = FillBehavior.HoldEnd;

                        // The storyboard starts only if the pointer is still over the column, but
                        // isResized is set either way.
                        if (folderListBoxes[ExpandedIndex].IsMouseOver == true)
                        {
                            sbpanel.Begin();
                        }
                        isResized = true;
                    }
                }
            }
            catch (TaskCanceledException) { }
            catch { }
        }

        /// <summary>
        /// Calling this only subscribes a handler, so nothing moves until ContentRendered fires,
        /// and each call adds one more handler.
        /// </summary>
        public void FitWindowToPrimaryScreen()
        {
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
            double screenX1 = System.Windows.Forms.Screen.PrimaryScreen.Bounds.X;
            double screenY1 = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Y;
            
            // The size is applied only after the first render, so the window is not sized before
            // it has content. The size is read in device-independent units, as the window's
            // Width and Height are; the primary screen's corner is 0,0 in either unit.
            thiswindow.ContentRendered += delegate
            {
                thiswindow.Width = screenWidth;
                thiswindow.Height = screenHeight;
                thiswindow.Left = screenX1;
                thiswindow.Top = screenY1;
            };
        }

        /// <summary>
        /// Each call cancels the previous wait, so the message appears only once 700 ms pass with
        /// no further call.
        /// </summary>
        private async void StartSearchingTimerAsync()
        {
            if (previewCancellation != null)
            {
                previewCancellation.Cancel();
            }

            previewCancellation = new CancellationTokenSource();
            
            try
            {
                await Task.Delay(700, previewCancellation.Token);
                if (previewCancellation.IsCancellationRequested == false) { ShowNeutralMessage(CryptoHelper.LookupString(40844), false); }
            }
            catch (TaskCanceledException) { }
        }

        private void ApplySearchFilter(object listBoxObject, object sender)
        {
            ListBox listBox = listBoxObject as ListBox;
            var searchBox = sender as TextBox;

            string mystring = searchBox.Text;

            // The filter is set on the default view, which is shared by every control bound to
            // that same ItemsSource.
            ICollectionView view = CollectionViewSource.GetDefaultView(listBox.ItemsSource);

            // A leading asterisk followed by text filters by type prefix, ignoring case: "*tx"
            // keeps items whose FileType starts with "tx", and also any item whose FileType has at
            // most one character.
            if (mystring.Length > 1 && mystring.StartsWith("*"))
            {
                view.Filter = (object o) => { FileData file = o as FileData; return mystring.Length <= 1 || file.FileType.Length <= 1 || file.FileType.StartsWith(mystring.Substring(1), StringComparison.InvariantCultureIgnoreCase); };
            }
            else
            {
                // Otherwise a single character must match the start of the name, and longer text
                // may match anywhere in the lowercased name. Empty text keeps every item, and a
                // lone asterisk keeps names that start with an asterisk.
                view.Filter = (object o) => { FileData file = o as FileData; if (mystring.Length == 1) { return file.FileName.StartsWith(mystring, StringComparison.InvariantCultureIgnoreCase); } return file.FileName.ToLower().Contains(mystring.ToLower()); };
            }
        }
    }
}
