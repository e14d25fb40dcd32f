/*
 * Backs a settings window whose constructor copies stored values from Properties.Settings.Default
 * into check boxes, text boxes, radio buttons and two combo boxes, then places the window on the
 * cursor's monitor and enables the registry buttons only for an administrator. Each event handler
 * writes one control's state straight back into that same settings object, and some then ask the
 * opening MainWindow, held in mainwindowref, to refresh or reopen the current path. Theme and
 * language lists are built from folders and files beside the entry assembly, and choosing one
 * applies it through Themer or LanguageUtil before storing its name. The registry handlers add or
 * delete a per-user shell verb that opens items in this program.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using System.Collections.Generic;
using System.Security.Principal;
using Alphaleonis.Win32.Filesystem;
using Microsoft.Win32;
using OneCommander.Models;
using Cryptography.Utilities;

namespace OneCommander
{
    public partial class WindowSettings
    {
        #region LOAD 
        /// <summary>
        /// The main window that opened this settings window.
        /// </summary>
        public MainWindow mainwindowref;


        /// <summary>
        /// Constructor. Main constructor for the settings window, 
        /// Refreshes all the textboxes etc from settings when opened, 
        /// Checks if be run as administrator and disables part of the window
        /// </summary>
        public WindowSettings()
        {
            // Must run first, because every later step reads or writes named controls that only
            // exist once the XAML has been loaded.
            InitializeComponent();

            #region Refresh fields

            txtDropbox.Text = Properties.Settings.Default.LocationDropbox;
            txtBoxDrive.Text = Properties.Settings.Default.LocationBoxDrive;
            txtOneDrive.Text = Properties.Settings.Default.LocationOneDrive;
            txtGoogleDrive.Text = Properties.Settings.Default.LocationGoogleDrive;
            txtToDo.Text = Properties.Settings.Default.LocationToDo;
            chkCleanFilenames.IsChecked = Properties.Settings.Default.CleanFilenames;
            // The box is checked only when the stored value is Visible; Collapsed or Hidden both
            // leave it unchecked.
            chkFileAgeWide.IsChecked = (Properties.Settings.Default.FileAgeWide != System.Windows.Visibility.Visible ? false : true);
            chkDoubleClickToOpenFolder.IsChecked = Properties.Settings.Default.DoubleClickToOpenFolder;
            chkInterceptPaste.IsChecked = Properties.Settings.Default.InterceptPaste;
            chkForceSoftwareRendering.IsChecked = Properties.Settings.Default.ForceSoftwareRendering;
            chkUseSystemFolderIcons.IsChecked = Properties.Settings.Default.UseSystemIcons;

            // Selecting the saved theme and language while filling the combo boxes does not
            // reapply them, because the selection handlers return early when the chosen name
            // already equals the stored one.
            FillThemesComboBox();
            FillLanguagesComboBox();
            ResetFileSizeRadioButtons();
            MoveToCursorScreen();
            CheckRunAsAdmin();
            chkFolderDateVisibility.IsChecked = (Properties.Settings.Default.FolderDateVisibility == System.Windows.Visibility.Visible) ? true : false;
            #endregion
        }

        /// <summary>
        /// Places the settings window in the top left corner of the working area of the screen the mouse cursor is on.
        /// </summary>
        private void MoveToCursorScreen()
        {
            // Cursor.Position is in screen coordinates, and Screen.FromPoint returns the monitor
            // containing that point. WorkingArea leaves out the taskbar, so the window's top left
            // lands just inside the usable area.
            System.Drawing.Point cursorPosition = System.Windows.Forms.Cursor.Position;
            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.FromPoint(cursorPosition);

            SettingsWindow.Left = screen.WorkingArea.X;
            SettingsWindow.Top = screen.WorkingArea.Y;
        }


        /// <summary>
        /// Provides the screen the given window is on.
        /// </summary>
        /// <param name="window"></param>
        /// <returns></returns>
        public System.Windows.Forms.Screen GetScreen(Window window)
        {
            var helper = new System.Windows.Interop.WindowInteropHelper(window);
            // Screen.FromHandle picks the monitor that holds the largest part of the window, found
            // through its native handle.
            return System.Windows.Forms.Screen.FromHandle(helper.Handle);
        }
        #endregion

        #region Dropbox and other paths

        /// <summary>
        /// Each Set handler copies the stored CurrentPath into both the text box and its Location
        /// setting, and each Clear handler sets both to an empty string, so the box always shows
        /// what was saved. Changes go to the in-memory settings object; no method here calls Save.
        /// </summary>
        private void OnDropBoxSet(object sender, RoutedEventArgs e)
        {
            txtDropbox.Text = Properties.Settings.Default.CurrentPath;
            Properties.Settings.Default.LocationDropbox = Properties.Settings.Default.CurrentPath;
        }

        private void OnDropBoxClear(object sender, RoutedEventArgs e)
        {
            txtDropbox.Text = "";
            Properties.Settings.Default.LocationDropbox = "";
        }

        private void OnToDoSet(object sender, RoutedEventArgs e)
        {
            txtToDo.Text = Properties.Settings.Default.CurrentPath;
            Properties.Settings.Default.LocationToDo = Properties.Settings.Default.CurrentPath;
        }

        private void OnToDoClear(object sender, RoutedEventArgs e)
        {
            txtToDo.Text = "";
            Properties.Settings.Default.LocationToDo = "";
        }

        private void OnOneDriveSet(object sender, RoutedEventArgs e)
        {
            txtOneDrive.Text = Properties.Settings.Default.CurrentPath;
            Properties.Settings.Default.LocationOneDrive = Properties.Settings.Default.CurrentPath;
        }

        private void OnOneDriveClear(object sender, RoutedEventArgs e)
        {
            txtOneDrive.Text = "";
            Properties.Settings.Default.LocationOneDrive = "";
        }

        private void OnGoogleDriveSet(object sender, RoutedEventArgs e)
        {
            txtGoogleDrive.Text = Properties.Settings.Default.CurrentPath;
            Properties.Settings.Default.LocationGoogleDrive = Properties.Settings.Default.CurrentPath;
        }

        private void OnGoogleDriveClear(object sender, RoutedEventArgs e)
        {
            txtGoogleDrive.Text = "";
            Properties.Settings.Default.LocationGoogleDrive = "";
        }

        private void OnBoxDriveSet(object sender, RoutedEventArgs e)
        {
            txtBoxDrive.Text = Properties.Settings.Default.CurrentPath;
            Properties.Settings.Default.LocationBoxDrive = Properties.Settings.Default.CurrentPath;
        }

        private void OnBoxDriveClear(object sender, RoutedEventArgs e)
        {
            txtBoxDrive.Text = "";
            Properties.Settings.Default.LocationBoxDrive = "";
        }
        #endregion

        #region App Root

        /// <summary>
        /// Fills the themes combobox with the theme folders found next to the program and selects the current theme.
        /// </summary>
        private void FillThemesComboBox()
        {
            string appPath;
            string appParentDir;

            try
            {
                appPath = System.Reflection.Assembly.GetEntryAssembly().Location;
                // The theme folder path is the entry assembly's parent folder text with a suffix
                // from CryptoHelper.LookupString appended by plain concatenation, so the suffix
                // must carry its own leading separator.
                appParentDir = Directory.GetParent(appPath) + CryptoHelper.LookupString(21920);

                string appParentDirAppConfig = System.IO.Path.Combine(Directory.GetParent(appPath).ToString(), @"OneCommander.exe.config");
            // When the folder is missing, the user is warned and, if the program's .config file
            // exists beside the executable, it is opened in Notepad for inspection before the
            // method returns with an empty list.
            if(!Directory.Exists(appParentDir))
            {
                MessageBox.Show($@"Could not find the root program directory at App Root Level. Check if the program was installed correctly?");

                    if (System.IO.File.Exists(appParentDirAppConfig))
                    {
                        Process.Start("notepad", $@" {appParentDirAppConfig}");
                    }

                    return;
            }
            }
            catch(Exception e)
            {
            }
            // The path is computed again outside the try. Select is lazy, so each subfolder
            // becomes a ThemeData only as the loop below walks it: the name is the folder's last
            // segment and the thumbnail is its preview.png, or null when absent.
            IEnumerable<ThemeData> options = Directory.GetDirectories(Directory.GetParent(System.Reflection.Assembly.GetEntryAssembly().Location) + CryptoHelper.LookupString(21920))
               .Select(themeDir => new ThemeData
               {
                   ThemeName = new System.IO.FileInfo(themeDir).Name,
                   ThemePath = themeDir,
                   Thumbnail = LoadBitmapSource(System.IO.Path.Combine(themeDir, "preview.png"))
               });

            foreach (ThemeData option in options)
            {
                ThemesCombo.Items.Add(option);

                // set the current theme
                if (option.ThemeName == Properties.Settings.Default.ThemeName)
                {
                    ThemesCombo.SelectedItem = option;
                }
            }
        }

        /// <summary>
        /// Loads a frozen image from the given file, or null if it is missing or cannot be read.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private System.Windows.Media.Imaging.BitmapSource LoadBitmapSource(string path)
        {
            // A missing preview returns null at once instead of relying on the catch below.
            if (!System.IO.File.Exists(path))
            {
                return null;
            }



            try
            {
                var uri = new Uri(path);
                var bi = new System.Windows.Media.Imaging.BitmapImage();
                bi.BeginInit();
                bi.UriSource = uri;
                bi.EndInit();
                // Freezing makes the image unmodifiable and usable from any thread, which suits a
                // thumbnail shared by combo box items.
                bi.Freeze();
                return bi;
            }
            catch
            {
                return null;
            }
        }

        private void OnSelectedThemeChanged(object sender, SelectionChangedEventArgs e)
        {

            // SelectedIndex is -1 when the selection is cleared, and then there is nothing to
            // apply.
            if (ThemesCombo.SelectedIndex == -1)
            {
                return;
            }

            // With no SelectedValuePath set, SelectedValue is the selected item itself, which is
            // the ThemeData added in FillThemesComboBox.
            ThemeData themeData = (ThemeData)ThemesCombo.SelectedValue;

            if (themeData.ThemeName == Properties.Settings.Default.ThemeName)
            {
                return;
            }

            var theme = themeData.ThemeName;



            // The theme is applied before its name is stored, so if ThemeChange throws, the saved
            // ThemeName keeps the previous theme.
            Themer.ThemeChange(theme);

            Properties.Settings.Default.ThemeName = theme;


        }
        #endregion

        #region Handles Languages

        /// <summary>
        /// Gets a list of the language files, put it in the combobox
        /// </summary>
        private void FillLanguagesComboBox()
        {

            string appPath;
            string appParentDir;

            try
            {
                appPath = System.Reflection.Assembly.GetEntryAssembly().Location;
                // Unlike the theme path, the languages folder is a fixed Languages subfolder of
                // the executable's folder; a missing folder gets the same warning and config-file
                // fallback.
                appParentDir = Directory.GetParent(appPath) + @"\Languages";

                string appParentDirAppConfig = System.IO.Path.Combine(Directory.GetParent(appPath).ToString(), @"OneCommander.exe.config");
                if (!Directory.Exists(appParentDir))
                {
                    MessageBox.Show($@"Could not find the root program directory at App Root Level. Check if the program was installed correctly?");

                    if (System.IO.File.Exists(appParentDirAppConfig))
                    {
                        Process.Start("notepad", $@" {appParentDirAppConfig}");
                    }



                    return;
                }
            }
            catch (Exception ex)
            {

            }





            string[] files = Directory.GetFiles(Directory.GetParent(System.Reflection.Assembly.GetEntryAssembly().Location) + @"\Languages");
            foreach (string f in files)
            {
                // The item text is the file name without extension, so a file named English.xaml
                // appears as English. Two files sharing a base name but with different extensions
                // would give two identical entries.
                string checkFile = System.IO.Path.GetFileNameWithoutExtension(f);
                LanguagesCombo.Items.Add(checkFile);

                // set the current language
                if (checkFile == Properties.Settings.Default.Language)
                {
                    LanguagesCombo.SelectedItem = checkFile;
                }
            }
        }

        /// <summary>
        /// Applies the selected language, saves it and shows the translation hint.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectedLanguageChanged(object sender, SelectionChangedEventArgs e)
        {

            if (LanguagesCombo.SelectedIndex == -1)
            {
                return;
            }

            // Items are plain strings, so SelectedValue casts directly to string.
            string language = (string)LanguagesCombo.SelectedValue;

            if (language == Properties.Settings.Default.Language)
            {
                return;
            }

            // The language is applied before it is saved, then the translation hint is revealed,
            // and it stays visible for the rest of this window's life.
            LanguageUtil.LanguageChange(language);


            Properties.Settings.Default.Language = language;

            txtTranslate.Visibility = System.Windows.Visibility.Visible;


        }

        private void OnBtnTranslateClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Starting a process from a URL hands it to the shell, which opens the default
                // browser; a failure there is reported instead of thrown.
                Process.Start("https://translate.google.com"); 
            }


            catch 
            {
                System.Windows.MessageBox.Show("Could not open translator: no browser found");
            }


         
        }
        #endregion

        #region Handle various Tweaks

        /// <summary>
        /// Turns cleaning of filenames on or off and refreshes the file list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnCleanFilenamesClick(object sender, RoutedEventArgs e)
        {
            // The cast from bool? assumes the check box is two-state; a null IsChecked would throw
            // here. The file list is refreshed at once so names are redrawn with the new rule.
            Properties.Settings.Default.CleanFilenames = (bool)chkCleanFilenames.IsChecked;
            mainwindowref.Files1Refresh();
        }

        /// <summary>
        /// wide, or narrow display of the file age column.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFileAgeWideClick(object sender, RoutedEventArgs e)
        {
            // The check box maps to Visible or Collapsed, and the next line reads the stored value
            // back into the box so the control and the setting agree before the list refreshes.
            Properties.Settings.Default.FileAgeWide = chkFileAgeWide.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            chkFileAgeWide.IsChecked = (Properties.Settings.Default.FileAgeWide == System.Windows.Visibility.Visible) ? true : false;
            mainwindowref.Files1Refresh();
        }

        /// <summary>
        /// double click to open folders
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDblClickToOpenChecked(object sender, RoutedEventArgs e)
        {
            // Only stored; nothing here refreshes the main window, so the new behaviour depends on
            // code that reads this setting later.
            Properties.Settings.Default.DoubleClickToOpenFolder = (bool)chkDoubleClickToOpenFolder.IsChecked;
        }

        /// <summary>
        /// Intercept paste operations
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnInterceptPasteChecked(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.InterceptPaste = (bool)chkInterceptPaste.IsChecked;
        }

        /// <summary>
        /// Saves whether rendering should be forced to software
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnForceSoftwareRenderingChecked(object sender, RoutedEventArgs e)
        {
            // Only the setting is written; this method does nothing to the current window's
            // rendering.
            Properties.Settings.Default.ForceSoftwareRendering = (bool)chkForceSoftwareRendering.IsChecked;
        }

        /// <summary>
        /// Closes the settings window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnFileSizeViewChanged(object sender, RoutedEventArgs e)
        {
            // Exactly one radio button is expected to be checked; anything other than KB or MB,
            // including none, is saved as Variable.
            if (SizeKB.IsChecked is true)
            {
                Properties.Settings.Default.FileSizeView = "KB";
            }
            else if (SizeMB.IsChecked is true)
            {
                Properties.Settings.Default.FileSizeView = "MB";
            }
            else
            {
                Properties.Settings.Default.FileSizeView = "Variable";
            }
        }

        private void ResetFileSizeRadioButtons()
        {
            // Any stored value other than KB or MB, such as an empty string or GB, checks the
            // Variable button, mirroring the fallback in OnFileSizeViewChanged.
            switch (Properties.Settings.Default.FileSizeView)
            {
                case "KB":
                    SizeKB.IsChecked = true;
                    break;
                case "MB":
                    SizeMB.IsChecked = true;
                    break;
                default:
                    Sizevar.IsChecked = true;
                    break;
            }
        }

        private void OnUseSystemIcons(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.UseSystemIcons = (bool)chkUseSystemFolderIcons.IsChecked;
        }

        #endregion

        #region Change how the app starts up and operates its UI

        private void CheckRunAsAdmin()
        {
            WindowsIdentity id = WindowsIdentity.GetCurrent();
            WindowsPrincipal p = new WindowsPrincipal(id);
            // This sets the principal policy for threads in the app domain; the role check below
            // uses the principal built directly from the current identity.
            AppDomain.CurrentDomain.SetPrincipalPolicy(PrincipalPolicy.WindowsPrincipal);

            // Under UAC this is true only for an elevated process, and only then are the registry
            // buttons enabled.
            if (p.IsInRole(WindowsBuiltInRole.Administrator))
            {
                txtRunAsAdmin.Visibility = Visibility.Collapsed;
                RegistryTweak.IsEnabled = true;
            }
            else
            {
                txtRunAsAdmin.Visibility = Visibility.Visible;
                RegistryTweak.IsEnabled = false;
            }
        }

        private bool CreateSubKeyWithDefaultValue(string key, string value)
        {
            try
            {
                // CreateSubKey opens the key if it already exists or creates it, under the current
                // user's hive, so no machine-wide key is touched.
                Microsoft.Win32.RegistryKey subkey = Registry.CurrentUser.CreateSubKey(key);
                // An empty value name addresses the key's default value, which the shell reads as
                // a verb's label or command line.
                subkey.SetValue("", value); // Set the default value
                return true; 
            }
            catch (Exception ex)
            {
                // Any failure is shown in full to the user and reported as false, so callers only
                // need to check the result.
                MessageBox.Show(ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// Adds a shell entry and its command that opens items in this program
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRegisterAsDefaultFolderHandler(object sender, RoutedEventArgs e)
        {
            string myexe = System.Reflection.Assembly.GetEntryAssembly().Location;

            // Both keys are written even if the first call fails, because the two results are
            // checked only afterwards.
            bool prog = CreateSubKeyWithDefaultValue(@"Software\Classes\AllFilesystemObjects\shell\OC", "Open in OneCommander");
            // The command line is the quoted executable path and a quoted %L, which the shell
            // replaces with the item's long path; for C:\Apps\OneCommander.exe this stores
            // "C:\Apps\OneCommander.exe" "%L".
            bool command = CreateSubKeyWithDefaultValue(@"Software\Classes\AllFilesystemObjects\shell\OC\command", $@"""" + myexe + $@""" ""%L""");

            if(prog && command)
            {
                MessageBox.Show("Sucessfully registered OneCommander as default file handler! Close OneCommander to disable this setting.");

            }
        }

        /// <summary>
        /// Removes the shell entry from the registry with an elevated command prompt
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRestoreDefaultFolderHandler(object sender, RoutedEventArgs e)
        {
            ProcessStartInfo regeditCmd = new ProcessStartInfo();
            // The runas verb only takes effect through shell execution, which is why
            // UseShellExecute is true; it asks for elevation before cmd runs REG delete with /f to
            // skip confirmation.
            regeditCmd.UseShellExecute = true;
            regeditCmd.CreateNoWindow = true;
            regeditCmd.WorkingDirectory = Environment.CurrentDirectory;
            regeditCmd.FileName = "cmd.exe";
            regeditCmd.Arguments = @"/C  REG.exe delete ""HKEY_CURRENT_USER\software\classes\AllFilesystemObjects\shell\OC"" /f";
            regeditCmd.Verb = "runas";

            try
            {
                // Process.Start returns once the process is launched and does not wait for it, so
                // the success message follows the launch, not a confirmed deletion. Declining the
                // elevation prompt throws, which leads to the manual-removal message.
                Process.Start(regeditCmd);
                MessageBox.Show("Removed default file handler successfully!");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Failed to remove the file handler from the registry."+Environment.NewLine + "Please try manually deleting the following registry key! HKEY_CURRENT_USER\\software\\classes\\AllFilesystemObjects\\shell\\OC" + Environment.NewLine + ex.ToString() );
            }
        }

        /// <summary>
        /// Shows or hides folder dates and reopens the current path
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFolderDateVisibilityChecked(object sender, RoutedEventArgs e)
        {
            // Stored as Visible or Collapsed, then the current path is reopened with a null second
            // argument so the folder rows are rebuilt with the new setting.
            Properties.Settings.Default.FolderDateVisibility = chkFolderDateVisibility.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            mainwindowref.OpenPath(Properties.Settings.Default.CurrentPath, null);
        }

        #endregion

        private void OnItemFontSizeValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The height is derived from the saved ItemFontSize, not from the event's new value: a
            // font size of 12 gives an item height of 16, and 15 gives 20.
            Properties.Settings.Default.ItemHeight = Properties.Settings.Default.ItemFontSize * 1.3333333333333333;
        }

        /// <summary>
        /// Reopens the current path so the changed setting is shown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnRefreshSettingClick(object sender, RoutedEventArgs e)
        {
            // Reopening the current path rebuilds the listing so any changed display setting is
            // shown without leaving the folder.
            mainwindowref.OpenPath(Properties.Settings.Default.CurrentPath, null);
        }
    }
}
