/*
 * Byte brightness setting: 0 is None, and 1–3 run from High down to Low.
 */
namespace Pridanor.Receiver.Common
{
    public enum BrightnessLevel : byte
    {
        None = 0,
        High = 1,
        Medium = 2,
        Low = 3
    }
}
