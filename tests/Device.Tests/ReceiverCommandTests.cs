using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.Sec;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Agent.Tests;
using Pridanor.Agent.Core.Models;
using Xunit;

namespace Device.Tests
{
    // The receiver commands from a started agent and a WebSocket client after authentication: V2 (Discovery)
    // for the reader commands, V3 through the challenge server stand-in for the others. The secure receiver is
    // the stand-in of stubs/ReceiverDevice, the older reader that of stubs/ReceiverApi; the receiver
    // certificates come from an authentication server started here on 127.0.0.1.
    [Collection("agent")]
    public class ReceiverCommandTests : IDisposable
    {
        const string ReceiverSerial = "SM00000001";
        const string ReaderSerial = "SM00000002";
        const string HostsFile = "/etc/hosts";
        readonly AgentFixture agent;
        /// <summary>
        /// GetTempFileName creates the empty file right away; the constructor then fills it.
        /// </summary>
        readonly string receiverState = Path.GetTempFileName();
        readonly string readerState = Path.GetTempFileName();
        readonly HttpListener authServer = new HttpListener();
        readonly global::ChallengeServer.ChallengeServer challengeServer;
        /// <summary>
        /// The same exact line is appended to the hosts file and later filtered out of it.
        /// </summary>
        readonly string mapping = "127.0.0.1 " + global::ChallengeServer.ChallengeServer.HostName;
        readonly string authUrl;
        /// <summary>
        /// Incremented on the serving thread with Interlocked and read by the test thread after the
        /// commands return.
        /// </summary>
        int authRequests;

        public ReceiverCommandTests(AgentFixture agent)
        {
            this.agent = agent;
            Environment.SetEnvironmentVariable("PRIDANOR_RECEIVER_STATE", receiverState);
            Environment.SetEnvironmentVariable("PRIDANOR_READER_STATE", readerState);
            File.WriteAllText(receiverState, "attached=1\nblinded=0\n");
            File.WriteAllText(readerState, "attached=1\n");
            // HttpListener prefixes must end in a slash; each test instance gets a new free port.
            authUrl = "http://127.0.0.1:" + FreePort() + "/receiver/auth/";
            authServer.Prefixes.Add(authUrl);
            authServer.Start();
            // A background thread, so it does not keep the process alive if the listener is never
            // closed.
            new Thread(ServeCertificates) { IsBackground = true }.Start();

            // the challenge server's listed host name is mapped to this machine and its certificate trusted
            // by the user running the test (Mono's trust store), as the agent's tests do
            challengeServer = new global::ChallengeServer.ChallengeServer(FreePort(), agent.Key, AgentFixture.KeysetName) { AccessToken = "access-1" };
            var hosts = File.ReadAllText(HostsFile);
            // Appends the mapping only when no line equals it exactly, first adding a newline if
            // the file does not end with one.
            if (!hosts.Split('\n').Contains(mapping)) File.AppendAllText(HostsFile, (hosts.EndsWith("\n") ? "" : "\n") + mapping + "\n");
            MonoTrust(challengeServer.Certificate, "Import");
        }

        static void MonoTrust(X509Certificate2 certificate, string action)
        {
            // Mono.Security is reached through reflection; the true argument makes GetType throw
            // if the type cannot be loaded. The action string names the store method to call,
            // "Import" or "Remove", taking a single Mono certificate.
            var manager = Type.GetType("Mono.Security.X509.X509StoreManager, Mono.Security", true);
            var store = manager.GetProperty("NewCurrentUser").GetValue(null).GetType().GetProperty("TrustedRoot").GetValue(manager.GetProperty("NewCurrentUser").GetValue(null));
            var monoCertificate = Activator.CreateInstance(Type.GetType("Mono.Security.X509.X509Certificate, Mono.Security", true), certificate.RawData);
            store.GetType().GetMethod(action, new[] { monoCertificate.GetType() }).Invoke(store, new[] { monoCertificate });
        }

        static int FreePort()
        {
            // Binding to port 0 lets the system choose a free port, which is read back and
            // released.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The authentication server: an EC P-256 entity certificate with its key, the issuer certificate and a
        // salt, for the token the command carries.
        void ServeCertificates()
        {
            // Builds, once, a self-signed P-256 certificate: subject and issuer are the same, it
            // is signed with its own key, and it is valid from one day before to one day after
            // now. The same DER is sent as both "device" and "ca", along with the key as PKCS#8
            // PrivateKeyInfo and an ASCII salt, all in base64, and every authorized request gets
            // this same answer.
            var generator = new ECKeyPairGenerator();
            generator.Init(new ECKeyGenerationParameters(SecObjectIdentifiers.SecP256r1, new SecureRandom()));
            AsymmetricCipherKeyPair key = generator.GenerateKeyPair();
            var certificate = new X509V3CertificateGenerator();
            certificate.SetSerialNumber(Org.BouncyCastle.Math.BigInteger.One);
            certificate.SetIssuerDN(new X509Name("CN=Agent"));
            certificate.SetSubjectDN(new X509Name("CN=Agent"));
            certificate.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            certificate.SetNotAfter(DateTime.UtcNow.AddDays(1));
            certificate.SetPublicKey(key.Public);
            byte[] der = certificate.Generate(new Asn1SignatureFactory("SHA256WITHECDSA", key.Private)).GetEncoded();
            var answer = new JObject(new JProperty("certificates", new JObject(
                new JProperty("device", Convert.ToBase64String(der)),
                new JProperty("ca", Convert.ToBase64String(der)),
                new JProperty("salt", Convert.ToBase64String(Encoding.ASCII.GetBytes("agent-salt"))),
                new JProperty("key", Convert.ToBase64String(PrivateKeyInfoFactory.CreatePrivateKeyInfo(key.Private).GetEncoded())))));
            while (authServer.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener in Dispose makes GetContext throw, which ends this thread.
                try { context = authServer.GetContext(); } catch (HttpListenerException) { return; }
                // Only a POST whose token header is exactly this value is counted and gets the
                // certificates; any other request gets 401 and "{}".
                bool authorized = context.Request.HttpMethod == "POST" && context.Request.Headers["token"] == "DX.KLC:receiver-token";
                if (authorized) Interlocked.Increment(ref authRequests);
                context.Response.StatusCode = authorized ? 200 : 401;
                byte[] body = Encoding.UTF8.GetBytes(authorized ? answer.ToString() : "{}");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        // Runs a command in a session authenticated with V2 (role null) or V3 in the given role.
        JObject Run(string role, string name, object parameters)
        {
            // Every command carries the receiver token and this instance's authentication URL next
            // to its own parameters.
            var message = JObject.FromObject(parameters);
            message["receiverAuthToken"] = "receiver-token";
            message["receiverAuthUrl"] = authUrl;
            using (var client = new AgentClient())
            {
                var host = "https://" + global::ChallengeServer.ChallengeServer.HostName + ":" + challengeServer.Port;
                // A null role authenticates with V2 and the agent key; Anonymous uses V3 without a
                // clarityToken; any other role passes the challenge server's access token.
                var authentication = role == null ? client.AuthenticateV2(agent.Key) : role == Role.Anonymous ? client.Run("authenticateV3Token", new { host, role })
                    : client.Run("authenticateV3Token", new { host, role, clarityToken = "access-1" });
                // Puts the whole reply in the failure message so a failed authentication shows its
                // details.
                Assert.True((string)authentication["status"] == "done", authentication.ToString());
                return client.Run(name, message);
            }
        }

        /// <summary>
        /// Gives "done" on success, or the code and message joined by a space on error: code 404
        /// with "Not Found! ..." becomes "404 Not Found! ...".
        /// </summary>
        static string Result(JObject reply) => (string)reply["status"] == "error" ? reply["data"]["code"] + " " + reply["data"]["message"] : (string)reply["status"];

        /// <summary>
        /// Returns the text after "key=" on the first matching line, so "transmitter=8G9999" gives
        /// "8G9999"; First throws if no line has the key.
        /// </summary>
        static string State(string file, string key) => File.ReadAllLines(file).First(line => line.StartsWith(key + "=")).Substring(key.Length + 1);

        [Fact]
        public void ReaderPairWritesTheTransmitterToTheReader()
        {
            Assert.Equal("done", Result(Run(null, "reader.pair", new { d16 = "8G9999" })));
            Assert.Equal("8G9999", State(readerState, "transmitter"));
        }

        [Fact]
        public void ReaderResetErasesTheReaderOfThatSerialOnly()
        {
            // The receiver's serial does not match the reader, so the reset fails and
            // database_erased stays "0".
            Assert.Equal("404 Not Found! Serial number does not match", Result(Run(null, "reader.reset", new { reserial = ReceiverSerial })));
            Assert.Equal("0", State(readerState, "database_erased"));
            Assert.Equal("done", Result(Run(null, "reader.reset", new { reserial = ReaderSerial })));
            Assert.Equal("1", State(readerState, "database_erased"));
            // The same reset also succeeds in an anonymous V3 session.
            Assert.Equal("done", Result(Run(Role.Anonymous, "reader.reset", new { reserial = ReaderSerial })));
        }

        // The connection authenticates (certificates from the authentication server, session key) and then
        // stops at the receiver's schema, whose field names 009 reads through the hidden-string stand-in.
        [Fact]
        public void SecureReceiverCommandsStopAtTheSchemaAfterAuthentication()
        {
            foreach (var command in new[] { "receiver.blind", "receiver.unblind", "receiver.reset" })
            {
                // Each secure command fails with 500 after authenticating, and the blinded flag
                // checked at the end is still "0".
                Assert.Equal("500 the command failed to run", Result(Run(Role.Clinic, command, new { receiverGeneration = "Clarity", reserial = ReceiverSerial })));
            }
            Assert.Equal("500 Internal Server Error! Error from fetch:The field, 'Schema ID', was not found during retrieval by name..", Result(Run(Role.Anonymous, "receiver.update", new
            {
                receiverGeneration = "G7Receiver", reserial = ReceiverSerial, firmwareChecksum = "AAAA",
                firmwareImageURL = "https://" + global::ChallengeServer.ChallengeServer.HostName + "/receiver-firmware.xml"
            })));
            // One authorized certificate request for each of the four commands.
            Assert.Equal(4, authRequests);
            Assert.Equal("0", State(receiverState, "blinded"));
        }

        [Fact]
        public void NoReceiverAttachedIsNotFound()
        {
            // Overwriting both state files marks both devices as detached.
            File.WriteAllText(receiverState, "attached=0\n");
            File.WriteAllText(readerState, "attached=0\n");
            Assert.Equal("404 Not Found! No Clarity found.", Result(Run(Role.Clinic, "receiver.blind", new { receiverGeneration = "Clarity", reserial = ReceiverSerial })));
            Assert.Equal("404 Not Found! ErrNoReceiverConnected", Result(Run(null, "reader.pair", new { d16 = "8G9999" })));
            // Neither command reaches the authentication server when no device is attached.
            Assert.Equal(0, authRequests);
        }

        public void Dispose()
        {
            authServer.Close();
            MonoTrust(challengeServer.Certificate, "Remove");
            challengeServer.Dispose();
            // Rewrites the hosts file without the mapping line and keeps every other line.
            File.WriteAllLines(HostsFile, File.ReadAllLines(HostsFile).Where(line => line != mapping));
            Environment.SetEnvironmentVariable("PRIDANOR_RECEIVER_STATE", null);
            Environment.SetEnvironmentVariable("PRIDANOR_READER_STATE", null);
            File.Delete(receiverState);
            File.Delete(readerState);
        }
    }
}
