/*
 * Connects to a network share with explicit credentials through NetUseAdd, remembers its path, and
 * drops that connection with NetUseDel when disposed. Callers wrap it in a using block: call
 * NetUseWithCredentials, read the share, and let Dispose remove the connection. Dispose deletes
 * once, for any path passed in, even one whose connection attempt failed.
 */
using System;
using System.Runtime.InteropServices;

namespace DICommon.Helper
{
    /// <summary>
    /// Opens a connection to a network share (UNC path) with the given credentials, and closes it
    /// when disposed. Uses the Windows network API (netapi32).
    /// </summary>
    public class UNCAccessWithCredentials : IDisposable
    {
        private const int NO_ERROR = 0;
        private const int USE_LOTS_OF_FORCE = 2;

        /// <summary>
        /// The field order and Unicode strings must match the native USE_INFO_2 layout; reordering
        /// fields would garble the call.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct USE_INFO_2
        {
            internal string ui2_local;
            internal string ui2_remote;
            internal string ui2_password;
            internal uint ui2_status;
            internal uint ui2_asg_type;
            internal uint ui2_refcount;
            internal uint ui2_usecount;
            internal string ui2_username;
            internal string ui2_domainname;
        }

        [DllImport("NetApi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint NetUseAdd(string uncServerName, uint level, ref USE_INFO_2 buf, out uint parmError);

        [DllImport("NetApi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern uint NetUseDel(string uncServerName, string useName, uint forceCond);

        private string uncPath;
        private bool disposed;

        /// <summary>
        /// Connects to the share with the credentials. Returns false when the connection fails.
        /// </summary>
        public bool NetUseWithCredentials(string uncPath, string user, string domain, string password)
        {
            this.uncPath = uncPath;
            try
            {
                // ui2_local stays null, so no drive letter is mapped; asg_type 0 asks for a disk
                // share.
                USE_INFO_2 useInfo = new USE_INFO_2
                {
                    ui2_remote = uncPath,
                    ui2_username = user,
                    ui2_domainname = domain,
                    ui2_password = password,
                    ui2_asg_type = 0,
                    ui2_usecount = 1
                };

                uint paramErrorIndex;
                // Level 2 tells the API to read a USE_INFO_2; the null server name means the local
                // computer.
                uint returnCode = NetUseAdd(null, 2, ref useInfo, out paramErrorIndex);
                // A nonzero Windows error code gives false without logging; the catch only sees
                // managed exceptions such as a missing DLL.
                return returnCode == NO_ERROR;
            }
            catch (Exception ex)
            {
                LogManager.Error("Error connecting to " + uncPath, typeof(UNCAccessWithCredentials), ex);
                return false;
            }
        }

        /// <summary>
        /// Closes the connection to the share.
        /// </summary>
        private bool NetUseDelete()
        {
            try
            {
                // Force level 2 removes the connection even when files on the share are still
                // open.
                uint returnCode = NetUseDel(null, uncPath, USE_LOTS_OF_FORCE);
                return returnCode == NO_ERROR;
            }
            catch (Exception ex)
            {
                LogManager.Error("Error disconnecting from " + uncPath, typeof(UNCAccessWithCredentials), ex);
                return false;
            }
        }

        public void Dispose()
        {
            // Without a path there is nothing to disconnect, and the flag keeps a second Dispose
            // from deleting again.
            if (!disposed && !string.IsNullOrEmpty(uncPath))
            {
                NetUseDelete();
            }
            disposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
