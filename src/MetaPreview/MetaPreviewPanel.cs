/*
 * Shows one metadata view for the current file type. Setting the filetype dependency property runs
 * an async change callback, which checks user settings, waits while PlaybackFlags.Busy is set, and
 * then asks an Add*Row helper for the view of the first enabled category the extension belongs to.
 * Each helper only appends a new child to the grid and never clears existing children, so every
 * accepted change adds another view.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DocumentMetadataReaders;
using DocumentMetadataViews;
using Flags;
using MediaMetadata;
using MetadataReaders;
using Mp3MetadataViews;
using Readers.AudioMetadata;
using VideoMetadataViews;
using Views.AudioMetadata;
using Views.ImageMetadata;
using Views.OtherMetadata;
using Properties = OneCommander.Properties;

namespace MetaPreview
{
  internal class MetaPreviewPanel : Grid
  {
    /// <summary>
    /// The async callback polls PlaybackFlags.Busy every 200 ms and adds the view only after the
    /// flag clears. Nothing is added when the Premium or ShowThumbnails setting is off, or when
    /// filetype is null.
    /// </summary>
    public static readonly DependencyProperty FiletypeProperty = DependencyProperty.Register("filetype", typeof (string), typeof (MetaPreviewPanel), new PropertyMetadata(async (d, e) =>
    {
      if (!Properties.Settings.Default.Premium || !Properties.Settings.Default.ShowThumbnails)
        return;

      MetaPreviewPanel panel = d as MetaPreviewPanel;
      if (panel.filetype == null)
        return;

      while (PlaybackFlags.Busy)
        await Task.Delay(200);

      // The checks run in this order and stop at the first match, so an extension accepted by
      // several readers gets only the earliest enabled view. An mp3 with MetaMP3Row1 off can still
      // reach the later video, document and audio checks.
      if (Properties.Settings.Default.MetaImageRow1 && ImageMetadataReader.IsImageExtension(panel.filetype))
        panel.AddImageRow();
      else if (Properties.Settings.Default.MetaMP3Row1 && panel.filetype == "mp3")
        panel.AddMp3Row();
      else if (Properties.Settings.Default.MetaVideoRow1 && VideoMetadataReader.IsVideoExtension(panel.filetype))
        panel.AddVideoRow();
      else if (Properties.Settings.Default.MetaDocumentRow1 && DocumentMetadataReader.IsSupportedFormat(panel.filetype))
        panel.AddDocumentRow();
      else if (Properties.Settings.Default.MetaAudioRow1 && AudioMetadataReader.IsSupportedAudio(panel.filetype))
        panel.AddAudioRow();
      else if (Properties.Settings.Default.MetaExe && panel.filetype == "exe")
        panel.AddOtherRow();
      else if (Properties.Settings.Default.MetaLink && panel.filetype == "lnk")
        panel.AddOtherRow();
    }));

    public MetaPreviewPanel()
    {
      // A fixed left offset of 101 units; ClipToBounds keeps oversized child views from drawing
      // outside the grid.
      this.Margin = new Thickness(101.0, 0.0, 0.0, 0.0);
      this.ClipToBounds = true;
    }

    /// <summary>
    /// The string comparisons on this value are exact and case-sensitive: "mp3" matches but "MP3"
    /// does not.
    /// </summary>
    public string filetype
    {
      get => (string) this.GetValue(MetaPreviewPanel.FiletypeProperty);
      set => this.SetValue(MetaPreviewPanel.FiletypeProperty, value);
    }

    public void AddImageRow() => this.Children.Add(new ImageMetadataPanel());

    public void AddAudioRow() => this.Children.Add(new AudioMetadataPanel());

    public void AddMp3Row() => this.Children.Add(new Mp3MetadataView());

    public void AddVideoRow() => this.Children.Add(new VideoMetadataView());

    public void AddDocumentRow() => this.Children.Add(new DocumentMetadataView());

    public void AddOtherRow() => this.Children.Add(new OtherMetadataPanel());
  }
}
