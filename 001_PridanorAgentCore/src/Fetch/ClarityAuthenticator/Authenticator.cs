/*
 * Derives the symmetric session key and nonce for talking to a secure receiver. Initialize must
 * succeed first, because it creates the local authentication information whose entity key and salt
 * the derivation reads. The derivation runs ECDH between that key and the public key in the peer's
 * entity certificate, stretches the shared secret with HKDF-SHA256 and splits the output into a
 * key and a nonce.
 */
using System.Linq;
using Pridanor.Receiver.Secure;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;

namespace Pridanor.Agent.Core.Fetch.ClarityAuthenticator
{
    /// <summary>
    /// Authenticates the agent to a secure receiver. The certificates, salt and entity key come from
    /// the authentication server (AuthenticationInformation); the session key and nonce are derived
    /// from the ECDH (P-256) agreement of the entity key with the receiver's entity certificate,
    /// through HKDF-SHA256 salted with both salts.
    /// </summary>
    public class Authenticator : IAuthenticator
    {
        /// <summary>
        /// Together with NonceSize this fixes the HKDF output at 28 bytes: 16 for the key, then 12
        /// for the nonce.
        /// </summary>
        private const int SessionKeySize = 16;
        private const int NonceSize = 12;

        private readonly ClarityAuthParameters authParameters;
        private readonly ILogger logger;
        /// <summary>
        /// Null until Initialize succeeds; GenerateSymmetricSessionKeyAndNonce dereferences it
        /// without a check.
        /// </summary>
        private AuthenticationInformation authenticationInformation;

        public Authenticator(ClarityAuthParameters authParameters, ILogger logger)
        {
            this.authParameters = authParameters;
            this.logger = logger;
        }

        public IAuthenticationInformation AuthenticationInformation => authenticationInformation;

        public IAuthenticationInformation PeerAuthenticationInformation { get; private set; }

        /// <summary>
        /// Requests the certificates from the authentication server; false without an auth URL.
        /// </summary>
        public bool Initialize()
        {
            // A missing parameter object or a blank auth URL leaves the authenticator
            // uninitialized, and SecureDeviceFamily skips a port in that case.
            if (authParameters == null || authParameters.AuthUrl.IsNullOrWhiteSpace())
            {
                return false;
            }

            authenticationInformation = new AuthenticationInformation(authParameters, logger);
            return true;
        }

        public ISessionKeyAndNonce GenerateSymmetricSessionKeyAndNonce(IAuthenticationInformation peerInformation)
        {
            PeerAuthenticationInformation = peerInformation;

            var agreement = new ECDHBasicAgreement();
            agreement.Init(PrivateKeyFactory.CreateKey(authenticationInformation.GetEntityKey()));
            var peerKey = new X509CertificateParser().ReadCertificate(peerInformation.GetEntityCertificate()).GetPublicKey();
            // The agreement value is written as an unsigned array padded to the field size, so a
            // secret with leading zero bytes keeps its full length, for example 32 bytes on a
            // 256-bit curve.
            byte[] sharedSecret = BigIntegers.AsUnsignedByteArray(agreement.GetFieldSize(), agreement.CalculateAgreement(peerKey));

            var kdf = new HkdfBytesGenerator(new Sha256Digest());
            // The salt is the local salt followed by the peer's; reversing the order would derive
            // a different key and nonce. No info input is passed.
            kdf.Init(new HkdfParameters(sharedSecret, authenticationInformation.GetSalt().Concat(peerInformation.GetSalt()).ToArray(), null));
            byte[] keyAndNonce = new byte[SessionKeySize + NonceSize];
            kdf.GenerateBytes(keyAndNonce, 0, keyAndNonce.Length);

            // Bytes 0 to 15 become the session key and bytes 16 to 27 the nonce.
            return new SessionKeyAndNonce(keyAndNonce.Take(SessionKeySize).ToArray(), keyAndNonce.Skip(SessionKeySize).ToArray());
        }

        private class SessionKeyAndNonce : ISessionKeyAndNonce
        {
            private readonly byte[] sessionKey;
            private readonly byte[] nonce;

            public SessionKeyAndNonce(byte[] sessionKey, byte[] nonce)
            {
                this.sessionKey = sessionKey;
                this.nonce = nonce;
            }

            public byte[] GetSessionKey()
            {
                return sessionKey;
            }

            public byte[] GetNonce()
            {
                return nonce;
            }
        }
    }
}
