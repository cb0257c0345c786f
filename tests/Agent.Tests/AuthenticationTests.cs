/*
 * Drives the agent's authentication over real WebSocket connections. V2 signs the agent's one-time
 * challenge with the fixture's key, and V3 fetches a token from a local ChallengeServer over
 * HTTPS. Each test checks the error codes the agent returns for refused attempts. The V3 test maps
 * the server's host name in /etc/hosts and trusts its certificate for the current user, and undoes
 * both in its finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Pridanor.Agent.Core.Models;
using Xunit;

namespace Agent.Tests
{
    [Collection("agent")]
    public class AuthenticationTests
    {
        readonly AgentFixture agent;

        public AuthenticationTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        // Adds to or removes from Mono's trusted roots of the current user (Mono.Security, found at run time).
        static void MonoTrust(X509Certificate2 certificate, string action)
        {
            // Passing true makes Type.GetType throw when Mono.Security cannot be loaded, so the
            // test fails there rather than on a null.
            var manager = Type.GetType("Mono.Security.X509.X509StoreManager, Mono.Security", true);
            var trustedRoot = manager.GetProperty("NewCurrentUser").GetValue(null).GetType().GetProperty("TrustedRoot");
            var store = trustedRoot.GetValue(manager.GetProperty("NewCurrentUser").GetValue(null));
            var monoCertificate = Activator.CreateInstance(Type.GetType("Mono.Security.X509.X509Certificate, Mono.Security", true), certificate.RawData);
            // action names the store method, "Import" or "Remove", looked up for an argument of
            // Mono's certificate type built from the same raw bytes.
            store.GetType().GetMethod(action, new[] { monoCertificate.GetType() }).Invoke(store, new[] { monoCertificate });
        }

        /// <summary>
        /// Gives 0 for any reply that is not an error, so success and each refusal are compared as
        /// one number.
        /// </summary>
        static int Code(JObject reply) => (string)reply["status"] == "error" ? (int)reply["data"]["code"] : 0;

        [Fact]
        public void V2TokenAuthenticatesTheDomainAndOpensItsRoleCommands()
        {
            using (var client = new AgentClient())
            {
                Assert.Equal(401, Code(client.Run("diag.getLogs")));

                Assert.Equal("done", (string)client.AuthenticateV2(agent.Key)["status"]);

                var status = client.Run("getStatus");
                Assert.True((bool)status["data"]["isReady"]);
                // Only the host of the client's default origin is listed, without its scheme.
                Assert.Equal(new[] { "www.pridanor.com" }, status["data"]["authenticatedDomains"].ToObject<string[]>());
                Assert.Equal("done", (string)client.Run("diag.getLogs")["status"]);
            }
        }

        [Fact]
        public void V2RefusesBadSignatureWrongChallengeAndRevokedKeyset()
        {
            using (var client = new AgentClient())
            {
                // A fresh random key signs a token that the agent cannot verify under the keyset's
                // modulus.
                Assert.Equal(401, Code(client.AuthenticateV2(new RSACryptoServiceProvider(2048))));
                Assert.Equal(401, Code(client.AuthenticateV2(agent.Key, challengeInToken: c => c + "x")));
                // A revoked keyset is refused at the challenge step already, with 400 rather than
                // 401.
                Assert.Equal(400, Code(client.Run("getAuthChallenge", new { uploaderKeysetName = AgentFixture.RevokedKeysetName })));
                Assert.False((bool)client.Run("getStatus")["data"]["isReady"]);
            }
        }

        [Fact]
        public void UnknownCommandAndMissingParameterAreRefused()
        {
            using (var client = new AgentClient())
            {
                Assert.Equal(404, Code(client.Run("no.such.command")));
                // getAuthChallenge without uploaderKeysetName is refused as a bad request.
                Assert.Equal(400, Code(client.Run("getAuthChallenge")));
            }
        }

        [Fact]
        public void V3TokenFromTheChallengeServerAuthenticatesAndSavesRevokedKeysets()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // Port 0 lets the system pick a free port; the listener is stopped again so the
            // ChallengeServer can bind it.
            listener.Stop();

            const string hostsFile = "/etc/hosts";
            var mapping = "127.0.0.1 " + global::ChallengeServer.ChallengeServer.HostName;
            using (var server = new global::ChallengeServer.ChallengeServer(port, agent.Key, AgentFixture.KeysetName))
            {
                // The listed host name is mapped to this machine as the agent maps its own host, and the
                // stand-in's certificate is trusted by the user running the test (Mono's trust store).
                var hosts = File.ReadAllText(hostsFile);
                // The mapping is appended only when no line equals it, with a newline first when
                // the file does not end in one.
                if (!hosts.Split('\n').Contains(mapping)) File.AppendAllText(hostsFile, (hosts.EndsWith("\n") ? "" : "\n") + mapping + "\n");
                MonoTrust(server.Certificate, "Import");
                try
                {
                    var host = "https://" + global::ChallengeServer.ChallengeServer.HostName + ":" + port;

                    // a token without revoked keysets
                    using (var client = new AgentClient())
                    {
                        // Each attempt below opens its own connection, so it begins
                        // unauthenticated.
                        Assert.Equal("done", (string)client.Run("authenticateV3Token", new { host, role = Role.Diagnostic })["status"]);
                        Assert.Equal("done", (string)client.Run("diag.getLogs")["status"]);
                    }

                    // The next tokens list a revoked keyset, and the server accepts only this
                    // access token as clarityToken.
                    server.RevokedKeysetNames = new[] { "agent-tests-old" };
                    server.AccessToken = "access-1";
                    using (var client = new AgentClient())
                    {
                        Assert.Equal(401, Code(client.Run("authenticateV3Token", new { host, role = Role.Clinic, clarityToken = "wrong" })));
                    }
                    using (var client = new AgentClient())
                    {
                        Assert.Equal("done", (string)client.Run("authenticateV3Token", new { host, role = Role.Clinic, clarityToken = "access-1" })["status"]);
                        // The agent has written the revoked keyset named in the token into the
                        // shared config.
                        Assert.Contains("agent-tests-old", agent.SharedConfig);
                    }

                    // Now the keyset the server signs with is itself revoked, so even the
                    // Anonymous role is refused.
                    server.RevokedKeysetNames = new[] { AgentFixture.KeysetName };
                    using (var client = new AgentClient())
                    {
                        Assert.Equal(401, Code(client.Run("authenticateV3Token", new { host, role = Role.Anonymous })));
                    }
                }
                finally
                {
                    MonoTrust(server.Certificate, "Remove");
                    File.WriteAllLines(hostsFile, File.ReadAllLines(hostsFile).Where(line => line != mapping));
                }
            }
        }
    }
}
