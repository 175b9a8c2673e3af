/*
 * Builds ALUtilVM with the collaborators the application uses, except for a DLL deployer that
 * always reports success and an IInteraction that answers yes and records its messages. The tests
 * cover the remove-server command and the close path, which ends the web session and lets the
 * masked diagnostic log be saved to a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TalbeRia;
using TalbeRia.Interfaces;
using Xunit;

namespace TalbeRia.Tests
{
    /// <summary>
    /// ALUtilVM built with the classes that CompositionRoot.CreateStdVm gives it, on the stand-ins;
    /// only the DLL deployer and the user's answers are the test's own.
    /// </summary>
    public class WizardTests
    {
        private readonly UpdateWebLogger _logger;
        private readonly CloseRequester _closer = new CloseRequester();
        private readonly Answers _answers = new Answers();
        private readonly ALUtilVM _vm;

        public WizardTests()
        {
            // No session exists until a test calls GetUserSession.
            _logger = SupportServiceTests.LoggedOnAs("frida", "secret");
            var slm = new SLM();
            slm.VLSinitialize();
            var fileIo = new FileIOStd();
            var downloader = new BravilioFileDownloader();
            _vm = new ALUtilVM(_logger, new SLMBucketInfo(slm), slm, new LocalServerChecker(), new BravilioSupportAccount(downloader),
                               downloader, new NorbeVoPrefs(fileIo), _answers, new DeployedDlls(), _closer, fileIo);
        }

        [Fact]
        public void Removing_the_selected_server_leaves_the_others()
        {
            var first = new BravilioLicenseServer { ServerName = "LICSRV01" };
            var second = new BravilioLicenseServer { ServerName = "LICSRV02" };
            _vm.ColLicServers.Add(first);
            _vm.ColLicServers.Add(second);
            // Nothing is selected yet, so the command is expected to be disabled.
            Assert.False(_vm.CmdRemoveSelLicServer.CanExecute(null));

            _vm.SelLicServer = first;
            Assert.True(_vm.CmdRemoveSelLicServer.CanExecute(null));
            _vm.CmdRemoveSelLicServer.Execute(null);

            Assert.Equal(new IBravilioLicenseServer[] { second }, _vm.ColLicServers);
            Assert.Equal(string.Empty, _vm.CandidateLicServer);
        }

        [Fact]
        public void Closing_after_an_error_ends_the_session_and_saves_the_masked_log()
        {
            var email = string.Empty;
            Assert.True(_logger.GetUserSession("frida", "1.0.0.0", ref email));
            var closed = false;
            _closer.OnCloseRequest += (sender, e) => closed = true;
            // The error state set here is what the test expects to lead to the diagnostic log
            // being offered after closing.
            _vm.MsgToUserLicServerViewType = MainMsgType.Error;

            _vm.CmdCloseRequest.Execute(null);

            // The close must be confirmed exactly once and must raise OnCloseRequest; the failed
            // SaveSLMServers shows that the session has ended.
            Assert.Equal(1, _answers.ConfirmCloseAsked);
            Assert.True(closed);
            Assert.False(_logger.SaveSLMServers(_vm.ColLicServers));

            _vm.OfferToSaveDiagnosticInfoIfError();

            // The log goes to the path Answers returns. It must hold the summary request with the
            // login masked, must not contain the user name, and must produce only the
            // SupportLogSavedOK message.
            var log = File.ReadAllText(_answers.SaveFileName);
            File.Delete(_answers.SaveFileName);
            Assert.Contains("SaveSLMUpdateSummary report=<SLMReport><LoginName>XXXXXXXXXXXX</LoginName>", log);
            Assert.DoesNotContain("frida", log);
            Assert.Equal(new[] { Global.GetString("SupportLogSavedOK") }, _answers.Messages);
        }

        private class DeployedDlls : IDllDeployer
        {
            public bool IsDeployedOk { get { return true; } }
            public void CleanupDlls() { }
        }

        /// <summary>
        /// A user who answers yes to every question and saves the log to a new temporary file.
        /// </summary>
        private class Answers : IInteraction
        {
            /// <summary>
            /// Each instance gets its own file name built from a new GUID.
            /// </summary>
            public readonly string SaveFileName = Path.Combine(Path.GetTempPath(), "TalbeRia.Tests." + Guid.NewGuid() + ".txt");
            public readonly List<string> Messages = new List<string>();
            public int ConfirmCloseAsked;

            public bool ConfirmClose() { ConfirmCloseAsked++; return true; }
            /// <summary>
            /// Every question is answered yes, whatever defaultYes says.
            /// </summary>
            public bool YesNoQuestionMsgbox(string question, bool defaultYes) { return true; }
            public string PromptToSaveTextFile(string title) { return SaveFileName; }
            public void SimpleMsgError(string msg) { Messages.Add(msg); }
            public void SimpleMsgOK(string msg) { Messages.Add(msg); }
        }
    }
}
