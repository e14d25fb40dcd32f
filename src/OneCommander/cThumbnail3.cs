/*
 * Shows a file thumbnail as the Grid's background and, for video and audio files, attaches a media
 * player. Setting tImageSource paints the image, animates the height to suit the image's aspect
 * ratio and applies the "MouseOver" style. Setting LongFileName checks the extension and builds
 * the player once per control. The PlayMediaInView setting decides whether the media loops in
 * place or waits behind a play button, and the fields BigButton, ME and CloseButton carry the
 * player state between the handlers.
 */
using OneCommander.Properties;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading.Tasks;
using System.Windows.Threading;
using Microsoft.VisualBasic;
using System.Windows.Shapes;
using Flags;
using MediaMetadata;
using Readers.AudioMetadata;

namespace OneCommander
{
    public class cThumbnail3 : Grid
    {
        /// <summary>
        /// The callback is async, so the height animation may start after the setter has returned,
        /// once the wait below completes.
        /// </summary>
        public static readonly DependencyProperty tImageSourceProperty = DependencyProperty.Register("tImageSource", typeof(ImageSource), typeof(cThumbnail3), new PropertyMetadata(async (obj, e) =>
        {
            var cT = obj as cThumbnail3;
            ImageBrush ib = new ImageBrush();
            var imgSource = cT.tImageSource;

            if (imgSource != null)
            {
                imgSource.Freeze();

                // A source exactly 96 units wide already matches the fixed width, so it is drawn
                // unscaled, top-aligned and with nearest-neighbour sampling. Any other width is
                // scaled to fill the area and cropped.
                if (imgSource.Width == 96)
                {
                    ib.AlignmentY = AlignmentY.Top;
                    ib.Stretch = Stretch.None;
                    RenderOptions.SetBitmapScalingMode(cT, BitmapScalingMode.NearestNeighbor);
                    RenderOptions.SetEdgeMode(ib, EdgeMode.Aliased);
                    cT.SnapsToDevicePixels = true;
                }
                else
                {
                    ib.Stretch = Stretch.UniformToFill;
                    RenderOptions.SetBitmapScalingMode(cT, BitmapScalingMode.LowQuality);
                    RenderOptions.SetEdgeMode(ib, EdgeMode.Aliased);
                    cT.SnapsToDevicePixels = true;
                }

                ib.ImageSource = imgSource;

                if (cT.tImageSource != null)
                {
                    var origWidth = cT.tImageSource.Width;
                    var origHeight = cT.tImageSource.Height;

                    cT.Background = ib;
                    // Width is fixed at 96 and height follows the aspect ratio. A 192 by 384 image
                    // gives 384 * 96 / 192 = 192, and a 200 by 800 image gives 384, which is
                    // clamped to 260.
                    cT.Width = 96;

                    var fTargetHeight = origHeight * 96 / origWidth;

                    if (fTargetHeight > 260) fTargetHeight = 260;

                    var fHeightExtra = 0.0;
                    // With MetaImageRow1 on, the height is at least two rows of ItemFontSize
                    // scaled by 4/3; a font size of 12 gives a floor of 2 * 12 * 4/3 = 32.
                    if (Settings.Default.MetaImageRow1)
                    {
                        fHeightExtra = 2 * Settings.Default.ItemFontSize * (4.0 / 3.0);
                    }

                    if (fTargetHeight < fHeightExtra)
                        fTargetHeight = fHeightExtra;

                    var fStartHeight = 15.0;
                    var daHeight = new DoubleAnimation(fStartHeight, fTargetHeight, TimeSpan.FromMilliseconds(100));

                    // Checks PlaybackFlags.GLOBALCANCEL every 200 ms and starts the 15-to-target
                    // animation only once the flag is false. Because the wait is awaited, the UI
                    // thread is not blocked.
                    while (PlaybackFlags.GLOBALCANCEL)
                    {
                        await Task.Delay(200);
                    }

                    cT.BeginAnimation(HeightProperty, daHeight);
                }

                cT.AddMouseOverTrigger();
            }
        }));

        public string FileName = "";

        /// <summary>
        /// The extension is lowercased and its dot is removed, so "clip.MP4" becomes "mp4". An
        /// extension of two characters or fewer, counting the dot, is ignored.
        /// </summary>
        public static readonly DependencyProperty LongFileNameProperty = DependencyProperty.Register("LongFileName", typeof(string), typeof(cThumbnail3), new PropertyMetadata((obj, e) =>
        {
            var cT = obj as cThumbnail3;
            if (cT.LongFileName == null) return;

            var sExt = Alphaleonis.Win32.Filesystem.Path.GetExtension(cT.LongFileName).ToLowerInvariant();
            if (sExt == null) return;
            if (sExt.Length <= 2) return;

            sExt = sExt.Substring(1);

            if (VideoMetadataReader.IsVideoExtension(sExt) || AudioMetadataReader.IsSupportedAudio(sExt) || sExt == "mp4" || sExt == "webm")
            {
                cT.MediaPlayerCreate();
            }
        }));

        public string LongFileName
        {
            get { return (string)GetValue(LongFileNameProperty); }
            set { SetValue(LongFileNameProperty, value); }
        }

        #region Playable Media

        Grid BigButton;
        public Button PlayButton;
        Button CloseButton;
        MediaElement ME;

        public cThumbnail3()
        {
        }

        public ImageSource tImageSource
        {
            get { return (ImageSource)GetValue(tImageSourceProperty); }
            set { SetValue(tImageSourceProperty, value); }
        }

        public void AddMouseOverTrigger()
        {
            Style = FindResource("MouseOver") as Style;
        }

        /// <summary>
        /// BigButton also works as a once-only guard: the first call creates and adds it, and every
        /// later call returns at once.
        /// </summary>
        public void MediaPlayerCreate()
        {
            if (BigButton == null)
            {
                BigButton = new Grid();
            }
            else
                return;

            Children.Add(BigButton);

            if (Settings.Default.PlayMediaInView)
            {
                LoadAsGif();
            }
            else
            {
                PlayButtonCreate();
            }
        }

        public void PlayButtonCreate()
        {
            // A half-transparent 16 by 16 button in the bottom-right corner of BigButton starts
            // PlayMovie when clicked.
            PlayButton = new Button();
            PlayButton.Style = FindResource("MediaPlayerButton") as Style;
            PlayButton.Width = 16;
            PlayButton.Height = 16;
            PlayButton.Opacity = 0.5;
            PlayButton.HorizontalAlignment = HorizontalAlignment.Right;
            PlayButton.VerticalAlignment = VerticalAlignment.Bottom;
            PlayButton.Click += PlayButton_Click;
            BigButton.Children.Add(PlayButton);
        }

        void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            PlayMovie();
        }

        void PlayMovie()
        {
            try
            {
                // With Manual loaded behaviour, nothing plays until ME.Play below, and Close on
                // unload releases the media. Exceptions from building the Uri or starting playback
                // are swallowed.
                ME = new MediaElement();
                ME.LoadedBehavior = MediaState.Manual;
                ME.UnloadedBehavior = MediaState.Close;
                Uri moviePath = new Uri("" + LongFileName);
                ME.Source = moviePath;
                BigButton.Children.Add(ME);
                AddInvisibleOverlayButton();
                ME.Play();
            }
            catch
            { }
        }

        /// <summary>
        /// The zero-size button takes mouse capture, so the next click anywhere goes to it. That
        /// click releases capture, and losing capture for any reason closes the movie. The null
        /// check keeps one capture button per playback.
        /// </summary>
        void AddInvisibleOverlayButton()
        {
            if (CloseButton == null)
            {
                CloseButton = new Button();
                CloseButton.Width = 0;
                CloseButton.Height = 0;
                BigButton.Children.Add(CloseButton);

                CloseButton.Click += CloseButton_Click;
                CloseButton.LostMouseCapture += CloseButton_LostMouseCapture;

                CloseButton.CaptureMouse();
            }
        }

        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            CloseButton.ReleaseMouseCapture();
        }

        void CloseButton_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CloseMovie();
        }

        void CloseMovie()
        {
            // The handlers are removed and CloseButton is set to null so that the next PlayMovie
            // creates a fresh button.
            CloseButton.Click -= CloseButton_Click;
            CloseButton.LostMouseCapture -= CloseButton_LostMouseCapture;

            BigButton.Children.Remove(CloseButton);
            CloseButton = null;

            StopMovie();
        }

        void StopMovie()
        {
            // A null ME means nothing is playing. Otherwise playback is stopped, the element is
            // detached from BigButton and its source is cleared.
            if (ME != null)
            {
                ME.Stop();
                ME.Close();
                BigButton.Children.Remove(ME);
                ME.Source = null;
                ME = null;
            }
        }

        /// <summary>
        /// The handler unsubscribes itself, so it runs once for each LoadAsGif call.
        /// </summary>
        void cThumbnail3_Unloaded(object sender, RoutedEventArgs e)
        {
            Unloaded -= cThumbnail3_Unloaded;
            StopMedia();
        }

        public void LoadAsGif()
        {
            // In inline mode the element replaces every child, including BigButton. It starts
            // through MediaElement's default Play loaded behaviour, and whether it is muted
            // follows PlayMediaInViewAudio. Its Manual unloaded behaviour leaves cleanup to the
            // Unloaded handler.
            Unloaded += cThumbnail3_Unloaded;
            try
            {
                ME = new MediaElement();
                ME.UnloadedBehavior = MediaState.Manual;
                Uri moviePath = new Uri("" + LongFileName);
                ME.Source = moviePath;

                ME.IsMuted = !Settings.Default.PlayMediaInViewAudio;
                ME.MediaEnded += MediaEnded;

                this.Children.Clear();
                this.Children.Add(ME);
                Running = true;
            }
            catch
            { }
        }

        /// <summary>
        /// While Running is true, the clip loops by seeking to one second in and playing again.
        /// </summary>
        void MediaEnded(object sender, RoutedEventArgs e)
        {
            if (Running)
            {
                ME.Position = new TimeSpan(0, 0, 1);
                ME.Play();
            }
            else
            {
                StopMedia();
            }
        }

        bool Running
        {
            get; set;
        }

        /// <summary>
        /// Clearing Running stops the looping. A second call does nothing more once ME is null.
        /// </summary>
        void StopMedia()
        {
            Running = false;
            if (ME != null)
            {
                this.Children.Clear();
                ME.MediaEnded -= MediaEnded;
                ME.Stop();
                ME.Close();
                ME.Source = null;
                ME = null;
            }
        }

        #endregion Playable Media
    }
}
