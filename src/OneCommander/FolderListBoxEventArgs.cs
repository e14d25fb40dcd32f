namespace OneCommander
{
    using System;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Carries which panel a folder list notification concerns, a message, and whether a refresh is
    /// wanted.
    /// </summary>
    public class FolderListBoxEventArgs : EventArgs
    {
        private string mMessage;
        /// <summary>
        /// Plain int with no range check; any value is stored as given.
        /// </summary>
        private int mPanel;
        private bool mRefresh;
        public string Message
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                return this.mMessage;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.mMessage = value;
            }
        }
        public int Panel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                return this.mPanel;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.mPanel = value;
            }
        }
        public bool Refresh
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {

                return this.mRefresh;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.mRefresh = value;
            }
        }
    }
}
