/*
 * Keeps one running instance per name on the machine, using a named EventWaitHandle to detect an
 * earlier instance and .NET Remoting over IPC to hand over command-line arguments. The first
 * instance creates the event, and a thread-pool wait on it invokes the callback whenever it is
 * signalled. It also publishes RemoteActivator as a singleton remoting service. A later instance
 * calls Configure on that service with its first-instance flag and arguments, signals the event,
 * and exits the process. The callback reads the flag and arguments from RemoteActivator's static
 * state.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.Serialization.Formatters;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Cryptography.Utilities;
using RemoteStartup;

namespace SingleInstanceApplication
{
    /// <summary>
    ///     Starts a single instance application or activates the existing instance depending on input parameters.
    /// </summary>
    public static class ApplicationInstanceManager
    {

        /// <param name="name">
        ///  name is used to uniquely identify the application across the machine. Only one application instance with the given
        ///     name will execute.
        /// </param>
        /// <param name="callback">
        ///   callback method will be called within the original instance if a second instance is attempted to be created.
        ///     Arguments are passed in from the second instance. Note, the method will be execute within a different thread than the 
        ///     original instance, so make sure to code this accordingly.
        /// </param>
        public static bool CreateSingleInstance(string name,
            EventHandler<InstanceCallbackEventArgs> callback)
        {
            EventWaitHandle eventWaitHandle = null;

            // The event name combines the machine name with the caller's name, so instances look
            // for the same handle.
            string eventName = string.Format(CryptoHelper.LookupString(878), Environment.MachineName, name);

            // The flag defaults to not-first, and OpenExisting failing is what marks this process
            // as first. The catch takes any exception, so any failure to open counts as no earlier
            // instance.
            RemoteActivator.SetIsFirstInstance(false);
            RemoteActivator.SetCommandLineArgs(Environment.GetCommandLineArgs());
            try
            {
                eventWaitHandle = EventWaitHandle.OpenExisting(eventName);
            }
            catch
            {
                RemoteActivator.SetIsFirstInstance(true);
            }

            if (RemoteActivator.GetIsFirstInstance())
            {
                // AutoReset means each Set releases one wait. A timeout of -1 with executeOnlyOnce
                // set to false keeps the registration alive, so the callback runs for every later
                // instance.
                eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                ThreadPool.RegisterWaitForSingleObject(eventWaitHandle, OnProcessEvent, callback, -1, false);
                eventWaitHandle.Close();
                CreateRemoteService(name);

            }
            else
            {
                // Configure is called before the event is Set, so the remote call has returned by
                // the time the first instance's callback is triggered.
                SignalFirstInstance(name);
                if (eventWaitHandle != null)
                {
                    eventWaitHandle.Set();
                }

                // Exits the process, so this method only ever returns to a caller in the first
                // instance, returning true.
                Environment.Exit(0);
            }
            return RemoteActivator.GetIsFirstInstance();
        }

        /// <summary>
        /// Registers a client channel only for this call, gets a proxy from a URL built from the
        /// machine name and channel name, and calls Configure. Exceptions from the call are
        /// swallowed, so the caller still sets the event if the service cannot be reached.
        /// </summary>
        private static void SignalFirstInstance(string channelName)
        {
            IpcClientChannel secondInstanceChannel = new IpcClientChannel();

            ChannelServices.RegisterChannel(secondInstanceChannel, true);

            RemoteActivator firstInstanceRemoteServiceReference =
                Activator.GetObject(
                    typeof(RemoteActivator),
                    string.Format(CryptoHelper.LookupString(896), Environment.MachineName, channelName)) as RemoteActivator;

            if (firstInstanceRemoteServiceReference != null)
            {
                try
                {
                    firstInstanceRemoteServiceReference.Configure(
                        RemoteActivator.GetIsFirstInstance(),
                        RemoteActivator.GetCommandLineArgs());
                }
                catch { }
            }

            ChannelServices.UnregisterChannel(secondInstanceChannel);
        }

        /// <summary>
        /// Serves RemoteActivator under the URI channelName on an IPC port named after the machine
        /// and channel. Only the current user's account is authorized to connect, and
        /// TypeFilterLevel.Low limits which types the server will deserialize.
        /// </summary>
        private static void CreateRemoteService(string channelName)
        {
            IDictionary channelProperties = new Hashtable();
            channelProperties["name"] = Environment.MachineName + channelName;
            channelProperties["portName"] = Environment.MachineName + channelName;
            using (WindowsIdentity currentIdentity = WindowsIdentity.GetCurrent())
            {
                channelProperties["authorizedGroup"] = currentIdentity.Name;
            }

            BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
            serverProvider.TypeFilterLevel = TypeFilterLevel.Low;

            IpcServerChannel serverChannel =
                new IpcServerChannel(channelProperties, serverProvider);

            ChannelServices.RegisterChannel(serverChannel, true);

            RemotingConfiguration.RegisterWellKnownServiceType(
                typeof(RemoteActivator),
                channelName, WellKnownObjectMode.Singleton);

            var currentProcess = Process.GetCurrentProcess();

            currentProcess.Exited += delegate
            {
                ChannelServices.UnregisterChannel(serverChannel);
            };
        }

        /// <summary>
        /// Runs on a thread-pool thread. The state is the callback registered in
        /// CreateSingleInstance, and it is also passed as the sender; with an infinite timeout,
        /// timedOut is not expected to be true.
        /// </summary>
        private static void OnProcessEvent(
            object state, bool timedOut)
        {
            EventHandler<InstanceCallbackEventArgs> callback =
                state as EventHandler<InstanceCallbackEventArgs>;

            if(callback == null)
            {
                return;
            }

            callback(
                state,
                new InstanceCallbackEventArgs(
                    RemoteActivator.GetIsFirstInstance(),
                    RemoteActivator.GetCommandLineArgs()));
        }
    }
}
