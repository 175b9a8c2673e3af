/*
 * Exercises UpdateWebLogger and BravilioSupportAccount against the log service at the URL read
 * from TALBERIA_WEB_METHOD_URL. The tests cover logon, reports sent during and after a session,
 * license generation refused by the service, and input checks that stop before any request is
 * sent.
 */
using System;
using System.Collections.ObjectModel;
using TalbeRia;
using TalbeRia.Interfaces;
using Xunit;

namespace TalbeRia.Tests
{
    /// <summary>
    /// UpdateWebLogger and BravilioSupportAccount, built as CompositionRoot builds them, against the
    /// log service stand-in in stubs/logservice, whose URL the test command gives in
    /// TALBERIA_WEB_METHOD_URL.
    /// </summary>
    public class SupportServiceTests
    {
        /// <summary>
        /// Sets the static Global.WebMethodUrl before building the logger, so every logger made
        /// here or in WizardTests uses that URL. The logger only stores the credentials; a session
        /// starts with GetUserSession.
        /// </summary>
        internal static UpdateWebLogger LoggedOnAs(string username, string password)
        {
            Global.WebMethodUrl = Environment.GetEnvironmentVariable("TALBERIA_WEB_METHOD_URL");
            var logger = new UpdateWebLogger(Global.WebMethodUrl, new SLM());
            logger.Username = username;
            logger.UserPw = password;
            return logger;
        }

        /// <summary>
        /// Builds a bucket that holds only the pool license and links it to the given server.
        /// </summary>
        private static BravilioBucket PoolBucket(string bucketName, IBravilioLicenseServer server)
        {
            return BucketTypeTests.Bucket(new[] { BucketTypeTests.Lic("SLM_Pool") }, bucketName, server);
        }

        [Fact]
        public void Logon_is_accepted_and_refused_with_a_blank_password()
        {
            var email = string.Empty;
            Assert.True(LoggedOnAs("anna", "secret").GetUserSession("anna", "1.0.0.0", ref email));
            // A password of a single space is expected to be refused.
            Assert.False(LoggedOnAs("bert", " ").GetUserSession("bert", "1.0.0.0", ref email));
        }

        [Fact]
        public void A_report_is_taken_in_a_session_and_refused_after_it_ended()
        {
            var logger = LoggedOnAs("carl", "secret");
            var email = string.Empty;
            logger.GetUserSession("carl", "1.0.0.0", ref email);
            var server = new BravilioLicenseServer { ServerName = "LICSRV01", SystemName = "PLANT7" };
            server.ColBravilioLicBucket.Add(PoolBucket("Default", server));
            var servers = new ObservableCollection<IBravilioLicenseServer> { server };

            // SaveSLMServers is expected to succeed during the session, and SaveSLMUpdateSummary
            // to fail once SetUserSessionEnd has run.
            Assert.True(logger.SaveSLMServers(servers));
            logger.SetUserSessionEnd();
            Assert.False(logger.SaveSLMUpdateSummary(servers));
        }

        [Fact]
        public void Generating_licenses_comes_back_refused_with_the_service_reason()
        {
            var logger = LoggedOnAs("dora", "secret");
            var email = string.Empty;
            logger.GetUserSession("dora", "1.0.0.0", ref email);
            var server = new BravilioLicenseServer { ServerName = "LICSRV01", SystemName = "PLANT7", LockCode = "7-4A1F2C", KeyLifeTime = 60, LogFileEncryptionLevel = 1 };
            // The bucket name is numeric; a non-numeric name fails earlier with
            // ErrorRetrievingBucketNumber, as the next test shows.
            var bucket = PoolBucket("3", server);
            var update = new BravilioLicenseUpdate("SLM_RN_OS_AOT", "3", string.Empty) { NumUsers = 32766 };
            bucket.ColLicUpdatesToInstall.Add(update);
            // As ALUtilVM hands a bucket to its download worker.
            var results = new BravilioBucketFileDownloadResults(logger, new BravilioSupportAccount(new BravilioFileDownloader())) { Bucket = bucket };

            var err = string.Empty;
            results.GenerateCustomLic(bucket.ColLicUpdatesToGenerate, ref err);

            // The service's reason is passed back unchanged, no license data is stored, and the
            // request history shows the GenerateLicKeys call.
            Assert.Equal("This stand-in of the log service issues no licenses.", err);
            Assert.Equal(string.Empty, update.LicenseData);
            Assert.Contains("/GenerateLicKeys", logger.GetWebRequestHistory());
        }

        [Fact]
        public void Generating_licenses_stops_before_the_service_on_bad_input()
        {
            var logger = LoggedOnAs("emil", "secret");
            var account = new BravilioSupportAccount(new BravilioFileDownloader());
            var server = new BravilioLicenseServer { ServerName = "LICSRV01", LockCode = "ABC", LogFileEncryptionLevel = 1 };
            var updates = new ObservableCollection<IBravilioLicenseUpdate> { new BravilioLicenseUpdate("SLM_RN_OS_AOT", "Plant", string.Empty) };
            var dic = new System.Collections.Generic.Dictionary<string, IBravilioLicenseUpdate>();

            var err = string.Empty;
            // Each call overwrites err through ref. The three cases expect, in order: an empty
            // update list, a bucket name that is not a number, and a numeric bucket whose license
            // info cannot be found.
            account.GenerateCustomLic(new ObservableCollection<IBravilioLicenseUpdate>(), ref dic, logger, PoolBucket("1", server), ref err);
            Assert.Equal(Global.GetString("NothingFoundToUpdate"), err);

            account.GenerateCustomLic(updates, ref dic, logger, PoolBucket("Plant", server), ref err);
            Assert.Equal(Global.GetString("ErrorRetrievingBucketNumber"), err);

            account.GenerateCustomLic(updates, ref dic, logger, PoolBucket("1", server), ref err);
            Assert.Equal(Global.GetString("ErrorRetrievingLicInfoFromBucket"), err);
            // No session is opened here, and the empty history shows that none of the three cases
            // reached the service.
            Assert.Equal(string.Empty, logger.GetWebRequestHistory());
        }
    }
}
