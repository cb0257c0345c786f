/*
 * Runs the Windows agent as a single-instance console process. It builds the bootstrapper and its
 * shared logger, then creates the App with the assembly's three-part version. A named mutex makes
 * a second launch log a warning and return 1. Before starting, it tries to map the websockets host
 * to a fixed address, logging any failure and carrying on. The main thread then blocks on an event
 * set by the agent's OnAgentStopped handler, and Ctrl+C is turned into app.Stop(), so every
 * shutdown passes through the agent's own stop.
 */
using Pridanor.Agent.Core;
using Pridanor.Agent.Core.Win;
using System;
using System.Reflection;
using System.Threading;

namespace Pridanor.Agent
{
    public class MainClass
    {
        /// <summary>
        /// Starts the agent and runs until it stops (Ctrl+C stops it). A second instance only logs
        /// that the agent is already running.
        /// </summary>
        static int Main(string[] args)
        {
            EventLogger.SetSource(App.AGENT_PRODUCT_DISPLAY_NAME);
            var bootStrapper = new WinBootStrapper();
            ILogger logger = bootStrapper.GetLogger();

            var app = new App(App.AGENT_PRODUCT_DISPLAY_NAME, GetSemanticVersion(), bootStrapper);

            bool isFirstInstance;
            // The mutex is owned only when this call created it; isFirstInstance false means
            // another process already holds the name.
            using (var instanceMutex = new Mutex(true, "Pridanor.Agent.Uploader", out isFirstInstance))
            {
                if (!isFirstInstance)
                {
                    logger.WriteWarning(app.LocalizedValueForKey(nameof(ResourceKeyTypes.Already_Running), app.Name));
                    return 1;
                }

                try
                {
                    new WinDnsHelper(logger).EnsureDns(App.WEBSOCKETS_HOST, App.WEBSOCKETS_IP_ADDRESS, true);
                }
                catch (Exception ex)
                {
                    logger.WriteError($"unable to map {App.WEBSOCKETS_HOST} to {App.WEBSOCKETS_IP_ADDRESS}", ex);
                }

                var stopped = new ManualResetEvent(false);
                // Subscribed before Start, so a stop raised while the agent is starting still
                // releases the wait below.
                app.OnAgentStopped += (sender, e) => stopped.Set();
                Console.CancelKeyPress += (sender, e) =>
                {
                    // Cancelling stops the runtime from ending the process at once, so Main
                    // returns only after the agent raises OnAgentStopped.
                    e.Cancel = true;
                    app.Stop();
                };

                app.Start();
                stopped.WaitOne();
            }
            return 0;
        }

        public static string GetSemanticVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
        }
    }
}
