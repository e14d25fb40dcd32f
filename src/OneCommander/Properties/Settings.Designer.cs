namespace OneCommander.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGenerated()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "12.0.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.SettingsBase.Synchronized(new Settings())));

        public Settings() {
            this.SettingChanging += this.SettingChangingEventHandler;
            this.SettingsSaving += this.SettingsSavingEventHandler;
        }

        private void SettingChangingEventHandler(object sender, global::System.Configuration.SettingChangingEventArgs e) {
        }

        private void SettingsSavingEventHandler(object sender, global::System.ComponentModel.CancelEventArgs e) {
        }

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("15")]
        public double ItemHeight {
            get {
                return ((double)(this[Cryptography.Utilities.CryptoHelper.LookupString(12650)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12650)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("12")]
        public int ItemFontSize {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(12674)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12674)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LocationDropbox {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(12702)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12702)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LocationToDo {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(12736)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12736)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpgradeRequired {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(12764)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12764)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public double Left {
            get {
                return ((double)(this[Cryptography.Utilities.CryptoHelper.LookupString(12798)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12798)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public double Top {
            get {
                return ((double)(this[Cryptography.Utilities.CryptoHelper.LookupString(12810)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12810)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Width {
            get {
                return ((double)(this[Cryptography.Utilities.CryptoHelper.LookupString(12820)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12820)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public double Height {
            get {
                return ((double)(this[Cryptography.Utilities.CryptoHelper.LookupString(12834)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12834)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool Maximized {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(12850)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12850)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string CurrentPath {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(12872)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12872)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int FolderBrowserWidth {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(12898)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12898)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("230")]
        public int FolderPanelWidth {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(12938)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12938)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int Monitor {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(12974)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12974)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UseBufferCopy {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(12992)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(12992)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LocationOneDrive {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(13022)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13022)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int starts {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(13058)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13058)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LocationGoogleDrive {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(13074)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13074)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string LocationBoxDrive {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(13116)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13116)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int DayUpdateChecked {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(13152)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13152)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool AnimateFirst {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13188)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13188)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int FilesStep {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(13216)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13216)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool ShowSystemFiles {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13238)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13238)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ViewModeLast {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(13272)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13272)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool CleanFilenames {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13300)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13300)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SortFilesBy {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(13332)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13332)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Descending")]
        public global::System.ComponentModel.ListSortDirection SortFilesDirection {
            get {
                return ((global::System.ComponentModel.ListSortDirection)(this[Cryptography.Utilities.CryptoHelper.LookupString(13358)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13358)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SortDirsBy {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(13398)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13398)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Ascending")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::System.ComponentModel.ListSortDirection SortDirsDirection {
            get {
                return ((global::System.ComponentModel.ListSortDirection)(this[Cryptography.Utilities.CryptoHelper.LookupString(13422)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13422)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool WindowFrameExtended {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13460)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13460)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("Visible")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Windows.Visibility FileAgeWide {
            get {
                return ((global::System.Windows.Visibility)(this[Cryptography.Utilities.CryptoHelper.LookupString(13502)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13502)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool DoubleClickToOpenFolder {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13528)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13528)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UseRichTabs {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13578)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13578)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Default")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ThemeName {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(13604)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13604)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool InterceptPaste {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13626)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13626)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("EN")]
        public string Language {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(13658)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13658)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool ForceSoftwareRendering {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13678)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13678)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FirstRun {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13726)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13726)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int NumberOfRuns {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(13746)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13746)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int NumberOfCrashes {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(13774)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13774)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool CrashRecovered {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13808)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13808)] = value;
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int ItemBorder {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(13840)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13840)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("KB")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public string FileSizeView {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(13864)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13864)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool UseSystemIcons {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13892)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13892)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PlayMediaInView {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(13924)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13924)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("gif,avi,mp4,mov,wmv,mp3,wav")]
        public string PlayMediaExtensions {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(13958)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(13958)] = value;
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("160")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int AnimationLength {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(14000)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14000)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool PlayMediaInViewAudio {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14034)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14034)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ListFavorites {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(14078)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14078)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ListPreviousTabs {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(14108)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14108)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ListRecentPaths {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(14144)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14144)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string ListRecentDestinations {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(14178)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14178)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool SettingsSaveLocal {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14226)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14226)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool LicenseAccepted {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14264)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14264)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("update")]
        public string TaskmasterMode {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(14298)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14298)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Collapsed")]
        public global::System.Windows.Visibility FolderDateVisibility {
            get {
                return ((global::System.Windows.Visibility)(this[Cryptography.Utilities.CryptoHelper.LookupString(14330)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14330)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaMP3Row1 {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14374)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14374)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaMP3Row2 {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14400)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14400)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaAudioRow1 {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14426)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14426)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool MetaImageRow1 {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14456)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14456)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaImageRow2 {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14486)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14486)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaDocumentRow1 {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14516)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14516)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaDocumentRow2 {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14552)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14552)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool MetaVideoRow1 {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14588)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14588)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool MetaExe {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14618)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14618)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool MetaLink {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14636)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14636)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool Premium {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14656)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14656)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool ShowPathInTitle {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14674)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14674)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowHiddenFiles {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14708)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14708)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ShowRecentPathsPanel {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14742)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14742)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool ShowThumbnails {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14786)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14786)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool ShowFileExtension {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14818)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14818)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string Proxy {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(14856)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14856)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("anonymous@user.com")]
        public string EMail {
            get {
                return ((string)(this[Cryptography.Utilities.CryptoHelper.LookupString(14870)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14870)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool NewTabCurrent {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14884)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14884)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool QuickCopyKeepTab {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14914)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14914)] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool RightPanelDocked {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14950)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14950)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool HideInsteadOfClose {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(14986)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(14986)] = value;
            }
        }
        
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int ThreadsForThumbs {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(15026)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15026)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int ThreadsForMetadata {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(15062)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15062)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public int ThreadsForIcons {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(15102)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15102)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool UsePowershell {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(15136)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15136)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FPClearItemOnDone {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(15166)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15166)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("500")]
        public int FolderExpandAnimationLength {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(15204)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15204)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("350")]
        public int FolderExpandAnimationDelay {
            get {
                return ((int)(this[Cryptography.Utilities.CryptoHelper.LookupString(15262)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15262)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool FolderExpandAnimationEnabled {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(15318)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15318)] = value;
            }
        }

        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public bool UsePathTrimmingNew {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(15378)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15378)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool TaskmasterCheckHash {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(15418)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15418)] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool Survey1done {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(15460)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15460)] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public bool OCv2Visited {
            get {
                return ((bool)(this[Cryptography.Utilities.CryptoHelper.LookupString(15486)]));
            }
            set {
                this[Cryptography.Utilities.CryptoHelper.LookupString(15486)] = value;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        [global::System.Configuration.UserScopedSettingAttribute()]
        public string LastSelect {
            get {
                return ((string)(this["LastSelect"]));
            }
            set {
                this["LastSelect"] = value;
            }
        }
    }
}
