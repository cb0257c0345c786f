/*
 * Wraps a started fetch process for one session, collects task results and raises FetchCompleted
 * when the process exits. Dispose first disposes the tasks held in FetchTaskResults, then kills
 * the process if it is still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Pridanor.Agent.Core.Fetch.Tasks;

namespace Pridanor.Agent.Core.Fetch
{
    public class FetchProcess : IDisposable
    {
        private string sessionId;
        private ILogger logger;
        private Process process;

        public List<FetchTaskResult> FetchTaskResults { get; private set; }

        public EventHandler FetchCompleted;

        public FetchProcess(string sessionId, Process process, ILogger logger)
        {
            sessionId.ThrowOnNullOrWhiteSpace(() => sessionId); // fetch process cannot be created without a session
            process.ThrowOnNull(() => process); // fetch process cannot be created without a valid process
            logger.ThrowOnNull(() => logger); // fetch process cannot be created without a logger
            this.sessionId = sessionId;
            this.logger = logger;
            this.process = process;

            FetchTaskResults = new List<FetchTaskResult>();

            // Exited is raised only while EnableRaisingEvents is true, so this must be set for
            // FetchCompleted to fire.
            this.process.EnableRaisingEvents = true;
            this.process.Exited += Exited;
        }

        public void Dispose()
        {
            // A task that fails to dispose is logged and the loop goes on, so one bad task stops
            // neither the rest nor the kill below.
            foreach (var results in FetchTaskResults)
            {
                if(results.Task != null)
                {
                    try
                    {
                        results.Task.Dispose();
                    }
                    catch(Exception ex)
                    {
                        logger.WriteError($"Unable to clean up task result for fetch process ID: {this.process.Id}", ex);
                    }
                }
            }
            // A process that has already exited is left alone; a failed kill is logged, not
            // thrown.
            if (process.HasExited == true) return;

            try
            {
                logger.WriteInfo($"killing Fetch process ID: {process.Id}");
                process.Kill();
            }
            catch (Exception ex)
            {
                this.logger.WriteError($"Unable to kill running fetch process ID: {process.Id}", ex);
            }
        }

        private void Exited(object sender, EventArgs e)
        {
            // Raised with this FetchProcess as the sender; the Exited event can arrive on a
            // different thread from the one that started the process.
            if (FetchCompleted != null) FetchCompleted(this, EventArgs.Empty);
        }
    }
}
