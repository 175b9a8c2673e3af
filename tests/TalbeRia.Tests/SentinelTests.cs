/*
 * Runs SLMBucketInfo and SLM, where the real SLM answers VLS_NOT_AUTHORIZED, and uses CountingSlm,
 * a private ISLM fake that reports license counts per bucket and a set server version. The tests
 * cover refused bucket listing and license install, error message lookup, summing license counts
 * over buckets, and the server version that lifts the license-count limit. That last check reaches
 * ALUtilVM's private AddCandidateLicServer through reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using TalbeRia;
using TalbeRia.Interfaces;
using Xunit;

namespace TalbeRia.Tests
{
    /// <summary>
    /// SLMBucketInfo on SLM, joined as CompositionRoot and ALUtilVM join them, against the
    /// refusing license-server library in stubs/sentinel.
    /// </summary>
    public class SentinelTests
    {
        private readonly SLM _slm = new SLM();
        private readonly SLMBucketInfo _bucketInfo;
        /// <summary>
        /// The expected text comes from the same lookup the code uses, so no wording is hard-coded
        /// here.
        /// </summary>
        private readonly string _notAuthorized = new SentinelErrorMessage().GetErrorMessage(SentinelErrorMessage.VLS_NOT_AUTHORIZED);

        public SentinelTests()
        {
            // xUnit builds a new instance for each test, so every test gets an SLM that is
            // initialized before SLMBucketInfo wraps it and InitSentinel runs.
            _slm.VLSinitialize();
            _bucketInfo = new SLMBucketInfo(_slm);
            Assert.True(_bucketInfo.InitSentinel());
        }

        [Fact]
        public void Adding_a_server_is_refused()
        {
            var buckets = new List<string>();
            var error = string.Empty;
            _bucketInfo.GetBucketList("LICSRV01", ref buckets, ref error);
            // EndsWith allows for text placed before the library's message.
            Assert.EndsWith(_notAuthorized, error);

            var licenses = new List<LicenseInfo>();
            var numLicOnServer = 0;
            error = string.Empty;
            _bucketInfo.GetMandatoryLicInfoFromServerBucket("LICSRV01", "Default", ref licenses, ref error, ref numLicOnServer);
            // A refused count yields the ErrorCountingLicInBucket text, no licenses and a zero
            // count.
            Assert.StartsWith(Global.GetString("ErrorCountingLicInBucket"), error);
            Assert.Empty(licenses);
            Assert.Equal(0, numLicOnServer);
        }

        [Fact]
        public void Installing_a_license_is_refused()
        {
            var challenge = new CHALLENGE();
            var status = _slm.VLSaddFeatureToFile("FEATURE SLM_RN_OS_AOT 2099-01-01", string.Empty, string.Empty, ref challenge);
            Assert.Equal(SentinelErrorMessage.VLS_NOT_AUTHORIZED, status);
        }

        [Fact]
        public void Error_messages_of_known_and_unknown_codes()
        {
            var messages = new SentinelErrorMessage();
            Assert.Equal("No license code is available for the specified feature on this host.", messages.GetErrorMessage(SentinelErrorMessage.VLS_NO_SUCH_FEATURE));
            Assert.StartsWith("The feature cannot run anymore", messages.GetErrorMessage(SentinelErrorMessage.LS_LICENSE_EXPIRED2));
            // 0x1D is 29 in decimal; a code without its own message is expected to come back as
            // the prefix plus that decimal number.
            Assert.Equal("Sentinel Error Code:29", messages.GetErrorMessage(0x1D));
        }

        [Fact]
        public void Each_bucket_adds_its_licenses_to_the_server_total()
        {
            var bucketInfo = new SLMBucketInfo(new CountingSlm(new Dictionary<string, int> { { "1", 3 }, { "2", 4 } }));
            bucketInfo.InitSentinel();
            var numLicOnServer = 0;
            // numLicOnServer is passed by ref and never reset, so the calls add up: 3 + 4 = 7.
            foreach (var bucket in new[] { "1", "2" })
            {
                var licenses = new List<LicenseInfo>();
                var error = string.Empty;
                bucketInfo.GetMandatoryLicInfoFromServerBucket("LICSRV01", bucket, ref licenses, ref error, ref numLicOnServer);
                Assert.Equal(string.Empty, error);
            }
            Assert.Equal(7, numLicOnServer);
        }

        /// <summary>
        /// With 1000 licenses, version 8.4.3 is expected to hit CannotUpgradeTooManyLic, while
        /// 8.5.3 passes that check and fails later with InvalidLicServer.
        /// </summary>
        [Theory]
        [InlineData(4, "CannotUpgradeTooManyLic")]
        [InlineData(5, "InvalidLicServer")]
        public void Only_servers_from_8_5_3_escape_the_license_count_limit(int minor, string expectedMsg)
        {
            var slm = new CountingSlm(new Dictionary<string, int> { { "", 1000 } });
            slm.ServerInfo = new VLSservInfo { major_no = 8, minor_no = minor, build_no = 3 };
            var fileIo = new FileIOStd();
            // Collaborators that this check does not use are null, and the same CountingSlm serves
            // both SLMBucketInfo and the view model.
            var vm = new ALUtilVM(null, new SLMBucketInfo(slm), slm, new LocalServerChecker(), null, null, new NorbeVoPrefs(fileIo), null, null, null, fileIo);

            // The check that the server page's worker runs; its completion handler needs WPF.
            typeof(ALUtilVM).GetMethod("AddCandidateLicServer", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(vm, null);

            Assert.Equal(Global.GetString(expectedMsg), vm.TmpErrMsgAddServer);
        }

        /// <summary>
        /// A server whose buckets hold the given numbers of licenses, none of them named.
        /// </summary>
        private class CountingSlm : ISLM
        {
            private readonly Dictionary<string, int> _licensesPerBucket;

            public CountingSlm(Dictionary<string, int> licensesPerBucket)
            {
                _licensesPerBucket = licensesPerBucket;
            }

            /// <summary>
            /// Any lookup by name reports no such feature. Unnamed lookups use version as the
            /// bucket key and succeed while index is below that bucket's count; with 3, indices 0
            /// to 2 return 0 and index 3 returns VLS_NO_MORE_FEATURES. A version missing from the
            /// dictionary throws KeyNotFoundException.
            /// </summary>
            public int WrapperVLSgetFeatureInfo(string name, string version, int index, string unitName, ref VLSFeatureInfo featureInfo)
            {
                if (name != null)
                {
                    return SentinelErrorMessage.VLS_NO_SUCH_FEATURE;
                }
                return index < _licensesPerBucket[version] ? 0 : SentinelErrorMessage.VLS_NO_MORE_FEATURES;
            }

            public int VLSinitialize() { return 0; }
            public int VLScleanUp() { return 0; }
            public int VLSerrorHandle(bool on) { return 0; }
            public int VLSdisableLocalRenewal() { return 0; }
            public int VLSsetContactServer(string server) { return 0; }
            public int VLSgetVersions(string featureName, int bufferSize, StringBuilder versions, StringBuilder error) { return SentinelErrorMessage.VLS_NO_SUCH_FEATURE; }
            public VLSservInfo ServerInfo;
            /// <summary>
            /// Returns whatever ServerInfo the test set, which is how the version reaches the
            /// check.
            /// </summary>
            public int WrapperVLSgetServerInfo(string server, ref VLSservInfo servInfo) { servInfo = ServerInfo; return 0; }
            public int WrapperVLSgetLeaderServerName(StringBuilder leaderName, int leaderNameLength) { return 0; }
            public int VLSaddFeatureToFile(string license, string path, string machine, ref CHALLENGE challenge) { return 0; }
            /// <summary>
            /// Zero is the only success code in this fake.
            /// </summary>
            public bool IsSuccessCode(int status) { return status == 0; }
            public bool IsSuccessCode(uint status) { return status == 0; }
        }
    }
}
