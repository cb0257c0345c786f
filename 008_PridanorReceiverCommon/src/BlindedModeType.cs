/*
 * Byte switch for blinded mode: 0 is unblinded and 1 is blinded.
 */
namespace Pridanor.Receiver.Common
{
    public enum BlindedModeType : byte
    {
        Unblinded = 0,
        Blinded = 1
    }
}
