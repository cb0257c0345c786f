using Pridanor.Agent.Core.Models;

namespace Pridanor.Agent.Core.Fetch.ClarityAuthenticator
{
    /// <summary>
    /// What the authenticator needs to ask the authentication server for the receiver certificates:
    /// the access token and the URL the command was given, and the permission level of the command.
    /// </summary>
    public class ClarityAuthParameters
    {
        public string AuthToken { get; private set; }

        public string AuthUrl { get; private set; }

        public PermissionLevel Permission { get; private set; }

        public ClarityAuthParameters(string authToken, string authUrl, PermissionLevel permission)
        {
            AuthToken = authToken;
            AuthUrl = authUrl;
            Permission = permission;
        }
    }
}
