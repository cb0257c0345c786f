/*
 * Declares a private tab-character constant available to every part of this partial class.
 */
namespace Pridanor.Receiver.Secure
{
    using System;

    public partial class SecureReceiverApi : IDisposable, ISecureReceiverApi
    {
        private const string Tab = "\t";
    }
}
