using System;
using System.Linq;

namespace Pridanor.Agent.Core.Utils
{
    /// <summary>
    /// Interface for managing certificate files in the admin agent.
    /// Provides testable abstraction over file system operations for certificate management.
    /// </summary>
    public interface ICertificateManager
    {
        /// <summary>
        /// Gets the path to the certificates directory.
        /// </summary>
        string CertificatesDirectory { get; }

        /// <summary>
        /// Gets the full path to a specific certificate file.
        /// </summary>
        /// <param name="certificateFileName">The name of the certificate file</param>
        /// <returns>The full path to the certificate file</returns>
        string GetCertificatePath(string certificateFileName);

        /// <summary>
        /// Checks if a certificate file exists at the specified name.
        /// </summary>
        /// <param name="certificateFileName">The name of the certificate file to check</param>
        /// <returns>True if the certificate file exists, false otherwise</returns>
        bool CertificateExists(string certificateFileName);

        /// <summary>
        /// Ensures the latest certificate from app resources is installed.
        /// Copies certificate files from app resources to the certificates directory if available.
        /// </summary>
        /// <param name="resourcesDirectory">The directory containing the latest certificate resources</param>
        /// <param name="certificateFileName">The name of the certificate file</param>
        /// <returns>The full path to the installed certificate</returns>
        string EnsureLatestCertificate(string resourcesDirectory, string certificateFileName);

        /// <summary>
        /// Gets the expiration date of a certificate file.
        /// </summary>
        /// <param name="certificatePath">The full path to the certificate file</param>
        /// <returns>The certificate expiration date</returns>
        DateTime GetCertificateExpiration(string certificatePath);

        /// <summary>
        /// Gets the number of days until the certificate expires.
        /// </summary>
        /// <param name="certificatePath">The full path to the certificate file</param>
        /// <returns>Number of days until expiration (negative if already expired)</returns>
        int GetDaysUntilExpiration(string certificatePath);

        /// <summary>
        /// Gets the expiration date from certificate data without saving to disk.
        /// </summary>
        /// <param name="certificateData">The certificate data as a byte array</param>
        /// <returns>The certificate expiration date</returns>
        DateTime GetCertificateExpirationFromData(byte[] certificateData);

        /// <summary>
        /// Validates certificate data before saving it.
        /// </summary>
        /// <param name="certificateData">The certificate data to validate</param>
        /// <param name="expectedSubject">Optional expected subject to validate</param>
        /// <returns>True if the certificate is valid, false otherwise</returns>
        bool ValidateCertificate(byte[] certificateData, string expectedSubject);

        /// <summary>
        /// Saves certificate data to the specified file.
        /// Only saves if the provided certificate data is valid and contains the expected subject.
        /// </summary>
        /// <param name="certificateData">The certificate data as a byte array</param>
        /// <param name="certificateFileName">The name of the certificate file to save</param>
        void SaveCertificate(byte[] certificateData, string certificateFileName);

        /// <summary>
        /// Restores a certificate from backup.
        /// </summary>
        /// <param name="certificateFileName">The name of the certificate file to be restored</param>
        /// <returns>True if the backup was restored successfully</returns>
        /// <exception cref="System.IO.FileNotFoundException">Thrown when the backup file cannot be found</exception>
        bool RestoreFromBackup(string certificateFileName);
    }
}
