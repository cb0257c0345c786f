/*
 * Int-backed identifiers for four buttons, numbered from Back at 0.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum ButtonId
    {
        Back = 0,
        Enter = 1,
        Up = 2,
        Down = 3
    }
}
