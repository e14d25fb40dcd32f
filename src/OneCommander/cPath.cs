/*
 * Keeps an ordered, observable list of paths for one named list type. It is stored either as a
 * text file beside the executing assembly or as a '|'-joined string in application settings,
 * chosen by SettingsSaveLocal. The constructor loads the list only when the type is non-empty.
 * AddPath moves a path to the front, drops a case-insensitive duplicate and trims to the limit.
 * RemoveEntry, AddPath and ClearList save at once only when autosave is on; otherwise SaveList
 * must be called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace OneCommander
{
    public class cPath
    {
        /// <summary>
        /// This is the same instance that PathCollection returns, and it is public, so callers can
        /// change it directly without triggering autosave.
        /// </summary>
        public ObservableCollection<PathData> _PathCollection;

        public ObservableCollection<PathData> PathCollection
        {
            get { return _PathCollection; }
        }

        /// <summary>
        /// Zero, the default, means no limit, because AddPath trims only when this is positive.
        /// </summary>
        private int PathLimit;
        private bool autosave;
        /// <summary>
        /// Serves both as the file name stem in local mode and as the selector of the settings
        /// property in settings mode.
        /// </summary>
        private string type;

        public cPath(string listType, bool autos)
        {
            _PathCollection = new ObservableCollection<PathData>();
            type = "";
            type = listType;
            autosave = autos;
            if (listType != "")
            {
                ReadList();
            }
        }

        /// <summary>
        /// Setting a limit does not trim the list. AddPath removes only the one entry at index
        /// PathLimit, so a list already longer than the new limit stays longer.
        /// </summary>
        public void SetPathLimit(int lim)
        {
            PathLimit = lim;
        }


        public void SaveList()
        {
            List<string> myStringList = new List<string>();

            for (int i = 0; i < _PathCollection.Count; i++)
            {
                myStringList.Add(_PathCollection[i].FullPath);
            }

            // Local mode writes one path per line to "<type>.txt" in the assembly's folder. Write
            // errors are swallowed and the method returns normally.
            if (Properties.Settings.Default.SettingsSaveLocal)
            {
                var appPath = System.IO.Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location);

                string fileName = type + ".txt";
                string resultPath = System.IO.Path.Combine(appPath, fileName);

                try
                {
                    System.IO.File.WriteAllLines(resultPath, myStringList);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Settings mode joins paths with '|', so C:\A and D:\B become "C:\A|D:\B". A type
                // outside the three cases is not stored, but Save still runs.
                string pathstring = string.Join("|", myStringList.ToArray());
                switch (type)
                {
                    case "ListRecentPaths":
                        Properties.Settings.Default.ListRecentPaths = pathstring;
                        break;

                    case "ListRecentDestinations":
                        Properties.Settings.Default.ListRecentDestinations = pathstring;
                        break;

                    case "ListPreviousTabs":
                        Properties.Settings.Default.ListPreviousTabs = pathstring;
                        break;
                }

                Properties.Settings.Default.Save();
            }
        }

        private bool ReadList()
        {
            // The list is cleared first so it holds only what is read. When the file is missing,
            // the method returns false with the list left empty.
            _PathCollection.Clear();

            if (Properties.Settings.Default.SettingsSaveLocal)
            {
                var appPath = System.IO.Path.GetDirectoryName(
                Assembly.GetExecutingAssembly().Location);

                string fileName = type + ".txt";
                string resultPath = System.IO.Path.Combine(appPath, fileName);

                if (!System.IO.File.Exists(resultPath))
                    return false;

                bool success;
                try
                {
                    var linesToRead = System.IO.File.ReadAllLines(resultPath);
                    foreach (var p in linesToRead)
                    {
                        // ReadAllLines has already split the text at line breaks, so each line
                        // comes back unchanged as a single entry. Unlike settings mode, blank
                        // lines are kept here.
                        var splitted = p.Split(new string[] { Environment.NewLine },
                    StringSplitOptions.None);
                        foreach (var split in splitted)
                        {
                            _PathCollection.Add(new PathData(split));
                        }
                    }
                    success = true;
                }
                catch
                {
                    success = false;
                }
                return success;
            }
            else
            {
                List<string> myStringList = new List<string>();

                // In settings mode a type not named here ends up with an empty list.
                switch (type)
                {
                    case "ListRecentPaths":
                        myStringList = Properties.Settings.Default.ListRecentPaths.Split('|').ToList();
                        break;

                    case "ListRecentDestinations":
                        myStringList = Properties.Settings.Default.ListRecentDestinations.Split('|').ToList();
                        break;

                    case "ListPreviousTabs":
                        myStringList = Properties.Settings.Default.ListPreviousTabs.Split('|').ToList();
                        break;
                }

                //remove empty stuff.
                myStringList.RemoveAll(string.IsNullOrWhiteSpace);

                // Splitting on newlines turns a stored entry that contains line breaks into
                // several paths. Empty entries were removed only before this split.
                foreach (var t in myStringList)
                {
                    var splitted = t.Split(new string[] { Environment.NewLine },
                                StringSplitOptions.None);
                    foreach (var split in splitted)
                    {
                        _PathCollection.Add(new PathData(split));
                    }
                }
            }
            // Settings mode always reports success, even when the type matched no case.
            return true;
        }

        public void RemoveEntry(PathData item)
        {
            _PathCollection.Remove(item);
            if (autosave)
                SaveList();
        }

        public void AddPath(string mypath)
        {

            //check if already exists, in that case delete it.
            PathData pathToDelete = PathCollection.FirstOrDefault(i => i.FullPath.ToLower() == mypath.ToLower());
            // When there is no match, pathToDelete is null, and Remove changes nothing. Because
            // the match uses ToLower, adding "C:\Foo" replaces "c:\foo", and the new spelling is
            // kept.
            _PathCollection.Remove(pathToDelete);

            _PathCollection.Insert(0, new PathData(mypath));
            // With limit 3 and list [A,B,C], adding D gives [D,A,B,C]. The count of 4 is greater
            // than 3, so index 3 (C) is removed, leaving [D,A,B].
            if (PathLimit > 0 && _PathCollection.Count > PathLimit)
            {
                _PathCollection.RemoveAt(PathLimit);
            }
            if (autosave)
                SaveList();
        }

        public void ClearList()
        {
            _PathCollection.Clear();
            if (autosave)
                SaveList();
        }
    }
}
