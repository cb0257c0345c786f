/*
 * Command that takes one host parameter, turns it into a URI from the scheme and domain that
 * DomainAuthenticator.IsValid returns, and reports whether that URI answers within five seconds.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System;
using Unity;

namespace Pridanor.Agent.Core.Commands
{
    [Command("diag.ping", Roles.Anonymous, Roles.Diagnostic, Roles.Discovery, Roles.Clinic, Roles.Home)]
    public class Ping : CommandBase, ICommand
    {
        System.Uri requestUri;

        ISessionContext sessionContext;

        /// <summary>
        /// Unity sets this property after construction.
        /// </summary>
        [Dependency]
        public ILogger logger { get; set; }

        public override void OnInitialized()
        {
            Params.ValidateSingleNonEmptyParameter("host");
            string domain, scheme;
            var value = Params.GetValue<string>("host").Trim();
            if (!DomainAuthenticator.IsValid(value, out domain, out scheme))
            {
                throw new CommandParameterException("The parameter host is not a valid domain");
            }

            UriBuilder ub = new UriBuilder(scheme, domain);
            requestUri = ub.Uri;
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            sessionContext = context;
            var diag = new DiagTools(context.Logger);
            if (diag.Ping(requestUri, timeoutSeconds: 5))
            {
                return CommandResult.CreateAsComplete();
            }
            // An unreachable host is reported as BadGateway, naming the URI.
            return CommandResult.CreateAsError($"{requestUri.ToString()} could not be reached.", ResponseErrorCode.BadGateway);
        }

        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }
    }
}
