// Stand-in for the V3 challenge server (POST {host}/api/v1/uploader/challenges), an outside web service.
// It answers over https on 127.0.0.1 with the certificate challenges.pridanor.com.pfx (self-signed, no password)
// and returns the session's challenge in an RS256 token signed with the key its caller gives it.
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WebSocketSharp.Server;

namespace ChallengeServer
{
    /// <summary>
    /// Serves HTTPS on the loopback address with a .pfx certificate from the program's folder and
    /// answers POSTs to ChallengesPath, giving 404 on other paths: it reads role and
    /// oneTimeChallenge from the body's data.attributes, replies 401 unless the role is Anonymous
    /// or Diagnostic or the Access-Token header equals a set AccessToken, and otherwise replies 201
    /// with an RS256 token, signed with signingKey, over the role, challenge, KeysetName and any
    /// RevokedKeysetNames.
    /// </summary>
    public class ChallengeServer : IDisposable
    {
        public const string HostName = "challenges.pridanor.com";
        public const string ChallengesPath = "/api/v1/uploader/challenges";

        private readonly HttpServer server;
        private readonly RSA signingKey;

        /// <summary>The keyset name put in each token; its public key is the caller's to configure.</summary>
        public string KeysetName { get; set; }

        /// <summary>Listed in each token when set.</summary>
        public string[] RevokedKeysetNames { get; set; }

        /// <summary>The access token accepted for roles that need one (all but Anonymous and Diagnostic).</summary>
        public string AccessToken { get; set; }

        public X509Certificate2 Certificate { get; private set; }

        public int Port => server.Port;

        public ChallengeServer(int port, RSA signingKey, string keysetName)
        {
            this.signingKey = signingKey;
            KeysetName = keysetName;
            Certificate = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HostName + ".pfx"), (string)null);
            server = new HttpServer(IPAddress.Loopback, port, true);
            server.SslConfiguration.ServerCertificate = Certificate;
            server.OnPost += Answer;
            server.Start();
        }

        private void Answer(object sender, HttpRequestEventArgs e)
        {
            var response = e.Response;
            if (e.Request.Url.AbsolutePath != ChallengesPath)
            {
                Reply(response, 404, "{}");
                return;
            }

            JToken attributes;
            using (var reader = new StreamReader(e.Request.InputStream, Encoding.UTF8))
            {
                attributes = JObject.Parse(reader.ReadToEnd())["data"]["attributes"];
            }
            var role = (string)attributes["role"];
            var challenge = (string)attributes["oneTimeChallenge"];
            if (role != "Anonymous" && role != "Diagnostic" && (AccessToken == null || e.Request.Headers["Access-Token"] != AccessToken))
            {
                Reply(response, 401, "{\"errors\":[{\"status\":\"401\",\"title\":\"invalid access token\"}]}");
                return;
            }

            var claims = new Dictionary<string, object>
            {
                { "role", role },
                { "oneTimeChallenge", challenge },
                { "uploaderKeysetName", KeysetName }
            };
            if (RevokedKeysetNames != null)
            {
                claims["revokedKeysetNames"] = RevokedKeysetNames;
            }

            var body = new JObject(new JProperty("data", new JObject(
                new JProperty("type", "challenges"),
                new JProperty("attributes", new JObject(new JProperty("signedToken", Sign(signingKey, claims)))))));
            Reply(response, 201, body.ToString(Formatting.None));
        }

        private static void Reply(WebSocketSharp.Net.HttpListenerResponse response, int status, string json)
        {
            var content = Encoding.UTF8.GetBytes(json);
            response.StatusCode = status;
            response.ContentType = "application/vnd.api+json";
            response.ContentLength64 = content.Length;
            response.Close(content, true);
        }

        /// <summary>An RS256 token over the given claims.</summary>
        public static string Sign(RSA key, IDictionary<string, object> claims)
        {
            var payload = new JwtPayload();
            foreach (var claim in claims)
            {
                payload[claim.Key] = claim.Value;
            }
            var header = new JwtHeader(new SigningCredentials(new RsaSecurityKey(key), SecurityAlgorithms.RsaSha256));
            return new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(header, payload));
        }

        public void Dispose()
        {
            server.Stop();
        }
    }
}
