/*
 * Byte selector for where button status is read from; ButtonDriver implicitly equals 1.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum ButtonStatusSource : byte
    {
        PinOut = 0,
        ButtonDriver
    }
}
