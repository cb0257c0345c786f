/*
 * Asks Fetch for its device list, and accepts no parameters. A getDeviceList event is created at
 * initialization and bound at run time with a JSON-as-text response format; FetchEventCommandBase
 * then launches Fetch with it.
 */
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Commands
{
    [Command("setup.listDevices", RequiredRoles.Anonymous, RequiredRoles.Discovery, RequiredRoles.Clinic, RequiredRoles.Home)]
    public class ListDevices : FetchEventCommandBase
    {
        FetchEvent fetchEvent;

        public ListDevices(EventAggregatorManager aggregatorManager, EventTranslatorManager translatorManager, IFetchHelper fetchHelper) : base(aggregatorManager, translatorManager, fetchHelper)
        {
        }

        public override void OnInitialized()
        {
            Params.ValidateExpectedCount(0);
            fetchEvent = FetchEvent.Create("getDeviceList", SessionId, null);
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            // The binding must precede base.RunInternal, which reads the bound event.
            BindFetchEvent(context, fetchEvent, CommandResponseFormat.JsonAsText);
            return base.RunInternal(context);
        }
    }
}
