/*
 * Runs Updater.exe under Mono, which must place a copy of itself under UpdaterTemp and exit with
 * 0. It then runs that copy with /skipCopy against an unsigned file.
 */
using System.IO;
using Xunit;

namespace Updaters.Tests
{
    public class UpdaterTests
    {
        [Fact]
        public void UpdaterCopiesItselfAndTheCopyRefusesAnUnsignedMsi()
        {
            var msi = Path.Combine(TestHelper.NewTempDirectory(), "agent.msi");
            File.WriteAllText(msi, "not a signed installer");
            var copy = Path.Combine(TestHelper.OutputDirectory, "UpdaterTemp", "Updater.exe");

            // This first run has no /skipCopy, so it is expected to create the copy and exit with
            // 0.
            Assert.Equal(0, TestHelper.Run(TestHelper.StartMono(Path.Combine(TestHelper.OutputDirectory, "Updater.exe"), $"/file \"{msi}\" /url https://127.0.0.1/agent.msi")));
            Assert.True(File.Exists(copy));

            // the copy runs the install, which stops at the signature check: exit code -1
            Assert.Equal(255, TestHelper.Run(TestHelper.StartMono(copy, $"/file \"{msi}\" /skipCopy")));
        }
    }
}
