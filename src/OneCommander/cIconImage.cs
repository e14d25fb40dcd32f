/*
 * Shows a small shell icon for the file or drive named by the Path property, looked up once when
 * the control loads. A per-extension cache in MainWindow.IconColl answers repeat extensions at
 * once. On a miss, a background STA thread builds and freezes the icon, then hands it to the UI
 * thread. The UI thread sets Source and caches the icon unless its extension has per-file icons,
 * or collapses the control when no icon was found.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Image = System.Windows.Controls.Image;
using DrivesInfo = Alphaleonis.Win32.Filesystem.DriveInfo;
namespace OneCommander
{
    public class cIconImage : Image

    {
        public cIconImage()
            : base()
        {

            this.Loaded += cIconImage_Loaded;
            this.Unloaded += cIconImage_Unloaded;
        }

        void cIconImage_Unloaded(object sender, RoutedEventArgs e)
        {
            // Both handlers are detached on unload, so a control that is loaded again keeps its
            // current Source and does not look up its icon again.
            this.Loaded -= cIconImage_Loaded;
            this.Unloaded -= cIconImage_Unloaded;

        }

        void cIconImage_Loaded(object sender, RoutedEventArgs e)
        {
            var extension = Alphaleonis.Win32.Filesystem.Path.GetExtension(Path);

            ImageSource imageicon = null;

            if (MainWindow.IconColl.ContainsKey(extension) )
            {
                imageicon = MainWindow.IconColl[extension];
                this.Source = imageicon;
            }
            else
            {
                // Copied into a local so the worker thread never reads a dependency property,
                // which only the UI thread may access.
                var mypath = Path;

                var mythread = new Thread(delegate()
                {
                  
                    imageicon = GetIcon(mypath);
                    
                    // Source, Visibility and the shared cache are touched only on the UI thread
                    // through the dispatcher, and the icon can cross threads because GetIcon froze
                    // it.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        if (imageicon is not null)
                        {
                            this.Source = imageicon;
                            // Shortcuts, internet shortcuts, executables and icon files each carry
                            // their own icon, so caching one under the extension would show it for
                            // every file of that type.
                            if (extension != ".lnk" && extension != ".url" && extension != ".exe" && extension != ".ico")
                            {
                                MainWindow.IconColl[extension] = imageicon;
                            }
                        }
                        else
                        {
                            this.Visibility = Visibility.Collapsed;
                        }
                    }));



                });
                mythread.IsBackground = true;
                // Must be set before Start, which otherwise throws, so the shell icon calls run in
                // a single-threaded apartment.
                mythread.SetApartmentState(ApartmentState.STA);
                mythread.Start();
            }


           
        }

        public string Path
        {
            get { return (string)GetValue(PathProperty); }
            set
            {
                SetValue(PathProperty, value);
            }
        }
        public static readonly DependencyProperty PathProperty = DependencyProperty.Register("Path", typeof(string), typeof(cIconImage), new PropertyMetadata(OnPathChanged));
        private static void OnPathChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
        }

        [DllImport("User32.dll", EntryPoint = "DestroyIcon")]
        public static extern int DestroyIcon(IntPtr hIcon);

        private static Icon GetIconCopy(string path, Shell32.FileAttributes attributes)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            // UseFileAttributes makes the shell answer from the name without opening the file, so
            // a missing or slow file still yields its type icon.
            var icoHandle = Shell32.GetFileIcon(path, Shell32.FileAttributes.SmallIcon | Shell32.FileAttributes.UseFileAttributes | Shell32.FileAttributes.Icon | Shell32.FileAttributes.TypeName); // Note: the specified path must be an absolute path
            if (icoHandle == IntPtr.Zero)
            {
                return null;
            }
       
            // FromHandle does not own the native handle, so a managed clone is taken and the
            // handle is destroyed. Without DestroyIcon, each lookup would keep an icon handle
            // alive.
            var fileIcon = (Icon)Icon.FromHandle(icoHandle).Clone();
            DestroyIcon(icoHandle);

            return fileIcon;
        }
        private ImageSource GetIcon(string path)
        {

            ImageSource myimageicon = null;
            try
            {
             
                var extension = System.IO.Path.GetExtension(path);
                if (extension == "<DRIVE>")
                {
                    string driveroot = System.IO.Path.GetPathRoot(path);
                    DrivesInfo drive = new DrivesInfo(driveroot);
                    // Only fixed and removable drives ask the shell for an icon. Other drive
                    // types, such as network or optical drives, get the bundled drives2.ico.
                    if (drive.DriveType == System.IO.DriveType.Fixed || drive.DriveType == System.IO.DriveType.Removable)
                    {
                        using (Icon ico = GetIconCopy(path, Shell32.FileAttributes.SmallIcon))
                        {

                            myimageicon = ico.ToImageSource();

                        }
                    }
                    else
                    {
                        myimageicon = GetDrivesIcon().ToImageSource();
                    }

                }
                else
                {
                    using (Icon ico = GetIconCopy(path, Shell32.FileAttributes.SmallIcon))
                    {
                       
                        myimageicon = ico.ToImageSource();

                    }
                }
                  
                // Freezing lets the image, built here on the worker thread, be used on the UI
                // thread. Any exception is swallowed, and the method returns whatever was
                // assigned, or null if nothing was.
                myimageicon.Freeze();


            }
            catch (Exception ex)
            {
                // Could not get icon
            }

            return myimageicon;
        }

        private Icon GetDrivesIcon()
        {
            var stream = Application.GetResourceStream(new Uri("/OneCommander;component/ico/drives2.ico", UriKind.Relative)).Stream;
            return new Icon(stream);
        }

      
    }
}
