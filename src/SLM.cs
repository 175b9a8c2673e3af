/*
 * Wraps the Sentinel RMS client library behind ISLM by forwarding each instance method to a
 * P/Invoke declaration in the nested Lsapi class. The int status comes back unchanged, and callers
 * test it with IsSuccessCode. The two info wrappers fill the struct size field before forwarding.
 * The calls that fill a StringBuilder leave sizing that buffer to the caller.
 */
using System.Runtime.InteropServices;
using System.Text;
using TalbeRia.Interfaces;

namespace TalbeRia
{
    /// <summary>
    /// The calls into the Sentinel RMS client library, lsapiw32.dll, which DllDeployer unpacks and
    /// loads. Each returns the library's status; 0 is success.
    /// </summary>
    public class SLM : ISLM
    {
        public int VLSinitialize()
        {
            return Lsapi.VLSinitialize();
        }

        public int VLScleanUp()
        {
            return Lsapi.VLScleanup();
        }

        public int VLSerrorHandle(bool on)
        {
            // The bool is passed as 1 or 0 because the import takes an int flag.
            return Lsapi.VLSerrorHandle(on ? 1 : 0);
        }

        public int VLSdisableLocalRenewal()
        {
            return Lsapi.VLSdisableLocalRenewal();
        }

        public int VLSsetContactServer(string server)
        {
            // The name is marshalled as an ANSI string, as declared in Lsapi, and a null string
            // goes through as a null pointer.
            return Lsapi.VLSsetContactServer(server);
        }

        public int VLSgetVersions(string featureName, int bufferSize, StringBuilder versions, StringBuilder error)
        {
            // The library writes into the caller's StringBuilders; bufferSize is passed as given
            // and is not checked against their capacity here.
            return Lsapi.VLSgetVersions(featureName, bufferSize, versions, error);
        }

        /// <summary>
        /// Sets structSz before the call, as the library requires.
        /// </summary>
        public int WrapperVLSgetFeatureInfo(string name, string version, int index, string unitName, ref VLSFeatureInfo featureInfo)
        {
            // Marshal.SizeOf on the struct measures its unmanaged layout, which is the size the
            // library is told it may fill.
            featureInfo.structSz = Marshal.SizeOf(featureInfo);
            return Lsapi.VLSgetFeatureInfo(name, version, index, unitName, ref featureInfo);
        }

        public int WrapperVLSgetServerInfo(string server, ref VLSservInfo servInfo)
        {
            // Same size stamp as for feature info; the import takes the struct first and the
            // server name second, so the arguments are swapped here.
            servInfo.structSz = Marshal.SizeOf(servInfo);
            return Lsapi.VLSgetServerInfo(ref servInfo, server);
        }

        public int WrapperVLSgetLeaderServerName(StringBuilder leaderName, int leaderNameLength)
        {
            // leaderNameLength is passed unchanged as the length the library gets for the buffer.
            return Lsapi.VLSgetLeaderServerName(leaderName, leaderNameLength);
        }

        public int VLSaddFeatureToFile(string license, string path, string machine, ref CHALLENGE challenge)
        {
            // challenge goes by reference, so the library can read and change the caller's struct.
            return Lsapi.VLSaddFeatureToFile(license, path, machine, ref challenge);
        }

        public bool IsSuccessCode(int status)
        {
            return status == 0;
        }

        /// <summary>
        /// Both overloads let signed and unsigned status values be compared to 0 without a cast.
        /// </summary>
        public bool IsSuccessCode(uint status)
        {
            return status == 0;
        }

        /// <summary>
        /// The library's exported functions, by their names.
        /// </summary>
        private static class Lsapi
        {
            /// <summary>
            /// Each import names the library by file name only, so the loader resolves it by the
            /// usual Windows search on the first call to any of these functions.
            /// </summary>
            private const string LibName = "lsapiw32.dll";

            /// <summary>
            /// With CharSet.Ansi and no ExactSpelling, the runtime looks up each export by the name
            /// as written, and then with an A suffix.
            /// </summary>
            [DllImport(LibName, CharSet = CharSet.Ansi)]
            public static extern int VLSinitialize();

            [DllImport(LibName, CharSet = CharSet.Ansi)]
            public static extern int VLScleanup();

            [DllImport(LibName, CharSet = CharSet.Ansi)]
            public static extern int VLSerrorHandle(int flag);

            [DllImport(LibName, CharSet = CharSet.Ansi)]
            public static extern int VLSdisableLocalRenewal();

            [DllImport(LibName, CharSet = CharSet.Ansi)]
            public static extern int VLSsetContactServer(string serverName);

            [DllImport(LibName, CharSet = CharSet.Ansi)]
            public static extern int VLSgetVersions(string featureName, int bufferSize, StringBuilder versions, StringBuilder error);

            [DllImport(LibName, CharSet = CharSet.Ansi)]
            public static extern int VLSgetFeatureInfo(string name, string version, int index, string unitName, ref VLSFeatureInfo featureInfo);

            [DllImport(LibName, CharSet = CharSet.Ansi)]
            public static extern int VLSgetServerInfo(ref VLSservInfo servInfo, string unitName);

            [DllImport(LibName, CharSet = CharSet.Ansi)]
            public static extern int VLSgetLeaderServerName(StringBuilder leaderName, int leaderNameLength);

            [DllImport(LibName, CharSet = CharSet.Ansi)]
            public static extern int VLSaddFeatureToFile(string license, string fileName, string unitName, ref CHALLENGE challenge);
        }
    }
}
