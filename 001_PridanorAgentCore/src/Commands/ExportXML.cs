/*
 * Runs Fetch with a device-family export command line. OnInitialized requires exactly one
 * non-empty deviceFamily parameter, trims it, and rejects any whitespace or double quote, because
 * the value is concatenated unquoted into FetchCommandLine. RunInternal refuses while Fetch is
 * running, binds the command to the session's Fetch events, and then lets FetchCommandBase launch
 * the process with that command line.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Pridanor.Agent.Core.Commands
{
    [Command("fetch.exportXml", RequiredRoles.Discovery, RequiredRoles.Clinic, RequiredRoles.Home)]
    public class ExportXML : FetchCommandBase<ExportXML>
    {
        private string deviceFamily;
        private IFetchHelper fetchHelper;
        private EventAggregatorManager aggregatorManager;

        public ExportXML(IFetchHelper fetchHelper, EventAggregatorManager aggregatorManager, EventTranslatorManager translatorManager)
            : base(aggregatorManager, translatorManager, fetchHelper)
        {
            this.fetchHelper = fetchHelper;
            this.aggregatorManager = aggregatorManager;
        }

        public override void OnInitialized()
        {
            Params.ValidateSingleNonEmptyParameter("deviceFamily");
            deviceFamily = Params.GetValue<string>("deviceFamily").Trim();

            // A space inside the value would split it into separate command-line arguments.
            if (deviceFamily.Any(c => char.IsWhiteSpace(c) || c == '"'))
            {
                throw new CommandParameterException("invalid deviceFamily");
            }
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            if(fetchHelper.IsFetchRunning)
            {
                return CommandResult.CreateAsError("Bad Request!  Fetch is already running.", ResponseErrorCode.BadRequest);
            }

            // The binding is made before base.RunInternal launches Fetch.
            aggregatorManager.GetEventAggregator(context.SessionId).BindCommandToFetchEvent(CommandName);

            return base.RunInternal(context);
        }

        public override string FetchCommandLine
        {
            get
            {
                // For example, deviceFamily "abc" yields "/DeviceFamily abc /ExportXML".
                return "/DeviceFamily " + deviceFamily + " /ExportXML";
            }
        }
    }

}
