/*
 * Event data for folder list events: a message, a panel number and a refresh flag, each a plain
 * settable property over a private field.
 */
namespace OneCommander
{
    using System;

    public class FolderListBoxEventArgs : EventArgs
    {
        /// <summary>
        /// Unset fields keep their defaults (Message null, Panel 0, Refresh false), so handlers may
        /// see a null Message.
        /// </summary>
        private string mMessage;
        private int mPanel;
        private bool mRefresh;
        public string Message
        {
            get
            {

                return this.mMessage;
            }
            set
            {
                this.mMessage = value;
            }
        }
        public int Panel
        {
            get
            {

                return this.mPanel;
            }
            set
            {
                this.mPanel = value;
            }
        }
        public bool Refresh
        {
            get
            {

                return this.mRefresh;
            }
            set
            {
                this.mRefresh = value;
            }
        }
    }
}
