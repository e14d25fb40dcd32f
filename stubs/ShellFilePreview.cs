// Stand-in for Jam.Shell.ShellFilePreview and Jam.Shell.LoadPreviewEventArgs, the preview-handler
// control of a commercial shell component that cannot be had here. It is a plain WinForms control
// that hosts no preview handler: each new path raises LoadPreview with no handler, so the caller
// falls back to its own preview.
using System;
using System.Windows.Forms;

namespace Jam.Shell
{
    public class ShellFilePreview : Control
    {
        private string path = "";

        /// <summary>
        /// Raised when a new, non-empty path is set.
        /// </summary>
        public event EventHandler<LoadPreviewEventArgs> LoadPreview;

        public string Path
        {
            get { return path; }
            set
            {
                if (value == path)
                    return;
                path = value;
                if (!string.IsNullOrEmpty(path))
                    LoadPreview?.Invoke(this, new LoadPreviewEventArgs());
            }
        }
    }

    public class LoadPreviewEventArgs : EventArgs
    {
        /// <summary>
        /// The preview handler found for the file; null, since none is hosted here.
        /// </summary>
        public Guid? PreviewHandlerGuid { get; }
    }
}
