/*
 * Window for the file processor that hides instead of closing. When its Closed event runs, it
 * clears image resizer temporary files from the processor's cache directory.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace OneCommander
{
    public partial class WindowFileProcessor : Window
    {
        public WindowFileProcessor(Window owner)
        {
            Owner = owner;
            this.InitializeComponent();
        }

        void WindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and Hide is queued at Background priority, so the close request
            // finishes before the window disappears and the instance stays usable.
            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new System.Windows.Threading.DispatcherOperationCallback(delegate
            {
                this.Hide();
                return null;
            }), null);
            e.Cancel = true;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Any error, such as a missing directory or a locked file, is swallowed. A failed
            // delete ends the loop, and the remaining files stay in place.
            try
            {
                string TempFileLocation = myFileProcessor.CacheDir;
                string TempFileMask = "ImageResizer*";
                string[] TempFiles = Directory.GetFiles(TempFileLocation, TempFileMask);
                foreach (string TempFile in TempFiles)
                {
                    File.Delete(TempFile);
                }
            }
            catch { }
        }
    }
}
