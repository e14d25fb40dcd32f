using System.Windows;

namespace OneCommander
{
    public static class Exts
    {
        /// <summary>
        /// The text of the language in use for key: the language files put their entries into the
        /// application resources under the key alone (LanguageUtil.LanguageChange), so the category
        /// and script only say where the text is shown. A key no language file holds comes back as
        /// the key itself.
        /// </summary>
        public static string LangXML(string category, string script, string key, object window)
        {
            return ((FrameworkElement)window).TryFindResource(key) as string ?? key;
        }
    }
}
