/*
 * Records a firmware upgrade outcome: image version, error flag, receiver error code and optional
 * description, each set only by the constructor.
 */
using Pridanor.Agent.Core.Models;
using System;

namespace Pridanor.Agent.Core.Fetch.Models
{
    /// <summary>
    /// Holds information relating to the firmware upgrade
    /// </summary>
    public class FWUpgradeResult
    {
        public ReceiverError ReceiverError { get; private set; }

        /// <summary>
        /// When only the version is passed, this stays false while ReceiverError still holds
        /// UnspecifiedError, so check this flag first.
        /// </summary>
        public bool HasError { get; private set; }

        public ImageVersion FirmwareVersion { get; private set; }

        public String Description { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public FWUpgradeResult(ImageVersion version, bool hasError = false, ReceiverError receiverError = ReceiverError.UnspecifiedError, string description = null)
        {
            FirmwareVersion = version;
            Description = description;
            HasError = hasError;
            ReceiverError = receiverError;
        }
    }
}
