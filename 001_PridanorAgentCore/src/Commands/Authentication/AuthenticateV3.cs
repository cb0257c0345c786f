/*
 * Authenticates a session by asking a remote host to sign a challenge. OnInitialized validates the
 * host, the role and the optional token. RunInternal posts the session id and role to the host's
 * challenges endpoint and receives a signed JWT. processSignedToken checks that the token's role
 * and session claims match, that its key id is not in the revoked list the token carries, that the
 * key resolves to XML and that the signature verifies. Only then is the domain added to the
 * session's authenticator and the context marked V3 with the role. Revoked key names from a
 * verified token are passed to agentPublicKeys.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using Newtonsoft.Json;
using System.Net;

namespace Pridanor.Agent.Core.Commands.Authentication
{
    [Command("authenticateV3Token", SkipDomainAuth = true)]
    public class AuthenticateV3 : CommandBase
    {
        private const string AUTH_ENDPOINT = "/api/v1/uploader/challenges";
        /// <summary>
        /// One HttpClient is shared by every instance. The static constructor creates it once with
        /// a 25-second timeout.
        /// </summary>
        private static readonly HttpClient httpClient;
        private static readonly int HTTPCLIENT_TIMEOUT_SECONDS = 25;
        private string clarityToken;
        private string host;
        private string role;
        private DomainAuthenticatorManager authManager;
        private readonly ILogger logger;
        private readonly IAgentPublicKeys agentPublicKeys;

        /// <summary>
        /// This runs once per type. It also sets the process-wide ServicePointManager protocol to
        /// TLS 1.2 before any request is sent.
        /// </summary>
        static AuthenticateV3()
        {
            httpClient = new HttpClient();
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            httpClient.Timeout = TimeSpan.FromSeconds(HTTPCLIENT_TIMEOUT_SECONDS);
        }

        public AuthenticateV3(DomainAuthenticatorManager authManager, IAgentPublicKeys agentPublicKeys, ILogger logger)
        {
            authManager.ThrowOnNull(() => authManager);
            agentPublicKeys.ThrowOnNull(() => agentPublicKeys);
            logger.ThrowOnNull(() => logger);

            this.authManager = authManager;
            this.agentPublicKeys = agentPublicKeys;
            this.logger = logger;
        }

        public override void OnInitialized()
        {
            Params.ValidateExpectedCount(3);
            host = Params.GetValue<string>("host");
            // clarityToken falls back to null when absent. ValidateParameters requires exactly
            // that for the Anonymous and Diagnostic roles.
            clarityToken = Params.GetValue<string>("clarityToken", null);
            role = Params.GetValue<string>("role");

            if (!ValidateParameters())
            {
                throw new CommandParameterException("Invalid parameters specified.");
            }
        }

        protected override CommandResult RunInternal(in ISessionContext context)
        {
            string signedToken = null;

            try
            {
                // This blocks on the async request. Any exception, including the cancellation
                // thrown when the 25-second timeout expires, is logged and leaves signedToken
                // null.
                signedToken = GetSignedTokenAsync().GetAwaiter().GetResult();
            }
            catch(Exception e)
            {
                logger.WriteError($"Unable to retrieve signed token from {host}", e);
            }

            if (signedToken == null)
            {
                return CommandResult.CreateAsError($"Unable to authenticate with {host}", ResponseErrorCode.Unauthorized);
            }

            // The session state changes only on this path, after the signed token has passed every
            // check.
            if (processSignedToken(signedToken))
            {
                authManager.GetAuthenticator(SessionId).AddDomain(context.Domain);
                context.AuthType = AuthenticationType.V3;
                context.AddRole(role);
                return CommandResult.CreateAsComplete();
            }

            return CommandResult.CreateAsError($"Unable to validate signed token.", ResponseErrorCode.Unauthorized);
        }

        /// <summary>
        /// Rules, in order: host and role must be present. Anonymous and Diagnostic must arrive
        /// without a token, and every other role must arrive with one. The host must pass the
        /// whitelist, and the role must be valid for V3. For example, role Clinic with no token
        /// fails the token-required check before the host is examined.
        /// </summary>
        private bool ValidateParameters()
        {
            if (role == null || host == null)
            {
                return false;
            }

            if (role == "Anonymous" || role == "Diagnostic")
            {
                if (clarityToken != null)
                {
                    logger.WriteError($"Role is {role} but received a token", null);
                    return false;
                }
            }

            if (clarityToken == null &&
                role != "Anonymous" &&
                role != "Diagnostic")
            {
                logger.WriteError($"Token is null but role is {role}", null);
                return false;
            }

            if (!DomainAndSchemeVerifier.IsWhitelistedDomain(host))
            {
                return false;
            }

            if (!Role.IsValidRole(role, AuthenticationType.V3))
            {
                return false;
            }

            return true;
        }

        private async Task<string> GetSignedTokenAsync()
        {
            // NullValueHandling.Ignore keeps null members out of the JSON body sent to the host.
            var jsonPayload = JsonConvert.SerializeObject(new V3AuthPayloadModel(SessionId, role), 
                new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });
            var dataToPost = new StringContent(jsonPayload, Encoding.UTF8, "application/vnd.api+json");
            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(host + AUTH_ENDPOINT))
            {
                Content = dataToPost
            };
            request.Headers.Add("Access-Token", clarityToken);
            logger.WriteInfo($"Requesting validation from {host}");
            var response = await httpClient.SendAsync(request);
            if (response.IsSuccessStatusCode)
            {
                var returnData = await response.Content.ReadAsStringAsync();
                var model = JsonConvert.DeserializeObject<V3AuthPayloadModel>(returnData);
                // The reply is parsed with the same model type. A body lacking data or attributes
                // throws here, and RunInternal's catch logs that error and returns Unauthorized.
                return model.data.attributes.signedToken;
            }
            // On a non-success status, the body is logged as info and null is returned, which
            // RunInternal reports as an authentication failure.
            var failMessage = await response.Content.ReadAsStringAsync();
            logger.WriteInfo($"Validation failed - {response.StatusCode} - {failMessage}");
            return null;
        }

        private bool processSignedToken(string signedToken)
        {
            // The claims are read before the signature is checked. They only steer the checks and
            // the key choice, and the method returns true only if the signature verifies at the
            // end.
            var (roleClaim, sessionClaim, keyId, revokedKeys) = JwtTokenValidator.GetV3AuthClaims(signedToken);
            if (roleClaim == null || sessionClaim == null || keyId == null)
            {
                logger.WriteError($"Token does not contain all claims: role = {roleClaim}, challenge = {sessionClaim}, key = {keyId}", null);
                return false;
            }

            if (roleClaim != role)
            {
                logger.WriteError($"The role from the frontend ({role}) does not match the role from the backend ({roleClaim}).", null);
                return false;
            }

            if (sessionClaim != SessionId)
            {
                logger.WriteError($"Challenge does not match.", null);
                return false;
            }

            // The revocation list travels inside the token itself. If that list names the token's
            // own key id, the token is refused.
            if (revokedKeys != null)
            {
                var revokedList = new List<string>(revokedKeys);

                if (revokedList.Contains(keyId))
                {
                    return false;
                }
            }

            var keyXml = agentPublicKeys?.GetXMLForKey(keyId);
            if (keyXml == null)
            {
                logger.WriteError($"Invalid Key Specified - {keyId}", null);
                return false;
            }

            // Signature verification uses the key named by the token's own keyId, not a key chosen
            // by the caller.
            if (JwtTokenValidator.VerifySignature(signedToken, keyXml, logger) == null)
            {
                return false;
            }
            
            // Revoked keys are stored only after the signature has verified, so a token that fails
            // verification adds no entries.
            if (revokedKeys != null)
            {
                agentPublicKeys.AddRevokedKeys(revokedKeys);
            }

            return true;
        }
    }
}
