/*
 * Creates a reader.connect fetch event with no arguments for the session. It binds that event with
 * JSON-text responses and delegates execution to FetchEventCommandBase. Only the Anonymous and
 * Discovery roles are listed.
 */
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Commands
{
    [Command("reader.connect", new[] {"Anonymous", "Discovery"})]
    public class ReaderConnect : FetchEventCommandBase
    {
        private FetchEvent _fetchEvent;

        public ReaderConnect(EventAggregatorManager aggregatorManager, EventTranslatorManager translatorManager,
            IFetchHelper fetchHelper)
            : base(aggregatorManager, translatorManager, fetchHelper)
        {
        }

        public override void OnInitialized()
        {
            // This command expects zero parameters, so the event is built with a null argument.
            Params.ValidateExpectedCount(0);
            _fetchEvent = FetchEvent.Create("reader.connect", SessionId, null);
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            BindFetchEvent(context, _fetchEvent, CommandResponseFormat.JsonAsText);
            return base.RunInternal(context);
        }
    }
}
