/*
 * Fetches authentication material from a remote server while the object is being constructed and
 * exposes it as raw byte arrays. The constructor posts a JSON body holding the permission level to
 * the configured URL, along with a header carrying the access token. It requires an OK reply
 * containing a JSON object and decodes four base64 strings under "certificates" into the readonly
 * fields. The getters only hand back those fields. Any HTTP, JSON or decoding failure surfaces
 * from the constructor, so no partially filled instance is ever returned.
 */
#region Using Directives

using Pridanor.Agent.Core.Exceptions;
using Pridanor.Agent.Core.Models;
using Pridanor.Agent.Core.Utils;
using Pridanor.Receiver.Secure;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Net;
using System.Net.Http;
using System.Text;

#endregion

namespace Pridanor.Agent.Core.Fetch.ClarityAuthenticator
{
    public class AuthenticationInformation : IAuthenticationInformation
    {
        private readonly byte[] entityCertificate;
        private readonly byte[] issuerCertificate;
        private readonly byte[] salt;
        private readonly byte[] entityKey;

        public AuthenticationInformation(ClarityAuthParameters authInfo, ILogger logger)
        {
            // The request runs synchronously inside the constructor, so the instance exists only
            // after the server has answered OK with parsable JSON.
            JObject authenticationInformation = RequestAuthenticationInformation(authInfo.AuthUrl, authInfo.AuthToken, authInfo.Permission, logger);

            // A missing "certificates" or key makes the indexer yield null and the ToString call
            // throw. A value that is not base64 throws FormatException from Convert.
            entityCertificate = Convert.FromBase64String(authenticationInformation["certificates"]["device"].ToString()); 
            issuerCertificate = Convert.FromBase64String(authenticationInformation["certificates"]["ca"].ToString());
            salt = Convert.FromBase64String(authenticationInformation["certificates"]["salt"].ToString());
            entityKey = Convert.FromBase64String(authenticationInformation["certificates"]["key"].ToString());
        }

        private JObject RequestAuthenticationInformation(string receiverAuthenticationURL, string accessToken, PermissionLevel permissionLevel, ILogger logger)
        {
            // Produces a one-property body such as {"deviceType_i": value}, where the value is
            // whatever GetPermissionLevel returns.
            string reqStr = JsonConvert.SerializeObject(new
            {
                deviceType_i = permissionLevel.GetPermissionLevel()
            });

            var request = new HttpRequestMessage(HttpMethod.Post, new Uri(receiverAuthenticationURL));
            // The token travels in a custom "token" header, after a fixed prefix, rather than in
            // an Authorization header.
            request.Headers.Add("token", "DX.KLC:" + accessToken);
            request.Content = new StringContent(reqStr, Encoding.UTF8, "application/json");

            using (var response = HttpClientHelper.Instance.SendAsync(request).Result)
            {
                // The body is read before the status check so that an error reply can be logged.
                string content = response.Content.ReadAsStringAsync().Result;

                if (response.StatusCode != HttpStatusCode.OK)
                {
                    logger.WriteError(string.Format("HTTP Error {0} when requesting authentication information from LordaTor", response.StatusCode));
                    // Bodies of 2048 characters or more are left out of the log to keep error
                    // entries bounded.
                    if (content.Length < 2048)
                        logger.WriteError("Response: " + content);
                    throw new PkiServerAuthException(
                        string.Format("Authentication Server request returned a non-OK response from LordaTor: {0}",
                            response.StatusCode));
                }

                // A parse failure is logged together with the body and the parser exception, then
                // rethrown as PkiServerAuthException so callers deal with a single exception type.
                try
                {
                    var respJson = JObject.Parse(content);
                    return respJson;
                }
                catch (Exception ex)
                {
                    logger.WriteError("Authentication Server request response contained invalid json: " + content +
                                   "\r", ex);
                    throw new PkiServerAuthException("Authentication Server request response contained invalid json: " +
                                                              content);
                }
            }
        }

        /// <summary>
        /// The getters return the stored arrays themselves, not copies, so any change a caller
        /// makes is seen by every other caller.
        /// </summary>
        public byte[] GetEntityCertificate()
        {
            return entityCertificate;
        }

        public byte[] GetIssuerCertificate()
        {
            return issuerCertificate;
        }

        public byte[] GetSalt()
        {
            return salt;
        }

        /// <summary>
        /// The private key (PKCS#8) of the entity certificate.
        /// </summary>
        public byte[] GetEntityKey()
        {
            return entityKey;
        }
    }
}
