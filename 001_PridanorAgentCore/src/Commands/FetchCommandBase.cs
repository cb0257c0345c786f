/*
 * Base for commands that launch Fetch with a command line. Init records the command as the
 * session's latest fetch command under aggregatorManager.Lock. RunInternal attaches a translator
 * from the session's aggregator to the response adapter, and Run then checks that Fetch is
 * installed and idle, launches it with the subclass's FetchCommandLine, subscribes to
 * FetchCompleted and returns async. On completion, the shared per-session state is cleaned up only
 * by the command that is still recorded as latest.
 */
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Fetch.Tasks;
using Pridanor.Agent.Core.Models;
using System;
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Commands
{
    public abstract class FetchCommandBase<T> : CommandBase, IFetchCommand where T : IFetchCommand
    {
        private EventAggregatorManager aggregatorManager;
        private EventTranslatorManager translatorManager;
        private IFetchHelper fetchHelper;

        protected bool requireUserSpace;

        public FetchProcess FetchProcess { get; private set; }

        public FetchCommandBase(EventAggregatorManager aggregatorManager, EventTranslatorManager translatorManager, IFetchHelper fetchHelper)
        {
            this.aggregatorManager = aggregatorManager;
            this.translatorManager = translatorManager;
            this.fetchHelper = fetchHelper;
        }

        public override void Init(in ISessionContext context, Dictionary<string, object> parameters = null)
        {
            base.Init(context, parameters);
            // The last writer wins: a later Init for the same session replaces this entry, and
            // FetchCompleted checks the entry before cleaning up.
            lock (aggregatorManager.Lock) aggregatorManager.LastFetchCommands[SessionId] = this;
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            var eventAggregator = aggregatorManager.GetEventAggregator(SessionId);
            // The translator is added before the checks in Run, so it is present even when Run
            // returns an error.
            translatorManager.AddTranslator(eventAggregator, context.ResponseAdapter);
            return Run(this, context);
        }

        private CommandResult Run(IFetchCommand fetchCommand, ISessionContext context)
        {
            if (!fetchHelper.IsFetchInstalled)
            {
                return CommandResult.CreateAsError("Fetch is not installed.", ResponseErrorCode.BadRequest);
            }

            if (fetchHelper.IsFetchRunning)
            {
                return CommandResult.CreateAsError("Fetch is already running.", ResponseErrorCode.BadRequest);
            }

            var fetchLauncher = new FetchLauncher(context.SessionId, context.Version);
            // CanLaunchFetchWhenAlreadyRunning is fixed to false here, which matches the running
            // check just above.
            FetchProcess = fetchLauncher.LaunchWithCommandLine(fetchHelper, fetchCommand.FetchCommandLine, context.Logger, CanLaunchFetchWhenAlreadyRunning);

            // A launch that produces no process is reported as a server error that names the
            // command.
            if (FetchProcess.IsNull())
            {
                return CommandResult.CreateAsError(string.Format("Fetch could not be run with command {0}.", fetchCommand.CommandName), ResponseErrorCode.InternalServerError);
            }

            FetchProcess.FetchCompleted += FetchCompleted;

            return CommandResult.CreateAsAsync();
        }

        /// <summary>
        /// Subclasses must override this, because the default throws NotImplementedException when
        /// Run reads it.
        /// </summary>
        public virtual string FetchCommandLine { get { throw new NotImplementedException(); } }
        public bool CanLaunchFetchWhenAlreadyRunning { get { return false; } }

        // Fetch sends its exit event before its process ends: a later fetch of the session may have taken the
        // session's aggregator and translator in between, and keeps them.
        private void FetchCompleted(object sender, EventArgs e)
        {
            lock (aggregatorManager.Lock)
            {
                object lastFetchCommand;
                // This is a reference comparison: if another command object is recorded for the
                // session, that command owns the aggregator and translator, so this handler
                // returns without removing anything.
                if (!aggregatorManager.LastFetchCommands.TryGetValue(SessionId, out lastFetchCommand) || lastFetchCommand != this) return;
                aggregatorManager.LastFetchCommands.Remove(SessionId);
                translatorManager.CleanUpSession(SessionId);
                aggregatorManager.CleanUpSession(SessionId);
            }
        }
    }

}
