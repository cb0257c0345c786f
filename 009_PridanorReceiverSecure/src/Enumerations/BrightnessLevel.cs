/*
 * Raw byte brightness values; Low, Medium and High rise in steps of 0x55 up to 0xFF.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum BrightnessLevel : byte
    {
        Off = 0,
        Low = 0x055,
        Medium = 0x0AA,
        High = 0x0FF
    }
}
