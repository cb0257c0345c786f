using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Utils;
using Pridanor.Stubs;
using WebSocketSharp;
using Xunit;

namespace Install.Tests
{
    /// <summary>
    /// The store stand-in on the agent's own listed host names (mapped to 127.0.0.1 in /etc/hosts,
    /// its certificate trusted machine-wide), the agent started as its own process with a test
    /// key in its exe config, and the update service started on demand in console mode.
    /// </summary>
    public sealed class InstallFixture : IDisposable
    {
        public const string Store = "downloads.pridanor.com";
        public const string EmptyStore = "empty.pridanor.com";
        public const string UnknownStore = "nostore.pridanor.com";
        public const string UnlistedStore = "downloads.store.example";
        public const string Telemetry = "telemetry.example";
        const string KeysetName = "install-tests";
        const string HostsFile = "/etc/hosts";

        static readonly string[] Hosts = { Store, EmptyStore, UnknownStore, UnlistedStore, Telemetry };
        static readonly string[] HostLines = Hosts.Select(h => "127.0.0.1 " + h).ToArray();
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        // On this machine the agent asks the store for its "osx"/"pkg" entry (InstallCommandBase: the
        // OS name holds "Unix"), while the Windows update service runs installers whose name holds ".msi".
        const string Products = @"[
  {""Name"":""LordaTor Fetch"",""Files"":[{""Platform"":""osx"",""Extension"":""pkg"",""Folder"":""osx"",""SearchTerm"":""Fetch-[VERSION].msi""}]},
  {""Name"":""LordaTor Agent"",""Files"":[{""Platform"":""osx"",""Extension"":""pkg"",""Folder"":""osx"",""SearchTerm"":""Agent-[VERSION].msi""}]}]";

        public readonly WebServer Server;
        public readonly string FetchLocation;
        readonly string root = Path.Combine(Path.GetTempPath(), "install-tests-" + Guid.NewGuid().ToString("N"));
        readonly RSACryptoServiceProvider key = new RSACryptoServiceProvider(2048);
        Process agent;

        public InstallFixture()
        {
            // As the agent's EnsureDns maps its own host: one "ip host" line each.
            if (!File.ReadAllText(HostsFile).EndsWith("\n"))
                File.AppendAllText(HostsFile, "\n");
            File.AppendAllLines(HostsFile, HostLines.Except(File.ReadAllLines(HostsFile)));

            foreach (var store in new[] { Store, UnlistedStore })
            {
                Directory.CreateDirectory(Path.Combine(root, store, "osx"));
                File.WriteAllText(Path.Combine(root, store, "products.json"), Products);
                File.WriteAllText(Path.Combine(root, store, "osx", "Fetch-1.2.0.msi.pkg"), "unsigned installer");
                File.WriteAllText(Path.Combine(root, store, "osx", "Agent-1.2.0.msi.pkg"), "unsigned installer");
            }
            Directory.CreateDirectory(Path.Combine(root, EmptyStore));
            File.WriteAllText(Path.Combine(root, EmptyStore, "products.json"), "[]");
            Server = new WebServer(root, Hosts.Take(4), new[] { Telemetry });
            WebServer.TrustMachineWide(Server.Certificate);

            // Where the agent's Windows Fetch helper looks for Pridanor.Fetch.exe (HKLM\SOFTWARE\Pridanor Location),
            // in a registry of this test run that the programs started here share (Mono's MONO_REGISTRY_PATH).
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            FetchLocation = Directory.CreateDirectory(Path.Combine(root, "fetch")).FullName;
            using (var pridanor = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).CreateSubKey(@"SOFTWARE\Pridanor"))
            {
                pridanor.SetValue("Location", FetchLocation);
                pridanor.Flush();
            }

            // The shared uploader settings the agent reads from the all-users folder, as the README installs them.
            var shared = Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Pridanor", "Web Uploader"));
            if (!File.Exists(Path.Combine(shared.FullName, "Pridanor.Uploader.config")))
                File.Copy(Path.Combine(Bin, "Pridanor.Uploader.config"), Path.Combine(shared.FullName, "Pridanor.Uploader.config"));

            // The deployer's part: the public key the test signs its tokens with.
            var config = XDocument.Load(Path.Combine(Bin, "Pridanor.Agent.Uploader.exe.config"));
            config.Root.Element("DomainAuthenticationSection").Element("PublicKeys").ReplaceNodes(new XElement("PublicKey",
                new XAttribute("Id", KeysetName), new XAttribute("Modulus", Convert.ToBase64String(key.ExportParameters(false).Modulus)), new XAttribute("Exponent", "AQAB")));
            config.Save(Path.Combine(Bin, "Pridanor.Agent.Uploader.exe.config"));
        }

        /// <summary>
        /// A running agent; a new one when the last one has exited (a self update ends it).
        /// </summary>
        public Process Agent()
        {
            if (agent == null || agent.HasExited)
            {
                Func<int> started = () => EventLog().Count(e => e.Contains("Agent service started"));
                var before = started();
                agent = Mono("Pridanor.Agent.Uploader.exe", "");
                Assert.True(WaitFor(() => agent.HasExited || started() > before) && !agent.HasExited, "agent did not start (ports 7110, 7111, 843 taken?)");
            }
            return agent;
        }

        /// <summary>
        /// The update service in console mode until disposed; it writes its port to the settings file the agent reads.
        /// </summary>
        public IDisposable UpdateService()
        {
            var settings = Pridanor.Agent.UpdateService.UpdateService.SettingsFile;
            if (File.Exists(settings))
                ConfigurationHelper.DeleteConfigKey(settings, UploaderUpdateServiceHost.ServicePortKeyName);
            var service = Mono("Pridanor.Agent.UpdateService.exe", "console", true);
            Assert.True(WaitFor(() => File.Exists(settings) && File.ReadAllText(settings).Contains(UploaderUpdateServiceHost.ServicePortKeyName)), "update service did not start");
            return new Stopper(() =>
            {
                service.StandardInput.Write('q');
                service.StandardInput.Close();
                service.WaitForExit(30000);
            });
        }

        /// <summary>
        /// A WebSocket client whose page domain is authenticated (getAuthChallenge, authenticateConnection with a token signed by the test key).
        /// </summary>
        public Client Connect()
        {
            Agent();
            var client = new Client();
            var reply = client.Run("getAuthChallenge", new { uploaderKeysetName = KeysetName });
            Assert.True((string)reply["status"] == "done", "another agent on port 7110? " + reply);
            var challenge = (string)reply["data"]["challenge"]["oneTimeChallenge"];
            var token = Base64Url("{\"alg\":\"RS256\",\"typ\":\"JWT\"}") + "." + Base64Url(JsonConvert.SerializeObject(new { oneTimeChallenge = challenge, role = new[] { "Discovery" } }));
            token += "." + Base64Url(key.SignData(Encoding.UTF8.GetBytes(token), "SHA256"));
            Assert.Equal("done", (string)client.Run("authenticateConnection", new { oneTimeChallenge = challenge, signedToken = token, uploaderKeysetName = KeysetName })["status"]);
            return client;
        }

        /// <summary>
        /// The event log entries the started programs wrote (their EventLogger, kept in files by Mono).
        /// </summary>
        public string[] EventLog()
        {
            var dir = Path.Combine(root, "eventlog");
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray() : new string[0];
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                System.Threading.Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            if (agent != null && !agent.HasExited)
                agent.Kill();
            WebServer.Untrust(Server.Certificate);
            Server.Dispose();
            File.WriteAllLines(HostsFile, File.ReadAllLines(HostsFile).Where(l => !HostLines.Contains(l)));
        }

        static string Base64Url(string text) => Base64Url(Encoding.UTF8.GetBytes(text));

        static string Base64Url(byte[] data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');

        /// <summary>
        /// "mono exe args" from this output folder, with the Windows tool stand-ins (msiexec) on PATH
        /// and the event log in the test's folder.
        /// </summary>
        Process Mono(string exe, string args, bool redirectInput = false)
        {
            var dir = new DirectoryInfo(Bin);
            while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "WindowsTools")))
                dir = dir.Parent;
            var info = new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, exe)}\" {args}") { UseShellExecute = false, RedirectStandardInput = redirectInput, WorkingDirectory = Bin };
            info.EnvironmentVariables["PATH"] = Path.Combine(dir.FullName, "stubs", "WindowsTools") + ":" + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + Path.Combine(root, "eventlog");
            return Process.Start(info);
        }

        class Stopper : IDisposable
        {
            readonly Action stop;
            public Stopper(Action stop) { this.stop = stop; }
            public void Dispose() => stop();
        }
    }

    public sealed class Client : IDisposable
    {
        readonly WebSocket socket = new WebSocket("ws://127.0.0.1:7110/") { Origin = "https://www.pridanor.com" };
        readonly BlockingCollection<JObject> replies = new BlockingCollection<JObject>();

        public Client()
        {
            socket.OnMessage += (s, e) => replies.Add(JObject.Parse(e.Data));
            socket.OnClose += (s, e) => replies.Add(new JObject { ["status"] = "closed" });
            socket.Connect();
        }

        /// <summary>
        /// Sends the command and gives the reply that ends it (done, error, or the connection closing).
        /// </summary>
        public JObject Run(string name, object parameters)
        {
            socket.Send(JsonConvert.SerializeObject(new { name, parameters }));
            JObject reply;
            do
                Assert.True(replies.TryTake(out reply, TimeSpan.FromSeconds(60)), "no reply to " + name);
            while ((string)reply["status"] == "received" || (string)reply["status"] == "update");
            return reply;
        }

        public void Dispose() => socket.Close();
    }
}
