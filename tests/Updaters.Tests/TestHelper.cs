/*
 * Shared helpers for the updater tests. They find the stubs/WindowsTools folder by walking up from
 * the test output and make unique temporary folders. They also start built programs under Mono
 * with those stubs first on PATH, and wait for a process or a condition within time limits.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Updaters.Tests
{
    /// <summary>
    /// Runs the built programs under Mono, as the README does.
    /// </summary>
    internal static class TestHelper
    {
        public static string OutputDirectory => AppDomain.CurrentDomain.BaseDirectory;

        public static string StubsWindowsTools
        {
            get
            {
                var dir = new DirectoryInfo(OutputDirectory);
                // Climbs parent folders until one holds stubs/WindowsTools, so the lookup works
                // from any output depth.
                while (dir != null && !Directory.Exists(Path.Combine(dir.FullName, "stubs", "WindowsTools")))
                    dir = dir.Parent;
                return Path.Combine(dir.FullName, "stubs", "WindowsTools");
            }
        }

        public static string NewTempDirectory()
        {
            // A GUID in the name keeps reruns and separate tests apart; the folder is not removed
            // here.
            var dir = Path.Combine(Path.GetTempPath(), "updaters-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Runs "mono exe args", as the given user when the tests run as root, with the Windows tool stand-ins on PATH.
        /// </summary>
        public static Process StartMono(string exe, string args, string asUser = null, bool redirectInput = false)
        {
            var path = StubsWindowsTools + ":" + Environment.GetEnvironmentVariable("PATH");
            // runuser is used only when a user is given and the tests run as root; otherwise the
            // program runs as the current user.
            var info = asUser != null && Environment.UserName == "root"
                ? new ProcessStartInfo("runuser", $"-u {asUser} -- env PATH={path} mono \"{exe}\" {args}")
                : new ProcessStartInfo("mono", $"\"{exe}\" {args}");
            info.UseShellExecute = false;
            info.EnvironmentVariables["PATH"] = path;
            info.RedirectStandardInput = redirectInput;
            info.RedirectStandardOutput = true;
            info.RedirectStandardError = true;
            return Process.Start(info);
        }

        public static int Run(Process process, int timeoutMs = 60000)
        {
            // Both redirected streams are drained in the background so the child cannot block on a
            // full pipe while this method waits.
            process.StandardError.ReadToEndAsync();
            process.StandardOutput.ReadToEndAsync();
            if (!process.WaitForExit(timeoutMs))
            {
                // A process past the limit is killed, and the test fails with a TimeoutException.
                process.Kill();
                throw new TimeoutException("process did not end");
            }
            return process.ExitCode;
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            // Checks once before any wait, so a condition that already holds returns at once;
            // otherwise polls every 100 ms until it holds or more than the limit has passed.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                System.Threading.Thread.Sleep(100);
            }
            return true;
        }
    }
}
