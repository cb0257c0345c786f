/*
 * Runs the launcher from a temporary folder as an unprivileged user and checks two effects through
 * marker files. It must start the agent placed beside it. It must also run the quiet uninstall
 * string found under a test uninstall registry key that carries the legacy uploader's display
 * name.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Xunit;

namespace Updaters.Tests
{
    public class LauncherTests
    {
        private const string UninstallKey = @"SOFTWARE\Wow6432Node\Microsoft\Windows\CurrentVersion\Uninstall\PridanorUpdatersTest";

        [Fact]
        public void LauncherStartsTheAgentAndRunsTheLegacyQuietUninstall()
        {
            var dir = TestHelper.NewTempDirectory();
            var launcher = Path.Combine(dir, "Pridanor.Agent.UploaderLauncher.exe");
            // The launcher is copied with every DLL of the test output so it can run on its own
            // from the new folder.
            foreach (var file in Directory.GetFiles(TestHelper.OutputDirectory, "*.dll").Concat(new[] { Path.Combine(TestHelper.OutputDirectory, Path.GetFileName(launcher)) }))
                File.Copy(file, Path.Combine(dir, Path.GetFileName(file)));
            // the agent the launcher starts from its folder: here a script that notes it ran
            File.WriteAllText(Path.Combine(dir, "Pridanor.Agent.Uploader.exe"), $"#!/bin/sh\ntouch {dir}/agent-started\n");
            // World-writable and executable, so the agent script run as nobody can create its
            // marker in the folder.
            Process.Start("chmod", $"777 {dir} {dir}/Pridanor.Agent.Uploader.exe").WaitForExit();

            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey))
            {
                key.SetValue("DisplayName", "Pridanor CLARITY Uploader");
                // The uninstall command only creates a marker, so the test sees that it ran
                // without removing anything.
                key.SetValue("QuietUninstallString", $"touch {dir}/uninstalled");
            }
            try
            {
                // as a normal user: root counts as LocalSystem under Mono
                Assert.Equal(0, TestHelper.Run(TestHelper.StartMono(launcher, "", asUser: "nobody")));
                Assert.True(TestHelper.WaitFor(() => File.Exists(Path.Combine(dir, "agent-started"))));
                Assert.True(TestHelper.WaitFor(() => File.Exists(Path.Combine(dir, "uninstalled"))));
            }
            finally
            {
                // Removes the test key even when an assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(UninstallKey);
            }
        }
    }
}
