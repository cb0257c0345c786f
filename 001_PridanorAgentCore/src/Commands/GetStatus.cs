/*
 * Command with no parameters that any role may run. It reports the app name and version, whether
 * the context's domain is authenticated for this session, and the session's authenticated domains.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Commands
{
    [Command("getStatus", SkipDomainAuth = true)]
    public class GetStatus : CommandBase, ICommand
    {
        DomainAuthenticatorManager authManager;

        public GetStatus(DomainAuthenticatorManager authManager)
        {
            this.authManager = authManager;
        }

        public override void OnInitialized()
        {
            Params.ValidateExpectedCount(0);
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            // The authenticator is looked up by the session id stored during Init.
            var authenticator = this.authManager.GetAuthenticator(base.SessionId);
            bool isDomainAuthenticated = false;
            try
            {
                // An InvalidDomainException is logged as a warning and leaves isReady false
                // instead of failing the command.
                isDomainAuthenticated = authenticator.IsAuthenticated(context.Domain);
            }
            catch (InvalidDomainException)
            {
                context.Logger.WriteWarning($"Domain '{context.Domain}' is not valid");
            }

            return CommandResult.CreateAsCompleteWithResult(new Dictionary<string, object>
            {
                { "appName", context.AppName },
                { "version", context.Version },
                { "isReady", isDomainAuthenticated },
                { "authenticatedDomains", authenticator.AuthenticatedDomains }
            });
        }

        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }
    }
}
