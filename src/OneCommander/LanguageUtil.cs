/*
 * Applies a language by reading Languages\<name>.xaml beside the entry assembly and copying every
 * entry of that resource dictionary into the application resources. Existing keys are overwritten,
 * while keys the file lacks keep their earlier values. Blank names do nothing, and a missing or
 * unreadable file is reported in a message box instead of being thrown.
 */
namespace OneCommander
{
    using Alphaleonis.Win32.Filesystem;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Markup;

    public static class LanguageUtil
    {
        public static void LanguageChange(string langname)
        {
            if (string.IsNullOrWhiteSpace(langname))
            {
                return;
            }

            string dllfile = Assembly.GetEntryAssembly().Location;

            string filename = $@"{Directory.GetParent(dllfile)}\Languages\" + langname + ".xaml";

            string path_end = $@"{Directory.GetParent(dllfile) }\Languages\";

            try
            {
                if (!System.IO.File.Exists(filename))
                {
                    MessageBox.Show("Language file " + langname + " does not exist.\r\nPath examined is:\r\n" + path_end + "\r\nChange Code to specify another one.");
                    return;
                }

                using (System.IO.FileStream stream = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // The cast throws if the file's root is not a ResourceDictionary, and the
                    // catch below turns that into a message.
                    ResourceDictionary dct = (ResourceDictionary)XamlReader.Load(stream);

                    foreach (System.Collections.DictionaryEntry re in dct)
                    {
                        Application.Current.Resources[re.Key] = re.Value;
                    }
                }
            }
            catch (System.Exception ex)
            {
                MessageBox.Show("Language file " + langname + " could not be loaded.\r\n" + ex.Message);
            }
        }
    }
}
