/*
 * Shows a preview of the file bound to File: gif, m4v, wmv and mp3 go to a media element, other
 * files are first tried as a bitmap on a background task, and if that fails the Windows shell
 * preview handler is hosted, with a plain-text read when no handler exists. Each new path is
 * pushed onto a stack; the background task pops the newest, discards the rest, and only publishes
 * results while no newer path is pending. The image sits in a scroll viewer that pans by dragging
 * and zooms by the wheel through a slider driving a scale transform, and extent changes re-align
 * the offsets.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using Image = System.Windows.Controls.Image;
using Jam.Shell;

namespace OneCommander
{
    public partial class PreviewControl : UserControl
    {
        public PreviewControl()
        {
            InitializeComponent();

            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            scrollViewer.MouseLeftButtonUp += ScrollViewer_MouseLeftButtonUp;
            scrollViewer.PreviewMouseLeftButtonUp += ScrollViewer_MouseLeftButtonUp;
            scrollViewer.PreviewMouseWheel += ScrollViewer_PreviewMouseWheel;
            scrollViewer.PreviewMouseLeftButtonDown += ScrollViewer_PreviewMouseLeftButtonDown;
            scrollViewer.MouseMove += ScrollViewer_MouseMove;

            slider.ValueChanged += Slider_ValueChanged;

            // One shell preview host is created here and reused for every file; its LoadPreview
            // event decides between showing the handler and falling back to text.
            shellPreview = new ShellFilePreview();
            shellPreview.LoadPreview += ShellPreview_LoadPreview;
            FormsHost.Child = shellPreview;

            InitMedElement();
        }

        /// <summary>
        /// middleOfViewport is the grid point at the viewport centre, recorded on each zoom;
        /// mousePosition is the grid point under the pointer at wheel time and is consumed once by
        /// ScrollChanged; prev is non-null only while a drag is in progress.
        /// </summary>
        private Point? middleOfViewport, mousePosition, prev;

        private static readonly object syncRoot = new object();

        /// <summary>
        /// Holds requested paths; only the most recent one is decoded, and a count of zero inside
        /// the callbacks means no newer request has arrived since.
        /// </summary>
        private ConcurrentStack<string> pileOfWork = new ConcurrentStack<string>();

        private void ScrollViewer_MouseMove(object sender, MouseEventArgs e)
        {
            // Offsets move opposite to the pointer delta, so the content follows the pointer:
            // moving 10 pixels right lowers the horizontal offset by 10.
            if(prev.HasValue)
            {
                Point cur = e.GetPosition(scrollViewer);
                double dX = cur.X - prev.Value.X;
                double dY = cur.Y - prev.Value.Y;

                prev = cur;
                scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - dX);
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - dY);
            }
        }

        private void ScrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point cur = e.GetPosition(scrollViewer);
            // A drag starts only when the press lands inside the viewport, so presses on the
            // scroll bars, which lie outside ViewportWidth and ViewportHeight, are left to the
            // bars.
            if (cur.X <= scrollViewer.ViewportWidth && cur.Y < scrollViewer.ViewportHeight)
            {
                scrollViewer.Cursor = System.Windows.Input.Cursors.SizeAll;
                prev = cur;
                // Capturing keeps MouseMove and button-up arriving even when the pointer leaves
                // the viewer mid-drag.
                Mouse.Capture(scrollViewer);
            }
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The pointer position is stored before zooming so ScrollChanged can keep that point
            // still; each wheel event moves the slider by exactly 1 whatever the Delta size, for
            // example Delta 120 takes the scale from 1 to 2, and the slider clamps to its own
            // range.
            mousePosition = Mouse.GetPosition(grid);
            if (e.Delta > 0)
            {
                slider.Value += 1;
            }

            if (e.Delta < 0)
            {
                slider.Value -= 1;
            }

            // Marking the event handled stops the ScrollViewer from also scrolling the content
            // with the wheel.
            e.Handled = true;
        }

        private void ScrollViewer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            scrollViewer.Cursor = Cursors.Arrow;
            scrollViewer.ReleaseMouseCapture();
            prev = null;
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            zoomTransform.ScaleX = e.NewValue;
            zoomTransform.ScaleY = e.NewValue;

            // Save the point at the center of the scrollViewer.
            Point center = new Point(
                scrollViewer.ViewportWidth / 2,
                scrollViewer.ViewportHeight / 2);
            // Stored in grid coordinates so ScrollChanged can keep this point centred when no
            // wheel position was captured.
            middleOfViewport = scrollViewer.TranslatePoint(center, grid);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only extent changes, which zooming causes, are handled; ordinary scrolling leaves
            // the extent unchanged and is ignored.
            if (e.ExtentHeightChange != 0 || e.ExtentWidthChange != 0)
            {
                Point? targetBefore = null;
                Point? targetNow = null;

                if (!mousePosition.HasValue)
                {
                    if (middleOfViewport.HasValue)
                    {
                        Point pt_center = new Point(
                            scrollViewer.ViewportWidth / 2,
                            scrollViewer.ViewportHeight / 2);
                        Point currentCenterPoint = scrollViewer.TranslatePoint(pt_center, grid);

                        // Try to keep the point that's at the center of the scrollViewer visible.
                        targetBefore = middleOfViewport.Value;
                        targetNow = currentCenterPoint;
                    }
                }
                else
                {
                    // Try to keep the point under the mouse pointer stationary.
                    targetBefore = mousePosition.Value;
                    targetNow = Mouse.GetPosition(grid);
                    // Cleared after one use so later extent changes fall back to keeping the
                    // viewport centre.
                    mousePosition = null;
                }

                if (!targetBefore.HasValue) return;

                // Converts a drift in grid units into extent pixels: an extent of 800 over a grid
                // 400 wide gives 2, so a 5-unit drift shifts the offset by 10. An unset grid Width
                // is NaN, which makes the offsets NaN and the check below skips scrolling.
                double multiplicatorX = e.ExtentWidth / grid.Width;
                double multiplicatorY = e.ExtentHeight / grid.Height;

                double newOffsetX = scrollViewer.HorizontalOffset - ((targetNow.Value.X - targetBefore.Value.X) * multiplicatorX);
                double newOffsetY = scrollViewer.VerticalOffset - ((targetNow.Value.Y - targetBefore.Value.Y) * multiplicatorY);

                if (double.IsNaN(newOffsetX) || double.IsNaN(newOffsetY))
                {
                    return;
                }

                scrollViewer.ScrollToHorizontalOffset(newOffsetX);
                scrollViewer.ScrollToVerticalOffset(newOffsetY);
            }
        }

        public FileData File
        {
            get { return (FileData)GetValue(fileProperty); }
            set { SetValue(fileProperty, value); }
        }

        /// <summary>
        /// Registered under the name "file"; the change callback runs on every new value, including
        /// null.
        /// </summary>
        public static readonly DependencyProperty fileProperty =
        DependencyProperty.Register("file", typeof(FileData), typeof(PreviewControl),
        new PropertyMetadata(new PropertyChangedCallback(onSelectedFileChanged)));


        public static readonly DependencyProperty FirstFileInCollectionProperty =
            DependencyProperty.Register("FirstFileInCollection", typeof(ImageSource),
            typeof(PreviewControl), new UIPropertyMetadata(null));

        private static void onSelectedFileChanged(DependencyObject obj,
            DependencyPropertyChangedEventArgs args)
        {
            PreviewControl item = obj as PreviewControl;
            // Resetting the last-loaded path on null means selecting the same file again reloads
            // it instead of being skipped.
            if (item.File == null)
            {
                item.PreviewImageLastLoaded = "";
                return;
            }

            item.SetPreviewImage();
        }

        public ImageSource FirstFileInCollection
        {
            get { return (ImageSource)GetValue(FirstFileInCollectionProperty); }
            set { SetValue(FirstFileInCollectionProperty, value); }
        }

        public string PreviewImageLastLoaded = "";

        /// <summary>
        /// Setting File to null also triggers the change callback; closing the player stops any
        /// playing media.
        /// </summary>
        public void Clear()
        {
            File = null;
            FirstFileInCollection = null;
            PreviewImageLastLoaded = "";
            TextPreview.Text = "";
            TextPreview.Visibility = Visibility.Collapsed;
            VideoPlayer.Close();
        }

        private void SetPreviewImage()
        {
            PreviewImageControls.Visibility = Visibility.Visible;
            FormsHost.Visibility = Visibility.Collapsed;
            TextPreview.Text = "";
            TextPreview.Visibility = Visibility.Collapsed;

            FileData item = File;

            // Zoom is reset before the same-path check, so reselecting the current file only
            // resets the zoom.
            slider.Value = 1;
            if (this.PreviewImageLastLoaded == item.FullPath)
            {
                return;
            }

            PreviewImageLastLoaded = item.FullPath;

            // The path is pushed before the type check, so a media path also sits on the stack
            // until the next image task pops and clears it.
            pileOfWork.Push(item.FullPath);

            txtFilePath.Text = item.FileName + "." + item.FileType;

            const string animImage = "gif";
            const string videoM4v = "m4v";
            const string videoWmv = "wmv";
            const string videoMp3 = "mp3";

            // FileType is compared as an exact, case-sensitive string, so "GIF" takes the image
            // route.
            if (item.FileType == animImage || item.FileType == videoM4v || item.FileType == videoWmv || item.FileType == videoMp3)
            {
                PlayMedia(item.FullPath);
                VideoPlayer.Visibility = Visibility.Visible;
                FirstFileInCollection = null;
                PreviewLoadingText.Visibility = Visibility.Collapsed;
                return;
            }

            VideoPlayer.Visibility = Visibility.Collapsed;
            VideoPlayer.Close();
            FactoryPreviewMagick.factory.StartNew(() =>
            {
                string imgcur;
                // The newest path is taken and older ones dropped; if another task already emptied
                // the stack, this one does nothing. The decoded path may be newer than item, which
                // the closure still uses for the thumbnail and shell fallback.
                var lastImg = pileOfWork.TryPop(out imgcur);
                pileOfWork.Clear();
                if (!lastImg)
                {
                    return;
                }

                bool iExist = false;

                try
                {
                    // The system thumbnail is shown first at Background priority while the full
                    // image decodes on the worker thread, and only when no newer path is pending.
                    Dispatcher.BeginInvoke(new Action(delegate
                    {
                        // shows spinner while thumbnail is loaded
                        PreviewLoadingText.Visibility = Visibility.Visible;

                        // gets thumbnail from system, on low priority
                        if (pileOfWork.Count == 0)
                        {
                            FirstFileInCollection = item.GetThumbnail();
                        }

                        // Evaluate if thumbnail is to be shown.
                        if (FirstFileInCollection != null)
                        {
                            // This callback is queued before the catch callback at the same
                            // priority, so it has run by the time that callback reads iExist.
                            iExist = true;
                        }
                    }), DispatcherPriority.Background);

                    // Load actual image
                    var imgt = new BitmapImage();
                    using (var stream = Alphaleonis.Win32.Filesystem.File.OpenRead(imgcur))
                    {
                        imgt.BeginInit();
                        // OnLoad reads the whole stream during EndInit, so the bitmap stays valid
                        // after the stream is disposed.
                        imgt.CacheOption = BitmapCacheOption.OnLoad;
                        imgt.StreamSource = stream;
                        imgt.EndInit();
                    }

                    // stores and freezes the new image
                    ImageSource newImageSource = imgt;
                    if (newImageSource.CanFreeze)
                    {
                        // Freezing lets a bitmap created on the worker thread be used by the UI
                        // thread.
                        newImageSource.Freeze();
                    }
                    // A newer pending path means this result is stale and is not shown.
                    if (pileOfWork.Count == 0)
                    {

                        Dispatcher.BeginInvoke(new Action(delegate
                        {
                            // after image is loaded, it takes the thumbnail place.
                            PreviewLoadingText.Visibility = Visibility.Collapsed;
                            FirstFileInCollection = newImageSource;

                        }), DispatcherPriority.Background);
                    }
                }
                catch (Exception)
                {
                    // thumbnail is supplied in case image is not loaded
                    Dispatcher.BeginInvoke(new Action(delegate
                    {
                        // Any failure opening or decoding the file hands over to the shell
                        // previewer, keeping the thumbnail if one was shown.
                        PreviewLoadingText.Visibility = Visibility.Collapsed;
                        if (!iExist)
                        {
                            FirstFileInCollection = null;
                        }
                        ShowShellPreview(item.FullPath);
                    }), DispatcherPriority.Background);
                }
            }).ContinueWith(a => { });
        }

        ShellFilePreview shellPreview;

        private void ShowShellPreview(string imgcur)
        {
            PreviewImageControls.Visibility = Visibility.Collapsed;
            PreviewLoadingText.Visibility = Visibility.Visible;

            try
            {
                // When the host already holds this path it is simply shown again; otherwise
                // assigning Path starts a load that completes through LoadPreview.
                if (shellPreview.Path == imgcur)
                {
                    FormsHost.Visibility = Visibility.Visible;
                    PreviewLoadingText.Visibility = Visibility.Collapsed;
                }
                else
                {
                    shellPreview.Path = imgcur;
                }
            }
            catch
            {
                PreviewLoadingText.Visibility = Visibility.Collapsed;
            }
        }

        private void ShellPreview_LoadPreview(object sender, LoadPreviewEventArgs e)
        {
            FormsHost.Visibility = Visibility.Visible;
            PreviewLoadingText.Visibility = Visibility.Collapsed;

            // A null handler GUID means no shell previewer exists for the type, so text is shown
            // and Path is reset so a later request for the same file loads again.
            if (e.PreviewHandlerGuid == null)
            {
                ShowTextPreview();
                shellPreview.Path = "";
            }
        }

        private async void ShowTextPreview()
        {
            FormsHost.Visibility = Visibility.Collapsed;
            TextPreview.Visibility = Visibility.Visible;

            if (File == null)
            {
                return;
            }
            // Files whose FileSize exceeds 100 get the message instead of being read.
            if (File.FileSize > 100)
            {
                TextPreview.Text = "File too big.";
                return;
            }
            TextPreview.Text = "Reading file...";

            try
            {
                using (var reader = new System.IO.StreamReader(File.FullPath))
                {
                    var buffer = new char[10000];
                    // At most 10000 characters are read; a full buffer gets the truncation note,
                    // so a file of exactly 10000 characters gets it too.
                    var read = await reader.ReadBlockAsync(buffer, 0, buffer.Length);
                    string text = new string(buffer.Take(read).ToArray());
                    if (text.Length == 10000)
                    {
                        text = text + Environment.NewLine + Environment.NewLine + "<<<Truncated... remove size limit to open whole file in Text Editor tab...>>>";
                    }
                    TextPreview.Text = text;
                }
            }
            catch
            {
                TextPreview.Text = "Error reading the file...";
            }
        }

        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            // A newly loaded image fits inside the view without cropping.
            PreviewImage.Stretch = Stretch.Uniform;
        }

        private void Fittowindow_Click(object sender, RoutedEventArgs e)
        {
            // Fills the view while keeping proportions, cropping what overflows.
            PreviewImage.Stretch = Stretch.UniformToFill;

        }

        private void Fitallowvertical(object sender, RoutedEventArgs e)
        {

        }

        private void Fitallmargins(object sender, RoutedEventArgs e)
        {
            // Zoom returns to 1 and the image shows at its natural size.
            zoomTransform.ScaleX = 1;
            zoomTransform.ScaleY = 1;
            PreviewImage.Stretch = Stretch.None;
        }

        private void InitMedElement()
        {
            try
            {
                // Manual means playback starts only through explicit Play calls; Close releases
                // the media when the element unloads. Errors setting these are swallowed.
                VideoPlayer.LoadedBehavior = System.Windows.Controls.MediaState.Manual;
                VideoPlayer.UnloadedBehavior = System.Windows.Controls.MediaState.Close;
            }
            catch
            {
            }
        }

        private void PlayMedia(string file)
        {
            // The URI is built by prefixing the raw path with the file scheme.
            VideoPlayer.Source = new Uri(@"file:///" + file);
            VideoPlayer.Play();
        }

        private void ME_MediaOpened(object sender, RoutedEventArgs e)
        {
            VideoPlayer.Play();
        }

        private void ME_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Gifs loop by seeking to one second and playing again; other media stops at the end.
            if (File.FileType == "gif")
            {
                VideoPlayer.Position = TimeSpan.Parse("00:00:01");
                VideoPlayer.Play();
            }
        }
    }
}
