/*
 * Picks the display template for a list item by its runtime type: file entries get the file
 * template, and anything else gets the folder template. The four template properties are plain
 * settable holders, and this selector reads only the two non-search ones.
 */
using System.Windows;
using System.Windows.Controls;

namespace OneCommander
{
    public class FFDataTemplateSelector : DataTemplateSelector
    {
        DataTemplate _TemplateFileData;
        DataTemplate _TemplateFolderData;
        DataTemplate _TemplateFileSearch;
        DataTemplate _TemplateFolderSearch;

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            // A null item fails this type test, so it also gets the folder template.
            if (item is FileData)
            {
                return TemplateFileData;
            }
            else
            {
                return TemplateFolderData;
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
