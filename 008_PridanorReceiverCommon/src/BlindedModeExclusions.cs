/*
 * Byte exclusions from blinded mode: None is 0, UrgentLow is 1.
 */
namespace Pridanor.Receiver.Common
{
    public enum BlindedModeExclusions : byte
    {
        None = 0,
        UrgentLow = 1
    }
}
