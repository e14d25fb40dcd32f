/*
 * Routed event arguments that carry a list of file paths along with the event, set through the
 * constructor and exposed as a settable property.
 */
using System.Collections.Generic;
using System.Windows;

namespace OneCommander
{
    public class ShellRoutedEventArgs : RoutedEventArgs
    {
        List<string> _FilesList;
        public List<string> FilesList
        {
            get { return _FilesList; }
            set { _FilesList = value; }
        }

        public ShellRoutedEventArgs(RoutedEvent routedEvent, List<string> fileslist)
            : base(routedEvent)
        {
            this.FilesList = fileslist;
        }

    }

}
