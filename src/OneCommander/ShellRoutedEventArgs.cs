using System.Collections.Generic;
using System.Windows;
using System.Runtime.CompilerServices;

namespace OneCommander
{
    /// <summary>
    /// Routed event arguments that carry a list of file paths along with the event.
    /// </summary>
    public class ShellRoutedEventArgs : RoutedEventArgs
    {
        List<string> _FilesList;
        public List<string> FilesList
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _FilesList; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _FilesList = value; }
        }

        /// <summary>
        /// The list is stored by reference, so a later change by the caller is visible to handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ShellRoutedEventArgs(RoutedEvent routedEvent, List<string> fileslist)
            : base(routedEvent)
        {
            this.FilesList = fileslist;
        }

    }

}
