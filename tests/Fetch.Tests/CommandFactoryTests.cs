/*
 * Checks that the command factory, built on a Unity container the Windows bootstrapper fills,
 * turns each command line the agent starts Fetch with into the matching task type, and gives null
 * for command lines it does not know or that lack arguments. GetTask is given the whole argument
 * list with the program name first, as a started process sees it.
 */
using Pridanor.Fetch.Core;
using Pridanor.Fetch.Core.Communications;
using Pridanor.Fetch.Core.FetchTasks;
using Pridanor.Fetch.Core.Interfaces;
using Pridanor.Fetch.Win;
using System;
using System.IO;
using Unity;
using Xunit;

namespace Fetch.Tests
{
    public class CommandFactoryTests
    {
        /// <summary>
        /// Each call builds its own container, so no test shares registrations or resolved objects
        /// with another.
        /// </summary>
        private static CommandFactory NewFactory()
        {
            var container = new UnityContainer();
            new WinBootStrapper().InjectDependencies(container);
            return new CommandFactory(container);
        }

        // The command lines the agent starts Fetch with (001 LaunchFetch, ExportXML, FetchEventCommandBase).
        [Theory]
        [InlineData(typeof(FetchWorkerTask), "session_id=s1&plugin_mode=true&device_family=pridanor&pipe_result=true")]
        [InlineData(typeof(FetchExportTask), "/DeviceFamily", "pridanor", "/ExportXML")]
        [InlineData(typeof(FetchEventTask), "/Event", "{'event':'getDeviceList','eventId':7,'sessionId':'s1','data':null}", "1.2.3")]
        public void GetTask_ReadsTheAgentsCommandLines(Type taskType, params string[] args)
        {
            // Prepend turns, for example, ["/Event", json, "1.2.3"] into ["Pridanor.Fetch.exe",
            // "/Event", json, "1.2.3"].
            var task = NewFactory().GetTask(Prepend("Pridanor.Fetch.exe", args));

            Assert.IsType(taskType, task);
        }

        [Fact]
        public void GetTask_UnknownOrShortCommandLinesGiveNoTask()
        {
            // "/DeviceFamily pridanor" lacks the "/ExportXML" flag, and "/Event {}" lacks the
            // version argument that follows the JSON.
            Assert.Null(NewFactory().GetTask(new[] { "Pridanor.Fetch.exe", "/DeviceFamily", "pridanor" }));
            Assert.Null(NewFactory().GetTask(new[] { "Pridanor.Fetch.exe", "/Event", "{}" }));
        }

        private static string[] Prepend(string first, string[] rest)
        {
            // One slot more than rest, so an empty rest still gives a one-element array holding
            // the program name.
            var all = new string[rest.Length + 1];
            all[0] = first;
            rest.CopyTo(all, 1);
            return all;
        }
    }
}
