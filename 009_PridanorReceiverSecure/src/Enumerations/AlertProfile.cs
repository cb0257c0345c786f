/*
 * Byte-backed alert profiles, numbered implicitly from None at 0 to Intense at 7, and marked
 * obsolete.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum AlertProfile : byte
    {
        None,
        Vibrate,
        Soft,
        Normal,
        Attentive,
        Descreet,
        Moderate,
        Intense
    }
}
