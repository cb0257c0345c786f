/*
 * Byte event sources, implicitly numbered after None, which is set explicitly to 0.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum EventType : byte
    {
        None = 0,
        Default,
        PCComm,
        User,
        TimeLossRecovery
    }
}
