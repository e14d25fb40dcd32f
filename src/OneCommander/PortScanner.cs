/*
 * Finds which of 254 addresses on the local network answer a ping, and provides a bindable
 * computer entry whose name is filled in by a reverse DNS lookup. run_ping_probe starts all the
 * asynchronous pings and blocks on a shared countdown until every completion handler has
 * signalled. It then raises ProbeCompleted with the addresses that replied. The address list, lock
 * and countdown are static, so every PortScanner instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Cryptography.Utilities;

namespace OneCommander
{
    public class PingProbeCompletedArguments : EventArgs
    {
        public List<string> ip_adresses_list_of_host;
    }
    public delegate void PingProbeCompleted(object sender, PingProbeCompletedArguments e);
    public class PortScanner
    {
        public event PingProbeCompleted ProbeCompleted;

        /// <summary>
        /// The callbacks add to this list from other threads, holding threadlock while they do so.
        /// </summary>
        private static List<string> ip_adresses_list_of_host = new List<string>();
        private static object threadlock = new object();
        /// <summary>
        /// The countdown is non-null only while a probe runs, and run_ping_probe uses it as a busy
        /// flag.
        /// </summary>
        private static CountdownEvent countdown = null;
        public void run_ping_probe()
        {
            if (countdown != null)
                return;
            ip_adresses_list_of_host.Clear();
            countdown = null;
            // The countdown starts at 1 so that it cannot reach zero while pings are still being
            // issued; the Signal after the loop releases this extra count.
            countdown = new CountdownEvent(1);
            string myhost_ip = GetLocalIPAddress();
            // Keeps the local address up to and including the last occurrence of the looked-up
            // separator, so only the part after it varies.
            string subnetPrefix = myhost_ip.Substring(0, myhost_ip.LastIndexOf(CryptoHelper.LookupString(4908)) + 1);

            // Probes the addresses ending in 1 through 254, skipping 0 and 255.
            for (int ip = 1; ip < 255; ip++)
            {
                string host = subnetPrefix + ip.ToString();
                Ping ping = new Ping();
                ping.PingCompleted += new PingCompletedEventHandler(Ping_completed);
                // The count is added before SendAsync, so a fast completion cannot signal before
                // its own count exists.
                countdown.AddCount();
                // The timeout is 1000 ms, and the address is passed as user state so the handler
                // knows which host replied.
                ping.SendAsync(host, 1000, host);
            }

            countdown.Signal();
            // Blocks the caller until all 254 callbacks and the initial count have signalled.
            countdown.Wait();

            var args = new PingProbeCompletedArguments();
            // The event receives the static list itself, which the next probe clears.
            args.ip_adresses_list_of_host = ip_adresses_list_of_host;
            // The event is raised without a null check, so a subscriber must be attached before a
            // probe runs.
            ProbeCompleted(this, args);
            // Because countdown is cleared only after the handlers return, a probe started from
            // inside a ProbeCompleted handler returns at once.
            countdown = null;
        }

        private void Ping_completed(object sender, PingCompletedEventArgs e)
        {
            string ip = (string)e.UserState;
            if (e.Reply != null && e.Reply.Status == IPStatus.Success)
            {
                lock (threadlock)
                {
                    ip_adresses_list_of_host.Add(ip);
                }
            }
            // Runs for failed, errored and cancelled pings too (these have no Reply), otherwise
            // Wait would never return.
            countdown.Signal();
        }

        private string GetLocalIPAddress()
        {
            IPHostEntry host;
            string localIP = CryptoHelper.LookupString(4914);
            host = Dns.GetHostEntry(Dns.GetHostName());
            // If the host has several IPv4 addresses, the last one listed wins; with none, the
            // looked-up fallback is returned.
            foreach (IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == AddressFamily.InterNetwork)
                {
                    localIP = ip.ToString();
                }
            }
            return localIP;
        }
    }


    /// <summary>
    /// Holds an IP address and a display name that starts as the IP. The name may later be replaced
    /// by the host name from a reverse lookup, and changes to it are announced through
    /// PropertyChanged.
    /// </summary>
    public class ComputerData : System.ComponentModel.INotifyPropertyChanged
    {
        private string ipAddress = null;
        private string computerName = null;
        System.Threading.CancellationTokenSource taskSource = new System.Threading.CancellationTokenSource();
        private System.ComponentModel.PropertyChangedEventHandler propertyChangedHandler;

        public string IP
        {
            get
            {
                return ipAddress;
            }
            set
            {
                // Unlike ComputerName, changing IP raises no notification.
                if (ipAddress != value)
                {
                    ipAddress = value;
                }
            }
        }

        public string ComputerName
        {
            get
            {
                return computerName;
            }
            set
            {
                if (computerName != value)
                {
                    computerName = value;
                    this.NotifyPropertyChanged(CryptoHelper.LookupString(4920));
                }
            }
        }

        public ComputerData(string ip)
        {
            ipAddress = ip;
            // No handler can be attached yet, so the notification sent by this setter reaches no
            // one.
            ComputerName = ip;
            string myip = ipAddress;
            // If the lookup yields a name, the setter raises PropertyChanged from the background
            // task. A SocketException or an empty name leaves the IP as the name.
            FactoryIPResolve.factory.StartNew(
                () =>
                {
                    string Name = "";
                    try
                    {
                        System.Net.IPHostEntry entry = System.Net.Dns.GetHostEntry(myip);
                        Name = entry.HostName;
                    }
                    catch (SocketException)
                    { }
                    if (Name != "")
                    {
                        ComputerName = Name;
                    }
                }, taskSource.Token);
        }

        /// <summary>
        /// Takes the given name as it is, with no lookup and no notification.
        /// </summary>
        public ComputerData(string ip, string name)
        {
            ipAddress = ip;
            computerName = name;
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                var was_null = (propertyChangedHandler == null);
                propertyChangedHandler += value;
                var is_not_null = (propertyChangedHandler != null);
                // When the first handler is attached, the token source is replaced with a new one.
                if (was_null && is_not_null)
                {
                    restart_token();
                }
            }
            remove
            {
                var was_not_null = (propertyChangedHandler != null);
                propertyChangedHandler -= value;
                var is_null = (propertyChangedHandler == null);
                // When the last handler is removed, the current token source is cancelled.
                if (was_not_null && is_null)
                {
                    stop_token();
                }
            }
        }

        private void restart_token()
        {
            taskSource.Dispose();
            taskSource = new System.Threading.CancellationTokenSource();
        }

        private void stop_token()
        {
            taskSource.Cancel();
        }

        private void NotifyPropertyChanged(string full_property_name)
        {
            // The delegate is copied before the null check, so a concurrent remove cannot null it
            // between the check and the call.
            System.ComponentModel.PropertyChangedEventHandler handler = propertyChangedHandler;
            if (handler != null)
            {
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(full_property_name));
            }
        }
    }
}
