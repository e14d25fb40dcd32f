/*
 * Connects to and disconnects from network shares through the Windows WNet functions in mpr.dll.
 * Both public operations return null on success, or a readable message that TranslateStatus looks
 * up from the static table of Windows error codes.
 */
using System;
using System.Runtime.InteropServices;

namespace ConnectToNas
{
    public class PinvokeWindowsNetworking
    {
        /// <summary>
        /// Flag values passed to the native calls; NO_ERROR is the zero return that both calls give
        /// on success.
        /// </summary>
        private const int RESOURCETYPE_DISK = 0x1;
        private const int CONNECT_UPDATE_PROFILE = 0x1;
        private const int CONNECT_INTERACTIVE = 0x8;
        private const int CONNECT_PROMPT = 0x10;
        private const int NO_ERROR = 0;

        /// <summary>
        /// Pairs a Windows error code with the text shown to the caller.
        /// </summary>
        private struct ErrorEntry
        {
            public int Code;
            public string Message;

            public ErrorEntry(int code, string message)
            {
                Code = code;
                Message = message;
            }
        }

        /// <summary>
        /// Sequential layout keeps the fields in the order the native NETRESOURCE structure
        /// expects, and as a class it is passed by reference.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class NetResource
        {
            public int Scope;
            public int Type;
            public int DisplayType;
            public int Usage;
            /// <summary>
            /// An empty LocalName asks for a connection without mapping a local drive letter.
            /// </summary>
            public string LocalName = "";
            public string RemoteName = "";
            public string Comment = "";
            public string Provider = "";
        }

        #region Whats Ur Status
        /// <summary>
        /// Searched in order, so the first entry for a code is the one used.
        /// </summary>
        private static ErrorEntry[] AllConnectionStatus =
            {
                    new ErrorEntry(5,"Access is denied"),
                    new ErrorEntry(85,"The local device name is already in use"),
                    new ErrorEntry(1200,"The device name is not a valid name"),
                    new ErrorEntry(67,"Network path not found"),
                    new ErrorEntry(1204,"The specified provider name is invalid"),
                    new ErrorEntry(1223,"The operation was canceled"),
                    new ErrorEntry(1208,"The password must be less than 256 characters"),
                    new ErrorEntry(487,"The device name is already bound"),
                    new ErrorEntry(87,"The parameter is incorrect"),
                    new ErrorEntry(1216,"The system cannot find the network path between 2 computers."),
                    new ErrorEntry(234,"Please verify your username and password"),
                    new ErrorEntry(259,"There are no more entries."),
                    new ErrorEntry(1203,"The network path was not found."),
                    new ErrorEntry(1222,"The network is not present or not started."),
                    new ErrorEntry(1206,"The filename or extension is too long."),
                    new ErrorEntry(1205,"The network location cannot be reached."),
                    new ErrorEntry(2404,"The device is in use by an active process and cannot be disconnected."),
                    new ErrorEntry(1208,"The password must be less than 256 characters"),
                    new ErrorEntry(2250,"This network connection does not exist."),
                    new ErrorEntry(2401,"This network connection has files open or requests pending.")
                };

        /// <summary>
        /// Linear scan of the table; an unlisted code such as 53 yields "Error 53".
        /// </summary>
        private static string TranslateStatus(int status)
        {
            foreach (var s in AllConnectionStatus)
                if (s.Code == status)
                    return s.Message;
            return "Error " + status;
        }
        #endregion Whats your Status

        #region win32 Function
            /// <summary>
            /// With force set to false, disconnecting can fail while files are open or requests are
            /// pending.
            /// </summary>
            [DllImport("mpr.dll")]
            private static extern int WNetCancelConnection2(string name, int flags, bool force);

            // http://msdn.microsoft.com/en-us/library/aa385413.aspx
            [DllImport("mpr.dll")]
            private static extern int WNetUseConnection(
                IntPtr hwndOwner,
                NetResource lpNetResource,
                string lpPassword,
                string lpUserID,
                int dwFlags,
                string AccessName,
                string BufferSize,
                string Result);
        #endregion win32 Function

        #region Windows Function
        /// <summary>
        /// Non-interactive overload that always uses the supplied credentials.
        /// </summary>
        public static string connectToRemote(string remoteUNC, string username, string password)
        {
            return connectToRemote(remoteUNC, username, password, false);
        }

        
        public static string connectToRemote(string remoteUNC, string username, string password, bool promptUser)
        {
            // Only the type and the UNC path are set; every other field keeps its default.
            NetResource nr = new NetResource();
            nr.Type = RESOURCETYPE_DISK;
            nr.RemoteName = remoteUNC;

            int ret;
            // When prompting, empty credentials and CONNECT_INTERACTIVE | CONNECT_PROMPT (0x18)
            // let the system ask the user. Otherwise flags are 0, so CONNECT_UPDATE_PROFILE is not
            // set, and the password is passed before the user name, matching the native parameter
            // order.
            if (promptUser)
                ret = WNetUseConnection(System.IntPtr.Zero, nr, "", "", CONNECT_INTERACTIVE | CONNECT_PROMPT, null, null, null);
            else
                ret = WNetUseConnection(System.IntPtr.Zero, nr, password, username, 0, null, null, null);
            
            // Null signals success; any other code becomes a message.
            if (ret == NO_ERROR)
                return null;
            else
                return TranslateStatus(ret);
        }

        public static string disconnectRemote(string remoteUNC)
        {
            // CONNECT_UPDATE_PROFILE is passed so the connection is also dropped from the user
            // profile.
            int ret = WNetCancelConnection2(remoteUNC, CONNECT_UPDATE_PROFILE, false);
            if (ret == NO_ERROR) return null;
            return TranslateStatus(ret);
        }
        #endregion Windows Function
    }
}
