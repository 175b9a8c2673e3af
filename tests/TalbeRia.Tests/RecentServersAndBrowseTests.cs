/*
 * Checks that the recent-server list is trimmed, persisted and read back through NorbeVoPrefs and
 * FileIOStd. It also checks that the browse view model lists the local host name.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using TalbeRia;
using Xunit;

namespace TalbeRia.Tests
{
    public class RecentServersAndBrowseTests
    {
        [Fact]
        public void Recent_servers_are_trimmed_to_15_written_and_read_back()
        {
            // Mono takes the application data folder from XDG_CONFIG_HOME.
            var configHome = Path.Combine(Path.GetTempPath(), "TalbeRia.Tests." + Guid.NewGuid());
            Directory.CreateDirectory(configHome);
            // A fresh empty config folder leaves the prefs with nothing stored, so the first read
            // is expected to fail.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            var prefs = new NorbeVoPrefs(new FileIOStd());
            Assert.False(prefs.ReadPrefValsFromDisk());

            // The loop adds 17 names, then a repeat of LICSRV17 and a blank. The expected list is
            // LICSRV3 to LICSRV17: fifteen names, with the two oldest dropped, the repeat kept
            // once and the blank not stored.
            for (var i = 1; i <= 17; i++)
            {
                prefs.AddServerToList("LICSRV" + i);
            }
            prefs.AddServerToList("LICSRV17");
            prefs.AddServerToList(" ");
            Assert.True(prefs.WritePrefs());

            var reread = new NorbeVoPrefs(new FileIOStd());
            Assert.True(reread.ReadPrefValsFromDisk());
            Assert.Equal(Enumerable.Range(3, 15).Select(i => "LICSRV" + i), reread.ColSlmServers);
            Directory.Delete(configHome, true);
        }

        [Fact]
        public void Browse_dialog_lists_this_machine()
        {
            var vm = new VMComputersFound();
            // The loop polls every 50 ms for up to 30 seconds, then asserts whatever state has
            // been reached.
            var deadline = DateTime.Now.AddSeconds(30);
            // The list or the error is set just after the busy flag clears.
            while (vm.ColServers.Count == 0 && vm.ErrorMsg == string.Empty && DateTime.Now < deadline)
            {
                Thread.Sleep(50);
            }

            Assert.False(vm.IsBusyGettingServerList);
            Assert.Equal(string.Empty, vm.ErrorMsg);
            Assert.Contains(Dns.GetHostName(), vm.ColServers);
        }
    }
}
