using System.Collections.ObjectModel;
using Formatting;

namespace OneCommander
{
    /// <summary>
    /// Holds the open tabs, the items of the tab list, and saves their paths between runs.
    /// </summary>
    internal class TabManager
    {
        private readonly ObservableCollection<TabData> tabs = new ObservableCollection<TabData>();

        /// <summary>
        /// The tab that was selected before the current one, or before a temporary tab was opened.
        /// </summary>
        public object LastSelectedTab { get; set; }

        public ObservableCollection<TabData> GetTabs()
        {
            return tabs;
        }

        public ObservableCollection<TabData> GetTabList()
        {
            return tabs;
        }

        public ObservableCollection<TabData> GetAll()
        {
            return tabs;
        }

        /// <summary>
        /// Saves the tab paths in their order to the "ListPreviousTabs" list, where
        /// LoadDefaultTabInfo reads them at the next start. The temporary quick-copy tab is left
        /// out.
        /// </summary>
        public void Save()
        {
            cPath previousTabs = new cPath("ListPreviousTabs", false);
            previousTabs.ClearList();
            foreach (TabData tab in tabs)
            {
                if (!tab.IsTempTab)
                {
                    previousTabs._PathCollection.Add(new PathData(tab.TabPath));
                }
            }
            previousTabs.SaveList();
        }

        /// <summary>
        /// Adds each open tab that shows a folder to the rebuilt drive list, as an entry of the
        /// "TLib" group. Such entries are never saved as pins; one dragged among the pins becomes
        /// a pin.
        /// </summary>
        public void ResetList(ObservableCollection<object> driveItems)
        {
            foreach (TabData tab in tabs)
            {
                if (tab.TabPath == "Fresh Tab")
                {
                    continue;
                }
                SpecialDrive drive = new SpecialDrive();
                drive.IsTab = true;
                drive.FolderName = AncestorFinder.GetFolderName(tab.TabPath);
                drive.FolderPath = tab.TabPath;
                drive.DriveType = "TLib";
                driveItems.Add(drive);
            }
        }
    }
}
