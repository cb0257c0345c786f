/*
 * Task that takes a plugin event message and version from the command line, logs them and hands
 * the message to PluginEventHandler. One constructor parses a query-string argument; the other
 * reads fixed positions in the argument array.
 */
using System;
using System.Threading.Tasks;
using Pridanor.Fetch.Core.Communications;
using Pridanor.Fetch.Core.Interfaces;
using Unity;
using System.Collections.Specialized;
using System.Web;
using System.Web.Util;

namespace Pridanor.Fetch.Core.FetchTasks
{
    public class FetchEventTask : IFetchTask
    {
        private UnityContainer m_container;
        private ILogger m_logger;
        private string m_message;
        private string m_pluginVersion;

        public FetchEventTask(UnityContainer container, string command)
        {
            m_container = container;
            m_logger = m_container.Resolve<ILogger>();
            
            // Sets the process-wide encoder that HttpUtility uses before the query string is
            // decoded.
            HttpEncoder.Current = HttpEncoder.Default;

            // Values are URL-decoded: "event_mode=1&json=%7B%7D&plugin_version=2" gives json "{}"
            // and plugin_version "2", and a missing key gives null.
            NameValueCollection queryString = HttpUtility.ParseQueryString(command);

            m_message = queryString["json"];
            m_pluginVersion = queryString["plugin_version"];
        }

        public FetchEventTask(UnityContainer container, string[] args)
        {
            m_container = container;
            m_logger = m_container.Resolve<ILogger>();            
            // Needs at least four arguments; otherwise this throws, and CommandFactory's catch
            // returns null.
            m_message = args[2];
            m_pluginVersion = args[3];
        }

        public async Task DoFetch()
        {
            try
            {
                m_logger.WriteInfo("Event Message: " + m_message + ", Plugin: " + m_pluginVersion);
                var eventHandler = new PluginEventHandler(m_container);
                eventHandler.HandleEvent(new PluginEvent(m_message));
            }
            catch (Exception ex)
            {
                m_logger.WriteError("Fetch error", ex);
                // Rethrown so the runner logs it again before the process exits.
                throw;
            }
        }

       
    }
}
