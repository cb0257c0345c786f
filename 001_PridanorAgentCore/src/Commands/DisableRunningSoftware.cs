/*
 * Command that takes a JSON array of process filters and asks ProcessSearchAndDestroyer to disable
 * the running processes that match them, for the Diagnostic and Discovery roles.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System;
using System.Linq;

namespace Pridanor.Agent.Core.Commands
{
    [Command("diag.disableRunningSoftware", Roles.Diagnostic, Roles.Discovery)]
    public class DisableRunningSoftware : CommandBase, ICommand
    {
        ProcessSearchAndDestroyer searchAndDestroyer;
        ProcessFilterItem[] filter;
        ILogger logger;

        public DisableRunningSoftware(ProcessSearchAndDestroyer searchAndDestroyer, ILogger logger)
        {
            searchAndDestroyer.ThrowOnNull(() => searchAndDestroyer);
            logger.ThrowOnNull(() => logger);
            this.searchAndDestroyer = searchAndDestroyer;
            this.logger = logger;
        }

        public override void OnInitialized()
        {
            // Exactly one non-blank string parameter named filter is allowed.
            Params.ValidateSingleNonEmptyParameter("filter");

            string filterJson = Params.GetValue<string>("filter").Trim();
            ProcessFilterParser parser = new ProcessFilterParser(logger);
            // A filter that does not parse throws during initialization, so a command whose Init
            // succeeded holds a parsed array.
            if (!parser.TryParseArray(filterJson, out this.filter))
            {
                throw new CommandParameterException(ProcessFilterItem.ValidJsonInstructions);
            }
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            // A false result from DisableRunning becomes an InternalServerError result.
            if (searchAndDestroyer.DisableRunning(filter.ToList<ProcessFilterItem>()))
            {
                return CommandResult.CreateAsComplete();
            }
            return CommandResult.CreateAsError("one or more running software processes could not be diabled", ResponseErrorCode.InternalServerError);
        }

        /// <summary>
        /// This explicit re-implementation forwards to CommandBase.Run, so the role check still
        /// applies.
        /// </summary>
        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }
    }
}
