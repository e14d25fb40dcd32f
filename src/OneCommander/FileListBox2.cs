/*
 * A ListBox that adds four public fields and a bool dependency property, FolderPath, usable in WPF
 * binding.
 */
using System.Windows;
using System.Windows.Controls;

namespace OneCommander
{
    public class FileListBox2 : ListBox
    {
        public bool testt = true;
        public string mPath = "";
        public string FolderName = "";
        public string SelectedFolder = "";

        public bool FolderPath
        {
            get
            {
                return (bool)GetValue(StateProperty);
            }
            set
            {
                SetValue(StateProperty, value);
            }
        }

        /// <summary>
        /// Backs FolderPath; it is registered once for the type, defaults to false, and uses the
        /// name that LookupString(26422) returns.
        /// </summary>
        public static readonly DependencyProperty StateProperty =
            DependencyProperty.Register(Cryptography.Utilities.CryptoHelper.LookupString(26422), typeof(bool), typeof(FileListBox2), new PropertyMetadata(false));

    }
}
