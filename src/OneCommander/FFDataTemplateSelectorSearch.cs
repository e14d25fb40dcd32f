/*
 * Search-mode counterpart of the plain selector: it holds the same four templates but answers with
 * the search pair, the file search template for file entries and the folder search template for
 * everything else.
 */
using System.Windows;
using System.Windows.Controls;

namespace OneCommander
{
    public class FFDataTemplateSelectorSearch : DataTemplateSelector
    {
        DataTemplate _TemplateFileData;
        DataTemplate _TemplateFolderData;
        DataTemplate _TemplateFileSearch;
        DataTemplate _TemplateFolderSearch;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            // Any item that is not file data, including null, falls through to the folder search
            // template, so this method never returns the two plain data templates.
            if (item is FileData)
            {
                return TemplateFileSearch;
            }
            else
            {
                return TemplateFolderSearch;
            }

        }

        public DataTemplate TemplateFileData
        {
            get { return _TemplateFileData; }
            set { _TemplateFileData = value; }
        }

        public DataTemplate TemplateFolderData
        {
            get { return _TemplateFolderData; }
            set { _TemplateFolderData = value; }
        }

        public DataTemplate TemplateFileSearch
        {
            get { return _TemplateFileSearch; }
            set { _TemplateFileSearch = value; }
        }

        public DataTemplate TemplateFolderSearch
        {
            get { return _TemplateFolderSearch; }
            set { _TemplateFolderSearch = value; }
        }
    }
}
