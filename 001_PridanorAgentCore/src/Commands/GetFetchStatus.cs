/*
 * Command with no parameters that reports whether the fetch product is installed, its version and
 * whether it is running, open to every listed role including Anonymous.
 */
using Pridanor.Agent.Core.Fetch;
using Pridanor.Agent.Core.Models;
using System;
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Commands
{
    [Command("fetch.getStatus", Roles.Anonymous, Roles.Diagnostic, Roles.Discovery, Roles.Clinic, Roles.Home)]
    public class GetFetchStatus : CommandBase, ICommand
    {
        IFetchHelper fetchHelper;

        public GetFetchStatus(IFetchHelper fetchHelper)
        {
            fetchHelper.ThrowOnNull(() => fetchHelper);
            this.fetchHelper = fetchHelper;
        }

        public override void OnInitialized()
        {
            Params.ValidateExpectedCount(0);
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            bool isInstalled = fetchHelper.IsFetchInstalled;
            // Version and running state are only read when the product is installed; otherwise
            // version is null and isRunning is false, so the helper is not asked about a missing
            // install.
            string compVersion = isInstalled ? fetchHelper.Version : null;
            bool isRunning = isInstalled ? fetchHelper.IsFetchRunning : false;

            return CommandResult.CreateAsCompleteWithResult(new Dictionary<string, object>
            {
                { "isInstalled", isInstalled },
                { "version", compVersion },
                { "isRunning", isRunning }
            });
        }

        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }
    }
}
