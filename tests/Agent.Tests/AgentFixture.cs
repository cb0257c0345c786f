/*
 * Starts one real agent for the integration tests and gives them a WebSocket client for it.
 * AgentFixture adds two keysets built from its RSA key to the exe config and revokes one in a
 * shared config that TestBootStrapper keeps under a temp folder. It then starts App with that
 * bootstrapper. Dispose stops the agent, puts the exe config text back and deletes the folder.
 * AgentClient sends JSON commands and hands back the agent's replies in order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using Pridanor.Agent;
using Pridanor.Agent.Core.Config;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Win;
using WebSocketSharp;
using Xunit;

namespace Agent.Tests
{
    // The Windows start with the all-users folder in a temp folder holding the shipped shared config.
    class TestBootStrapper : WinBootStrapper
    {
        public readonly string SharedDir;

        public TestBootStrapper(string sharedDir)
        {
            SharedDir = sharedDir;
            // The temp folder name holds a new Guid, so the target never exists yet and the
            // two-argument File.Copy, which refuses to overwrite, succeeds; RevokedKeysSection
            // later opens and edits this copy.
            var dir = Directory.CreateDirectory(Path.Combine(SharedDir, "Pridanor", "Web Uploader")).FullName;
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pridanor.Uploader.config"), Path.Combine(dir, "Pridanor.Uploader.config"));
        }

        public override AppPaths GetAppPaths()
        {
            var paths = base.GetAppPaths();
            // Each base path is kept except the fourth, which becomes SharedDir, so the agent
            // reads and writes its shared config inside the test's folder.
            return new AppPaths(paths.ExecutingDirectory, paths.ResourcesDirectory, paths.LogsDirectory, SharedDir, paths.TempDirectory);
        }
    }

    // One agent started as MainClass starts it, with the test's keysets in the exe config and one of them revoked
    // in the shared config; the event log goes to a temp folder (Mono's local event log).
    public class AgentFixture : IDisposable
    {
        public const string Version = "1.2.3";
        public const string KeysetName = "agent-tests";
        public const string RevokedKeysetName = "agent-tests-revoked";
        public readonly RSA Key = new RSACryptoServiceProvider(2048);
        public readonly string TempDir = Path.Combine(Path.GetTempPath(), "agent-tests-" + Guid.NewGuid());
        public readonly App App;
        readonly string configFile;
        readonly string originalConfig;

        public AgentFixture()
        {
            // Set before anything writes to the event log, so Mono's local event log lands under
            // TempDir and is deleted with it.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(TempDir, "eventlog"));
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configFile = config.FilePath;
            originalConfig = File.ReadAllText(configFile);
            var keys = ((DomainAuthenticationSection)config.GetSection("DomainAuthenticationSection")).PublicKeys;
            keys.Add(new PublicKey { Id = KeysetName, Modulus = Convert.ToBase64String(Key.ExportParameters(false).Modulus), Exponent = "AQAB" });
            // Both keysets hold the same modulus from Key, so a token signed with Key verifies
            // under either name and only the revocation tells them apart; the exponent is a fixed
            // string, not read from Key.
            keys.Add(new PublicKey { Id = RevokedKeysetName, Modulus = Convert.ToBase64String(Key.ExportParameters(false).Modulus), Exponent = "AQAB" });
            config.Save();

            var bootStrapper = new TestBootStrapper(Path.Combine(TempDir, "shared"));
            Configuration shared;
            // This runs after TestBootStrapper has copied the shipped config into the shared
            // folder. Both configs are saved before App starts, so the agent has the keysets and
            // the revocation from its first command.
            RevokedKeysSection.GetConfig(bootStrapper.SharedDir, out shared).RevokedKeys.Add(RevokedKeysetName);
            shared.Save();

            EventLogger.SetSource(App.AGENT_PRODUCT_DISPLAY_NAME);
            App = new App(App.AGENT_PRODUCT_DISPLAY_NAME, Version, bootStrapper);
            App.Start();
        }

        /// <summary>
        /// Read from disk on each access, so a test sees what the agent has saved by then.
        /// </summary>
        public string SharedConfig => File.ReadAllText(Path.Combine(TempDir, "shared", "Pridanor", "Web Uploader", "Pridanor.Uploader.config"));

        public void Dispose()
        {
            App.Stop();
            File.WriteAllText(configFile, originalConfig);
            Directory.Delete(TempDir, true);
        }
    }

    /// <summary>
    /// Every class marked [Collection("agent")] shares one AgentFixture, so a single agent holds
    /// the fixed WebSocket port; DisableParallelization also keeps this collection from running
    /// alongside others.
    /// </summary>
    [CollectionDefinition("agent", DisableParallelization = true)]
    public class AgentCollection : ICollectionFixture<AgentFixture> { }

    class AgentClient : IDisposable
    {
        readonly WebSocket socket;
        readonly BlockingCollection<JObject> replies = new BlockingCollection<JObject>();

        public AgentClient(string origin = "https://www.pridanor.com")
        {
            socket = new WebSocket("ws://127.0.0.1:" + App.WS_PORT_NUMBER + "/") { Origin = origin };
            socket.OnMessage += (s, e) => replies.Add(JObject.Parse(e.Data));
            socket.Connect();
        }

        public void Send(string message) => socket.Send(message);

        public JObject Next()
        {
            JObject reply;
            Assert.True(replies.TryTake(out reply, TimeSpan.FromSeconds(20)), "no reply from the agent");
            return reply;
        }

        /// <summary>Sends a command and returns its last reply (done or error) after "received".</summary>
        public JObject Run(string name, object parameters = null)
        {
            Send(new JObject(new JProperty("name", name), new JProperty("parameters", JObject.FromObject(parameters ?? new object()))).ToString());
            var reply = Next();
            // A command refused before it starts, such as one answered with 401 for an
            // unauthenticated domain, sends no "received", so that first reply is returned as it
            // is; otherwise "update" replies are skipped and the final one is returned.
            if ((string)reply["status"] == "received")
            {
                reply = Next();
                while ((string)reply["status"] == "update") reply = Next();
            }
            return reply;
        }

        /// <summary>V2 authentication: the challenge, then a Discovery token signed over it.</summary>
        public JObject AuthenticateV2(RSA key, string keysetName = AgentFixture.KeysetName, Func<string, string> challengeInToken = null)
        {
            var challenge = (string)Run("getAuthChallenge", new { uploaderKeysetName = keysetName })["data"]["challenge"]["oneTimeChallenge"];
            var token = global::ChallengeServer.ChallengeServer.Sign(key, new Dictionary<string, object>
            {
                { "oneTimeChallenge", challengeInToken == null ? challenge : challengeInToken(challenge) },
                { "role", new[] { Role.Discovery } }
            });
            return Run("authenticateConnection", new { oneTimeChallenge = challenge, signedToken = token, uploaderKeysetName = keysetName });
        }

        public void Dispose() => socket.Close();
    }
}
