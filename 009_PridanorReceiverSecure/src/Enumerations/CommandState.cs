/*
 * Byte command states starting at Clear 0; later members count up implicitly.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum CommandState : byte
    {
        Clear = 0,
        Set,
        Acknowledge,
        ClearAll
    }
}
