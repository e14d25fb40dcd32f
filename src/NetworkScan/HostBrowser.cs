/*
 * Checks whether a host answers a ping and lists the shares it exposes. GetShares builds a path by
 * placing the host name between two looked-up strings. When asked, it drops and re-creates the
 * connection to that path, then asks GetNetShares for the host's shares and wraps each one of type
 * zero in a ShareData holding its name and full path.
 */
using Cryptography.Utilities;

namespace NetworkScan {
    internal class HostBrowser
    {
        public bool IsHostReachable(string host)
        {
            bool reachable = false;
            using System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
            // A PingException leaves reachable false, as does any reply status other than Success.
            try
            {
                System.Net.NetworkInformation.PingReply reply = pingSender.Send(host);
                reachable = (reply.Status == System.Net.NetworkInformation.IPStatus.Success);
            }
            catch (System.Net.NetworkInformation.PingException)
            {
            }
            return reachable;
        }
        public System.Collections.ObjectModel.ObservableCollection<object> GetShares(string host, bool reconnect)
        {
            string hostUnc = CryptoHelper.LookupString(1866) + host + CryptoHelper.LookupString(1874);
            // The return values of both calls are ignored, and the connection is re-made with null
            // user name and password.
            if (reconnect)
            {
                ConnectToNas.PinvokeWindowsNetworking.disconnectRemote(hostUnc);
                ConnectToNas.PinvokeWindowsNetworking.connectToRemote(hostUnc, null, null, true);
            }

            System.Collections.ObjectModel.ObservableCollection<object> shareItems = new System.Collections.ObjectModel.ObservableCollection<object>();

            OneCommander.GetNetShares net = new OneCommander.GetNetShares();

            OneCommander.GetNetShares.SHARE_INFO_1[] shares = net.EnumNetShares(host);

            foreach (OneCommander.GetNetShares.SHARE_INFO_1 share in shares)
            {
                // Only type-0 entries are kept, which also drops the placeholder entry
                // EnumNetShares returns on failure, since that entry has type 10.
                if (share.shi1_type == 0)
                {
                    string val = share.shi1_netname.ToString();
                    // The item's path is hostUnc with the share name appended directly, with
                    // nothing added between them.
                    shareItems.Add(new OneCommander.ShareData(val, hostUnc + val));
                }
            }
            return shareItems;
        }
    }
}
