using Agent.Tests;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Pridanor.Receiver.Common;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xunit;

namespace Fetch.Tests
{
    /// <summary>
    /// The agent started as in Agent.Tests, finding this build's Pridanor.Fetch.exe through HKLM\SOFTWARE\Pridanor
    /// Location in a registry of the test's own (Mono's MONO_REGISTRY_PATH, set before anything reads the registry).
    /// </summary>
    public sealed class AgentWithFetch : IDisposable
    {
        private readonly string registry = Path.Combine(Path.GetTempPath(), "fetch-tests-registry-" + Guid.NewGuid());
        private readonly Process display;
        public readonly AgentFixture Agent;

        public AgentWithFetch()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Pridanor")) key.SetValue("Location", AppDomain.CurrentDomain.BaseDirectory);
            display = AgentSide.StartDisplay();
            Agent = new AgentFixture();
        }

        public void Dispose()
        {
            Agent.Dispose();
            AgentSide.StopDisplay(display);
            Directory.Delete(registry, true);
        }
    }

    // Run apart from the other tests: AgentSide stands in for the agent on the same pipe names.
    [CollectionDefinition("agent with fetch", DisableParallelization = true)]
    public class AgentWithFetchCollection : ICollectionFixture<AgentWithFetch> { }

    /// <summary>
    /// Each Fetch job of the agent through a websocket client, with the agent starting Pridanor.Fetch.exe and the
    /// simulated receiver of stubs/ReceiverApi attached.
    /// </summary>
    [Collection("agent with fetch")]
    public class AgentFetchJobTests
    {
        private readonly AgentWithFetch fixture;

        public AgentFetchJobTests(AgentWithFetch fixture)
        {
            this.fixture = fixture;
        }

        // A client authenticated for the Discovery role, which every Fetch job allows.
        private AgentClient Client()
        {
            var client = new AgentClient();
            Assert.Equal("done", (string)client.AuthenticateV2(fixture.Agent.Key)["status"]);
            return client;
        }

        private static object FetchRunArgs(UploadServer upload)
        {
            return new { args = "device_family=pridanor&base_url=" + Uri.EscapeDataString(upload.BaseUrl) + "&credential_key=api_key&credential_token=t0k" };
        }

        [Fact]
        public void GetStatus_FindsFetchWhereTheRegistrySays()
        {
            using (var client = Client())
            {
                var data = client.Run("fetch.getStatus")["data"];

                Assert.True((bool)data["isInstalled"]);
                Assert.Equal(FileVersionInfo.GetVersionInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Pridanor.Fetch.exe")).ProductVersion, (string)data["version"]);
                Assert.False((bool)data["isRunning"]);
            }
        }

        // The receiver's pages go to base_url (008 reads its EGV records from them); the job ends with Fetch's exit.
        [Fact]
        public void Run_UploadsTheReceiversDataToBaseUrl()
        {
            using (var upload = new UploadServer())
            using (var client = Client())
            {
                var done = client.Run("fetch.run", FetchRunArgs(upload));

                Assert.Equal("done", (string)done["status"]);
                Assert.Equal("exit", (string)done["data"]["event"]);
                Tuple<string, string> post;
                Assert.True(upload.Posts.TryTake(out post));
                Assert.Equal("/device_fetches?api_key=t0k", post.Item1);
                var result = XDocument.Parse(post.Item2).Root;
                Assert.Equal("Success", (string)result.Element("status"));
                var page = Convert.FromBase64String((string)result.Element("data").Element("egv_data"));
                var records = Enumerable.Range(0, 3).Select(i => new EGVRecord(page, 28 + i * new ReceiverEGVRecord().RecordSize, page[9]));
                Assert.Equal(new[] { "110 Flat", "115 Flat", "121 Flat" }, records.Select(r => r.GlucoseValue + " " + r.TrendArrow));
            }
        }

        [Fact]
        public void ExportXml_AnswersWithTheReceiversXml()
        {
            using (var client = Client())
            {
                var done = client.Run("fetch.exportXml", new { deviceFamily = "pridanor" });

                Assert.Equal("done", (string)done["status"]);
                var payload = (string)done["data"]["data"]["payload"];
                Assert.StartsWith("<lordator>", payload);
                Assert.Contains("<status>Success</status>", payload);
            }
        }

        // Fetch's exit event comes before its process ends, when the session's aggregator and translator are cleaned up:
        // the client's next job, sent on that exit event, keeps them.
        [Fact]
        public void RunTwice_OnOneConnection_BothEnd()
        {
            using (var upload = new UploadServer())
            using (var client = Client())
            {
                Assert.Equal("done", (string)client.Run("fetch.run", FetchRunArgs(upload))["status"]);

                var done = client.Run("fetch.run", FetchRunArgs(upload));

                Assert.Equal("done", (string)done["status"]);
                Assert.Equal("exit", (string)done["data"]["event"]);
                Assert.Equal(2, upload.Posts.Count);
            }
        }

        [Fact]
        public void ListDevices_AnswersWithTheAttachedReceiver()
        {
            using (var client = Client())
            {
                var device = ((JArray)client.Run("setup.listDevices")["data"]).Single();

                Assert.Equal("SM00000002", (string)device["serial"]);
                Assert.Equal("SW11885", (string)device["softwareNumber"]);
            }
        }

        [Fact]
        public void ListDrivers_AnswersWithTheDrivers()
        {
            using (var client = Client())
            {
                Assert.True((bool)client.Run("setup.listDrivers")["data"]["usbcomport"]);
            }
        }

        [Fact]
        public void ReaderConnect_AnswersWithTheReadersState()
        {
            using (var client = Client())
            {
                var data = client.Run("reader.connect")["data"];

                Assert.True((bool)data["receiverAttached"]);
                Assert.Equal("8G1234", (string)data["transmitterId"]);
                Assert.Equal("Scanning", (string)data["readerState"]);
            }
        }

        // WinFetchHelper.IsFetchRunning looks for a process named Pridanor.Fetch, which Mono names mono-sgen: the
        // agent answers at once, sends Fetch no cancel event, and the fetch runs to its end.
        [Fact]
        public void Cancel_UnderMonoFindsNoRunningFetch()
        {
            using (var upload = new UploadServer())
            using (var running = Client())
            using (var client = Client())
            {
                upload.Hold.Reset();
                var run = Task.Run(() => running.Run("fetch.run", FetchRunArgs(upload)));
                Tuple<string, string> post;
                Assert.True(upload.Posts.TryTake(out post, 60000));

                var cancel = client.Run("fetch.cancel");

                Assert.Equal("done", (string)cancel["status"]);
                Assert.Null(cancel["data"]);
                upload.Hold.Set();
                Assert.Equal("exit", (string)run.Result["data"]["event"]);
            }
        }
    }
}
