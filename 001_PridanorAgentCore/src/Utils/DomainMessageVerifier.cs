using System;
using System.Diagnostics.Contracts;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Pridanor.Agent.Core.Config;
using Pridanor.Agent.Core.Models;
using PublicKey = Pridanor.Agent.Core.Config.PublicKey;

namespace Pridanor.Agent.Core.Utils
{
    /// <summary>
    /// Verifies the auth of a domain message.
    /// </summary>
    public class DomainMessageVerifier
    {
        private string certificateId;
        private RSACryptoServiceProvider publicKey;
        private PublicKey publicKeyConfig;
        private ILogger logger;

        public DomainMessageVerifier(string certificateId, ILogger logger)
        {
            certificateId.ThrowOnNullOrWhiteSpace(() => certificateId);
            logger.ThrowOnNull(() => logger);
            this.certificateId = certificateId;
            this.logger = logger;
            publicKeyConfig = DomainAuthenticationSection.GetPublicKeyConfig(certificateId);

            if (publicKeyConfig == null)
            {
                throw new ArgumentException("unable to find matching PublicKey", certificateId);
            }

            init();
        }

        private void init()
        {
            RSACryptoServiceProvider key = new RSACryptoServiceProvider();
            string pubKeyRSA = publicKeyConfig.ToRSAKeyValueXml();
            key.FromXmlString(pubKeyRSA);
            publicKey = key;
        }

        /// <summary>
        /// Signs any message and returns the SHA1 signature.  The public key is
        /// contained in the certificate.
        /// </summary>
        /// <param name="pfxFilePath">Path to the certificate.</param>
        /// <param name="password">Certificate password.</param>
        /// <param name="domainMessage">Signed domain message.</param>
        /// <returns></returns>
        public string SignMessage(string pfxFilePath, string password, DomainMessage domainMessage)
        {
            pfxFilePath.ThrowOnNullOrWhiteSpace(() => pfxFilePath);
            password.ThrowOnNullOrWhiteSpace(() => password);

            X509Certificate2 certificate = new X509Certificate2(pfxFilePath, password);
            RSACryptoServiceProvider privateKey = (RSACryptoServiceProvider)certificate.PrivateKey;
            return SignData(domainMessage, privateKey);
        }

        private string SignData(DomainMessage domainMessage, RSACryptoServiceProvider privateKey)
        {
            // Hash the data using SHA1 and sign it via the RSA provider
            byte[] message = GetASCIIByteArray(domainMessage.RawMessage);
            byte[] signedData;

            try
            {
                signedData = privateKey.SignData(message, new SHA1CryptoServiceProvider());
            }
            catch (CryptographicException ex)
            {
                logger.WriteError("unable to sign data", ex);
                return null;
            }

            return Convert.ToBase64String(signedData);
        }

        public static bool VerifyData(string originalMessage, string signature, RSACryptoServiceProvider publicKey)
        {
            bool success = false;
            byte[] bytesToVerify = GetASCIIByteArray(originalMessage);
            byte[] signedBytes = Convert.FromBase64String(signature);

            try
            {
                success = publicKey.VerifyData(bytesToVerify, new SHA1CryptoServiceProvider(), signedBytes);
            }
            catch (CryptographicException ex)
            {
                Console.WriteLine(ex.Message);
            }

            return success;
        }

        /// <summary>
        /// Ensure the domain is a full or sub-domain of one in the approved list.  Note:
        /// DomainList may be empty if the message is not required to be checked against
        /// the approved domain list.
        /// </summary>
        /// <param name="domain">Domain name from the DomainMessage.</param>
        /// <returns>True if the message is a valid domain.</returns>
        public bool VerifyDomainIsInApprovedList(string domain)
        {
            try
            {
                if (string.IsNullOrEmpty(domain) || publicKeyConfig == null)
                {
                    return false;
                }

                if (string.IsNullOrEmpty(publicKeyConfig.DomainList))
                {
                    return true;
                }

                string domainToCheck = new UriBuilder(domain).Host;
                return Array.Exists(publicKeyConfig.DomainList.Split(new[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries), val => domainToCheck == val || domainToCheck.EndsWith(val.StartsWith(".") ? val : "." + val));
            }
            catch (Exception ex)
            {
                logger.WriteError("Failed to validate domain against approved list.", ex);
                return false;
            }
        }

        /// <summary>
        /// Ensures the message signature jives using the public key.  If fail either the message
        /// is invalid or the public key does not match the signee's.
        /// </summary>
        /// <param name="domainMessage">The unsigned message to authenticate.</param>
        /// <param name="signature">The attached signature.</param>
        /// <returns>True if the signature passes authentication; else false.</returns>
        public bool VerifyMessage(DomainMessage domainMessage, string signature)
        {
            domainMessage.ThrowOnNull(() => domainMessage);
            signature.ThrowOnNullOrWhiteSpace(() => signature);
            if (publicKey == null)
            {
                return false;
            }

            bool domainIsVerified = VerifyDomainIsInApprovedList(domainMessage.Domain);
            if (!domainIsVerified)
            {
                return false;
            }

            try
            {
                return VerifyData(domainMessage.RawMessage, signature, publicKey);
            }
            catch (Exception ex)
            {
                string errMsg = string.Format("unable to verify signature '{0}' of message '{1}' with key {2}", signature, domainMessage.RawMessage, certificateId);
                logger.WriteError(errMsg, ex);
                return false;
            }
        }

        private static byte[] GetASCIIByteArray(string str)
        {
            var encoding = new ASCIIEncoding();
            return encoding.GetBytes(str);
        }
    }
}
