/*
 * Completes the handshake that getAuthChallenge begins. OnInitialized resolves the named key set
 * to public key XML. RunInternal then checks that the echoed challenge equals the session id,
 * verifies the JWT signature with that XML, checks the challenge inside the token and requires the
 * role Discovery. Only when every check passes is the context domain added to the session's
 * authenticator, the context marked V2 and the role added. Each failure returns Unauthorized and
 * leaves session state untouched.
 */
using System.Security.Cryptography;
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net;

namespace Pridanor.Agent.Core.Commands.Authentication
{
    [Command("authenticateConnection", SkipDomainAuth = true)]
    public class AuthenticateConnection : CommandBase
    {
        private string oneTimeChallenge;
        private string signedToken;
        private string keyXml;
        private DomainAuthenticatorManager authManager;
        private ILogger logger;
        private IAgentPublicKeys agentPublicKeys;

        public AuthenticateConnection(
            DomainAuthenticatorManager authManager, IAgentPublicKeys agentPublicKeys, ILogger logger)
        {
            authManager.ThrowOnNull(() => authManager);
            agentPublicKeys.ThrowOnNull(() => agentPublicKeys);
            logger.ThrowOnNull(() => logger);

            this.authManager = authManager;
            this.agentPublicKeys = agentPublicKeys;
            this.logger = logger;

            // ServicePointManager.SecurityProtocol is process-wide, so each construction sets TLS
            // 1.2 for every later connection in the process, not just this command.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        public override void OnInitialized()
        {
            Params.ValidateExpectedCount(3);
            oneTimeChallenge = Params.GetValue<string>("oneTimeChallenge");
            signedToken = Params.GetValue<string>("signedToken");
            var uploaderKeysetName = Params.GetValue<string>("uploaderKeysetName");

            keyXml = agentPublicKeys?.GetXMLForKey(uploaderKeysetName);

            if (keyXml == null)
            {
                throw new CommandParameterException($"Invalid Key Specified");
            }
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            // This check runs first and costs nothing: the client must echo the exact challenge
            // issued to this same session.
            if (oneTimeChallenge != SessionId)
            {
                return CommandResult.CreateAsError("Challenge does not match", ResponseErrorCode.Unauthorized);
            }

            // The code treats a null result as a failed signature check against the keyXml
            // resolved in OnInitialized.
            var token = JwtTokenValidator.VerifySignature(signedToken, keyXml, logger);

            if (token is null)
            {
                return CommandResult.CreateAsError("Invalid token signature", ResponseErrorCode.Unauthorized);
            }

            // The challenge must also appear inside the signed token, so a validly signed token
            // issued for a different session is refused.
            if (!JwtTokenValidator.VerifyChallenge(token, SessionId))
            {
                return CommandResult.CreateAsError("Token challenge does not match", ResponseErrorCode.Unauthorized);
            }

            var role = JwtTokenValidator.ExtractRoleFromToken(token);

            // Only Discovery is accepted. A null role fails the same test and is reported with an
            // empty role after the dash.
            if (role == null || role != "Discovery")
            {
                return CommandResult.CreateAsError($"Invalid role - {role}", ResponseErrorCode.Unauthorized);
            }

            // These three steps grant the session. They run only after every check above has
            // passed.
            authManager.GetAuthenticator(SessionId).AddDomain(context.Domain);
            context.AuthType = AuthenticationType.V2;
            context.AddRole(role);

            return CommandResult.CreateAsComplete();
        }
    }
}
