using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;
using System.Security;

namespace TalbeRia
{
    /// <summary>
    /// Networkbrowser that will retrieve computers based on specific computer types
    /// </summary>
    public sealed class NetworkBrowser
    {
        /// <summary>
        /// Field order and types must match the native SERVER_INFO_100 layout, since entries are
        /// read with PtrToStructure at sizeOf strides.
        /// </summary>
        public struct _SERVER_INFO_100
        {
            internal int sv100_platform_id;
            [MarshalAs(UnmanagedType.LPWStr)]
            internal string sv100_name;
        }

        /// <summary>
        /// The server types that NetServerEnum lists.
        /// </summary>
        public enum ServerType : uint
        {
            SV_TYPE_ALL = 0xFFFFFFFF
        }

        [DllImport("Netapi32", CharSet = CharSet.Auto, SetLastError = true), SuppressUnmanagedCodeSecurity]
        public static extern int NetServerEnum(
            string ServerName, // must be null
            int dwLevel,
            ref IntPtr pBuf,
            int dwPrefMaxLen,
            out int dwEntriesRead,
            out int dwTotalEntries,
            uint dwServerType,
            string domain, // null for login domain
            out int dwResumeHandle
            );

        [DllImport("Netapi32", SetLastError = true), SuppressUnmanagedCodeSecurity]
        public static extern int NetApiBufferFree(IntPtr pBuf);

        public bool GetAllNetworkComputers(ref ObservableCollection<string> colGeneralServers, ref string err)
        {
            return GetNetworkComputersOfGivenType(ServerType.SV_TYPE_ALL, ref colGeneralServers, ref err);
        }

        /// <summary>
        /// Gets a list of network computers of the given computer service type
        /// </summary>
        /// <param name="serverType">Type of computers that should be retrieved</param>
        /// <param name="colServerNames">All the servers of the given service type</param>
        public bool GetNetworkComputersOfGivenType(ServerType serverType, 
                                                   ref ObservableCollection<String> colServerNames, ref string Error)
        {
            colServerNames = new ObservableCollection<string>();
            IntPtr pBuf = new IntPtr();
            IntPtr pTmpBuf;
            int entriesRead;
            int totalEntries;
            int resHandle;
            // get size of structure
            int sizeOfInfo = Marshal.SizeOf(typeof(_SERVER_INFO_100));

            try
            {
                // Level 100 selects _SERVER_INFO_100 records. A preferred length of -1 lets the
                // API allocate a buffer large enough for all entries.
                if (NetServerEnum(null, 100, ref pBuf, -1, out entriesRead, out totalEntries, (uint)serverType, null, out resHandle) == 0)
                {
                    for (int i = 0; i < totalEntries; i++)
                    {
                        pTmpBuf = new IntPtr(pBuf.ToInt64() + (i * sizeOfInfo));
                        _SERVER_INFO_100 svrInfo = (_SERVER_INFO_100)Marshal.PtrToStructure
                                                                    (pTmpBuf, typeof(_SERVER_INFO_100));
                        colServerNames.Add(svrInfo.sv100_name);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Error = TalbeRia.Global.GetString("ErrorRetrievingNetworkComputers") + ": " + ex.Message;
                return false;
            }
            finally
            {
                // Runs on every path, including when the enumeration call failed.
                NetApiBufferFree(pBuf);
            }
        }
    }
}
