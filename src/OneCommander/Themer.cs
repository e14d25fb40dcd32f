/*
 * Applies a theme by loading every .xaml file in Themes\<name> beside the entry assembly and
 * copying each resource dictionary's entries into the application resources. Files are applied in
 * the order GetFiles returns, so a key defined in several files keeps the value from the last one
 * read. Blank names do nothing, and a missing folder or a failing file is shown in a message box.
 */
namespace OneCommander
{
    using Alphaleonis.Win32.Filesystem;
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Markup;

    public static class Themer
    {
        public static void ThemeChange(string themename)
        {
            if (string.IsNullOrWhiteSpace(themename))
            {
                return;
            }

            string dllfile = Assembly.GetEntryAssembly().Location;

            //convert theme name to path file
            string filename = $@"{Directory.GetParent(dllfile)}\Themes\" + themename;

            string path_end = $@"{Directory.GetParent(dllfile) }\Themes\";

            try
            {
                if (!Directory.Exists(filename))
                {
                    MessageBox.Show("Use the words Light or Dark as theme names.\r\n" + themename + " does not exist.\r\nPath examined is:\r\n" + path_end + "\r\nChange Code to specify another one.");
                    return;
                }

                var files = Directory.GetFiles(filename);

                // The suffix test is case-sensitive, so a file ending in .XAML is skipped; if one
                // file fails to load, the remaining files are not read, but entries already copied
                // stay applied.
                foreach (var file in files.Where(a => a.EndsWith(".xaml")))
                {
                    using (System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        ResourceDictionary dct = (ResourceDictionary)XamlReader.Load(stream);

                        foreach (System.Collections.DictionaryEntry re in dct)
                        {
                            Application.Current.Resources[re.Key] = re.Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Theme " + themename + " could not be loaded.\r\n" + ex.Message);
            }
        }
    }
}
