/*
 * Starts Pridanor.Fetch.exe as its own process through the AgentSide fixture, which listens on
 * Fetch's event pipe and opens callback pipes, and checks the events, callback replies, uploads
 * and receiver state files each job leaves. The simulated receiver's state for one start comes
 * from a temp file passed to StartFetch. xUnit makes one AgentSide for the whole class, so all its
 * tests share one event queue and run one after another.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Fetch.Tests
{
    /// <summary>
    /// The agent's Fetch jobs, each through Pridanor.Fetch.exe started with the command line the agent sends,
    /// reading the simulated receiver of stubs/ReceiverApi.
    /// </summary>
    public class FetchJobTests : IClassFixture<AgentSide>
    {
        private readonly AgentSide agent;

        public FetchJobTests(AgentSide agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// For example "device_family=pridanor&amp;pipe_result=true" becomes
        /// "session_id=s1&amp;plugin_mode=true&amp;device_family=pridanor&amp;pipe_result=true",
        /// the query CommandFactoryTests expects a FetchWorkerTask from.
        /// </summary>
        private static string FetchRunArgs(string clientArgs)
        {
            // 001 LaunchFetch: session_id=..&plugin_mode=true& followed by the client's query string.
            return "session_id=s1&plugin_mode=true&" + clientArgs;
        }

        // fetch.run: the receiver's data goes to base_url; the agent hears the status, the result and the exit.
        [Fact]
        public void FetchRun_UploadsTheReceiversDataToBaseUrl()
        {
            using (var upload = new UploadServer())
            {
                // base_url is escaped because its ':' and '/' sit inside a query string;
                // credential_key and credential_token come back as the post's "api_key=t0k" query.
                var fetch = agent.StartFetch(FetchRunArgs($"device_family=pridanor&base_url={Uri.EscapeDataString(upload.BaseUrl)}&credential_key=api_key&credential_token=t0k"));

                // Waits up to 60 seconds for each event and stops after the exit message.
                var events = agent.EventsUntilExit();

                Tuple<string, string> post;
                // TryTake without a timeout does not wait: the post must already be recorded by
                // the time the exit event has arrived.
                Assert.True(upload.Posts.TryTake(out post));
                Assert.Equal("/device_fetches?api_key=t0k", post.Item1);
                Assert.Contains("<status>Success</status>", post.Item2);
                Assert.Contains("<egv_data>", post.Item2);
                Assert.Contains(events, e => (string)e["event"] == "update" && (string)e["data"]["statusText"] == "Fetching data from a Pridanor Receiver");
                // Single requires exactly one payload event, and its errorCode must be 0.
                Assert.Equal(0, (int)events.Single(e => (string)e["event"] == "payload")["data"]["errorCode"]);
                Assert.Equal("exit", (string)events.Last()["event"]);
                Assert.True(fetch.WaitForExit(10000));
            }
        }

        // fetch.run with pipe_result and no receiver: the result comes back in the exit message with its error.
        [Fact]
        public void FetchRun_PipeResultWithoutReceiverExitsWithDeviceNotFound()
        {
            // GetTempFileName creates the file empty; "attached=0" is what the stub reads as no
            // receiver being attached.
            var stateFile = Path.GetTempFileName();
            File.WriteAllText(stateFile, "attached=0");

            agent.StartFetch(FetchRunArgs("device_family=pridanor&pipe_result=true"), stateFile);

            // With pipe_result the result XML is carried in the exit message's payload, so -1 must
            // appear both there and in errorCode.
            var exit = agent.EventsUntilExit().Last();
            Assert.Equal("exit", (string)exit["event"]);
            Assert.Equal(-1, (int)exit["data"]["errorCode"]);
            Assert.Contains("<error_code>-1</error_code>", (string)exit["data"]["payload"]);
        }

        // fetch.run with a custom command: it is run on the receiver of that serial number.
        [Fact]
        public void FetchRun_CustomCommandBlindsTheReceiver()
        {
            // The file starts empty and is read back after the run, where the stub must have
            // written the line "blinded=1".
            var stateFile = Path.GetTempFileName();

            agent.StartFetch(FetchRunArgs("device_family=pridanor&pipe_result=true&custom_command=blind&device_type=scout&device_serial=SM00000002"), stateFile);

            var exit = agent.EventsUntilExit().Last();
            // After the custom command the exit data holds no errorCode, so the token is null.
            Assert.Null(exit["data"]["errorCode"]);
            Assert.Contains("blinded=1", File.ReadAllLines(stateFile));
        }

        // fetch.run with the pair command: a reader that stays in pairing is left when the agent cancels.
        [Fact]
        public void FetchRun_PairEndsWhenTheAgentCancels()
        {
            var stateFile = Path.GetTempFileName();
            // The test relies on this state keeping the reader in pairing, so only the cancel ends
            // the job.
            File.WriteAllText(stateFile, "reader_state=2\ntransmitter_in_range=0");
            var fetch = agent.StartFetch(FetchRunArgs("device_family=pridanor&pipe_result=true&custom_command=pair&device_type=scout&transmitter_id=8G1234"), stateFile);
            JObject e;
            // Reads events until a status text contains "State : Pairing"; a null event after the
            // 60-second timeout also ends the loop, and ?. with ?? cover events without data or
            // statusText.
            do e = agent.NextEvent(); while (e != null && !((string)e["data"]?["statusText"] ?? "").Contains("State : Pairing"));
            // The callback pipe listens before the cancel is sent, as the agent binds it before it
            // sends an event.
            var callback = agent.Callback(4105);

            agent.SendEvent("cancel", 4105);

            Assert.True(callback.Wait(30000));
            bool exited = fetch.WaitForExit(30000);
            // Kill comes before the assertion so a Fetch that hangs does not outlive the failed
            // test.
            if (!exited) fetch.Kill();
            Assert.True(exited);
            var exit = agent.EventsUntilExit().Last();
            Assert.Equal("exit", (string)exit["event"]);
            Assert.Equal(-15, (int)exit["data"]["errorCode"]);
        }

        // fetch.exportXml: the XML comes back in the exit message.
        [Fact]
        public void ExportXml_SendsTheXmlInTheExitMessage()
        {
            // Split into "/DeviceFamily", "pridanor", "/ExportXML", the arguments
            // CommandFactoryTests maps to FetchExportTask.
            var fetch = agent.StartFetch("/DeviceFamily pridanor /ExportXML");

            var exit = agent.EventsUntilExit().Last();

            Assert.Equal("exit", (string)exit["event"]);
            Assert.StartsWith("<lordator>", (string)exit["data"]["payload"]);
            Assert.Contains("<status>Success</status>", (string)exit["data"]["payload"]);
            Assert.True(fetch.WaitForExit(10000));
        }

        // setup.listDrivers
        [Fact]
        public void ListDrivers_AnswersOnTheEventsCallbackPipe()
        {
            // Opened before Fetch starts so the server already waits when Fetch connects to
            // answer.
            var callback = agent.Callback(4101);

            // EventCommandLine gives /Event with the JSON in double quotes, its own quotes turned
            // to single ones, then "1.0.0"; the data here is false.
            agent.StartFetch(AgentSide.EventCommandLine("availableDrivers", 4101, false));

            Assert.True(callback.Wait(30000));
            Assert.True((bool)JObject.Parse(callback.Result)["usbcomport"]);
        }

        // setup.listDevices
        [Fact]
        public void ListDevices_AnswersWithTheAttachedReceiver()
        {
            var callback = agent.Callback(4102);

            agent.StartFetch(AgentSide.EventCommandLine("getDeviceList", 4102, null));

            Assert.True(callback.Wait(30000));
            // Single requires exactly one attached receiver in the reply.
            var device = JArray.Parse(callback.Result).Single();
            Assert.Equal("SM00000002", (string)device["serial"]);
            Assert.Equal("SW11885", (string)device["softwareNumber"]);
        }

        // reader.connect
        [Fact]
        public void ReaderConnect_AnswersWithTheReadersState()
        {
            var stateFile = Path.GetTempFileName();
            // The state file's reader_state is what the reply's readerState reports, here expected
            // as "Completed".
            File.WriteAllText(stateFile, "reader_state=6");
            var callback = agent.Callback(4104);

            agent.StartFetch(AgentSide.EventCommandLine("reader.connect", 4104, null), stateFile);

            Assert.True(callback.Wait(30000));
            var reply = JObject.Parse(callback.Result);
            Assert.True((bool)reply["receiverAttached"]);
            Assert.Equal("8G1234", (string)reply["transmitterId"]);
            Assert.Equal("Completed", (string)reply["readerState"]);
        }

        // fetch.cancel: sent to the running Fetch, answered on the cancel event's callback pipe.
        [Fact]
        public void Cancel_IsAnsweredByTheRunningFetch()
        {
            using (var upload = new UploadServer())
            {
                // With Hold reset the upload server keeps the post unanswered, so Fetch is still
                // mid-run when the cancel arrives; the 60-second wait for the post shows it got
                // that far.
                upload.Hold.Reset();
                var fetch = agent.StartFetch(FetchRunArgs($"device_family=pridanor&base_url={Uri.EscapeDataString(upload.BaseUrl)}&credential_key=api_key&credential_token=t0k"));
                Tuple<string, string> post;
                Assert.True(upload.Posts.TryTake(out post, 60000));
                var callback = agent.Callback(4103);

                agent.SendEvent("cancel", 4103);

                Assert.True(callback.Wait(30000));
                // The running Fetch answers the cancel with an empty JSON object.
                Assert.Equal("{}", callback.Result);
                upload.Hold.Set();
                // Drains the remaining events up to exit, so later tests do not read them from the
                // shared queue.
                agent.EventsUntilExit();
                Assert.True(fetch.WaitForExit(10000));
            }
        }
    }
}
