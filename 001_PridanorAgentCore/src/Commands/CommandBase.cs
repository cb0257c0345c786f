/*
 * Base for agent commands: Init takes the session id and parameters and then calls the
 * OnInitialized hook, where subclasses check their parameters, and Run checks the caller's role
 * against the class's CommandAttribute before calling the subclass's RunInternal. Init has to come
 * before Run, since Params and any fields set in OnInitialized are only assigned there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Commands
{
    public abstract class CommandBase : ICommand
    {
        string commandName;
        public string SessionId { get; private set; }
        /// <summary>
        /// Read from the CommandAttribute on first use and then cached in commandName.
        /// </summary>
        public string CommandName => commandName ?? (commandName = this.GetAttribute<CommandAttribute>().Name);
        protected CommandParams Params;

        public virtual void Init(in ISessionContext context ,Dictionary<string, object> parameters = null)
        {
            string sessionId = context.SessionId;
            // A blank session id throws here, before any state is set.
            sessionId.ThrowOnNullOrWhiteSpace(() => sessionId);
            this.SessionId = sessionId;
            this.Params = CommandParams.Create(parameters);
            this.OnInitialized();
        }

        public virtual void OnInitialized()
        {

        }

        CommandResult ICommand.Run(in ISessionContext context)
        {
            return Run(in context);
        }

        public CommandResult Run(in ISessionContext context)
        {
            // A failed role check yields an Unauthorized error result rather than an exception.
            if (this.IsAuthorized(in context))
            {
                return RunInternal(context);
            }
            return CommandResult.CreateAsError($"Not Authorized to run {this.CommandName}.", ResponseErrorCode.Unauthorized);
        }


        /// <summary>
        /// Subclasses override this; the base version throws.
        /// </summary>
        protected virtual CommandResult RunInternal(in ISessionContext context)
        {
            throw new NotImplementedException();
        }

        public virtual bool IsAuthorized(in ISessionContext context)
        {
            var info = this.GetAttribute<CommandAttribute>();
            // Commands marked SkipDomainAuth run for any role; others need context.AuthorizedRole
            // to be among the attribute's Roles.
            if (info.SkipDomainAuth)
            {
                return true;
            }
            return info.Roles.Contains(context.AuthorizedRole);
        }


    }
}
