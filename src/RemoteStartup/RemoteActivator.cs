/*
 * Keeps, in static fields, whether this process is the first instance and what command-line
 * arguments it got. Because the class derives from MarshalByRefObject, another application domain
 * can call Configure through a proxy. Static fields are per domain, so the values land in the
 * domain where this object lives.
 */
using System;
using System.Security.Permissions;

namespace RemoteStartup
{
    /// <summary>
    /// Each caller in the chain must hold full trust, or the demand throws a security exception.
    /// </summary>
    [Serializable, PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    internal class RemoteActivator : MarshalByRefObject
    {
        private static bool isFirstInstance;
        private static string[] commandLineArgs;

        public static bool GetIsFirstInstance()
        {
            return isFirstInstance;
        }

        internal static void SetIsFirstInstance(bool value)
        {
            isFirstInstance = value;
        }

        public static string[] GetCommandLineArgs()
        {
            return commandLineArgs;
        }

        internal static void SetCommandLineArgs(string[] args)
        {
            commandLineArgs = args;
        }

        /// <summary>
        /// An instance method, so it can be reached through a proxy to write this domain's statics.
        /// </summary>
        public void Configure(bool firstInstance, string[] args)
        {
            SetIsFirstInstance(firstInstance);
            SetCommandLineArgs(args);
        }
    }

}
