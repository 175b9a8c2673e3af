/*
 * Checks that a server, a license and a support account each raise PropertyChanged with the exact
 * property name when a property is set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TalbeRia;
using Xunit;

namespace TalbeRia.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// The handler is attached before any property is set, and it fills the list returned here,
        /// so names raised later show up in that list.
        /// </summary>
        private static List<string> Raised(INotifyPropertyChanged source)
        {
            var names = new List<string>();
            source.PropertyChanged += (sender, e) => names.Add(e.PropertyName);
            return names;
        }

        [Fact]
        public void Views_are_told_of_changes_under_the_property_names()
        {
            var server = new BravilioLicenseServer();
            var serverNames = Raised(server);
            server.ErrorMsg = "Failed to install a license";
            Assert.Contains("ErrorMsg", serverNames);

            var license = BucketTypeTests.Lic("SLM_RN_OS_AOT");
            var licenseNames = Raised(license);
            license.NumberOfLicenses = 5;
            Assert.Contains("NumberOfLicenses", licenseNames);

            var account = new BravilioSupportAccount(new BravilioFileDownloader());
            var accountNames = Raised(account);
            account.SupportTestDownloadUrl = Global.SupportTestDownloadUrl;
            Assert.Contains("SupportTestDownloadUrl", accountNames);
        }
    }
}
