/*
 * Defines fixed, sequential memory layouts for structures exchanged with native code through
 * platform invoke, status enums for license server validation and license update and install
 * flows, and kernel32 imports for loading a native library at run time. Each layout fixes every
 * field's size, so the marshaler copies exactly the bytes the native side expects: strings are
 * fixed-length ANSI buffers and arrays are stored inline. LoadLibrary yields a module handle,
 * GetProcAddress finds exports in it by name, and FreeLibrary releases it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Controls;

namespace TalbeRia
{
    #region Interface to lsapiw32.dll (Sentinel RMS functions)

    /// <summary>
    /// Three 32-bit values and a 30-byte ANSI buffer, which Marshal.SizeOf rounds from 42 up to 44
    /// bytes; ChallengeData holds at most 29 characters, because ByValTStr keeps a byte for the
    /// terminating null and truncates longer strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CHALLENGE {
        public uint ulReserved;
        public uint ulChallengedSecret;
        public uint ulChallengeSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 30)] public string ChallengeData;
    }


    /// <summary>
    /// A 4-byte size plus a 16-byte buffer, 20 bytes in all; at most 15 characters fit in
    /// ResponseData.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct CHALLENGERESPONSE {
        public uint ulResponseSize;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string ResponseData;
    }


    /// <summary>
    /// Five 32-byte text fields after the info code, each holding at most 31 characters, for 4 + 5
    /// × 32 = 164 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct LS_LIBVERSION {
        public uint ulInfoCode;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szProtocol;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szPlatform;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szLocale;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string szUnused2;
    }

    /// <summary>
    /// Pack = 4 caps field alignment at four bytes, so an int after an odd-sized string is padded
    /// up to the next 4-byte boundary. Each ByValArray is stored inline, and when marshaling to
    /// native memory every managed array must hold exactly its SizeConst elements or the marshaler
    /// throws an ArgumentException.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct CodeT {
        public int code_type;
        public int additive;
        public int client_server_lock_mode;
        public int holding_crit;
        public int sharing_crit;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public int[] server_locking_crit1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public int[] server_locking_crit2;
        /// <summary>
        /// Seven entries, the same count as nl_client_lock_info, keys_per_node, site_lic_info and
        /// secrets.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public int[] client_locking_crit;


        public int standalone_flag;
        public int out_lic_type;
        public int clock_tamper_flag;
        /// <summary>
        /// 513 bytes leave room for 512 characters plus the terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 513)]
        public string feature_name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 513)]
        public string feature_version;
        public int birth_day;
        public int birth_month;
        public int birth_year;
        public int death_day;
        public int death_month;
        public int death_year;
        public int num_servers;
        /// <summary>
        /// Each element is an inline 64-byte String1, so this array alone takes 11 × 64 = 704
        /// bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public String1[] server_lock_info1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 11)]
        public String1[] server_lock_info2;
        public int num_nl_clients;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public String2[] nl_client_lock_info;
        /// <summary>
        /// A flat array of 7 × 9 = 63 ints; the marshaler keeps no notion of the two factors.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7 * 9)]
        public int[] num_keys;
        public int soft_limit;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public int[] keys_per_node;

        public int num_subnets;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public String4[] site_lic_info;
        public int share_limit;
        public int key_life_units;
        public int key_lifetime;
        public int key_hold_units;
        public int key_holdtime;


        public int num_secrets;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 7)]
        public String3[] secrets;
        /// <summary>
        /// 512 bytes, so vendor_info and plain_vendor_info hold at most 511 characters each, one
        /// fewer than the feature strings.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string vendor_info;

        public int licType;
        public int trialDaysCount;
        public int use_auth_code;
        public int numeric_type;
        public int conversion_time;
        public int isRedundant;
        public int majority_rule;
        public int isCommuter;
        public int commuter_max_checkout_days;
        public int log_encrypt_level;
        public int elan_key_flag;
        public int vendor_code;
        public int version_num;
        public int licensing_crit;
        public int meter_value;
        public int num_features;
        public int key_type;
        public int capacity_flag;
        public int capacity_units;
        public int capacity;
        public int grace_period_flag;
        public int grace_period_calendar_days;
        public int grace_period_elapsed_hours;
        public int overdraft_flag;
        public int overdraft_hours;
        public int overdraft_users;
        public int overdraft_users_isPercent;
        public int local_request_lockcrit_flag;   
        public int local_request_lockcrit_required; 
        public int local_request_lockcrit_float;   
        public int local_request_lockcrit_min_num;
        public int trial_elapsed_hours;
        public int trial_execution_count;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
        public string plain_vendor_info;
    }

    /// <summary>
    /// Fixed-length text entries of CodeT's lock, client, secret and site tables.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct String1 {
        /// <summary>
        /// 64 bytes inline, holding up to 63 characters plus the terminating null; String2, String3
        /// and String4 share this layout.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string str;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct String2 {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string str;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct String3 {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string str;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct String4 {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string str;
    }

    /// <summary>
    /// One license (feature) of a license server. structSz must hold the size of this structure
    /// before the call. Dates are seconds since 1970-01-01 UTC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VLSFeatureInfo {
        public int structSz;
        /// <summary>
        /// Holds at most 24 characters, and version at most 11; longer strings are truncated when
        /// marshaled.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 25)] public string feature_name;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)] public string version;
        public int birth_day;
        public int death_day;
        public int num_licenses;
        public int locking_crit;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string server_locking_info;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)] public string vendor_info;
        public int key_life_time;
        public int is_standalone;
        public int log_encrypt_level;
        public int license_version;
    }

    /// <summary>
    /// The license server's version. structSz must hold the size of this structure before the call.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct VLSservInfo {
        /// <summary>
        /// All five fields are ints, so the structure is 20 bytes and structSz must be 20.
        /// </summary>
        public int structSz;
        public int major_no;
        public int minor_no;
        public int revision_no;
        public int build_no;
    }

    /// <summary>
    /// In-progress states take 1 to 4 and the ready and final states 0xA to 0xE (10 to 14), so the
    /// two groups never overlap.
    /// </summary>
    public enum BravilioBucketUpdateState
    {
        Undefined = 0x0,
        UpdatesPending = 0x1,
        Validating = 0x2,
        DownloadingUpdates = 0x3,
        DownloadingCustomUpdates = 0x4,
        ReadyToInstall = 0xA,
        InstallCompleted = 0xB,
        NoNewUpdates = 0xC,
        NotApplicable = 0xD,
        Error = 0xE
    }

    /// <summary>
    /// Steps run 1 to 6 and success is 0xA (10); the five errors are 0x384 to 0x3AC, that is 900 to
    /// 940 in steps of 10, each paired by name with one step, and WaitingForLicGen has no error.
    /// </summary>
    public enum BravilioLicUpdateState
    {
        Undefined = 0x0,
        ContactingBravilioSupport = 0x1,
        ValidatingSystemWithBravilio = 0x2,
        GettingNewLicList = 0x3,
        WaitingForLicGen = 0x4,
        DownloadingNewLic = 0x5,
        SavingNewLic = 0x6,
        CompletedOK = 0xA,
        ErrorContactingBravilioSupport = 0x384,
        ErrorValidatingSystemWithBravilio = 0x38E,
        ErrorGettingLicList = 0x398,
        ErrorDownloadingLic = 0x3A2,
        ErrorSavingLicToDisk = 0x3AC
    }
    /// <summary>
    /// Undefined (0) is the default value.
    /// </summary>
    public enum LicServerValidateState
    {
        Undefined = 0x0,
        NotRunYet = 0x1,
        ValidatingNow = 0x2,
        ValidateFailed = 0x3,
        ValidatedOK = 0x4
    }
    /// <summary>
    /// ValidationPassed is 0xA (10), not 3; NotDefined (0) is the default.
    /// </summary>
    public enum AccountValidationResult
    {
        NotDefined = 0x0,
        ServerNotFound = 0x1,
        ValidationFailed = 0x2,
        ValidationPassed = 0xA
    }
    public enum BravilioBucketType
    {
        NotDetermined = 0x0,
        Eng = 0x1,
        EngEandC = 0x2,
        EngHysEss = 0x3,
        APM = 0x4,
        University = 0x5,
        MscStd = 0x6,
        MscDedicated = 0x7
    }
    /// <summary>
    /// Its constant is the zero value, so an unassigned BravilioBucketType compares equal to
    /// LicServerTypeNotFound.
    /// </summary>
    public static class LicensingLevelFlags
    {
        /// <summary>
        /// The type of a bucket whose licenses fit no upgrade spec.
        /// </summary>
        public const BravilioBucketType LicServerTypeNotFound = BravilioBucketType.NotDetermined;
    }
    /// <summary>
    /// Ordered from not yet downloaded (1) to succeeded (6), with Undefined (0) as the default.
    /// </summary>
    public enum LicenseUpdateResult
    {
        Undefined = 0x0,
        NotDownloadedYet = 0x1,
        DownloadFailed = 0x2,
        NotInstalledYet = 0x3,
        InstallFailed = 0x4,
        InstalledPreviously = 0x5,
        InstallSucceeded = 0x6
    }

    /// <summary>
    /// Members take the implicit values 0 to 3 in order of rising severity, so None is the default.
    /// </summary>
    public enum MainMsgType {
        None,        // nothing to see here 
        Info,        // just info
        Warning,     // some warnings but mostly OK
        Error        // Bad Error
    }
    #endregion

    // Suppress warnings about missing XML comments for interop code.
    #pragma warning disable 1591
        internal static class NativeMethods
        {

            #region import Kernel32 Dll for load and free library functions

            /// <summary>
            /// Returns the module handle, or IntPtr.Zero if the library can't be loaded; with no
            /// CharSet given, the name is passed as ANSI.
            /// </summary>
            [DllImport("kernel32.dll")]
            public static extern IntPtr LoadLibrary(string dllToLoad);

            /// <summary>
            /// Returns the address of the named export, or IntPtr.Zero if it isn't found; the
            /// address stays valid only while the module is loaded.
            /// </summary>
            [DllImport("kernel32.dll")]
            public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

            /// <summary>
            /// Lowers the module's load count and unloads it at zero, after which its handle and
            /// export addresses must not be used; returns false on failure.
            /// </summary>
            [DllImport("kernel32.dll")]
            public static extern bool FreeLibrary(IntPtr hModule);

            #endregion 

        }
}
