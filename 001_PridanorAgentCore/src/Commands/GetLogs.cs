/*
 * Command with no parameters that returns the session logger's entries together with the user,
 * computer and OS names and the retrieval time in UTC.
 */
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System;
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Commands
{
    [Command("diag.getLogs", Roles.Diagnostic, Roles.Discovery, Roles.Clinic, Roles.Home)]
    public class GetLogs : CommandBase, ICommand
    {
        public override void OnInitialized()
        {
            Params.ValidateExpectedCount(0);
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            var result = new Dictionary<string, object>
                {
                    {"user_name", EnvironmentTools.GetUserName() },
                    {"computer_name", EnvironmentTools.GetComputerName() },
                    {"os", EnvironmentTools.GetOS() }
                };

            // Formatted with the current culture's default date format.
            result["retrieval_time_utc"] = DateTime.UtcNow.ToString();

            var logEntries = context.Logger.GetLogs();
            // count equals the length of the entries array stored beside it.
            result["count"] = logEntries.Length;
            result["logEntires"] = logEntries;

            var cmdResult = CommandResult.CreateAsCompleteWithResult(result);
            // IsDataIncludedInLog becomes false for this result, so its data is marked to stay out
            // of the logs.
            cmdResult.DoNotIncludeDataInLogs();
            return cmdResult;
        }

        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }
    }
}
