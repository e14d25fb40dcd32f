/*
 * Event data telling a handler whether this process is the first instance and which arguments it
 * got; only this assembly can create it.
 */
using System;

namespace SingleInstanceApplication
{
    public class InstanceCallbackEventArgs : EventArgs
    {
        internal InstanceCallbackEventArgs(bool isFirstInstance, string[] commandLineArgs)
        {
            IsFirstInstance = isFirstInstance;
            // The array is stored as given, not copied.
            CommandLineArgs = commandLineArgs;
        }

        public bool IsFirstInstance { get; private set; }

        public string[] CommandLineArgs { get; private set; }
    }
}
