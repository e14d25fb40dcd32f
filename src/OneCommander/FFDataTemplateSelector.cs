using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;

namespace OneCommander
{
    /// <summary>
    /// Chooses the normal list template for each row: file items get the file template and
    /// everything else gets the folder template.
    /// </summary>
    public class FFDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// All four templates can be set, but this selector only ever returns the two normal list
        /// templates; the search templates are never used here.
        /// </summary>
        DataTemplate _TemplateFileData1;
        DataTemplate _TemplateFolderData1;
        DataTemplate _TemplateFileSearch;
        DataTemplate _TemplateFolderSearch;

        /// <summary>
        /// Any item that is not FileData, including null, falls through to the folder template.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {

            if (item is FileData)
            {
                return TemplateFileData1;
            }
            else
            {
                return TemplateFolderData1;
            }

        }

        public DataTemplate TemplateFileData1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _TemplateFileData1; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _TemplateFileData1 = value; }
        }

        public DataTemplate TemplateFolderData1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _TemplateFolderData1; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _TemplateFolderData1 = value; }
        }

        public DataTemplate TemplateFileSearch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _TemplateFileSearch; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _TemplateFileSearch = value; }
        }

        public DataTemplate TemplateFolderSearch
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _TemplateFolderSearch; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _TemplateFolderSearch = value; }
        }
    }
}
