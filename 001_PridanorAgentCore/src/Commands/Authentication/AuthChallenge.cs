/*
 * Handles the first step of the key-based handshake. It checks that the named uploader key set
 * resolves to public key XML. It then returns that name together with the session id as the
 * one-time challenge that the client must sign.
 */
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using System.Collections.Generic;

namespace Pridanor.Agent.Core.Commands.Authentication
{
    [Command("getAuthChallenge", SkipDomainAuth = true)]
    public class AuthChallenge : CommandBase
    {
        private string publicKey;
        private readonly IAgentPublicKeys agentPublicKeys;

        public AuthChallenge(IAgentPublicKeys agentPublicKeys)
        {
            agentPublicKeys.ThrowOnNull(() => agentPublicKeys);
            this.agentPublicKeys = agentPublicKeys;
        }

        public override void OnInitialized()
        {
            Params.ValidateExpectedCount(1);
            publicKey = Params.GetValue<string>("uploaderKeysetName");

            // A null XML means the key name is unknown. Initialization then stops with
            // CommandParameterException, so RunInternal never runs for an unknown key.
            if (agentPublicKeys?.GetXMLForKey(publicKey) == null)
            {
                throw new CommandParameterException($"Invalid Key Specified");
            }
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            var challenge = new Dictionary<string, object>()
            {
                { "uploaderKeysetName", publicKey },
                { "oneTimeChallenge", SessionId }
            };

            return CommandResult.CreateAsCompleteWithResult(new Dictionary<string, object>()
            {
                { "challenge", challenge }
            });
        }
    }
}
