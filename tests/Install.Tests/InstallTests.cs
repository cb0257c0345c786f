/*
 * Drives a started agent's install and update commands against the stores named by the fixture. It
 * then checks what the tests can observe: the error reply, the refusal entries in the event log,
 * and the telemetry requests recorded by the fixture's server. xUnit shares one InstallFixture
 * across the whole class, so these logs keep growing from test to test. Most checks therefore take
 * a count before acting and look for it to rise. Tests that need the update service keep
 * fixture.UpdateService() open for their whole body; the others run without it.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Install.Tests
{
    /// <summary>
    /// The install and update commands of a started agent, through the store stand-in, the
    /// download into the agent's temp folder, the update service and the installer's signature
    /// check, which refuses the unsigned installers of the stand-in.
    /// </summary>
    public class InstallTests : IClassFixture<InstallFixture>
    {
        /// <summary>
        /// Shared by every test in the class, so anything a test puts on disk has to be removed
        /// before that test ends.
        /// </summary>
        readonly InstallFixture fixture;

        public InstallTests(InstallFixture fixture)
        {
            this.fixture = fixture;
        }

        /// <summary>
        /// The code must match exactly, but the message is matched only by its end, so the agent
        /// may put any prefix in front of it.
        /// </summary>
        static void AssertError(JObject reply, int code, string message)
        {
            Assert.Equal("error", (string)reply["status"]);
            Assert.Equal(code, (int)reply["data"]["code"]);
            Assert.EndsWith(message, (string)reply["data"]["message"]);
        }

        /// <summary>
        /// The install reports the update service sent to the telemetry stand-in, each parameter apart in the query.
        /// </summary>
        int Telemetry() => fixture.Server.Requests.Count(r => r.Uri.Host == InstallFixture.Telemetry && r.Uri.Query.TrimStart('?').Split('&').Contains("os=win"));

        /// <summary>
        /// The signature check's refusals of the installer, in the event log of the service and the updater.
        /// </summary>
        int Refusals(string installer) => fixture.EventLog().Count(e => e.Contains("Error verifying the msi") && e.Contains(installer));

        [Theory]
        [InlineData("setup.installFetch", null)]
        [InlineData("setup.installFetchVersion", "1.2.0")]
        public void InstallFetchIsRefusedByTheSignatureCheck(string command, string version)
        {
            using (fixture.UpdateService())
            using (var client = fixture.Connect())
            {
                // Baselines are taken before the command because telemetry and the event log are
                // shared with the other tests; only the rise is checked.
                var sent = Telemetry();
                var refused = Refusals("Fetch-1.2.0");
                // The cast to object gives the conditional a common type for the two different
                // anonymous types; with no version, the parameters carry no version property at
                // all.
                var reply = client.Run(command, version == null ? (object)new { store = InstallFixture.Store } : new { store = InstallFixture.Store, version });

                AssertError(reply, 500, "Msi Not Verified");
                Assert.Equal(refused + 1, Refusals("Fetch-1.2.0"));
                // The report can arrive after the reply, so the count is polled rather than read
                // once.
                Assert.True(InstallFixture.WaitFor(() => Telemetry() > sent));
            }
        }

        [Fact]
        public void UpdateFetchIsRefusedByTheSignatureCheck()
        {
            // An installed Fetch 1.0.0: the agent's own exe stands in for it.
            var installed = Path.Combine(fixture.FetchLocation, "Pridanor.Fetch.exe");
            // The finally below deletes this copy even when an assertion fails, so later install
            // tests find no installed copy.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pridanor.Agent.Uploader.exe"), installed);
            try
            {
                using (fixture.UpdateService())
                using (var client = fixture.Connect())
                {
                    var refused = Refusals("Fetch-1.2.0");
                    AssertError(client.Run("setup.updateFetch", new { store = InstallFixture.Store }), 500, "Msi Not Verified");
                    Assert.Equal(refused + 1, Refusals("Fetch-1.2.0"));
                    // With the same installed copy in place, asking for 1.0.0 is turned down by
                    // the version comparison with a 400, not by the signature check.
                    AssertError(client.Run("setup.updateFetchVersion", new { store = InstallFixture.Store, version = "1.0.0" }), 400, "A newer, or equivalent, version is already installed");
                }
            }
            finally
            {
                File.Delete(installed);
            }
        }

        [Fact]
        public void UpdateAgentHandsTheInstallerToTheServiceAndExits()
        {
            using (fixture.UpdateService())
            using (var client = fixture.Connect())
            {
                var agent = fixture.Agent();
                var sent = Telemetry();

                // The agent answers with closed rather than done, because it leaves once the
                // service has taken the installer.
                Assert.Equal("closed", (string)client.Run("setup.updateAgent", new { store = InstallFixture.Store })["status"]);
                Assert.True(agent.WaitForExit(30000));
                // Exit code 0 shows the agent ended on its own within the 30 seconds rather than
                // failing.
                Assert.Equal(0, agent.ExitCode);
                Assert.True(InstallFixture.WaitFor(() => Telemetry() > sent));
                // The updater the service started refuses the unsigned installer.
                Assert.True(InstallFixture.WaitFor(() => Refusals("Agent-1.2.0") == 1));
            }
        }

        [Fact]
        public void StoreErrorsAreReported()
        {
            using (var client = fixture.Connect())
            {
                // Each store fails at a different step: an unknown host cannot be loaded (502),
                // the empty store lists no product (400), and the known store lacks version 9.9.9
                // (400); none reaches an installer, so no update service is opened.
                AssertError(client.Run("setup.installFetch", new { store = InstallFixture.UnknownStore }), 502, "unable to load store from https://" + InstallFixture.UnknownStore + "/");
                AssertError(client.Run("setup.installFetch", new { store = InstallFixture.EmptyStore }), 400, "unable to find product LordaTor Fetch");
                AssertError(client.Run("setup.installFetchVersion", new { store = InstallFixture.Store, version = "9.9.9" }), 400, "unable to find product LordaTor Fetch and version 9.9.9");
            }
        }

        [Fact]
        public void AgentAnswersAgainAfterAnUpdateFromAnUnlistedHost()
        {
            using (var client = fixture.Connect())
            {
                // The update fails as a whole with the generic 500; the getStatus reply below
                // shows the agent is still up and answering on the same connection.
                AssertError(client.Run("setup.updateAgentVersion", new { store = InstallFixture.UnlistedStore, version = "1.2.0" }), 500, "the command failed to run");

                Assert.Equal("done", (string)client.Run("getStatus", new { })["status"]);
            }
        }

        [Fact]
        public void InstallFailsWhenTheUpdateServiceIsNotRunning()
        {
            using (var client = fixture.Connect())
            {
                // No UpdateService() is opened here, so the agent has no service to run the
                // installer and reports the 500 of that step.
                AssertError(client.Run("setup.installFetch", new { store = InstallFixture.Store }), 500, "The installer could not be executed.");
            }
        }
    }

    /// <summary>
    /// Calls the driver-uninstall helper directly, with no fixture and no agent.
    /// </summary>
    public class DriverUninstallTests
    {
        [Fact]
        public void UninstallScriptIsFoundByItsQuotedPath()
        {
            // The space in the file name is what forces the quotes in the uninstall string; the
            // helper has to take the whole quoted path as one argument to find the file.
            var script = Path.Combine(Path.GetTempPath(), "driver uninstall.inf");
            // Only the file's existence matters to the check, so it is left empty.
            File.WriteAllText(script, "");
            var product = new Pridanor.Agent.Core.Win.Models.ProductItem { UninstallString = $"dpinst.exe \"{script}\" /quiet" };

            Assert.False(Pridanor.Agent.Core.Win.DriverUninstallUtils.IsUninstallScriptMissing(product));
        }
    }
}
