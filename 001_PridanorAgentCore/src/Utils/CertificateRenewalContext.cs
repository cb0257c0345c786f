namespace Pridanor.Agent.Core.Utils
{
    /// <summary>
    /// Defines the context in which certificate renewal checks are being performed
    /// to allow context-specific logging and operation.
    /// </summary>
    internal enum CertificateRenewalContext {

        /// <summary>
        /// No specific context; used when the context is not applicable.
        /// </summary>
        None,

        /// <summary>
        /// Performing certificate renewal checks during admin agent startup.
        /// </summary>
        Startup,

        /// <summary>
        /// Performing certificate renewal checks as part of a scheduled operation.
        /// </summary>
        Scheduled
    }
}
