/*
 * Setting choices numbered in the reverse of BrightnessLevel's order: High is 1 and Low is 3.
 */
using System;

namespace Pridanor.Receiver.Secure.Enumerations
{
    [Obsolete(CompilerMessages.ObsoleteEnum)]
    public enum BrightnessLevelSetting : byte
    {
        None,
        High,
        Medium,
        Low,
    }
}
