using System;

namespace Pridanor.Receiver.Secure
{
    /// <summary>
    /// Holds the certificates and the salt used for authentication.
    /// </summary>
    internal class AuthenticationResponseParams : IAuthenticationInformation
    {
        #region Fields

        private byte[] _entityCertificate;

        private byte[] _issuerCertificate;

        private byte[] _salt;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new <see cref="AuthenticationResponseParams"/>.
        /// </summary>
        /// <param name="entityCertificate">The entity certificate of the receiver</param>
        /// <param name="issuerCertificate">The issuer certificate of the receiver</param>
        /// <param name="salt">A random set of data.</param>
        public AuthenticationResponseParams(
            byte[] entityCertificate,
            byte[] issuerCertificate,
            byte[] salt)
        {
            if (entityCertificate == null)
                throw new ArgumentNullException("entityCertificate");

            if (issuerCertificate == null)
                throw new ArgumentNullException("issuerCertificate");

            if (salt == null)
                throw new ArgumentNullException("salt");

            _entityCertificate = entityCertificate;
            _issuerCertificate = issuerCertificate;
            _salt = salt;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the entity certificate.
        /// </summary>
        /// <returns><see cref="System.Byte"/> array containing the entity certificate.</returns>
        public byte[] GetEntityCertificate()
        {
            return _entityCertificate;
        }

        /// <summary>
        /// Gets the issuer certificate.
        /// </summary>
        /// <returns><see cref="System.Byte"/> array containing the issuer certificate.</returns>
        public byte[] GetIssuerCertificate()
        {
            return _issuerCertificate;
        }

        /// <summary>
        /// Gets the salt.
        /// </summary>
        /// <returns><see cref="System.Byte"/> array containing the salt.</returns>
        public byte[] GetSalt()
        {
            return _salt;
        }

        /// <summary>
        /// Gets the issuer certificate.
        /// </summary>
        /// <returns><see cref="System.Byte"/> array containing the issuer certificate.</returns>
        public byte[] GetIssuerCertificate(int overload)
        {
            return _issuerCertificate;
        }

        #endregion
    }
}
