/*
 * Fetches from a device family's driver and exports the result as XML. The XML goes to a file in
 * the user's Personal folder, or back to the agent as an exit message when no file name was given.
 * The factory supplies the driver, and the container supplies the logger and agent communication.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Pridanor.Fetch.Core.Interfaces;
using Pridanor.Fetch.Core.Models;
using Unity;

namespace Pridanor.Fetch.Core.FetchTasks
{
    public class FetchExportTask : IFetchTask
    {
        private UnityContainer m_container;
        private ILogger m_logger;
        private string m_exportFileName;
        private string m_deviceFamily;

        public FetchExportTask(UnityContainer container, string[] args, string deviceFamily = "pridanor")
        {
            m_container = container;
            m_logger = m_container.Resolve<ILogger>();
            m_deviceFamily = deviceFamily;
            // With /Export at args[1], args[2] is the file name; the empty array from the
            // /DeviceFamily route skips this.
            if (args.Length >= 3)
            {
                // Without a third argument the name stays null and the XML goes to the log and back to
                // the agent.
                m_exportFileName = args[2];
            }
        }

        public async Task DoFetch()
        {
            try
            {
                // The export runs synchronously inside DoFetch, so its failures are logged here
                // and rethrown to the runner.
                ExportFetchResults();
            }
            catch (Exception ex)
            {
                m_logger.WriteError("Fetch error while exporting", ex);
                throw;
            }
        }

        public void ExportFetchResults()
        {
            DeviceDriverFactory ddFactory = DeviceDriverFactory.Instance;
            var driver = ddFactory.LoadDriverForDeviceFamily(m_container, m_deviceFamily);
            // Fetch blocks while the driver retries device detection, then returns its result
            // whether or not the fetch succeeded.
            var result = driver.Fetch();

            if (String.IsNullOrEmpty(m_exportFileName))
            {
                m_logger.WriteInfo(result.ToXml());
                // The agent's fetch.exportXml gets the XML in the exit message, the way a piped fetch
                // result goes back.
                var resultMap = new Dictionary<string, object>() { { "payload", result.ToXml() } };
                // On failure the map also carries errorCode and errorMessage next to the XML
                // payload.
                if (result.Status == FetchStatus.Failure)
                {
                    resultMap.Add("errorCode", result.ErrorCode);
                    resultMap.Add("errorMessage", result.ErrorMessage);
                }
                m_container.Resolve<IAgentCommunication>().PostExitMessage(resultMap);
                return;
            }

            string xmlString = result.ToXml();

            // Overwrites any existing file of that name.
            File.WriteAllText(ExportPath, xmlString);
        }

        public string ExportPath
        {
            get
            {
                // Path.Combine returns the file name unchanged when it is rooted, so an absolute
                // name does not land in the Personal folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), m_exportFileName);
            }
        }

    }
}
