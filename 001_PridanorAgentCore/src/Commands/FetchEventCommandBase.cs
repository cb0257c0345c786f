/*
 * Base for commands that reach Fetch by sending a FetchEvent instead of a command line. A subclass
 * calls BindFetchEvent before RunInternal: it stores the event and registers the command name
 * against the event's name and id in the session's aggregator, with the chosen response format.
 * RunInternal checks that Fetch is installed, refuses a running Fetch only when the subclass
 * forbids launching, adds a translator, launches Fetch with the stored event and returns async.
 */
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Commands
{
    public abstract class FetchEventCommandBase : CommandBase
    {
        private FetchEvent fetchEvent;
        private EventAggregatorManager aggregatorManager;
        private EventTranslatorManager translatorManager;
        private IFetchHelper fetchHelper;

        protected bool requireUserSpace;

        public FetchEventCommandBase(EventAggregatorManager aggregatorManager, EventTranslatorManager translatorManager, IFetchHelper fetchHelper)
        {
            this.aggregatorManager = aggregatorManager;
            this.translatorManager = translatorManager;
            this.fetchHelper = fetchHelper;
        }

        protected void BindFetchEvent(ISessionContext context, FetchEvent fetchEvent, CommandResponseFormat responseFormat)
        {
            // RunInternal passes this field to the launcher, so it stays null if BindFetchEvent
            // was never called.
            this.fetchEvent = fetchEvent;
            aggregatorManager.GetEventAggregator(SessionId).BindCommandToCalback(CommandName, fetchEvent.eventName, fetchEvent.eventId, responseFormat);
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            if (!fetchHelper.IsFetchInstalled)
            {
                return CommandResult.CreateAsError("Fetch is not installed.", ResponseErrorCode.BadRequest);
            }

            // With the default CanLaunchFetchWhenAlreadyRunning of true, a running Fetch does not
            // block the launch.
            if (fetchHelper.IsFetchRunning && CannotLaunchFetchWhenAlreadyRunning)
            {
                return CommandResult.CreateAsError("Fetch is already running.", ResponseErrorCode.BadRequest);
            }

            var eventAggregator = aggregatorManager.GetEventAggregator(SessionId);
            translatorManager.AddTranslator(eventAggregator, context.ResponseAdapter);

            var fetchLauncher = new FetchLauncher(context.SessionId, context.Version);
            var fetchProcess = fetchLauncher.LaunchWithEvent(fetchHelper, fetchEvent, context.Logger, CanLaunchFetchWhenAlreadyRunning);

            // A null process means the launch failed, and the details are only in the logs.
            if (fetchProcess == null)
            {
                return CommandResult.CreateAsError("Fetch could not be launched. Check logs for more details.", ResponseErrorCode.InternalServerError);
            }

            return CommandResult.CreateAsAsync();
        }

        /// <summary>
        /// This is virtual so that a subclass can forbid launching while Fetch runs;
        /// CannotLaunchFetchWhenAlreadyRunning is simply its negation.
        /// </summary>
        public virtual bool CanLaunchFetchWhenAlreadyRunning { get { return true; } }
        public bool CannotLaunchFetchWhenAlreadyRunning { get { return !CanLaunchFetchWhenAlreadyRunning; } }
    }
}
