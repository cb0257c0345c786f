/*
 * Chooses the fetch task to run from the process command line. It scans the arguments after the
 * program path and returns a task for the first one it recognizes. Tasks share the factory's Unity
 * container and resolve their own services from it. Any failure while building a task is logged
 * and yields null.
 */
using System;
using Pridanor.Fetch.Core.FetchTasks;
using Pridanor.Fetch.Core.Interfaces;
using Unity;

namespace Pridanor.Fetch.Core
{
    public class CommandFactory
    {
        private ILogger m_logger;
        private UnityContainer m_container;

        public CommandFactory(UnityContainer container)
        {
            m_container = container;
            m_logger = m_container.Resolve<ILogger>();
        }

        public IFetchTask GetTask(string[] args)
        {
            try
            {
                // Starts at 1 because index 0 of Environment.GetCommandLineArgs is the program
                // path; unrecognized arguments are skipped.
                for (var i = 1; i <args.Length; i++)
                {
                    var command = args[i];

                    m_logger.WriteInfo("Command: " + command);

                    if (command.StartsWith("session_id"))
                    {
                        // Prefix forms pass the whole argument string, for example a query string
                        // that FetchEventTask parses for json and plugin_version.
                        return new FetchWorkerTask(m_container, command);
                    }
                    else if (command.StartsWith("event_mode"))
                    {
                        m_logger.WriteInfo($"args  {args.Length}");
                        return new FetchEventTask(m_container, command);
                    }
                    else
                    {
                        switch (command)
                        {
                            case "/Event":
                                // These pass the full array, and the tasks read fixed indices
                                // (args[2], args[3]) regardless of where the switch matched.
                                return new FetchEventTask(m_container, args);
                            case "/Export":
                                return new FetchExportTask(m_container, args, "pridanor");
                            case "/DeviceFamily":
                                // The agent sends "/DeviceFamily X /ExportXML": the XML goes back to it
                                // over the pipe, so no file name is given.
                                if (i + 2 < args.Length && args[i + 2] == "/ExportXML")
                                {
                                    // For {exe, /DeviceFamily, pridanor, /ExportXML}: i = 1, i + 2
                                    // = 3 < 4 and args[3] matches, so an export task for family
                                    // pridanor is returned.
                                    return new FetchExportTask(m_container, new string[0], args[i + 1]);
                                }
                                // Without /ExportXML two places on, scanning continues with the
                                // next argument.
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This also catches constructor failures, such as too few arguments for /Event, so
                // the caller receives null.
                m_logger.WriteError("CommandFactory failed to create FetchTask", ex);
            }
            return null;
        }
    }
}
