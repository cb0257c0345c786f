/*
 * Checks the started agent as a whole. Every command type in the agent's assembly must be created
 * by name from the running container. A raw WebSocket exchange must answer status, echo and
 * malformed input. The Windows DNS helper must edit a hosts file only when the exact mapping is
 * missing.
 */
using System;
using System.IO;
using System.Linq;
using Pridanor.Agent.Core.Commands;
using Pridanor.Agent.Core.Models;
using Xunit;

namespace Agent.Tests
{
    [Collection("agent")]
    public class AgentStartTests
    {
        readonly AgentFixture agent;

        public AgentStartTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void EveryCommandIsFoundByNameWithTheStartedAgentsRegistrations()
        {
            var factory = new CommandFactory(agent.App.container);
            var found = 0;
            foreach (var type in typeof(CommandFactory).Assembly.GetTypes())
            {
                var command = type.GetCustomAttributes(typeof(CommandAttribute), true).FirstOrDefault() as CommandAttribute;
                if (command == null || type.IsAbstract) continue;

                // created for at least one role it names (commands may narrow their roles further)
                var contexts = command.Roles.Count == 0 ? new[] { Contexts.New() } : command.Roles.Select(role =>
                {
                    var context = Contexts.New();
                    context.AuthType = AuthenticationType.V3;
                    context.AddRole(role);
                    return context;
                }).ToArray();
                ResponseErrorCode code;
                Assert.Contains(contexts, context => factory.Create(command.Name, context, out code)?.GetType() == type);
                found++;
            }
            // A floor on the count, so a scan that finds almost no commands cannot pass.
            Assert.True(found >= 29, found + " commands");
        }

        [Fact]
        public void StartedAgentAnswersOverWebSocket()
        {
            using (var client = new AgentClient())
            {
                client.Send("{\"name\":\"getStatus\",\"parameters\":{}}");
                Assert.Equal("received", (string)client.Next()["status"]);
                var status = client.Next();
                Assert.Equal("done", (string)status["status"]);
                Assert.Equal(AgentFixture.Version, (string)status["data"]["version"]);
                // This connection has not authenticated, so the agent is not ready for it.
                Assert.False((bool)status["data"]["isReady"]);

                client.Send("{\"name\":\"echo\"}");
                Assert.Equal("received", (string)client.Next()["status"]);
                Assert.Equal("done", (string)client.Next()["status"]);

                client.Send("not json");
                var error = client.Next();
                // Input that is not JSON gets a single error, with no "received" before it.
                Assert.Equal("error", (string)error["status"]);
                Assert.Equal(400, (int)error["data"]["code"]);
            }
        }

        [Fact]
        public void StartMapsItsHostUnlessTheHostsFileAlreadyDoes()
        {
            // Mono's system folder is empty, so the start's hosts file is this relative path
            var hostsFile = Path.GetFullPath(@"Drivers\etc\hosts");
            const string host = "agent-tests-dns.example";
            try
            {
                File.WriteAllText(hostsFile, "# 127.0.0.1 " + host + "\n127.0.0.1 www." + host + "\n");
                new Pridanor.Agent.Core.Win.WinDnsHelper(new ListLogger()).EnsureDns(host, "127.0.0.1");
                Assert.Contains("127.0.0.1 " + host, File.ReadAllLines(hostsFile));

                File.WriteAllText(hostsFile, "127.0.0.1 " + host + "\n");
                new Pridanor.Agent.Core.Win.WinDnsHelper(new ListLogger()).EnsureDns(host, "127.0.0.1");
                // With the exact entry already present, EnsureDns leaves the file at its one line.
                Assert.Single(File.ReadAllLines(hostsFile));
            }
            finally
            {
                File.Delete(hostsFile);
            }
        }
    }
}
