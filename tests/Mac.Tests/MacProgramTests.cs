/*
 * Starts the agent, its updater mode and the uploader as separate Mono processes and drives each
 * one through its input and output. The agent is reached over its WebSocket port, and the updater
 * through the update service client. The uploader is driven by waiting for text lines that show
 * its menu, alerts and windows, and by answering with button names on standard input. MacProgram
 * owns each child process, gathers its stdout and stderr into one buffer and kills it on Dispose,
 * so every test wraps it in using. Shared files under /Library and /Users/Shared are written by
 * the static constructor or the tests, and the tests remove theirs in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Pridanor.Agent.Core;
using Pridanor.Agent.Mac;
using Xunit;

namespace Mac.Tests
{
    /// <summary>
    /// The Mac programs run as their own processes from their bundle folders under Mono, with the
    /// stand-in Mac commands (stubs/MacTools) first on PATH. They end their process themselves and
    /// bind the agent's fixed ports, so the tests of this class run one after another.
    /// </summary>
    public class MacProgramTests
    {
        /// <summary>
        /// Four levels up from this test project's output folder is the folder that holds every
        /// project and the stubs directory.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
        /// <summary>
        /// The output folder's own name, used to find each program's build of the same
        /// configuration.
        /// </summary>
        static readonly string Configuration = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name;
        const string SettingsFile = "/Library/Preferences/Pridanor/PortSettings.config";
        /// <summary>
        /// The line the uploader prints once its menu is up; tests wait for it before sending input
        /// so no answer arrives too early.
        /// </summary>
        const string UploaderMenu = "[menu] Pridanor Uploader: About | Quit";

        /// <summary>
        /// Runs once before any test of the class; the copy overwrites, so a config left by an
        /// earlier run does not stop it.
        /// </summary>
        static MacProgramTests()
        {
            // the shared settings an install puts in place
            Directory.CreateDirectory("/Users/Shared/Pridanor/Web Uploader");
            File.Copy(Path.Combine(Root, "003_PridanorAgentMac/Resources/Pridanor.Uploader.config"), "/Users/Shared/Pridanor/Web Uploader/Pridanor.Uploader.config", true);
        }

        [Fact]
        public async Task MacAgentAnswersGetStatus()
        {
            using (new MacProgram("003_PridanorAgentMac", "Pridanor.Agent.Mac.exe"))
            using (var client = ConnectAgent())
            {
                // One complete text frame holding the getStatus command with empty parameters.
                await client.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes("{\"name\":\"getStatus\",\"parameters\":{}}")), WebSocketMessageType.Text, true, CancellationToken.None);
                JObject reply;
                // The agent may first answer with the status received; the loop keeps reading
                // until another status arrives, each read with its own 30-second limit.
                do
                {
                    var buffer = new byte[65536];
                    var received = await client.ReceiveAsync(new ArraySegment<byte>(buffer), new CancellationTokenSource(30000).Token);
                    reply = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count));
                } while ((string)reply["status"] == "received");
                Assert.Equal("done", (string)reply["status"]);
                Assert.Equal("Pridanor Agent", (string)reply["data"]["appName"]);
                Assert.Equal("4.8.0", (string)reply["data"]["version"]);
            }
        }

        [Fact]
        public void MacUpdaterRefusesUnsignedPackage()
        {
            // Removed first so the client below cannot read port settings left by an earlier run.
            File.Delete(SettingsFile);
            var package = Path.Combine(Path.GetTempPath(), "PridanorAgentUpdate.pkg");
            // Any content will do; the file only has to exist without a valid signature.
            File.WriteAllText(package, "unsigned");
            using (var updater = new MacProgram("003_PridanorAgentMac", "Pridanor.Agent.Mac.exe", "--updater"))
            {
                // The client is created only after the updater reports its service has started.
                updater.WaitFor("UploaderUpdateService started");
                var client = new UpdateServiceClientWrapper { ConfigFilePath = SettingsFile, logger = new MacLogger() };
                var result = client.SafeUpdaterServiceCall(package, "", "", DateTime.UtcNow, "do_it", false);

                // The call reports the refusal as code -5, and the updater's own output must then
                // name this package.
                Assert.Equal(-5, result.Code);
                updater.WaitFor("signature check failed for " + package);
            }
        }

        [Fact]
        public void SecondUploaderShowsAlreadyRunningAndExits()
        {
            using (var first = new MacProgram("004_PridanorAgentMacUploader", "Pridanor.Uploader.Mac.exe"))
            {
                // Waiting for the menu makes sure the first instance is running before the second
                // is launched.
                first.WaitFor(UploaderMenu);
                using (var second = new MacProgram("004_PridanorAgentMacUploader", "Pridanor.Uploader.Mac.exe"))
                {
                    second.WaitFor("[alert] Pridanor Uploader: Pridanor Uploader is already running. (OK)");
                    // Answering the alert's only button lets the second instance end with exit
                    // code 0, while the first keeps running until its using block ends.
                    second.Send("OK");
                    Assert.Equal(0, second.WaitForExit());
                }
            }
        }

        [Fact]
        public void UploaderAboutShowsAgentAndFetchVersions()
        {
            // The bundle whose plist version the About window reads; CFBundleShortVersionString
            // 2.3.4 is the value it must show.
            var fetchContents = "/Library/Application Support/Pridanor/Web Uploader/Pridanor.Fetch.Mac.app/Contents";
            Directory.CreateDirectory(fetchContents);
            File.WriteAllText(Path.Combine(fetchContents, "info.plist"),
                "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict><key>CFBundleShortVersionString</key><string>2.3.4</string></dict></plist>");
            try
            {
                using (var uploader = new MacProgram("004_PridanorAgentMacUploader", "Pridanor.Uploader.Mac.exe"))
                {
                    uploader.WaitFor(UploaderMenu);
                    uploader.Send("About");
                    uploader.WaitFor("[window] Pridanor Uploader: Agent Version: 4.8.0 | Done | Fetch Version: 2.3.4 | Versions");
                }
            }
            finally
            {
                // Deletes the whole .app folder, the parent of Contents, so later uploader runs
                // see no bundle.
                Directory.Delete(Path.GetDirectoryName(fetchContents), true);
            }
        }

        [Fact]
        public void UploaderQuitStopsAgentAndExitsZero()
        {
            using (var uploader = new MacProgram("004_PridanorAgentMacUploader", "Pridanor.Uploader.Mac.exe"))
            {
                uploader.WaitFor(UploaderMenu);
                uploader.Send("Quit");
                // Quit asks for confirmation first; the second Quit answers that alert.
                uploader.WaitFor("[alert] Pridanor Uploader: Are you sure you want to quit? (Quit | Cancel)");
                uploader.Send("Quit");

                Assert.Equal(0, uploader.WaitForExit());
                // Checked after exit because WaitForExit also waits for the buffered output, so
                // the shutdown line is already collected.
                uploader.WaitFor("Stopping the WS servers.");
            }
        }

        [Fact]
        public void AgentLoggerReadsBackWhatItsRedirectedConsoleWrote()
        {
            // the agent's logger redirects the console to these logs when their folder is there
            const string logs = "/Library/Logs/Pridanor/Web Uploader/Pridanor.Uploader.Mac";
            Directory.CreateDirectory(logs);
            // Saved because the logger with console redirect replaces Console.Out and
            // Console.Error; restoring them keeps later output out of the log files.
            TextWriter console = Console.Out, error = Console.Error;
            try
            {
                var logger = new MacLogger(consoleRedirect: true);
                // A new GUID on each run, so an entry from an earlier run cannot satisfy the
                // check.
                var message = "entry " + Guid.NewGuid();
                logger.WriteInfo(message);

                Assert.Contains(logger.GetLogs(), entry => ((string)entry["message"]).Contains(message));
            }
            finally
            {
                Console.SetOut(console);
                Console.SetError(error);
                Directory.Delete(logs, true);
            }
        }

        static ClientWebSocket ConnectAgent()
        {
            // The program may still be starting, so the connection is retried every 500 ms for up
            // to 60 seconds; past that, the filter fails and the AggregateException from Wait
            // leaves the method.
            var until = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                // A fresh socket on each try, since a ClientWebSocket that failed to connect
                // cannot connect again.
                var client = new ClientWebSocket();
                // a page's connection carries its origin, which names the session's domain
                client.Options.SetRequestHeader("Origin", "http://localhost");
                try
                {
                    client.ConnectAsync(new Uri("ws://127.0.0.1:7110"), CancellationToken.None).Wait();
                    return client;
                }
                catch (AggregateException) when (DateTime.UtcNow < until)
                {
                    client.Dispose();
                    Thread.Sleep(500);
                }
            }
        }

        /// <summary>
        /// Owns one child process: started by the constructor, read through WaitFor and Output,
        /// answered through Send, and killed by Dispose.
        /// </summary>
        sealed class MacProgram : IDisposable
        {
            readonly Process process;
            readonly StringBuilder output = new StringBuilder();

            public MacProgram(string project, string exe, string args = "")
            {
                // The exe path is quoted so a folder name with spaces stays one argument to mono.
                var start = new ProcessStartInfo("mono", "\"" + Path.Combine(Root, project, "bin", Configuration, exe) + "\" " + args)
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                // The stub commands come before the inherited PATH, so the program finds them
                // first.
                start.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs/MacTools") + ":" + Environment.GetEnvironmentVariable("PATH");
                process = Process.Start(start);
                // Output events arrive on other threads, so the buffer is locked here and in
                // Output; stdout and stderr share it in arrival order.
                DataReceivedEventHandler collect = (s, e) => { lock (output) output.AppendLine(e.Data); };
                process.OutputDataReceived += collect;
                process.ErrorDataReceived += collect;
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
            }

            public void WaitFor(string text)
            {
                var until = DateTime.UtcNow.AddSeconds(60);
                // Polls every 200 ms and stops at the text, at the process's exit, or after 60
                // seconds.
                while (!Output.Contains(text) && !process.HasExited && DateTime.UtcNow < until)
                    Thread.Sleep(200);
                // After an exit, the parameterless WaitForExit waits until the asynchronous
                // readers deliver their last lines, so the check below sees all output.
                if (process.HasExited)
                    process.WaitForExit();
                Assert.True(Output.Contains(text), "expected \"" + text + "\" in:\n" + Output);
            }

            public void Send(string line)
            {
                process.StandardInput.WriteLine(line);
                process.StandardInput.Flush();
            }

            public int WaitForExit()
            {
                // The timed wait limits the test to 30 seconds; the second, parameterless wait
                // lets the output readers finish before the exit code is read.
                Assert.True(process.WaitForExit(30000), "still running:\n" + Output);
                process.WaitForExit();
                return process.ExitCode;
            }

            string Output
            {
                get { lock (output) return output.ToString(); }
            }

            public void Dispose()
            {
                // Only a process still running is killed; either way, the wait lets its output
                // finish before the next test starts.
                if (!process.HasExited)
                    process.Kill();
                process.WaitForExit();
            }
        }
    }
}
