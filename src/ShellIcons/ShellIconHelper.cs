/*
 * Turns shell icons into frozen WPF ImageSources for files, file types and drives. LoadFileIcon
 * and GetImageForPath call two native-copy helpers, which clone the shell's icon into a managed
 * Icon and free the handle. The result is then converted and frozen so it can be handed across
 * threads, and failures are swallowed, leaving null when nothing was produced. Drives other than
 * fixed or removable ones fall back to a bundled drives2.ico, and GetPlaceholderImage supplies a
 * warning image.
 */
using Alphaleonis.Win32.Filesystem;
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using ImageRendering;
using OneCommander;
using DrivesInfo = Alphaleonis.Win32.Filesystem.DriveInfo;

namespace ShellIcons
{
    internal static class ShellIconHelper
    {
        [DllImport("User32.dll", EntryPoint = "DestroyIcon")]
        public static extern int DestroyIcon(IntPtr hIcon);

        private static Icon GetIconCopy(string path, Shell32.FileAttributes attributes)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            // UseFileAttributes lets the shell answer from the name alone, so paths that do not
            // exist still get the icon of their type.
            var icoHandle = Shell32.GetFileIcon(path, Shell32.FileAttributes.SmallIcon | Shell32.FileAttributes.UseFileAttributes | Shell32.FileAttributes.Icon | Shell32.FileAttributes.TypeName); // Note: the specified path must be an absolute path
            if (icoHandle == IntPtr.Zero)
            {
                return null;
            }

            var fileIcon = (Icon)Icon.FromHandle(icoHandle).Clone();
            DestroyIcon(icoHandle);

            return fileIcon;
        }
        internal static Icon GetFileTypeIconCopy(string path, Shell32.FileAttributes attributes)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                return null;
            }
            // Only the size is passed, unlike GetIconCopy, so this asks the shell about the path
            // itself rather than by file attributes.
            var icoHandle = Shell32.GetFileIcon(path, attributes); // Note: the specified path must be an absolute path
            if (icoHandle == IntPtr.Zero)
            {
                return null;
            }

            // The clone owns its own copy, which is why the shell's handle can be destroyed at
            // once without leaving the returned Icon invalid.
            var fileIcon = (Icon)Icon.FromHandle(icoHandle).Clone();
            DestroyIcon(icoHandle);

            return fileIcon;
        }


        public static ImageSource LoadFileIcon(string @extension)
        {
            ImageSource mimageicon = null;
            try
            {
                // The argument goes straight to the shell, and a null or blank one makes
                // GetFileTypeIconCopy return null before any native call.
                using (var ext = GetFileTypeIconCopy(@extension, Shell32.FileAttributes.SmallIcon))
                {

                    mimageicon = ext.ToImageSource();
                }
                // The null check stops a failed lookup from throwing at Freeze, and the frozen
                // image can then be shared across threads.
                if (mimageicon != null)
                    mimageicon.Freeze();
            }
            catch (Exception ex)
            {
                // Could not get icon
            }

            return mimageicon;
        }

        public static ImageSource GetImageForPath(string path, string extension)
        {
            ImageSource mimageicon = null;
            try
            {
                if (extension == "<DRIVE>")
                {
                    string driveroot = System.IO.Path.GetPathRoot(path);
                    var drive = new DrivesInfo(driveroot);
                    // Fixed and removable drives get their own shell icon, while network, optical
                    // and other drive types use the bundled resource.
                    if (drive.DriveType == System.IO.DriveType.Fixed || drive.DriveType == System.IO.DriveType.Removable)
                    {

                        using (Icon ico = GetIconCopy(path, Shell32.FileAttributes.SmallIcon))
                        {
                            mimageicon = ico.ToImageSource();
                        }
                    }
                    else
                    {
                        Icon drivesIcon = GetDrivesIcon();

                        mimageicon = drivesIcon.ToImageSource();
                    }

                }
                else
                {
                    using (Icon ico = GetIconCopy(path, Shell32.FileAttributes.SmallIcon))
                    {
                        mimageicon = ico.ToImageSource();
                    }
                }
                    

                if (mimageicon != null)
                {
                    mimageicon.Freeze();
                }
                    
            }
            catch (Exception ex)
            {
                // Could not get icon
            }

            return mimageicon;
        }

        private static Icon GetDrivesIcon()
        {
            // The pack URI is resolved against the OneCommander assembly, so drives2.ico must be
            // built into it as a resource.
            return new Icon(Application.GetResourceStream(new Uri("/OneCommander;component/ico/drives2.ico", UriKind.Relative)).Stream);
        }

        public static ImageSource GetPlaceholderImage()
        {
            var triangle = new Polygon();            
            triangle.Style = (Style)System.Windows.Application.Current.FindResource("polystyle1");
            // Only the Source of the Image control built by ImageHelper.CreateWarningIcon is
            // returned.
            return ImageHelper.CreateWarningIcon().Source;
        }

    }
}
