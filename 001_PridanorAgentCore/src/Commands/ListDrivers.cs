/*
 * Starts the availableDrivers fetch event for the session, with an includeHidden flag that
 * defaults to false. It binds the event to the session context with JSON-text responses and then
 * delegates execution to FetchEventCommandBase.
 */
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Commands
{
    /// <summary>
    /// Four roles are listed here, compared with two for reader.connect.
    /// </summary>
    [Command("setup.listDrivers", new[] {"Anonymous", "Discovery", "Clinic", "Home"})]
    public class ListDrivers : FetchEventCommandBase
    {
        private FetchEvent _fetchEvent;

        public ListDrivers(EventAggregatorManager aggregatorManager, EventTranslatorManager translatorManager,
            IFetchHelper fetchHelper)
            : base(aggregatorManager, translatorManager, fetchHelper)
        {
        }

        public override void OnInitialized()
        {
            // includeHidden is the only parameter this command accepts, and it may be omitted.
            Params.ValidateSingleOptionalParameters<bool>("includeHidden");
            var includeHidden = Params.GetValue<bool>("includeHidden", false);
            _fetchEvent = FetchEvent.Create("availableDrivers", SessionId, includeHidden);
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            // This binds the event built in OnInitialized before delegating to the base run.
            BindFetchEvent(context, _fetchEvent, CommandResponseFormat.JsonAsText);
            return base.RunInternal(context);
        }
    }
}
