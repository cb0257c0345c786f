using System;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using Newtonsoft.Json.Linq;

namespace Pridanor.Agent.Core.Utils
{
    public static class JwtTokenValidator
    {
        private const int PROV_RSA_AES = 24;
        public const string ROLE = "role";
        public const string ONE_TIME_CHALLENGE = "oneTimeChallenge";
        public const string UPLOADER_KEYSET_NAME = "uploaderKeysetName";
        public const string REVOKED_KEYSET_NAMES = "revokedKeysetNames";

        /// <summary>
        /// Verifies the token's challenge matches
        /// </summary>
        /// <param name="token">the decoded JWT token</param>
        /// <param name="challenge">challenge</param>
        /// <returns>truthy if the token contains a payload with a challenge matching @challenge</returns>
        public static bool VerifyChallenge(JwtSecurityToken token, string challenge)
        {
            return token != null
                   && token.Payload != null
                   && token.Payload.ContainsKey(ONE_TIME_CHALLENGE)
                   && token.Payload[ONE_TIME_CHALLENGE] as string == challenge;
        }

        /// <summary>
        /// Reads the claim of the given type from the JWT token, without verifying the signature
        /// </summary>
        /// <param name="token">the JWT token</param>
        /// <param name="type">the claim </param>
        /// <returns>the value of the claim from the token's payload, or null if unable to read that claim</returns>
        public static string GetClaim(string token, string type)
        {
            var handler = new JwtSecurityTokenHandler();
            if (handler.CanReadToken(token))
            {
                var readToken = handler.ReadJwtToken(token);
                if (readToken.Payload != null && readToken.Payload.ContainsKey(type))
                {
                    return readToken.Payload[type] as string;
                }
            }

            return null;
        }

        /// <summary>
        /// Reads the role, challenge, keyset name and revoked keyset names from the JWT token, without verifying the signature
        /// </summary>
        /// <param name="token">the JWT token</param>
        /// <returns>the claim values, or nulls if the token cannot be read</returns>
        public static (string, string, string, string[]) GetV3AuthClaims(string token)
        {
            string role = null;
            string challenge = null;
            string keysetName = null;
            string[] revokedKeysetNames = null;

            var handler = new JwtSecurityTokenHandler();
            if (handler.CanReadToken(token))
            {
                var payload = handler.ReadJwtToken(token)?.Payload;
                object claim = null;
                role = payload?.TryGetValue(ROLE, out claim) == true ? claim as string : null;
                challenge = payload?.TryGetValue(ONE_TIME_CHALLENGE, out claim) == true ? claim as string : null;
                keysetName = payload?.TryGetValue(UPLOADER_KEYSET_NAME, out claim) == true ? claim as string : null;
                revokedKeysetNames = payload?.TryGetValue(REVOKED_KEYSET_NAMES, out claim) == true ? (claim as JArray)?.ToObject<string[]>() : null;
            }

            return (role, challenge, keysetName, revokedKeysetNames);
        }

        /// <summary>
        /// Creates a signing key from an XML encoded RSA key
        /// </summary>
        /// <param name="xmlKey"></param>
        /// <returns></returns>
        public static RsaSecurityKey GetSigningKey(string xmlKey)
        {

            var rsa = new RSACryptoServiceProvider(new CspParameters { ProviderType = PROV_RSA_AES });
            rsa.FromXmlString(xmlKey);

            return new RsaSecurityKey(rsa);
        }


        /// <summary>
        /// Verifies that the token's signature was created using the public key for the private key used to sign the token
        /// </summary>
        /// <param name="jwtToken">the encoded JWT token as a string</param>
        /// <param name="publicKeyXML">xml of public key</param>
        /// <param name="logger"></param>
        /// <returns>the signed token if the signature is valid, otherwise null</returns>
        public static JwtSecurityToken VerifySignature(string jwtToken, string publicKeyXML, ILogger logger)
        {
            try {
                var signingKey = GetSigningKey(publicKeyXML);
                var validationParameters = new TokenValidationParameters
                {
                    // validate the signature
                    ValidateIssuerSigningKey = true,
                    IssuerSigningKey = signingKey, // The same key as the one that generate the token
                    // these settings disable verification of the token lifetime, audience, and issuer
                    ValidateLifetime = false,
                    ValidateAudience = false,
                    ValidateIssuer = false,
                };
                var handler = new JwtSecurityTokenHandler();
                SecurityToken validatedToken;
                handler.ValidateToken(jwtToken, validationParameters, out validatedToken);
                return validatedToken as JwtSecurityToken;
            } catch (SecurityTokenException e) {
                logger.WriteError("Failed to validate token", e);
            }
            catch (ArgumentException e)
            {
                logger.WriteError("Failed to read token", e);
            }
            catch (Exception e)
            {
                logger.WriteError("Exception while validating token signature", e);
            }

            return null;
        }


        public static string ExtractRoleFromToken(JwtSecurityToken token)
        {
            if (token?.Payload?.ContainsKey(JwtTokenValidator.ROLE) == true)
            {
                return (token?.Payload?[JwtTokenValidator.ROLE] as JArray)?.ToObject<string[]>()?[0];
            }

            return null;
        }
    }
}
