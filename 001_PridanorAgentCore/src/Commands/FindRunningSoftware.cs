/*
 * Command that parses a JSON array of process filters and returns the running processes that
 * ProcessSearchAndDestroyer finds for them, for the Diagnostic and Discovery roles.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System;
using System.Linq;

namespace Pridanor.Agent.Core.Commands
{
    [Command("diag.findRunningSoftware", Roles.Diagnostic, Roles.Discovery)]
    public class FindRunningSoftware : CommandBase, ICommand
    {
        ProcessFilterItem[] filter;
        ProcessSearchAndDestroyer searchAndDestroyer;
        ILogger logger;

        public FindRunningSoftware(ProcessSearchAndDestroyer searchAndDestroyer, ILogger logger)
        {
            searchAndDestroyer.ThrowOnNull(() => searchAndDestroyer);
            logger.ThrowOnNull(() => logger);
            this.searchAndDestroyer = searchAndDestroyer;
            this.logger = logger;
        }

        public override void OnInitialized()
        {
            // One non-blank string parameter named filter is required, and no others.
            Params.ValidateSingleNonEmptyParameter("filter");

            string filterJson = Params.GetValue<string>("filter").Trim();
            ProcessFilterParser parser = new ProcessFilterParser(logger);
            // A parse failure throws with the accepted JSON form in its message.
            if (!parser.TryParseArray(filterJson, out this.filter))
            {
                throw new CommandParameterException(ProcessFilterItem.ValidJsonInstructions);
            }
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            var runningProcesses = searchAndDestroyer.FindRunning(filter.ToList<ProcessFilterItem>());
            // Whatever FindRunning returns becomes the result data unchanged.
            return CommandResult.CreateAsCompleteWithResult(runningProcesses);
        }

        /// <summary>
        /// Forwarding to CommandBase.Run keeps the role check in place.
        /// </summary>
        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }
    }
}
