/*
 * Checks that LogForFail copies a report into LogForFailSb with the LoginName and ServerName
 * contents masked, while other elements such as SystemName are kept as written.
 */
using TalbeRia;
using Xunit;

namespace TalbeRia.Tests
{
    public class GlobalTests
    {
        [Fact]
        public void LogForFail_masks_the_login_and_server_names()
        {
            Global.LogForFail("<SLMReport><LoginName>jdoe</LoginName><ServerName>LICSRV01</ServerName><SystemName>PLANT7</SystemName></SLMReport>");

            var log = Global.LogForFailSb.ToString();
            Assert.Contains("<LoginName>XXXXXXXXXXXX</LoginName><ServerName>XXXXXXXXXXXX</ServerName><SystemName>PLANT7</SystemName>", log);
            Assert.DoesNotContain("jdoe", log);
            Assert.DoesNotContain("LICSRV01", log);
        }
    }
}
