using System.Windows.Controls;

namespace OneCommander
{
    /// <summary>
    /// The list of drives, pinned folders and buttons beside the folder panes.
    /// </summary>
    public class DrivesListBox : ListBox
    {
    }
}
