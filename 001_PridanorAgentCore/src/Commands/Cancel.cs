/*
 * Handles the fetch.cancel command, which takes no parameters. It checks that Fetch is installed
 * and running, then binds a "cancel" event to this command's callback and sends it to the running
 * Fetch process. The reply comes later through the session's event aggregator, so the command
 * returns an async result.
 */
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;

namespace Pridanor.Agent.Core.Commands
{
    [Command("fetch.cancel", RequiredRoles.Discovery, RequiredRoles.Clinic, RequiredRoles.Home)]
    public class Cancel : FetchEventCommandBase
    {
        private IFetchHelper fetchHelper;

        public Cancel(IFetchHelper fetchHelper, EventAggregatorManager aggregatorManager, EventTranslatorManager translatorManager)
            : base(aggregatorManager, translatorManager, fetchHelper)
        {
            this.fetchHelper = fetchHelper;
        }

        public override void OnInitialized()
        {
            Params.ValidateExpectedCount(0);
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            if (!fetchHelper.IsFetchInstalled)
            {
                return CommandResult.CreateAsError("Fetch is not installed.", ResponseErrorCode.BadRequest);
            }
            else if (!fetchHelper.IsFetchRunning)
            {
                // Fetch not running counts as success, because there is nothing to cancel.
                return CommandResult.CreateAsComplete();
            }

            // This does not call the base RunInternal, so no new Fetch process is launched and the
            // event goes to the one already running.
            SendCancelEventToFetch(context);

            return CommandResult.CreateAsAsync();
        }

        private void SendCancelEventToFetch(ISessionContext context)
        {
            var fetchEvent = FetchEvent.Create("cancel", SessionId, null);
            // Registers this command under the event's name and id so that the reply, as a single
            // value, is routed back to it.
            BindFetchEvent(context, fetchEvent, CommandResponseFormat.SingleValue);

            var eventSender = new EventSender(context.SessionId, context.Logger);
            eventSender.SendEventToRunningFetchProcess(fetchEvent);
        }
    }
}
