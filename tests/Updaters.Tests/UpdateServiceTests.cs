/*
 * Tests the update service both as a separate process and through its host class in the same
 * process. The first test starts the service executable under Mono in console mode and waits until
 * it has written its port key into the settings file. It then sends an unsigned installer through
 * the client and expects a BadMsi failure. After that it asks the service to quit through standard
 * input and checks that the key was removed. The second test holds a port open, names it as the
 * default port, and expects the host to pick another port and record it.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using Pridanor.Agent.Core.Win;
using Pridanor.Agent.UpdateService;
using Xunit;

namespace Updaters.Tests
{
    public class UpdateServiceTests
    {
        [Fact]
        public void ServiceAnswersTheClientThatAnUnsignedInstallerIsRefused()
        {
            var msi = Path.Combine(TestHelper.NewTempDirectory(), "fetch.msi");
            File.WriteAllText(msi, "not a signed installer");
            var settings = UpdateService.SettingsFile;
            // A leftover port key from an earlier run would let the wait below succeed before the
            // new service has written its own port, so it is removed first.
            if (File.Exists(settings))
                ConfigurationHelper.DeleteConfigKey(settings, UploaderUpdateServiceHost.ServicePortKeyName);

            var service = TestHelper.StartMono(Path.Combine(TestHelper.OutputDirectory, "Pridanor.Agent.UpdateService.exe"), "console", redirectInput: true);
            try
            {
                // The port key showing up in the settings file is the sign that the service is
                // ready, and the client below is pointed at the same file.
                Assert.True(TestHelper.WaitFor(() => File.Exists(settings) && File.ReadAllText(settings).Contains(UploaderUpdateServiceHost.ServicePortKeyName)));

                var client = new UpdateServiceClientWrapper { logger = new EventLogger(), ConfigFilePath = settings };
                // The file holds plain text instead of a signed installer, so the call must come
                // back as an InstallFailedEventArgs with the BadMsi code.
                var result = client.SafeUpdaterServiceCall(msi, "", "https://127.0.0.1/fetch.msi", DateTime.Now, "do_it", false);

                Assert.IsType<InstallFailedEventArgs>(result);
                Assert.Equal((int)InstallFailedCode.BadMsi, result.Code);
            }
            finally
            {
                // Writing 'q' to the redirected input asks the console service to quit; closing
                // the input and running the process to its end lets the settings file be read
                // again afterwards.
                service.StandardInput.Write('q');
                service.StandardInput.Close();
                TestHelper.Run(service);
            }
            // Once the service has shut down, its port key must no longer be in the settings file.
            Assert.DoesNotContain(UploaderUpdateServiceHost.ServicePortKeyName, File.ReadAllText(settings));
        }

        [Fact]
        public void HostTakesAFreePortWhenTheConfiguredOneIsBusyAndWritesIt()
        {
            // Port 0 lets the operating system choose a free port, and the started listener keeps
            // it busy for the host.
            var busy = new TcpListener(IPAddress.Loopback, 0);
            busy.Start();
            var busyPort = ((IPEndPoint)busy.LocalEndpoint).Port;
            var settings = Path.Combine(TestHelper.NewTempDirectory(), UploaderUpdateServiceHost.SettingsFileName);
            // The default key names the busy port, so the host has to fall back to some other
            // port.
            File.WriteAllText(settings, $"<appSettings><add key=\"{UploaderUpdateServiceHost.DefaultPortKeyName}\" value=\"{busyPort}\" /></appSettings>");
            var logger = new EventLogger();
            var host = new UploaderUpdateServiceHost(new UpdateServiceWin(logger), logger, settings);
            try
            {
                host.Start();

                Assert.NotEqual(busyPort, host.Port);
                Assert.Equal(host.Port, ConfigurationHelper.GetConfigValue(settings, UploaderUpdateServiceHost.ServicePortKeyName));
            }
            finally
            {
                // The host is stopped before the busy listener is released.
                host.Stop();
                busy.Stop();
            }
        }
    }
}
