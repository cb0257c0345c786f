/*
 * Checks how UpdaterCommandLineParams parses the /file, /url and /skipCopy switches. A command
 * line without /file must fail but still give back an object that can report usage. A result
 * without a URL must come back unchanged when its ToCommandLineArgs output is parsed again.
 */
using System;
using Pridanor.Agent.Updater;
using Xunit;

namespace Updaters.Tests
{
    public class UpdaterCommandLineParamsTests
    {
        [Fact]
        public void ParsesFileUrlAndSkipCopy()
        {
            Assert.True(UpdaterCommandLineParams.TryParseCommandLine(
                new[] { "/file", "/tmp/agent.msi", "/url", "https://downloads.example/agent.msi", "/skipCopy" }, out var p));
            Assert.Equal("/tmp/agent.msi", p.MsiPath);
            Assert.Equal("https://downloads.example/agent.msi", p.Url);
            Assert.True(p.IsCopySkipped);
        }

        [Fact]
        public void RefusesACommandLineWithoutFile()
        {
            Assert.False(UpdaterCommandLineParams.TryParseCommandLine(new[] { "/url", "https://downloads.example/agent.msi" }, out var p));
            // Even when parsing fails, the out value is not null, because GetUsage is called on
            // it.
            Assert.NotNull(p.GetUsage());
        }

        [Fact]
        public void WithoutUrlTheRelaunchedCopyReadsTheSameFileAndNoUrl()
        {
            Assert.True(UpdaterCommandLineParams.TryParseCommandLine(new[] { "/file", "/tmp/agent.msi" }, out var p));
            Assert.Null(p.Url);

            // the copy gets the arguments as a process does: split on blanks, quotes taken off
            var relaunched = p.ToCommandLineArgs().Replace("\"", "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.True(UpdaterCommandLineParams.TryParseCommandLine(relaunched, out var copy));
            Assert.Equal("/tmp/agent.msi", copy.MsiPath);
            // A missing URL must still be null after the round trip.
            Assert.Null(copy.Url);
        }
    }
}
