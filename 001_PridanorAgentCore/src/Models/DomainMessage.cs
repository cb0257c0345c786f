/*
 * Wraps a domain message: its parsed payload, the certificate id and the raw message text. The
 * constructor requires the domain, certificate id and raw message to be non-blank but accepts a
 * null payload. IsSigned reports whether a signature string is present.
 */
using System.Collections.Generic;
using Pridanor.Agent.Core.Extensions;

namespace Pridanor.Agent.Core.Models
{
    public class DomainMessage
    {
        public string Domain { get; private set; }
        public string CertificateId { get; private set; }
        public Dictionary<string, object> Payload { get; private set; }
        public string Signature { get; private set; }
        public string RawMessage { get; private set; }

        public bool IsSigned
        {
            get { return Signature.IsNotNull(); }
        }

        public DomainMessage(
            string domain, 
            Dictionary<string, object> payload, 
            string certificateId, 
            string rawMessage)
        {
            domain.ThrowOnNullOrWhiteSpace(() => domain);
            certificateId.ThrowOnNullOrWhiteSpace(() => certificateId);
            rawMessage.ThrowOnNullOrWhiteSpace(() => rawMessage);

            Domain = domain;
            CertificateId = certificateId;
            Payload = payload;
            RawMessage = rawMessage;
        }
    }
}
