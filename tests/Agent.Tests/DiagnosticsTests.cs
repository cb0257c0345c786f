/*
 * Runs the diagnostic, setup and fetch commands on the shared agent over an authenticated V2
 * connection. LocalHttp answers the pings, and a renamed copy of sleep is the running software to
 * find and stop.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Agent.Tests
{
    [Collection("agent")]
    public class DiagnosticsTests
    {
        readonly AgentFixture agent;

        public DiagnosticsTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// The caller disposes the returned client.
        /// </summary>
        AgentClient Authenticated()
        {
            var client = new AgentClient();
            Assert.Equal("done", (string)client.AuthenticateV2(agent.Key)["status"]);
            return client;
        }

        [Fact]
        public void PingReachesTheNamedHost()
        {
            using (var client = Authenticated())
            using (new LocalHttp(url => url.Host == "ping.test.example" ? "up" : null))
            {
                Assert.Equal("done", (string)client.Run("diag.ping", new { host = "http://ping.test.example" })["status"]);
                var down = client.Run("diag.ping", new { host = "http://down.test.example" });
                Assert.Equal(502, (int)down["data"]["code"]);
            }
        }

        [Fact]
        public void GetLogsReturnsWhatTheAgentLogged()
        {
            using (var client = Authenticated())
            {
                var logs = client.Run("diag.getLogs")["data"];
                Assert.True((int)logs["count"] > 0);
                // Authenticated has just run authenticateConnection, so the log must hold an entry
                // naming it; "logEntires" is the key as the agent spells it.
                Assert.Contains(logs["logEntires"], entry => ((string)entry["message"]).Contains("authenticateConnection"));
            }
        }

        [Fact]
        public void SetupInfoAndFetchStatusDescribeThisMachine()
        {
            using (var client = Authenticated())
            {
                var info = client.Run("setup.getInfo");
                // CPU comes from WMI, which Mono does not have: the command then ends in its error path.
                if ((string)info["status"] == "done")
                    Assert.Equal(Environment.UserName, (string)info["data"]["user"]);
                else
                    Assert.Equal(500, (int)info["data"]["code"]);

                var fetch = client.Run("fetch.getStatus")["data"];
                Assert.False((bool)fetch["isInstalled"]);
                Assert.False((bool)fetch["isRunning"]);
            }
        }

        [Fact]
        public void RunningSoftwareIsFoundAndDisabled()
        {
            // A random name makes the ^name$ filter match only this process.
            var name = "agtst" + new Random().Next(100000, 999999);
            var program = Path.Combine(agent.TempDir, name);
            File.Copy("/bin/sleep", program);
            Process.Start("chmod", "+x " + program).WaitForExit();
            using (var process = Process.Start(program, "60"))
            using (var client = Authenticated())
            {
                // The filter goes to the agent as the text of a JSON array of objects holding a
                // nameTerm pattern.
                var filter = new JArray(new JObject(new JProperty("nameTerm", "^" + name + "$"))).ToString();

                var found = client.Run("diag.findRunningSoftware", new { filter })["data"];
                Assert.Equal(process.Id, (int)found.Single()["id"]);

                Assert.Equal("done", (string)client.Run("diag.disableRunningSoftware", new { filter })["status"]);
                // The disabled process must exit within 5 seconds, after which the same filter
                // finds nothing.
                Assert.True(process.WaitForExit(5000));
                Assert.Empty(client.Run("diag.findRunningSoftware", new { filter })["data"]);
            }
        }
    }
}
