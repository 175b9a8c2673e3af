/*
 * Maps numeric return codes from the licensing library to English message text. The constructor
 * fills one Hashtable with a message for each constant declared here, and GetErrorMessage looks an
 * int code up in it, falling back to a generic text carrying the number. Each instance builds its
 * own table, so a caller such as SLMBravilioUtil creates one and passes it the code it received.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace TalbeRia
{
    /// <summary>
    /// A class to get the error message text for a Sentinel return code
    /// </summary>
    public class SentinelErrorMessage
    {
        /// <summary>
        /// Codes 0x00 through 0x1C run without gaps; each value becomes a key in errorCodeMessages,
        /// so two constants sharing a value would make the constructor's Add throw.
        /// </summary>
        public const Int32 LS_SUCCESS = 0x00000000;
        public const Int32 VLS_NO_LICENSE_GIVEN = 0x00000001;
        public const Int32 VLS_APP_UNNAMED = 0x00000002;
        public const Int32 VLS_HOST_UNKNOWN = 0x00000003;
        public const Int32 VLS_NO_SERVER_FILE = 0x00000004;
        public const Int32 VLS_NO_SERVER_RUNNING = 0x00000005;
        public const Int32 VLS_APP_NODE_LOCKED = 0x00000006;
        public const Int32 VLS_NO_KEY_TO_RETURN = 0x00000007;
        public const Int32 VLS_RETURN_FAILED = 0x00000008;
        public const Int32 VLS_NO_MORE_CLIENTS = 0x00000009;
        public const Int32 VLS_NO_MORE_FEATURES = 0x0000000A;
        public const Int32 VLS_CALLING_ERROR = 0x0000000B;
        public const Int32 VLS_INTERNAL_ERROR = 0x0000000C;
        public const Int32 VLS_SEVERE_INTERNAL_ERROR = 0x0000000D;
        public const Int32 VLS_NO_SERVER_RESPONSE = 0x0000000E;
        public const Int32 VLS_USER_EXCLUDED = 0x0000000F;
        public const Int32 VLS_UNKNOWN_SHARED_ID = 0x00000010;
        public const Int32 VLS_NO_RESPONSE_TO_BROADCAST = 0x00000011;
        public const Int32 VLS_NO_SUCH_FEATURE = 0x00000012;
        public const Int32 VLS_ADD_LIC_FAILED = 0x00000013;
        public const Int32 VLS_DELETE_LIC_FAILED = 0x00000014;
        public const Int32 VLS_LOCAL_UPDATE = 0x00000015;
        public const Int32 VLS_REMOTE_UPDATE = 0x00000016;
        public const Int32 VLS_VENDORIDMISMATCH = 0x00000017;
        public const Int32 VLS_MULTIPLE_VENDORID_FOUND = 0x00000018;
        public const Int32 VLS_BAD_SERVER_MESSAGE = 0x00000019;
        public const Int32 VLS_CLK_TAMP_FOUND = 0x0000001A;
        public const Int32 VLS_NOT_AUTHORIZED = 0x0000001B;
        public const Int32 VLS_INVALID_DOMAIN = 0x0000001C;
        /// <summary>
        /// Values 0x1D to 0x21 have no constant, so GetErrorMessage returns the generic fallback
        /// for them; for example 30 gives text ending in ':30'.
        /// </summary>
        public const Int32 VLS_LOG_FILE_NAME_NOT_FOUND = 0x00000022;
        public const Int32 VLS_LOG_FILE_NAME_NOT_CHANGED = 0x00000023;
        public const Int32 VLS_FINGERPRINT_MISMATCH = 0x00000024;
        public const Int32 VLS_TRIAL_LIC_EXHAUSTED = 0x00000025;
        public const Int32 VLS_NO_UPDATES_SO_FAR = 0x00000026;
        public const Int32 VLS_ALL_UNITS_RELEASED = 0x00000027;
        public const Int32 VLS_QUEUED_HANDLE = 0x00000028;
        public const Int32 VLS_ACTIVE_HANDLE = 0x00000029;
        public const Int32 VLS_AMBIGUOUS_HANDLE = 0x0000002A;
        public const Int32 VLS_NOMORE_QUEUE_RESOURCES = 0x0000002B;
        public const Int32 VLS_NO_SUCH_CLIENT = 0x0000002C;
        public const Int32 VLS_CLIENT_NOT_AUTHORIZED = 0x0000002D;

        /// <summary>
        /// 0x2E is skipped between VLS_CLIENT_NOT_AUTHORIZED and this code, so it also falls to the
        /// generic text.
        /// </summary>
        public const Int32 VLS_LEADER_NOT_PRESENT = 0x0000002F;
        public const Int32 VLS_SERVER_ALREADY_PRESENT = 0x00000030;
        public const Int32 VLS_SERVER_NOT_PRESENT = 0x00000031;

        public const Int32 VLS_FILE_OPEN_ERROR = 0x00000032;

        /// <summary>
        /// These two sit well above the lower range; 0x84 between them has no entry.
        /// </summary>
        public const Int32 VLS_LIBRARY_NOT_INITIALIZED = 0x00000083;
        public const Int32 VLS_RESOURCE_LOCK_FAILURE = 0x00000085;

        /// <summary>
        /// These values exceed Int32.MaxValue, so they are declared UInt32 and enter the Hashtable
        /// as boxed uint keys; Hashtable compares keys with Equals, and a boxed int never equals a
        /// boxed uint.
        /// </summary>
        public const UInt32 LS_NO_NETWORK = 0xC8001008;
        public const UInt32 LS_NORESOURCES = 0xC8001007;
        public const UInt32 LS_BUFFER_TOO_SMALL = 0xC800100E;
        public const UInt32 LS_LICENSE_EXPIRED = 0xC800100D;
        /// <summary>
        /// Same 32 bits as LS_LICENSE_EXPIRED read as a signed Int32: 0xC800100D is 3,355,447,309,
        /// and subtracting 2^32 gives -939,519,987. Stored as an int key, it is the entry
        /// GetErrorMessage(int) finds for that expiry code.
        /// </summary>
        public const Int32 LS_LICENSE_EXPIRED2 = -939519987;

        /// <summary>
        /// Keys are the boxed constants, int or uint, and values are message strings; filled once
        /// in the constructor and only read afterwards.
        /// </summary>
        private Hashtable errorCodeMessages;

        /// <summary>
        /// Constructor for the SentinelErrorMessage Class
        /// </summary>
        public SentinelErrorMessage()
        {
            // Hashtable.Add throws ArgumentException on a repeated key, so each constant added
            // here must be distinct within its key type; the two expiry entries coexist because
            // one key is uint and the other int.
            errorCodeMessages = new Hashtable();
            // Success is mapped too, so passing an unchecked return code of 0 yields readable text
            // rather than the generic fallback.
            errorCodeMessages.Add(LS_SUCCESS, "Successful operation.");
            errorCodeMessages.Add(VLS_NO_LICENSE_GIVEN, "Unable to obtain licensing token for this feature.");
            errorCodeMessages.Add(VLS_APP_UNNAMED, "Feature name or version cannot be NULL.");
            errorCodeMessages.Add(VLS_HOST_UNKNOWN, "Failed to resolve the specified server host.");
            errorCodeMessages.Add(VLS_NO_SERVER_FILE, "No FILE giving license server name (Application cannot figure out the license server.");
            errorCodeMessages.Add(VLS_NO_SERVER_RUNNING, "Cannot talk to the license server on the specified host. The license server is not running.");
            errorCodeMessages.Add(VLS_APP_NODE_LOCKED, "The license file was located but the lock code in the file does not match any of the LOCK CODES available, i.e. wrong license file on the machine.");
            errorCodeMessages.Add(VLS_NO_KEY_TO_RETURN, "Attempt to return a non-existent token by the client application.");
            errorCodeMessages.Add(VLS_RETURN_FAILED, "Failed to return the token issued for the specified feature.");
            errorCodeMessages.Add(VLS_NO_MORE_CLIENTS, "No more clients exists for this feature.");
            errorCodeMessages.Add(VLS_NO_MORE_FEATURES, "No more features available on license server.");
            errorCodeMessages.Add(VLS_CALLING_ERROR, "Error in calling the API function. Check the calling parameters.");
            errorCodeMessages.Add(VLS_INTERNAL_ERROR, "Internal error in SentinelLM.");
            errorCodeMessages.Add(VLS_SEVERE_INTERNAL_ERROR, "Irrecoverable Internal error in SentinelLM.");
            errorCodeMessages.Add(VLS_NO_SERVER_RESPONSE, "The license server on the specified host is not responding.");
            errorCodeMessages.Add(VLS_USER_EXCLUDED, "This user/machine has been excluded from accessing the specified feature.");
            errorCodeMessages.Add(VLS_UNKNOWN_SHARED_ID, "Unknown shared ID given for the specified feature.");
            errorCodeMessages.Add(VLS_NO_RESPONSE_TO_BROADCAST, "Probably no servers are running on this subnet.");
            errorCodeMessages.Add(VLS_NO_SUCH_FEATURE, "No license code is available for the specified feature on this host.");
            errorCodeMessages.Add(VLS_ADD_LIC_FAILED, "The given license code could not be added to the specified license server.");
            errorCodeMessages.Add(VLS_DELETE_LIC_FAILED, "Failed to delete the specified feature from the license server on host.");
            errorCodeMessages.Add(VLS_LOCAL_UPDATE, "Last update was done locally.");
            errorCodeMessages.Add(VLS_REMOTE_UPDATE, "Last update was done by the license server.");
            errorCodeMessages.Add(VLS_VENDORIDMISMATCH, "The specified feature is licensed by a different vendor.");
            errorCodeMessages.Add(VLS_MULTIPLE_VENDORID_FOUND, "The specified feature is licensed by multiple vendors other than your vendor.");
            errorCodeMessages.Add(VLS_BAD_SERVER_MESSAGE, "Could not understand the message received from the license server on the specified host. Client-server version mismatch.");
            errorCodeMessages.Add(VLS_CLK_TAMP_FOUND, "The system clock is tampered.");
            errorCodeMessages.Add(VLS_NOT_AUTHORIZED, "You are not authorized to perform the requested operation.");
            errorCodeMessages.Add(VLS_INVALID_DOMAIN, "Cannot perform this operation on the domain name specified.");
            errorCodeMessages.Add(VLS_LOG_FILE_NAME_NOT_FOUND, "The specified log filename not found on the specified license server host.");
            errorCodeMessages.Add(VLS_LOG_FILE_NAME_NOT_CHANGED, "Cannot change the specified log filename on the specified license server host.");
            errorCodeMessages.Add(VLS_FINGERPRINT_MISMATCH, "Machine's fingerprint mismatch for this feature.");
            errorCodeMessages.Add(VLS_TRIAL_LIC_EXHAUSTED, "The duration of the specified trial license is exhausted.");
            errorCodeMessages.Add(VLS_NO_UPDATES_SO_FAR, "No updates have taken place for this feature so far.");
            errorCodeMessages.Add(VLS_ALL_UNITS_RELEASED, "Returned all the tokens for this feature.");
            errorCodeMessages.Add(VLS_QUEUED_HANDLE, "The specified client handle is associated with a queued request.");
            errorCodeMessages.Add(VLS_ACTIVE_HANDLE, "The specified client handle is associated with an active request.");
            errorCodeMessages.Add(VLS_AMBIGUOUS_HANDLE, "Ambiguous client handle! The specified client handle is not associated with any request.");
            errorCodeMessages.Add(VLS_NOMORE_QUEUE_RESOURCES, "Queued request denied for this application since the queue is already full.");
            errorCodeMessages.Add(VLS_NO_SUCH_CLIENT, "Could not find the specified client for this feature.");
            errorCodeMessages.Add(VLS_CLIENT_NOT_AUTHORIZED, "Client not authorized for the specified action for this feature.");
            errorCodeMessages.Add(VLS_LEADER_NOT_PRESENT, "Processing not done because current leader is not known.");
            errorCodeMessages.Add(VLS_SERVER_ALREADY_PRESENT, "Server already exists in the redundant server pool.");
            errorCodeMessages.Add(VLS_SERVER_NOT_PRESENT, "The given server name does not exist in the redundant server pool.");
            errorCodeMessages.Add(VLS_FILE_OPEN_ERROR, "File open error.");
            errorCodeMessages.Add(VLS_LIBRARY_NOT_INITIALIZED, "The licensing library is not initialized. To initialize call VLSinitialize.");
            errorCodeMessages.Add(VLS_RESOURCE_LOCK_FAILURE, "Failed to acquire a resource lock.");
            // These four Add calls use the UInt32 constants and so create uint keys.
            errorCodeMessages.Add(LS_NO_NETWORK, "Unable to talk to this host.");
            errorCodeMessages.Add(LS_NORESOURCES, "Insufficient system resources are available to complete the request.");
            errorCodeMessages.Add(LS_BUFFER_TOO_SMALL, "Input buffer too small, string may be truncated.");
            errorCodeMessages.Add(LS_LICENSE_EXPIRED, "The feature cannot run anymore because the license expiration date has reached. Check your machine's date and contact your vendor.");
            // Same text as the LS_LICENSE_EXPIRED entry, so the message is identical whichever of
            // the two keys matches.
            errorCodeMessages.Add(LS_LICENSE_EXPIRED2, "The feature cannot run anymore because the license expiration date has reached. Check your machine's date and contact your vendor.");
        }

        /// <summary>
        /// GetErrorMessage Method gets the error code string corresponding to the error code
        /// </summary>
        /// <param name="code">SentinelLm Return code</param>
        /// <returns>Error message for the Code</returns>
        public String GetErrorMessage(int code)
        {
            // Any exception during lookup or cast is turned into message text instead of
            // propagating, so callers always receive a string.
            try
            {
                String codeMessage;
                // The int argument is boxed for the lookup and therefore matches only Int32 keys.
                if (errorCodeMessages.ContainsKey(code))
                {
                    // The cast holds for every entry added in the constructor, since each stored
                    // value is a string.
                    codeMessage = (String)(errorCodeMessages[code]);

                }
                else
                {
                    // Unknown codes are written in decimal, e.g. -939519988 gives text ending in
                    // ':-939519988'.
                    codeMessage = "Sentinel Error Code:" + code.ToString();
                }
                return codeMessage;
            }
            catch (Exception ex)
            {
                return "Exception Error." + ex.Message;
            }
        }
    }
}
